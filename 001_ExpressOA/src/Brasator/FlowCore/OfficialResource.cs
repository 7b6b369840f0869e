/*
 * Holds static branding values for the application: four logo strings, each made by decoding a
 * Base64 literal to bytes and reading them as UTF-8 when the type is first initialized, a system
 * title and a browser title that contain the HTML entity &reg;, and three path methods that each
 * return null.
 */
using System.Text;

namespace Brasator.FlowCore
{
    /// <summary>
    /// Expressflow 资源信息信息工具类
    /// </summary>
    public class OfficialResource
    {
        /// <summary>
        /// 中文Logo
        /// </summary>
        public static string ZhLogo = Encoding.UTF8.GetString(Convert.FromBase64String(""));
        /// <summary>
        /// 作为中文的手机Logo
        /// </summary>
        public static string ZhMobileWebLogo = Encoding.UTF8.GetString(Convert.FromBase64String(""));
        /// <summary>
        /// 英文Logo
        /// </summary>
        public static string Logo = Encoding.UTF8.GetString(Convert.FromBase64String(""));
        /// <summary>
        /// 作为英文的手机Logo
        /// </summary>
        public static string MobileWebLogo = Encoding.UTF8.GetString(Convert.FromBase64String(""));
        /// <summary>
        /// 系统名称
        /// </summary>
        public static string SoftwareTitle = "凯睿&reg; ExpressOA&reg; Core";
        /// <summary>
        /// 浏览器标题栏名称
        /// </summary>
        public static string BrowserTitle = "凯睿&reg; ExpressOA";
        /// <summary>
        /// NoInlining keeps this call a separate method at run time rather than letting it be
        /// folded into its callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ResourcesBaseURL()

        {
            // Callers receive null, so code that joins this with a relative path must handle a
            // null base.
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFlowFormDesignerEditorBasePath()
        {
            // Returns null, as the other path methods do.
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFlowFormDesignerEditorSource()
        {
            // Returns null, so callers get no editor source.
            return null;
        }
    }
}
