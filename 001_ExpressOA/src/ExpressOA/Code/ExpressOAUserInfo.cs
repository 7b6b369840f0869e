namespace ExpressOA.Code
{
    /// <summary>
    /// 当前登录用户（静态访问）
    /// </summary>
    public static class ExpressOAUserInfo
    {
        /// <summary>
        /// 用户编号
        /// </summary>
        public static string UserId
        {
            get { return Base.UserInfo.Current.strUserID; }
        }

        /// <summary>
        /// 单位编号（唯一的组织，org_sys_org 的 1）
        /// </summary>
        public static string CompanyId
        {
            get { return "1"; }
        }

        /// <summary>
        /// 部门编号
        /// </summary>
        public static string DepartmentId
        {
            get { return Base.UserInfo.Current.strDeptId; }
        }

        /// <summary>
        /// 是否系统管理员（"Y" / "N"）
        /// </summary>
        public static string IsAdmin
        {
            get { return Base.UserInfo.Current.IsAdmin ? AppConstant.Yes : AppConstant.No; }
        }
    }
}
