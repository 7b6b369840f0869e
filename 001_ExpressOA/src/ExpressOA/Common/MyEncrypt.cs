namespace ExpressOA.Common
{
    /// <summary>
    /// 格式化
    /// </summary>
    public static class MyEncrypt
    {
        /// <summary>
        /// 发件人显示：用户编号 fromId 的姓名与帐号（姓名 &lt;帐号&gt;）；fromId 无效时为 name
        /// </summary>
        public static string FormatEmail(long fromId, string name)
        {
            DataTable dtb = fromId > 0 ? SystemUser.GetUsers(fromId.ToString()) : new DataTable();
            if (dtb.Rows.Count == 0)
                return name ?? "";
            return dtb.Rows[0]["user_name"] + " &lt;" + dtb.Rows[0]["user_id"] + "&gt;";
        }
    }
}
