/*
 * Builds a department picker as HTML checkboxes. OnGet labels the root with the first organization
 * row's name, adds an ALL_DEPT checkbox when all_departments is "1", then walks departments
 * depth-first from parent id 0. Each department is written right before its children. Each
 * checkbox is named by to_id and carries to_name and the department name as data attributes.
 */
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Brasator.FlowCore.Data;

namespace ExpressOA.Pages.init.select;

[Authorize]
public class dept_selectModel : PageModel
{
    private string strValue1;
    private string strValue2;
    private string strValue3;

    [BindProperty(Name = "to_id", SupportsGet = true)]
    public string? strToId { get; set; }

    [BindProperty(Name = "to_name", SupportsGet = true)]
    public string? strToName { get; set; }

    [BindProperty(Name = "all_departments", SupportsGet = true)]
    public string? strAllDepartments { get; set; }

    /// <summary>
    /// Counts rows across the whole recursion, so row classes alternate in output order rather than
    /// per level.
    /// </summary>
    private int index = 0;
    private string strTemp;
    public string strDeptList;
    private string strClassName;
    private StringBuilder sbDept;
    public string strDeptText;

    public void OnGet()
    {
        // 树根为单位名称；all_departments=1 时可选全体部门（ALL_DEPT）
        DataTable dtbOrg = SysOrgDao.SelectAll();
        // An empty organization table leaves the root label empty.
        strDeptText = dtbOrg.Rows.Count > 0 ? Convert.ToString(dtbOrg.Rows[0]["name"]) : "";
        sbDept = new StringBuilder();
        if (strAllDepartments == "1")
            sbDept.Append("<div><label><input type=\"checkbox\" name=\"" + HtmlEncoder.Default.Encode(strToId ?? "") + "\" value=\"ALL_DEPT\" /> 全体部门</label></div>");
        ChildDepartment(ref sbDept, 0, "");
        strDeptList = sbDept.ToString();
    }

    private void ChildDepartment(ref StringBuilder sbDept, int deptId, string strTemp)
    {
        foreach (DataRow dr in DepartmentDao.SelectChildAll(deptId).Rows)
        {
            strClassName = index++ % 2 == 0 ? "TableLine1" : "TableLine2";
            sbDept.Append("<div class=\"" + strClassName + "\"><label>" + strTemp + "<input type=\"checkbox\" name=\"" + HtmlEncoder.Default.Encode(strToId ?? "")
                + "\" value=\"" + dr["dept_id"] + "\" data-to-name=\"" + HtmlEncoder.Default.Encode(strToName ?? "") + "\" data-name=\"" + HtmlEncoder.Default.Encode(Convert.ToString(dr["dept_name"])) + "\" /> "
                + HtmlEncoder.Default.Encode(Convert.ToString(dr["dept_name"])) + "</label></div>");
            // Each level adds one full-width space of indent, so a grandchild of a top-level
            // department gets two.
            ChildDepartment(ref sbDept, Convert.ToInt32(dr["dept_id"]), strTemp + "　");
        }
    }
}
