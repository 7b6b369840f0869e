/*
 * Creates roles and renders the function checklist that the edit page also uses. OnGet and OnPost
 * both rebuild strMenu from strRoleIdString, so after a post the checklist keeps the submitted
 * ticks. OnPost inserts only when a role name was given and reports the result in strMessage.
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
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;
        private CommonLocalizationService _localization;
        private string strPageRoleNo;
        private string strPageRoleName;
        private string strPageRoleIdString;

        public string strMenu;
        
        [BindProperty]
        public string strRoleNo { get; set; }
        [BindProperty]
        public string strRoleName { get; set; }
        [BindProperty]
        public string strRoleIdString { get; set; }

        public string strMessage;

        public newModel(IStringLocalizer<newModel> stringLocalizer, CommonLocalizationService localization)
        {
            _stringLocalizer=stringLocalizer;
            _localization = localization;
        }

        public void OnGet()
        {
            strMenu = FunctionMenu(_localization, strRoleIdString);
        }
        
        public void OnPost()
        {
            if (string.IsNullOrEmpty(strRoleName))
                strMessage = _stringLocalizer["角色名称不能为空"];
            else
            {
                // The success message is set whenever Insert returns, and RoleNo and FuncIds are
                // stored exactly as posted.
                UserRoleDao.Insert(new UserRoleData { RoleNo = strRoleNo, RoleName = strRoleName, FuncIds = strRoleIdString });
                strMessage = _stringLocalizer["保存成功"];
            }
            strMenu = FunctionMenu(_localization, strRoleIdString);
        }

        /// <summary>
        /// 功能清单（编号、名称），角色已有的功能打勾
        /// </summary>
        internal static string FunctionMenu(CommonLocalizationService localization, string strRoleIdString)
        {
            // A null list counts as empty, and splitting "3,,7" gives "3" and "7" because empty
            // entries are dropped.
            string[] arrFuncIds = (strRoleIdString ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            StringBuilder sbMenu = new StringBuilder("<ul>");
            // If SelectAll returns null, the null-conditional and the [] fallback give an empty
            // sequence, and the result is just "<ul></ul>".
            foreach (DataRow dr in SysFunctionDao.SelectAll()?.Rows.Cast<DataRow>() ?? [])
                sbMenu.Append("<li>" + (arrFuncIds.Contains(Convert.ToString(dr["func_id"])) ? "√ " : "") + dr["func_id"] + " "
                    + HtmlEncoder.Default.Encode(localization.Get(Convert.ToString(dr["func_name"])) ?? "") + "</li>");
            return sbMenu.Append("</ul>").ToString();
        }
    }
}
