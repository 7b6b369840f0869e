/*
 * Builds a department picker as one HTML string, with one radio button per department and the
 * organisation name from SysOrgDao as the tree heading. Departments are walked depth first from
 * parent id 0, so children follow their parent, indented one full-width space per level. Each
 * radio takes the to_id query value as its name and to_name as a data attribute.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;

using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using Brasator.FlowCore.Data;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.init.select
{
    [Authorize]
    public class dept_singleModel : PageModel
    {
       [BindProperty(Name="to_id",SupportsGet=true)]
        public string strToId{get;set;}
       [BindProperty(Name="to_name",SupportsGet=true)]
        public string strToName{get;set;}
    	private string toId;
	private string toName;
	private int index;
	private string strTemp;
	private string strClassName;
	public string strDeptList;
	private StringBuilder sbDept;
	public string strDeptText;
        public void OnGet()
        {
            // 树根为单位名称
            DataTable dtbOrg = SysOrgDao.SelectAll();
            strDeptText = dtbOrg.Rows.Count > 0 ? Convert.ToString(dtbOrg.Rows[0]["name"]) : "";
            sbDept = new StringBuilder();
            ChildDepartment(ref sbDept, 0, "");
            strDeptList = sbDept.ToString();
        }

       	private void ChildDepartment(ref StringBuilder sbDept, int deptId, string strTemp)
	{
		foreach (DataRow dr in DepartmentDao.SelectChildAll(deptId).Rows)
		{
			// index counts rows across the whole tree, not per level, so stripes alternate in
			// display order: the 1st row gets TableLine1, the 2nd gets TableLine2, and so on.
			strClassName = index++ % 2 == 0 ? "TableLine1" : "TableLine2";
			// Query values and department names are HTML-encoded before they go into attributes or
			// text.
			sbDept.Append("<div class=\"" + strClassName + "\"><label>" + strTemp + "<input type=\"radio\" name=\"" + HtmlEncoder.Default.Encode(strToId ?? "")
                + "\" value=\"" + dr["dept_id"] + "\" data-to-name=\"" + HtmlEncoder.Default.Encode(strToName ?? "") + "\" data-name=\"" + HtmlEncoder.Default.Encode(Convert.ToString(dr["dept_name"])) + "\" /> "
                + HtmlEncoder.Default.Encode(Convert.ToString(dr["dept_name"])) + "</label></div>");
			ChildDepartment(ref sbDept, Convert.ToInt32(dr["dept_id"]), strTemp + "　");
		}
	}
    }
}
