/*
 * Holds the product's branding text as public static strings, all set by the static constructor
 * before any static member is first used, and offers two parameterless string methods.
 */
namespace Belsalia.FlowCore;

public class OfficialResource
{
    /// <summary>
    /// The titles contain the HTML entity &amp;reg;, so they show the registered mark only when
    /// rendered as HTML.
    /// </summary>
    static OfficialResource() {
        ZhLogo = "数字化协同运营平台 专业 高效 安全";
        ZhMobileWebLogo = "数字化协同运营平台";
        Logo = "精简化 e办公平台";
        MobileWebLogo = "精简化 e办公平台";
        SoftwareTitle = "示例科技&reg; ExpressOA&reg; Lite";
        BrowserTitle = "示例科技&reg; ExpressOA";
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public static string ResourcesBaseURL()
{
    return null!;
}

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public static string GetFlowFormDesignerEditorSource()
{
    return null!;
}

    /// <summary>
    /// These fields are not readonly, so any code can replace a value after the static constructor
    /// sets it.
    /// </summary>
    public static string ZhLogo;

    public static string ZhMobileWebLogo;

    public static string Logo;

    public static string MobileWebLogo;

    public static string SoftwareTitle;

    public static string BrowserTitle;
}
