namespace ZalvaDex.OA
{
    /// <summary>
    /// 办公模块的代码（功能代码 org_function.func_code）与权限名
    /// </summary>
    public static class MyOfficeDefine
    {
        /// <summary>
        /// 公告
        /// </summary>
        public const string OFFICE_ANNT = "office_ancmt";
        /// <summary>
        /// 管理模块（上传目录的第一级）
        /// </summary>
        public const string MODULE_MGMT = "mgmt";
        public const string PRIV_UPDATE = "update";
        public const string PRIV_DELETE = "delete";
        public const string OFFICE_CMS = "office_cms";
        public const string PRIV_ADD = "add";
    }
}
