using System.Security.Claims;
using Brasator.FlowCore.Data;
using ExpressOA.Code;
using Microsoft.Data.SqlClient;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 当前用户对单据的权限。单据为当前页面的：/office/team/ 下为团队（过程 SAContentTeam），其余为计划（过程 SAContentWeek）；
    /// 两者都给出 CreateUserId、ToId、ParticipatorId、ManagerId（以逗号分隔的 org_user.id）与 ToDepartmentId
    /// </summary>
    public static class RequestPermission
    {
        /// <summary>
        /// 当前页面的单据
        /// </summary>
        private static DataRow GetSheet(long id, HttpContext httpContext)
        {
            bool isTeam = httpContext.Request.Path.StartsWithSegments("/office/team", StringComparison.OrdinalIgnoreCase);
            DataTable dtb = DBMySQL.RunProcedureDT(DBMySQL.Conn, isTeam ? "SAContentTeam" : "SAContentWeek",
                new IDataParameter[] { DBMySQL.MakeParam("Id", DbType.Int64, 0, id) }, "Sheet");
            return dtb.Rows.Count == 1 ? dtb.Rows[0] : null;
        }

        private static bool IsInList(object ids, string userId)
        {
            return userId != "" && ("," + Convert.ToString(ids).Replace(" ", "") + ",").Contains("," + userId + ",");
        }

        /// <summary>
        /// 是否在单据的工作流成员中：创建人、负责人（领导）、参与人、主管
        /// </summary>
        public static bool isInWorkflowGroup(long id, HttpContext httpContext)
        {
            string strUserId = httpContext.User.Identity?.Name ?? "";
            DataRow dr = GetSheet(id, httpContext);
            return dr != null && (Convert.ToString(dr["CreateUserId"]) == strUserId || IsInList(dr["ToId"], strUserId)
                || IsInList(dr["ParticipatorId"], strUserId) || IsInList(dr["ManagerId"], strUserId));
        }

        /// <summary>
        /// 是否是单据所在团队（创建人的部门）的成员
        /// </summary>
        public static bool isInTeam(long id, HttpContext httpContext)
        {
            DataRow dr = GetSheet(id, httpContext);
            string strDeptId = httpContext.User.FindFirstValue("DeptCode") ?? "";
            return dr != null && strDeptId != "" && Convert.ToString(dr["ToDepartmentId"]) == strDeptId;
        }

        /// <summary>
        /// 是否是公司管理者：角色为系统管理员（不可删除的角色）
        /// </summary>
        public static bool isCompanyManager(HttpContext httpContext)
        {
            return httpContext.User.FindFirstValue(ClaimTypes.Role) != null && httpContext.IsCanDelete();
        }

        /// <summary>
        /// 是否是所在部门的主管（org_department.manager）
        /// </summary>
        public static bool isDepartmentManager(HttpContext httpContext)
        {
            object manager = SqlHelper.ExecuteScalar(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT d.manager FROM org_department d JOIN org_user u ON u.dept_id = d.dept_id WHERE CONCAT(u.id, '') = @id",
                new SqlParameter("@id", httpContext.User.Identity?.Name ?? "") { DbType = DbType.String });
            return IsInList(manager, httpContext.User.Identity?.Name ?? "");
        }
    }
}
