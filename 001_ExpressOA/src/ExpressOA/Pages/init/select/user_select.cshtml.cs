/*
 * Builds a multi-choice user picker as one HTML string, with checkboxes grouped under department
 * headings. Departments are walked depth first from parent id 0; each one gets a heading div, then
 * its own users, then its child departments. The to_id and to_name query values become each
 * checkbox's name and data-to-name, so several users can be ticked under one field name.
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
    public class user_selectModel : PageModel
    {
        private readonly IStringLocalizer<user_selectModel> _stringLocalizer;
       [BindProperty(Name="to_id",SupportsGet=true)]
        public string strToId{get;set;}
       [BindProperty(Name="to_name",SupportsGet=true)]
        public string strToName{get;set;}
    	private string toId;
	private string toName;
	protected StringBuilder sbDept;
	protected string strTemp;
	private string strClassName;
	public string strUserText;

		public user_selectModel(IStringLocalizer<user_selectModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
        public void OnGet()
        {
            toId = strToId ?? "";
            toName = strToName ?? "";
            sbDept = new StringBuilder();
            ChildDepartment(0, "");
            strUserText = sbDept.ToString();
        }

		private void ChildDepartment(int deptId, string strTemp)
	{
		foreach (DataRow dr in DepartmentDao.SelectChildAll(deptId).Rows)
		{
			// Only top-level departments get the dept-top class, since strTemp is empty only at
			// that level.
			strClassName = strTemp == "" ? "dept-top" : "dept";
			sbDept.Append("<div class=\"" + strClassName + "\">" + strTemp + HtmlEncoder.Default.Encode(Convert.ToString(dr["dept_name"])) + "</div>");
			// This sets the shared field before GetUserNames reads it, so users sit one level
			// deeper than their heading. The recursive call changes the field, but the next
			// sibling resets it before use.
			this.strTemp = strTemp + "　";
			sbDept.Append(GetUserNames(Convert.ToInt32(dr["dept_id"])));
			ChildDepartment(Convert.ToInt32(dr["dept_id"]), strTemp + "　");
		}
	}

		/// <summary>
		/// Returns the department's people as HTML, one pick box each.
		/// </summary>
		private string GetUserNames(int deptId)
	{
		// 每人一个复选框：值为用户名，送往 to_id 字段；姓名送往 to_name 字段
		StringBuilder sbUser = new StringBuilder();
		foreach (DataRow dr in UserDao.SelectBaseByDeptId(deptId).Rows)
		{
			// The encoded name is reused for both data-name and the visible label.
			string strName = HtmlEncoder.Default.Encode(Convert.ToString(dr["user_name"]));
			sbUser.Append("<div class=\"user\"><label>" + strTemp + "<input type=\"checkbox\" name=\"" + HtmlEncoder.Default.Encode(toId) + "\" value=\""
				+ HtmlEncoder.Default.Encode(Convert.ToString(dr["user_id"])) + "\" data-to-name=\"" + HtmlEncoder.Default.Encode(toName) + "\" data-name=\"" + strName + "\" /> " + strName + "</label></div>");
		}
		return sbUser.ToString();
	}
    }
}
