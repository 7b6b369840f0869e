/*
 * Marks a department as deleted on POST. After a privilege check, one SQL batch removes the user
 * links of the department's roles and sets statuscode 2 on those roles, on its users and on the
 * department row, so those rows stay in their tables with a changed status.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using ExpressOA.Code;
using ExpressBase;
using ExpressBase.Common;
using ExpressBase.Common.Data.CoreMySqlDatabase;
using ExpressBase.Common.Data;

namespace ExpressOA.Pages.system.dept
{
    [Authorize]
    public class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;

        private int _intDeptId;

        /// <summary>
        /// Bound from the "dept_id" value; SupportsGet lets it bind on GET too, though only OnPost
        /// acts on it.
        /// </summary>
        [BindProperty(Name = "dept_id", SupportsGet = true)]
        public int intDeptId
        {
            get { return _intDeptId; }
            set { _intDeptId = value; }
        }

        public string strMessage;

        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnPost()
        {
            // Nothing is changed when ZalvaDex.OA.Fun.isUserPriv("system_dept") returns false.
            if (!ZalvaDex.OA.Fun.isUserPriv("system_dept"))
                return;
            // The link rows are found through eb_roles by dept_id, which the later UPDATE
            // statements leave as it is, so the batch order does not change which links are
            // deleted.
            int intRetVal = MySqlHelper.ExecuteNonQuery(DatabaseHelper.adminDBConStr, CommandType.Text,
                @"DELETE FROM eb_roles_userids WHERE eb_role_id IN (SELECT id FROM eb_roles WHERE dept_id = @deptid);
UPDATE eb_roles SET statuscode = 2 WHERE dept_id = @deptid;
UPDATE eb_users SET statuscode = 2 WHERE dept_id = @deptid;
UPDATE eb_department SET statuscode = 2 WHERE id = @deptid",
                MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "deptid", DbType = EbDbTypes.Int32, Value = intDeptId }));
        }
    }
}
