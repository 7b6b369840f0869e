/*
 * Provides static access checks based on the current login from ExpressOA.Base.UserInfo.Current.
 * CurUserHasAuth decides category access from comma-separated id lists, and a forbidden list wins
 * over admin and manager rights. RightsCondition and GetDataRange turn the same login into a SQL
 * condition that is appended to post queries.
 */
namespace ZalvaDex.Common
{
    /// <summary>
    /// 权限判断。组织与用户以编号（gid）表示；为空时取登录用户的部门与编号。
    /// 名单为逗号分隔的编号，空名单表示不限。
    /// </summary>
    public static class Jdge
    {
        internal static string OrgId(string orgId)
        {
            return string.IsNullOrEmpty(orgId) ? ExpressOA.Base.UserInfo.Current.strDeptId : orgId;
        }

        internal static string UserGid(string userGid)
        {
            return string.IsNullOrEmpty(userGid) ? ExpressOA.Base.UserInfo.Current.strUserID : userGid;
        }

        private static bool InList(string list, string id)
        {
            // A null or empty id is never in a list; items are trimmed and empty ones dropped, so
            // " a, b,,c" contains "b".
            return !string.IsNullOrEmpty(id) && (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(id);
        }

        /// <summary>
        /// 当前组织与用户对类别有无权限：禁止名单中的没有；系统管理员与管理人员有；允许名单为空或在其中的有
        /// </summary>
        public static bool CurUserHasAuth(string orgId, string userGid, string allowOrgIds, string allowUsers, string forbiddenOrgIds, string forbiddenUsers, string manageUsers)
        {
            orgId = OrgId(orgId);
            userGid = UserGid(userGid);
            // The forbidden check comes first, so even an admin or manager named in a forbidden
            // list is refused.
            if (InList(forbiddenOrgIds, orgId) || InList(forbiddenUsers, userGid))
                return false;
            if (IsAdmin() || InList(manageUsers, userGid))
                return true;
            // When both allow lists are blank, everyone not forbidden passes; otherwise the
            // department or the user must be listed.
            if (string.IsNullOrWhiteSpace(allowOrgIds) && string.IsNullOrWhiteSpace(allowUsers))
                return true;
            return InList(allowOrgIds, orgId) || InList(allowUsers, userGid);
        }

        /// <summary>
        /// 当前用户是否系统管理员
        /// </summary>
        public static bool IsAdmin()
        {
            return ExpressOA.Base.UserInfo.Current.IsAdmin;
        }

        /// <summary>
        /// 是否启用指定接收人（启用时编辑不预填当前用户）
        /// </summary>
        public static bool IsEnableRecUser()
        {
            return false;
        }

        /// <summary>
        /// 文章列表的数据范围（接在 WHERE 条件后的 SQL）：系统管理员不限；其他用户看对象不限、发给其部门或本人的，以及自己发的
        /// </summary>
        public static string GetDataRange(emSqlPermissionType type, string allowOrgIds, string allowUsers, string forbiddenOrgIds, string forbiddenUsers, bool blnAnd)
        {
            string strCondition = RightsCondition();
            // An admin gets "" and the caller's query stays unchanged; for anyone else, blnAnd
            // adds the prefix "AND ".
            return strCondition == "" ? "" : (blnAnd ? "AND " : "") + strCondition;
        }

        /// <summary>
        /// 当前用户可读文章的条件（列 to_id、to_user、creator）；系统管理员为空
        /// </summary>
        internal static string RightsCondition()
        {
            if (IsAdmin())
                return "";
            string strOrgId = Common.ToSafeSQL(ExpressOA.Base.UserInfo.Current.strDeptId);
            string strUserGid = Common.ToSafeSQL(ExpressOA.Base.UserInfo.Current.strUserID);
            // Uses PostgreSQL string_to_array and ANY: a post matches when to_id and to_user are
            // both empty, when to_id lists the user's department, when to_user lists the user, or
            // when the user created it.
            return "((to_id = '' AND to_user = '') OR '" + strOrgId + "' = ANY (string_to_array(to_id, ',')) OR '" + strUserGid +
                "' = ANY (string_to_array(to_user, ',')) OR creator = '" + strUserGid + "')";
        }
    }
}
