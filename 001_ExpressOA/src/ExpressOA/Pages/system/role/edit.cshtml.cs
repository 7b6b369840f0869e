/*
 * Edits an existing role. OnGet loads the role named by role_id into the bound fields, records
 * whether it is the undeletable role and builds the function checklist through
 * newModel.FunctionMenu. OnPost checks that the role still exists and has a name, updates it, then
 * reruns OnGet so the page shows what was stored.
 */
using ExpressOA.Code;
using Brasator.FlowCore.Data;
using System.Text;
using ZalvaDex;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.role
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;
        private CommonLocalizationService _localization;
        private int intProgramId;
        private string strPageRoleNo;
        private string strPageRoleName;
        private string strPageRoleIdString;

        [BindProperty(Name = "role_id", SupportsGet = true)]
        public int intRoleId { get; set; }
        public bool isAdministrator;
        public string strMenu;
        [BindProperty]
        public string strRoleNo { get; set; }
        [BindProperty]
        public string strRoleName { get; set; }
        [BindProperty]
        public string strRoleIdString { get; set; }

        public string strMessage;

        public editModel(IStringLocalizer<editModel> stringLocalizer, CommonLocalizationService localization)
        {
            _stringLocalizer=stringLocalizer;
            _localization = localization;
        }

        public void OnGet()
        {
            DataTable dtbRole = UserRoleDao.SelectByRoleId(intRoleId);
            // For an unknown id the fields stay empty and strMenu stays null, and only the
            // not-found message is set.
            if (dtbRole.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["角色不存在"];
                return;
            }
            strRoleNo = Convert.ToString(dtbRole.Rows[0]["role_no"]);
            strRoleName = Convert.ToString(dtbRole.Rows[0]["role_name"]);
            strRoleIdString = Convert.ToString(dtbRole.Rows[0]["func_ids"]);
            // Convert.ToBoolean throws on a DBNull, so no_delete must hold a value.
            isAdministrator = Convert.ToBoolean(dtbRole.Rows[0]["no_delete"]);
            strMenu = newModel.FunctionMenu(_localization, strRoleIdString);
        }
        
        public void OnPost()
        {
            if (UserRoleDao.SelectByRoleId(intRoleId).Rows.Count == 0)
                strMessage = _stringLocalizer["角色不存在"];
            else if (string.IsNullOrEmpty(strRoleName))
                strMessage = _stringLocalizer["角色名称不能为空"];
            else
            {
                // FuncIds is the comma-separated list of ticked ids as posted, so an empty
                // strRoleIdString saves a role with no functions.
                UserRoleDao.Update(new UserRoleData { RoleId = intRoleId, RoleNo = strRoleNo, RoleName = strRoleName, FuncIds = strRoleIdString });
                // The reload refills the fields and strMenu from the stored row. Neither error
                // branch reloads, so strMenu stays null there.
                OnGet();
                strMessage = _stringLocalizer["保存成功"];
            }
        }
    }
}
