/*
 * Deletes the role whose id arrives as role_id on a GET request and reports the outcome in
 * strMessage.
 */
using ExpressOA.Code;
using Brasator.FlowCore.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.role
{
    [Authorize]
    public class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;
        private int intProgramId;
        public string strMessage;
        [BindProperty(Name = "role_id", SupportsGet = true)]
        public int intRoleId { get; set; }
        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer=stringLocalizer;
        }
        public void OnGet()
        {
            // When Delete returns false, one message covers both refused cases: the administrator
            // role, and a role that still has users.
            strMessage = UserRoleDao.Delete(intRoleId) ? _stringLocalizer["删除成功"] : _stringLocalizer["系统管理员角色或仍有人员的角色不能删除"];
        }
    }
}
