/*
 * Builds the whole active department tree as nested HTML tables for the tree page. OnGet loads
 * every active department into dtbAllDept, then ChildDepartment walks down from the top-level
 * departments, querying each level and recursing into any department that has children. All output
 * goes into the shared sbDept builder in depth-first order, so each subtree lands inside its
 * parent's hidden div, and OnGet copies the finished text to strDept.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using ExpressBase.Common.Data.CoreMySqlDatabase;
using ExpressBase.Common.Data;
using System.Data;
using System.Text;
using System.Text.Encodings.Web;
using ExpressOA.Code;
using ExpressBase.Common;

namespace ExpressOA.Pages.system.dept
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public string strDept;

        public string strMessage;

        protected string strTemp;

        protected StringBuilder sbDept = new StringBuilder();

        /// <summary>
        /// Counter shared by the whole recursion; it rises once per rendered department and gives
        /// each subtree a distinct prefix for its span ids.
        /// </summary>
        int k = 0;

        /// <summary>
        /// 全部在用部门，用于判断某部门有无下级
        /// </summary>
        DataTable dtbAllDept;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            // The first prefix is "*1": strTemp is "*" and k is 1 at this point.
            strTemp = "*"; k++;
            // Of this table, only id and parent_dept_id are read here, to test for children.
            dtbAllDept = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text
                , @"SELECT
a.id,a.deptno,a.deptname,a.deptphone,a.deptremark,a.parent_dept_id,b.employee_name as manager_name
,a.manager_id,f.employee_name as leader_name,a.leader_id,(CASE WHEN c.statuscode = 1 THEN '1' ELSE '0' END) as mystatus 
FROM eb_department a 
LEFT JOIN eb_users b on a.manager_id = b.userid LEFT JOIN eb_users f on a.leader_id = f.userid left join eb_users c on a.manager_id = c.userid WHERE a.statuscode = 1 GROUP BY id, deptno, deptname, deptphone, deptremark, parent_dept_id,manager_name,manager_id,leader_name,leader_id,mystatus ORDER BY id DESC").Tables[0];

            // 从顶层（上级为空）起逐级列出
            ChildDepartment(null, strTemp + k);

            strDept = sbDept.ToString();
        }

        /// <summary>
        /// Renders the active departments whose parent equals DeptId, highest id first. IS NOT
        /// DISTINCT FROM compares nulls as equal, so a null DeptId selects the top level, which a
        /// plain "=" would not match.
        /// </summary>
        private void ChildDepartment(int? DeptId, string strTemp)
        {
            DataTable dtTree = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text
                , @"SELECT
a.id,a.deptno,a.deptname,a.deptphone,a.deptremark,a.parent_dept_id,b.employee_name as manager_name
,a.manager_id,f.employee_name as leader_name,a.leader_id,(CASE WHEN c.statuscode = 1 THEN '1' ELSE '0' END) as mystatus 
FROM eb_department a 
LEFT JOIN eb_users b on a.manager_id = b.userid LEFT JOIN eb_users f on a.leader_id = f.userid left join eb_users c on a.manager_id = c.userid WHERE a.parent_dept_id IS NOT DISTINCT FROM @deptid AND a.statuscode = 1 GROUP BY id, deptno, deptname, deptphone, deptremark, parent_dept_id,manager_name,manager_id,leader_name,leader_id,mystatus ORDER BY id DESC"
                , MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "deptid", DbType = EbDbTypes.Int32, Value = DeptId })).Tables[0];

            for (int i = 0; i < dtTree.Rows.Count; i++)
            {
                if (i == 0)
                {
                    // The toggle script is emitted at the start of every non-empty level, so a
                    // page with nested levels contains it several times.
                    sbDept.Append(@"<script language=""javascript"">
function ShowDepartment(deptid,author){
    if(document.getElementById(deptid+""img"").src.indexOf(""/images/plus.png"") != -1){
        document.getElementById(deptid+""img"").src = ""/images/minus.png"";
        document.getElementById(deptid+""div"").style.display = ""block"";
    }else if(document.getElementById(deptid+""img"").src.indexOf(""/images/minus.png"") != -1){
        document.getElementById(deptid+""img"").src = ""/images/plus.png"";
        document.getElementById(deptid+""div"").style.display = ""none""; 
    }
}
</script>");
                    sbDept.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" width=\"100%\">");
                }
                // Children are found in dtbAllDept rather than by another query; only departments
                // with children get the clickable open1.gif cell and a recursive call.
                DataRow[] drs = dtbAllDept.Select("parent_dept_id = " + (int)dtTree.Rows[i]["id"]);
                sbDept.Append("<tr>");
                sbDept.Append("<td id=\"" + dtTree.Rows[i]["id"] + "img\" name=\"" + strTemp + ".\" width=\"20px\" ");
                if (drs.Length > 0)
                {
                    sbDept.Append("style=\"cursor:hand;background:url(/images/open1.gif) no-repeat center\" onclick=\"ShowDepartment(" + dtTree.Rows[i]["id"] + ",this);\"");
                }
                else
                {
                    sbDept.Append("align=\"center\" valign=\"middle\"");
                }
                sbDept.Append("></td>");
                sbDept.Append("<td class=\"td_deptname\" nowrap=\"nowrap\" >");
                // The span id is the current prefix followed by the department id, and the name is
                // HTML-encoded, with NULL shown as empty.
                sbDept.Append("<span id=\"" + strTemp + dtTree.Rows[i]["id"] + "\">" + HtmlEncoder.Default.Encode(System.Convert.ToString(dtTree.Rows[i]["deptname"]) ?? string.Empty) + "</span></td>");
                if (i < dtTree.Rows.Count - 1)
                    sbDept.Append("<td width=\"5px\"><img id=\"" + dtTree.Rows[i]["id"] + "img\" src=\"/images/empty.gif\" align=\"center\" valign=\"middle\" width=\"20px\"></td>");
                else
                    sbDept.Append("<td width=\"5px\"><img id=\"" + dtTree.Rows[i]["id"] + "img\" src=\"/images/contleft.gif\" align=\"center\" valign=\"middle\"></td>");
                sbDept.Append("</tr>");
                sbDept.Append("<tr>");
                if (drs.Length > 0)
                    sbDept.Append("<td id=\"" + dtTree.Rows[i]["id"] + "child\" name=\"" + strTemp + ".\" background=\"/images/img1.gif\" valign=\"top\" width=\"20px\"></td>");
                else
                    sbDept.Append("<td id=\"" + dtTree.Rows[i]["id"] + "child\" name=\"" + strTemp + ".\" valign=\"top\" width=\"20px\"></td>");

                sbDept.Append("<td colspan=\"2\"><div id=\"" + dtTree.Rows[i]["id"] + "div\" style=\"display:none;\">");
                // Prefix trace: the top level uses "*1". The first top-level row raises k to 2, so
                // its children use "*12". The first of those children raises k to 3, so its own
                // children use "*123".
                k++;
                if (drs.Length > 0)
                {
                    // The recursive call appends between this div's opening and closing tags,
                    // which is what nests the subtree inside its parent.
                    ChildDepartment((int)dtTree.Rows[i]["id"], strTemp + k);
                }

                sbDept.Append("</div></td></tr>");
                if (i == dtTree.Rows.Count - 1)
                {
                    sbDept.Append("</table>");
                }
            }
        }
    }
}
