/*
 * Looks up a user's display name by numeric id passed as text.
 */
using System;

namespace ExpressBase
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class ContextUser
    {
        /// <summary>
        /// 用户（org_user.id）的姓名；没有时为空
        /// </summary>
        public static string GetRealName(string userId)
        {
            // id is cast to text so it compares with the string argument. A null userId is sent as
            // an empty string.
            return Convert.ToString(WorkflowSql.Scalar("SELECT user_name FROM org_user WHERE id::text = @user_id", WorkflowSql.Param("@user_id", userId ?? ""))) ?? "";
        }
    }
}
