namespace ZalvaDex.Auth
{
    /// <summary>
    /// 人员在职状态（视图 USER_INFO 的 RUNNING_FLAG_DESC）
    /// </summary>
    public static class StaffStatus
    {
        /// <summary>
        /// 离职
        /// </summary>
        public const string retirement = "离职";
    }
}
