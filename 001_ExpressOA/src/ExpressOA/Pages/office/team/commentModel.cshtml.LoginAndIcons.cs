/*
 * Caches the login user's HostConfig for the request and exposes the numeric id, the department, a
 * database time string, an empty tenant folder and a file-type icon name.
 */
namespace ExpressOA.Pages.office.team
{
    /// <summary>
    /// 登录信息（页面的另一半）
    /// </summary>
    public partial class commentModel
    {
        private HostConfig hostConfig;

        /// <summary>
        /// Built lazily on first use; HttpCookie replaces it so that later reads use a freshly
        /// built one.
        /// </summary>
        private HostConfig LoginHost => hostConfig ??= new(HttpContext);

        /// <summary>
        /// 登录用户的数字编号（org_user.id）
        /// </summary>
        private long lngLoginCode => LoginHost.LoginCode;

        /// <summary>
        /// 登录用户的部门编号
        /// </summary>
        private string strLoginDeptCode => LoginHost.DeptId;

        /// <summary>
        /// Read once, when the page model is constructed.
        /// </summary>
        private readonly string dbTime = CommonBusiness.DbTime;

        /// <summary>
        /// 租户目录：文件由本站提供，为空
        /// </summary>
        private readonly string tenant = "";

        /// <summary>
        /// 文件类型图标名（/modules/file/images/ 下）
        /// </summary>
        private static string ImageExtension(string strExt)
        {
            // The leading dot is trimmed and the case is folded, so ".DOCX" gives "docx.gif",
            // while an unlisted or empty extension gives "file.gif".
            string strName = (strExt ?? "").TrimStart('.').ToLowerInvariant();
            return (strName is "doc" or "docx" or "xls" or "xlsx" or "ppt" or "pptx" or "pdf" or "txt" or "zip" or "rar" or "jpg" or "jpeg" or "png" or "gif" ? strName : "file") + ".gif";
        }

        /// <summary>
        /// 重新读取登录 Cookie 中的用户
        /// </summary>
        private void HttpCookie()
        {
            hostConfig = new(HttpContext);
        }
    }
}
