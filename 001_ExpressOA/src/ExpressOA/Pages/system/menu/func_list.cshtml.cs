/*
 * Renders the function list for one menu. The menu_id query value selects the menu, whose
 * localized name goes into strMenuName, and each of its function rows becomes one HTML table row
 * in strFuncList.
 */
using ExpressOA.Code;
using Brasator.FlowCore.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Text;
using ZalvaDex;

namespace ExpressOA.Pages.system.menu
{
    [Authorize]
    public class func_listModel : PageModel
    {
        private readonly CommonLocalizationService _localization;
        private string strPrivIds;
        [BindProperty(Name = "menu_id", SupportsGet = true)]
        public string strMenuId { get; set; }
        public string strMenuName;
        public string strFuncList;
        
        public func_listModel(CommonLocalizationService localization)
        {
            _localization = localization;
        }
        public void OnGet()
        {
            // If no menu matches, strMenuName stays null, but the functions are still queried with
            // the same id.
            DataTable dtbMenu = SysMenuDao.SelectByMenuId(strMenuId);
            if (dtbMenu.Rows.Count > 0)
                strMenuName = _localization.Localize("Menu", dtbMenu.Rows[0]["menu_name"].ToString());
            StringBuilder sbFunc = new StringBuilder();
            foreach (DataRow dr in SysFunctionDao.SelectByMenuId(strMenuId).Rows)
            {
                // Each cell is HTML-encoded, so a name, code or URL containing markup shows as
                // text inside the row markup built here.
                sbFunc.Append("<tr><td>" + HtmlEncoder.Default.Encode(dr["func_name"].ToString()) + "</td><td>" + HtmlEncoder.Default.Encode(dr["func_code"].ToString())
                    + "</td><td>" + HtmlEncoder.Default.Encode(dr["func_url"].ToString()) + "</td></tr>");
            }
            strFuncList = sbFunc.ToString();
        }
    }
}
