/*
 * Holds branding text in public static strings: four logo values decoded from Base64 as UTF-8, and
 * two titles, all set by the static constructor.
 */
namespace Brasator.FlowCore;

public class FlowCoreOfficial
{
    public static string ZhLogo;
    public static string ZhMobileWebLogo;
    public static string Logo;
    public static string MobileWebLogo;
    public static string SoftwareTitle;
    public static string BrowserTitle;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static string ResourcesBaseURL()
    {
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static FlowCoreOfficial()
    {
        ZhLogo = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(""));
        ZhMobileWebLogo = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(""));
        Logo = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(""));
        MobileWebLogo = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(""));
        // The HTML entity &reg; shows as the registered sign only when written unescaped into
        // HTML.
        SoftwareTitle = "Brightway&reg; ExpressOA&reg; Lite";
        BrowserTitle = "Brightway&reg; ExpressOA";
    }
}
