/*
 * Decides whether the current user may read an article category on the management pages. Admins
 * pass straight away; anyone else must appear in that category's manager or chief list.
 */
using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;

namespace ExpressOA.BusinessRules
{
    /// <summary>
    /// 权限检查
    /// </summary>
    public static class ValidationBLL
    {
        /// <summary>
        /// 管理页面读取某类文章的权限：系统管理员，或该类别的管理人员（manage_user、type_chief 中有当前用户）
        /// </summary>
        public static bool chkGroupReadAuth(string strTypeId, int intPolicy)
        {
            // Admins skip the database query entirely.
            if (UserInfo.IsAdminPolicy(intPolicy))
                return true;
            // The user comes from the current request, not from a parameter.
            string strUserId = UserInfo.Current.strUserID;
            // manage_user and type_chief are comma lists compared item by item as exact text, so
            // items must carry no spaces. type_id is compared as text, and a null category becomes
            // "".
            object objFound = SqlHelper.ExecuteScalar(Base.Common.InitConnectString(), CommandType.Text,
                "SELECT 1 FROM org_cms_type WHERE type_id::text = @type_id AND (@user_id = ANY (string_to_array(manage_user, ',')) OR @user_id = ANY (string_to_array(type_chief, ',')))",
                new SqlParameter("@type_id", strTypeId ?? ""), new SqlParameter("@user_id", strUserId));
            // Any returned row grants access; no row denies it.
            return objFound != null;
        }
    }
}
