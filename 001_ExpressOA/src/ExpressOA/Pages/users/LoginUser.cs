/*
 * Loads the signed-in user's org_user row by the numeric Name claim, together with the role name
 * and a department path built by walking up the parent departments. If the claim does not parse or
 * no row is found, the result has Exists false, Id 0 and empty strings, but it still carries the
 * session id as LoginToken.
 */
using ExpressOA.Data;

namespace ExpressOA.Pages.users
{
    /// <summary>
    /// 当前登录的用户（org_user 的一行，按 User.Identity.Name = org_user.id 读出）
    /// </summary>
    public class LoginUser
    {
        /// <summary>
        /// 文件存储中本系统的目录（只有一个租户）
        /// </summary>
        public const string TENANT_DIR = "default";

        /// <summary>
        /// 是否找到该用户
        /// </summary>
        public bool Exists { get; private set; }

        /// <summary>
        /// 用户编号（org_user.id；流程表中的用户编号为它的文本）
        /// </summary>
        public long Id { get; private set; }

        /// <summary>
        /// 登录帐号（org_user.user_id；日志、附件与个人设置中的用户编号）
        /// </summary>
        public string UserId { get; private set; } = string.Empty;

        /// <summary>
        /// 登录名（同登录帐号）
        /// </summary>
        public string LoginName => UserId;

        /// <summary>
        /// 姓名
        /// </summary>
        public string FullName { get; private set; } = string.Empty;

        /// <summary>
        /// 所在部门，流程列表的格式 ",部门编号,"
        /// </summary>
        public string GroupIds { get; private set; } = string.Empty;

        /// <summary>
        /// 部门的全路径（上级部门/部门）
        /// </summary>
        public string FullDeptPath { get; private set; } = string.Empty;

        /// <summary>
        /// 角色名称
        /// </summary>
        public string RoleName { get; private set; } = string.Empty;

        /// <summary>
        /// 本次登录的标识（会话编号）
        /// </summary>
        public string LoginToken { get; private set; } = string.Empty;

        /// <summary>
        /// 文件存储中的租户目录
        /// </summary>
        public string TenantDirId => TENANT_DIR;

        /// <summary>
        /// 请求的当前用户（未登录或没有该用户时 Exists 为 false）
        /// </summary>
        public static LoginUser FromHttpContext(HttpContext httpContext)
        {
            // Session.Id is read before the identity check, so even an anonymous request gets a
            // LoginToken.
            LoginUser loginUser = new LoginUser { LoginToken = httpContext.Session.Id };
            // Name must parse as a long such as "42"; a missing or non-numeric name returns the
            // empty instance.
            if (!long.TryParse(httpContext.User.Identity?.Name, out long id))
            {
                return loginUser;
            }
            // The recursive query starts at the user's department with lvl 0 and climbs
            // parent_dept. It stops at a department that is its own parent or once lvl reaches 32.
            // string_agg orders by lvl descending, so East under Sales under Company gives
            // "Company/Sales/East", and a missing role gives an empty name.
            DataTable dtb = Funs.DB.ToDataTable(
                "WITH RECURSIVE d AS (SELECT dept_id, parent_dept, dept_name, 0 AS lvl FROM org_department WHERE dept_id = (SELECT dept_id FROM org_user WHERE id = @0)"
                + " UNION ALL SELECT p.dept_id, p.parent_dept, p.dept_name, d.lvl + 1 FROM org_department p JOIN d ON p.dept_id = d.parent_dept AND p.dept_id <> d.dept_id WHERE d.lvl < 32)"
                + " SELECT u.id, u.user_id, u.user_name, u.dept_id, COALESCE(r.role_name, '') AS role_name,"
                + " COALESCE((SELECT string_agg(dept_name, '/' ORDER BY lvl DESC) FROM d), '') AS dept_path"
                + " FROM org_user u LEFT JOIN org_role r ON r.role_id = u.role_id WHERE u.id = @0", id);
            if (dtb.Rows.Count == 0)
            {
                return loginUser;
            }
            DataRow dr = dtb.Rows[0];
            loginUser.Exists = true;
            loginUser.Id = id;
            loginUser.UserId = Convert.ToString(dr["user_id"]);
            loginUser.FullName = Convert.ToString(dr["user_name"]);
            // A single department is wrapped in commas, so department 12 gives ",12,".
            loginUser.GroupIds = "," + Convert.ToString(dr["dept_id"]) + ",";
            loginUser.FullDeptPath = Convert.ToString(dr["dept_path"]);
            loginUser.RoleName = Convert.ToString(dr["role_name"]);
            return loginUser;
        }
    }
}
