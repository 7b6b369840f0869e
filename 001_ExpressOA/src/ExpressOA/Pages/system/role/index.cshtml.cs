/*
 * Lists all roles with their count, and joins the ids of the undeletable roles into one
 * comma-separated string for the page.
 */
using ExpressOA.Code;
using Brasator.FlowCore.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ExpressOA.Pages.system.role
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public string strAdministratorPrivids;
        public long TotalItems = 0;
        public DataTable dtbPriv = new DataTable();
        public string strMessage;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer=stringLocalizer;
        }
        public void OnGet()
        {
            dtbPriv = UserRoleDao.SelectAll();
            TotalItems = dtbPriv.Rows.Count;
            // 不可删除的角色即系统管理员角色
            strAdministratorPrivids = string.Join(",", dtbPriv.Select("no_delete = true").Select(r => r["role_id"]));
        }
    }
}
