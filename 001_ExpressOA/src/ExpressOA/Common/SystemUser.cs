/*
 * Resolves lists of user ids into org_user rows and display names. ParseIds turns free text into
 * distinct positive ids. GetUsers fetches those rows in one query and reorders them to match the
 * input. GetTruename joins the resulting names with commas.
 */
using Brasator.FlowCore.Data;
using FlowCore;

namespace ExpressOA.Common
{
    /// <summary>
    /// 用户姓名
    /// </summary>
    public static class SystemUser
    {
        /// <summary>
        /// 用户编号（org_user.id）列表中的用户：id, user_id, user_name, dept_id；列表以 , ; | 或空白分隔
        /// </summary>
        public static DataTable GetUsers(string userIds)
        {
            List<long> ids = ParseIds(userIds);
            if (ids.Count == 0)
                return new DataTable();
            DataTable dtb = Brasator.FlowCore.Data.SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text,
                "SELECT id, user_id, user_name, dept_id FROM org_user WHERE id IN (" + string.Join(",", ids) + ")").Tables[0];
            DataTable ordered = dtb.Clone();
            // The query returns rows in no set order, so they are sorted by their position in ids.
            // Input "7,3" yields user 7 first, and ids with no matching row are simply absent.
            foreach (DataRow row in dtb.Rows.Cast<DataRow>().OrderBy(row => ids.IndexOf(Convert.ToInt64(row["id"]))))
                ordered.ImportRow(row);
            return ordered;
        }

        /// <summary>
        /// 用户编号列表中各用户的姓名，以逗号分隔
        /// </summary>
        public static string GetTruename(string userIds)
        {
            return string.Join(",", GetUsers(userIds).Rows.Cast<DataRow>().Select(row => row["user_name"].ToString()));
        }

        /// <summary>
        /// 用户的姓名
        /// </summary>
        public static string GetTruename(long userId)
        {
            return GetTruename(userId.ToString());
        }

        /// <summary>
        /// 解析用户编号列表（去重，保持次序）
        /// </summary>
        public static List<long> ParseIds(string userIds)
        {
            List<long> ids = new();
            // Zero, negative, non-numeric and repeated entries are dropped. For example, "5;
            // 5,abc,-2|9" gives [5, 9].
            foreach (string part in (userIds ?? "").Split(new[] { ',', ';', '|', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                if (long.TryParse(part, out long id) && id > 0 && !ids.Contains(id))
                    ids.Add(id);
            return ids;
        }
    }
}
