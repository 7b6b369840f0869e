namespace ExpressOA.Pages.office.workreport.sent
{
    /// <summary>
    /// 登录信息（页面的另一半）
    /// </summary>
    public partial class readModel
    {
        private HostConfig hostConfig;

        private HostConfig LoginHost => hostConfig ??= new(HttpContext);

        /// <summary>
        /// 登录用户的数字编号（org_user.id）
        /// </summary>
        private long lngLoginCode => LoginHost.LoginCode;

        /// <summary>
        /// 重新读取登录 Cookie 中的用户
        /// </summary>
        private void HttpCookie()
        {
            hostConfig = new(HttpContext);
        }
    }
}
