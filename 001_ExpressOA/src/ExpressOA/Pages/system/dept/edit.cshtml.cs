/*
 * Loads one department for editing and saves changes to it. OnGet reads the department, with its
 * manager and leader names joined from the user table, plus every active department, and fills the
 * bound fields and a parent drop-down whose first entry is a synthetic top-level choice with id
 * -1. OnPost refuses the save when another department already uses the name or number, or when
 * users are assigned to the department. Otherwise it updates the row, reloads it, and builds
 * script strings that refresh the department tree in parent frames. ChildDepartment renders the
 * department's direct children as HTML for that refresh, passing every text value through the two
 * encoders at the end.
 */
using ExpressBase.Common;
using ExpressBase.Common.Data;
using ExpressBase.Common.Data.CoreMySqlDatabase;
using ExpressBase.Common.Singletons;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;

namespace ExpressOA.Pages.system.dept
{
    [Authorize]
    [ValidateAntiForgeryToken()]
    public partial class editModel : PageModel
    {
        /// <summary>
        /// Supplies every user-visible text this page builds: the top-department label and the
        /// three status messages.
        /// </summary>
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        private int _intDeptId;

        [BindProperty(Name = "dept_id", SupportsGet = true)]
        public int intDeptId
        {
            get { return _intDeptId; }
            set { _intDeptId = value; }
        }

        private string _strDeptNo;

        [BindProperty]
        public string strDeptNo
        {
            get { return _strDeptNo; }
            set { _strDeptNo = value; }
        }

        private string _strDeptName;

        [BindProperty]
        public string strDeptName
        {
            get { return _strDeptName; }
            set { _strDeptName = value; }
        }

        /// <summary>
        /// OnGet and two of OnPost's three outcomes rebuild this list from the database; when the
        /// department still has users, it keeps whatever model binding produced.
        /// </summary>
        private List<SelectListItem> _listParentDept;

        [BindProperty]
        public List<SelectListItem> listParentDept
        {
            get
            {
                return _listParentDept;
            }
            set
            {
                _listParentDept = value;
            }
        }

        /// <summary>
        /// Name of the current parent, or the top-department label when the stored parent is NULL;
        /// it is found by a second pass over the same rows that fill the drop-down.
        /// </summary>
        private string _strParentDept;
        [BindProperty]
        public string strParentDept
        {
            get { return _strParentDept; }
            set { _strParentDept = value; }
        }

        /// <summary>
        /// Manager and leader ids are strings so an empty value can mean "none"; OnPost turns an
        /// empty id into a NULL column and sends any other value through int.Parse.
        /// </summary>
        private string _ManagerId;
        [BindProperty]
        public string ManagerId
        {
            get { return _ManagerId; }
            set { _ManagerId = value; }
        }

        private string _ManagerName;
        [BindProperty]
        public string ManagerName
        {
            get { return _ManagerName; }
            set { _ManagerName = value; }
        }

        private string _LeaderId;
        [BindProperty]
        public string LeaderId
        {
            get { return _LeaderId; }
            set { _LeaderId = value; }
        }

        private string _LeaderName;
        [BindProperty]
        public string LeaderName
        {
            get { return _LeaderName; }
            set { _LeaderName = value; }
        }

        private string _strTelNo;

        [BindProperty]
        public string strTelNo
        {
            get { return _strTelNo; }
            set { _strTelNo = value; }
        }

        private string _strDeptFunc;

        [BindProperty]
        public string strDeptFunc
        {
            get { return _strDeptFunc; }
            set { _strDeptFunc = value; }
        }

        /// <summary>
        /// Script text appended after the tree refresh in OnPost; it is reset to empty there, and
        /// ChildDepartment does not change it because that method's parameter of the same name
        /// hides it.
        /// </summary>
        protected string strTemp;

        /// <summary>
        /// Raw script markup set only after a successful save; it points the deptmsg frame at the
        /// department page for the saved name and reloads the main frame.
        /// </summary>
        public string strTopMessage;

        /// <summary>
        /// HTML fragment that wraps a localized message in red; OnGet leaves it null.
        /// </summary>
        public string strMessage;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Needs the department row to exist: every read uses Rows[0] of the first result set,
        /// which throws when the id matches nothing.
        /// </summary>
        public void OnGet()
        {
            List<DbParameter> dbparams = new List<DbParameter>();
            dbparams.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "uid", DbType = EbDbTypes.Int32, Value = this.intDeptId }));

            // Two statements in one round trip. The first result set is the department with its
            // manager and leader names, and the LEFT JOINs keep the row when either id is unset.
            // The second result set is all active departments for the parent list.
            DataSet dsDept = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text,
            @"SELECT
	                    b.employee_name as manager_name,
	                    f.employee_name as leader_name,
	                    a.*
	                    FROM
	                    eb_department a
	                    LEFT JOIN eb_users b ON a.manager_id = b.userid
	                    LEFT JOIN eb_users f ON a.leader_id = f.userid
	                    WHERE a.id = @uid;
	                    SELECT * FROM eb_department WHERE statuscode = 1", dbparams.ToArray());

            DataTable dtbDept = dsDept.Tables[0];
            DataTable dtbDeptTree = dsDept.Tables[1];

            DataRow dr;

            strDeptName = dtbDept.Rows[0]["deptname"].ToString();
            strDeptNo = dtbDept.Rows[0]["deptno"].ToString();

            // An empty joined name means no matching user, so the id is left unset as well rather
            // than showing an id without a name.
            if (dtbDept.Rows[0]["manager_name"].ToString() != string.Empty)
            {
                ManagerName = dtbDept.Rows[0]["manager_name"].ToString();
                ManagerId = dtbDept.Rows[0]["manager_id"].ToString();
            }
            if (dtbDept.Rows[0]["leader_name"].ToString() != string.Empty)
            {
                LeaderName = dtbDept.Rows[0]["leader_name"].ToString();
                LeaderId = dtbDept.Rows[0]["leader_id"].ToString();
            }

            strTelNo = dtbDept.Rows[0]["deptphone"].ToString();
            strDeptFunc = dtbDept.Rows[0]["deptremark"].ToString();

            // Prepends a synthetic row with id -1 so the drop-down offers the top-level choice;
            // the row exists only in this DataTable, not in the database.
            dr = dtbDeptTree.NewRow();
            dr["id"] = -1;
            dr["deptname"] = "+" + _stringLocalizer["TopDepartment"];
            dtbDeptTree.Rows.InsertAt(dr, 0);

            listParentDept = new List<SelectListItem>();

            for (int i = 0; i < dtbDeptTree.Rows.Count; i++)
            {
                SelectListItem item = new SelectListItem();
                // A NULL parent_dept_id reads as DBNull, which "as int?" turns into null and then
                // -1, so a top-level department selects the synthetic row; a parent of 7 selects
                // the row whose id is 7.
                if ((int)dtbDeptTree.Rows[i]["id"] == (dtbDept.Rows[0]["parent_dept_id"] as int? ?? -1))
                {
                    item.Selected = true;
                }
                item.Text = (string)dtbDeptTree.Rows[i]["deptname"];
                item.Value = dtbDeptTree.Rows[i]["id"].ToString();
                listParentDept.Add(item);
            }

            // Second pass over the same rows to fetch the selected row's name; if no row matches,
            // for example because the parent is inactive, strParentDept stays null.
            for (int i = 0; i < dtbDeptTree.Rows.Count; i++)
            {
                if ((int)dtbDeptTree.Rows[i]["id"] == (dtbDept.Rows[0]["parent_dept_id"] as int? ?? -1))
                {
                    strParentDept = (string)dtbDeptTree.Rows[i]["deptname"];
                }
            }
        }

        /// <summary>
        /// Three outcomes: a name or number clash, a department that still has users, or a saved
        /// update. The clash and save outcomes read Rows[0] of the stored row, so an unknown id
        /// throws there.
        /// </summary>
        public void OnPost()
        {
            List<DbParameter> dbparams = new List<DbParameter>();
            dbparams.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "uid", DbType = EbDbTypes.Int32, Value = this.intDeptId }));

            // Looks for a different department (id <> @uid) with the same name. The open
            // parenthesis groups the optional number test so it stays under the id filter. For
            // example, name "Sales" and number "S01" give ... WHERE id <> @uid AND (deptname =
            // @dptname OR deptno = @dptno).
            string strSql = "SELECT deptname FROM eb_department WHERE id <> @uid AND (deptname = @dptname";
            dbparams.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "dptname", DbType = EbDbTypes.String, Value = strDeptName }));
            // An empty number is not checked, so departments sharing an empty number do not count
            // as a clash.
            if (strDeptNo != string.Empty)
            {
                strSql += " OR deptno = @dptno";
                dbparams.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "dptno", DbType = EbDbTypes.String, Value = strDeptNo }));
            }
            strSql += ")";

            // The clash query is spliced between the two usual queries, so the result sets come
            // back in the order department, clashes, active list. Only parameter names, not posted
            // values, enter the SQL text.
            DataSet dsDept = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text,
            $@"SELECT
	                    b.employee_name as manager_name,
	                    f.employee_name as leader_name,
	                    a.*
	                    FROM
	                    eb_department a
	                    LEFT JOIN eb_users b ON a.manager_id = b.userid
	                    LEFT JOIN eb_users f ON a.leader_id = f.userid
	                    WHERE a.id = @uid;
                        {strSql};
	                    SELECT * FROM eb_department WHERE statuscode = 1", dbparams.ToArray());

            DataTable dtbDept = dsDept.Tables[0];
            DataTable dtbResTbl = dsDept.Tables[1];
            DataTable dtbDeptTree = dsDept.Tables[2];

            int i;
            // Any clash row blocks the save. Name, number, phone and remarks are refilled from the
            // stored row, while manager and leader keep what was posted.
            if (dtbResTbl.Rows.Count > 0)
            {
                strMessage = "<span style=color:#ff0000>" + _stringLocalizer["DepartmentNameorCodeAlreadyExists"] + "</span>";
                strDeptName = dtbDept.Rows[0]["deptname"].ToString();
                strDeptNo = dtbDept.Rows[0]["deptno"].ToString();
                ManagerId = Request.Form["ManagerId"];
                ManagerName = Request.Form["ManagerName"];
                LeaderId = Request.Form["LeaderId"];
                LeaderName = Request.Form["LeaderName"];
                strTelNo = dtbDept.Rows[0]["deptphone"].ToString();
                strDeptFunc = dtbDept.Rows[0]["deptremark"].ToString();

                DataRow dr;
                dr = dtbDeptTree.NewRow();
                dr["id"] = -1;
                dr["deptname"] = "+" + _stringLocalizer["TopDepartment"];
                dtbDeptTree.Rows.InsertAt(dr, 0);

                listParentDept = new List<SelectListItem>();

                for (i = 0; i < dtbDeptTree.Rows.Count; i++)
                {
                    SelectListItem item = new SelectListItem();
                    if ((int)dtbDeptTree.Rows[i]["id"] == (dtbDept.Rows[0]["parent_dept_id"] as int? ?? -1))
                    {
                        item.Selected = true;
                    }
                    item.Text = (string)dtbDeptTree.Rows[i]["deptname"];
                    item.Value = dtbDeptTree.Rows[i]["id"].ToString();
                    listParentDept.Add(item);
                }
            }
            else
            {
                int intNo;
                // Counts users whose dept_id is this department; a department with any user cannot
                // be edited here at all, not even its name.
                intNo = MySqlHelper.ExecuteScalarInt(DatabaseHelper.adminDBConStr, CommandType.Text, "SELECT COUNT(*) FROM eb_users WHERE dept_id = @dpt_id", MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "dpt_id", DbType = EbDbTypes.Int32, Value = this.intDeptId }));
                if (intNo > 0)
                {
                    strMessage = "<span style=color:#ff0000>" + _stringLocalizer["DepartmentHaveUserCannotModify"] + "</span>";
                }
                else
                {
                    // Writes the posted values, taking phone and remarks straight from
                    // Request.Form rather than the bound properties. A hidparentdept of "-1"
                    // becomes NULL, so choosing the synthetic row makes the department top-level.
                    // An empty ManagerId or LeaderId becomes NULL, and any other value must parse
                    // as an int or int.Parse throws.
                    MySqlHelper.ExecuteNonQuery(DatabaseHelper.adminDBConStr, CommandType.Text,
                    $@"UPDATE eb_department SET deptname = @dptname, deptno = @dptno, parent_dept_id = @parenrdeptid, deptphone = @deptphone, deptremark = @deptremark, 
            manager_id = @managerid, leader_id = @leaderid WHERE id = @uid",
                    MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "dptname", DbType = EbDbTypes.String, Value = this.strDeptName }
                    , new DbParameter { ParameterName = "dptno", DbType = EbDbTypes.String, Value = this.strDeptNo }
                    , new DbParameter { ParameterName = "parenrdeptid", DbType = EbDbTypes.Int32, Value = Request.Form["hidparentdept"] != "-1" ? Request.Form["hidparentdept"].ToString() : null }
                    , new DbParameter { ParameterName = "deptphone", DbType = EbDbTypes.String, Value = Request.Form["strTelNo"] }
                    , new DbParameter { ParameterName = "deptremark", DbType = EbDbTypes.String, Value = Request.Form["strDeptFunc"] }
                    , new DbParameter { ParameterName = "managerid", DbType = EbDbTypes.Int32, Value = (Request.Form["ManagerId"] != "") ? int.Parse(Request.Form["ManagerId"]) : null }
                    , new DbParameter { ParameterName = "leaderid", DbType = EbDbTypes.Int32, Value = (Request.Form["LeaderId"] != "") ? int.Parse(Request.Form["LeaderId"]) : null }
                    , new DbParameter { ParameterName = "uid", DbType = EbDbTypes.Int32, Value = this.intDeptId }));

                    // Re-reads the saved row and the active list so the page shows what the
                    // database now holds, including names resolved for the new manager and leader
                    // ids.
                    dsDept = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text,
                    $@"SELECT
	                    b.employee_name as manager_name,
	                    f.employee_name as leader_name,
	                    a.*
	                    FROM
	                    eb_department a
	                    LEFT JOIN eb_users b ON a.manager_id = b.userid
	                    LEFT JOIN eb_users f ON a.leader_id = f.userid
	                    WHERE a.id = @uid;
	                    SELECT * FROM eb_department WHERE statuscode = 1", MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "uid", DbType = EbDbTypes.Int32, Value = this.intDeptId }));

                    dtbDept = dsDept.Tables[0];
                    dtbDeptTree = dsDept.Tables[1];

                    strDeptName = dtbDept.Rows[0]["deptname"].ToString();
                    strDeptNo = dtbDept.Rows[0]["deptno"].ToString();
                    // Unlike OnGet, this clears the fields when no name is joined, so a removed
                    // manager or leader does not linger from the posted form.
                    if (dtbDept.Rows[0]["manager_name"].ToString() != string.Empty)
                    {
                        ManagerName = dtbDept.Rows[0]["manager_name"].ToString();
                        ManagerId = dtbDept.Rows[0]["manager_id"].ToString();
                    }
                    else
                    {
                        ManagerName = "";
                        ManagerId = "";
                    }
                    if (dtbDept.Rows[0]["leader_name"].ToString() != string.Empty)
                    {
                        LeaderName = dtbDept.Rows[0]["leader_name"].ToString();
                        LeaderId = dtbDept.Rows[0]["leader_id"].ToString();
                    }
                    else
                    {
                        LeaderName = "";
                        LeaderId = "";
                    }
                    strTelNo = dtbDept.Rows[0]["deptphone"].ToString();
                    strDeptFunc = dtbDept.Rows[0]["deptremark"].ToString();

                    DataRow dr;
                    dr = dtbDeptTree.NewRow();
                    dr["id"] = -1;
                    dr["deptname"] = "+" + _stringLocalizer["TopDepartment"];
                    dtbDeptTree.Rows.InsertAt(dr, 0);

                    listParentDept = new List<SelectListItem>();

                    for (i = 0; i < dtbDeptTree.Rows.Count; i++)
                    {
                        SelectListItem item = new SelectListItem();
                        if ((int)dtbDeptTree.Rows[i]["id"] == (dtbDept.Rows[0]["parent_dept_id"] as int? ?? -1))
                        {
                            item.Selected = true;
                        }
                        item.Text = (string)dtbDeptTree.Rows[i]["deptname"];
                        item.Value = dtbDeptTree.Rows[i]["id"].ToString();
                        listParentDept.Add(item);
                    }

                    // The name is escaped with Uri.EscapeDataString before it goes into the query
                    // string; for example, "R&D" becomes "R%26D".
                    strTopMessage = "<script language=\"javascript\">parent.deptmsg.location.href('" + "/system/dept?deptname=" + Uri.EscapeDataString(strDeptName ?? string.Empty) + "');parent.main.location.href(parent.main.location.href)</script>";

                    for (i = 0; i < dtbDeptTree.Rows.Count; i++)
                    {
                        if ((int)dtbDeptTree.Rows[i]["id"] == (dtbDept.Rows[0]["parent_dept_id"] as int? ?? -1))
                        {
                            strParentDept = (string)dtbDeptTree.Rows[i]["deptname"];
                        }
                    }
                    strMessage = "<span style=color:#ff0000>" + _stringLocalizer["ModifySuccessfully"] + "</span>";

                    // Reset before the tree refresh; the final script ends with this field's
                    // value.
                    strTemp = ""; string strLinkTemp = "";

                    // A DataTable filter such as "parent_dept_id = 5" finds the active direct
                    // children; rows with a NULL parent never match it.
                    DataRow[] drs = dtbDeptTree.Select("parent_dept_id = " + intDeptId);
                    // With children, their markup is re-rendered into this department's div in the
                    // parent document; without children, the expander icon is replaced by the
                    // empty image.
                    if (drs.Length > 0)
                    {
                        ChildDepartment(intDeptId, strTemp);
                    }
                    else
                    {
                        ExecuteJsSubmit("parent.document.getElementById('" + intDeptId.ToString() + "img').src = '/images/empty.gif'");
                    }
                    // hidparentdept must parse as an int or int.Parse throws; the top-level choice
                    // passes through as -1. The script then expands the parent, sets the parent's
                    // icon to minus.png, writes the success text into wrap3, and appends strTemp.
                    int intParentDeptId = int.Parse(Request.Form["hidparentdept"]);
                    ExecuteJsSubmit(@"ShowDepartment(" + intParentDeptId + @",author);
parent.document.getElementById('" + intParentDeptId + @"img').src = '/images/minus.png';
parent.document.getElementById('wrap3').innerHTML = """ + GetFormatJs("<font color=\"#ff0000\">" + _stringLocalizer["ModifySuccessfully"] + @"</font>") + @""";" + strTemp);
                }
            }
        }

        /// <summary>
        /// Renders the active direct children of deptId, highest id first, as one table and passes
        /// ExecuteJsSubmit a script that writes it into the "{deptId}div" element of the parent
        /// document. The second result set lists all active id and parent pairs, so each child can
        /// be tested for its own children without a query per row. With no children the builder
        /// stays empty and the div is set to an empty string.
        /// </summary>
        private void ChildDepartment(int deptId, string strTemp)
        {
            // The GROUP BY folds the rows produced by joining users on dept_id; mystatus is "0"
            // when the joined statuscode is NULL, as for a department with no users.
            DataSet dsTree = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text
                , @"SELECT
a.id,a.deptno,a.deptname,a.deptphone,a.deptremark,a.parent_dept_id,b.employee_name as manager_name
,a.manager_id,f.employee_name as leader_name,a.leader_id,(CASE WHEN c.statuscode IS NULL THEN '0' ELSE '1' END) as mystatus 
FROM eb_department a 
LEFT JOIN eb_users b on a.manager_id = b.userid LEFT JOIN eb_users f on a.leader_id = f.userid left join eb_users c on a.id = c.dept_id WHERE a.parent_dept_id = @deptid AND a.statuscode = 1 GROUP BY id, deptno, deptname, deptphone, deptremark, parent_dept_id,manager_name,manager_id,leader_name,leader_id,mystatus ORDER BY id Desc;
SELECT id, parent_dept_id FROM eb_department WHERE statuscode = 1"
                , MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "deptid", DbType = EbDbTypes.Int32, Value = deptId }));
            DataTable dtTree = dsTree.Tables[0];
            DataTable dtAllDept = dsTree.Tables[1];
            StringBuilder sbDepartment = new StringBuilder();
            for (int i = 0; i < dtTree.Rows.Count; i++)
            {
                // The table opens on the first child and closes on the last, so a single child
                // gets both tags.
                if (i == 0)
                {
                    sbDepartment.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" width=\"100%\">");
                }
                // Child test for this row against the all-departments set; it decides the plus
                // icon, the click handler and the connector background.
                DataRow[] drs = dtAllDept.Select("parent_dept_id = " + (int)dtTree.Rows[i]["id"]);
                sbDepartment.Append("<tr>");
                // Element ids come from the department id: id 12 gives "12img", "12child" and
                // "12div", which ShowDepartment and later refresh scripts look up by name.
                sbDepartment.Append("<td id=\"" + dtTree.Rows[i]["id"] + "img\" name=\"" + strTemp + ".\" width=\"20px\" ");
                if (drs.Length > 0)
                {
                    sbDepartment.Append("style=\"cursor:hand;background:url(/images/plus.png) no-repeat center\" onclick=\"ShowDepartment(" + dtTree.Rows[i]["id"] + ",this);\"");
                }
                else
                {
                    sbDepartment.Append("align=\"center\" valign=\"middle\"");
                }
                sbDepartment.Append("></td>");
                sbDepartment.Append("<td class=\"td_deptname\" nowrap=\"nowrap\" >");
                // Each text value in the showdisabled call is JS-encoded and then HTML-encoded
                // because it sits in a quoted string inside an attribute, while the visible name
                // is only HTML-encoded; NULL columns become empty strings.
                sbDepartment.Append("<span id=\"" + strTemp + dtTree.Rows[i]["id"] + "\" onclick=\"showdisabled(" + dtTree.Rows[i]["id"] + "," + dtTree.Rows[i]["parent_dept_id"] + ",'" + EncodeJsAttributeValue(dtTree.Rows[i]["deptname"]) + "','" + EncodeJsAttributeValue(dtTree.Rows[i]["deptno"]) + "','" +
                    EncodeJsAttributeValue(dtTree.Rows[i]["deptphone"]) + "','" + EncodeJsAttributeValue(dtTree.Rows[i]["deptremark"]) + "','" + EncodeJsAttributeValue(dtTree.Rows[i]["manager_id"]) + "','" + EncodeJsAttributeValue(dtTree.Rows[i]["manager_name"]) + "','" + EncodeJsAttributeValue(dtTree.Rows[i]["leader_id"]) + "','" +
                    EncodeJsAttributeValue(dtTree.Rows[i]["leader_name"]) + "');\" style=\"cursor:hand\" onmouseover=\"onmouseoverevt1(this)\" onmouseout=\"onmouseoutevt1('" + EncodeJsAttributeValue(dtTree.Rows[i]["deptname"]) + "')\">" + EncodeHtmlTextValue(dtTree.Rows[i]["deptname"]) + "</span></td>");
                // Every sibling except the last gets the empty spacer image; the last gets
                // contleft.gif.
                if (i < dtTree.Rows.Count - 1)
                    sbDepartment.Append("<td width=\"5px\"><img id=\"" + dtTree.Rows[i]["id"] + "img\" src=\"/images/empty.gif\" align=\"center\" valign=\"middle\" width=\"20px\"></td>");
                else
                    sbDepartment.Append("<td width=\"5px\"><img id=\"" + dtTree.Rows[i]["id"] + "img\" src=\"/images/contleft.gif\" align=\"center\" valign=\"middle\"></td>");
                sbDepartment.Append("</tr>");
                sbDepartment.Append("<tr>");
                if (drs.Length > 0)
                    sbDepartment.Append("<td id=\"" + dtTree.Rows[i]["id"] + "child\" name=\"" + strTemp + ".\" background=\"/images/img1.gif\" valign=\"top\" width=\"20px\"></td>");
                else
                    sbDepartment.Append("<td id=\"" + dtTree.Rows[i]["id"] + "child\" name=\"" + strTemp + ".\" valign=\"top\" width=\"20px\"></td>");

                // Hidden placeholder for this child's own subtree; it is the element this method
                // fills when called with that child's id.
                sbDepartment.Append("<td colspan=\"2\"><div id=\"" + dtTree.Rows[i]["id"] + "div\" style=\"display:none;\"></div></td></tr>");
                if (i == dtTree.Rows.Count - 1)
                {
                    sbDepartment.Append("</table>");
                }
            }
            // The markup passes through GetFormatJs and is then wrapped in a double-quoted script
            // string.
            ExecuteJsSubmit("parent.document.getElementById('" + deptId.ToString() + "div').innerHTML = \"" + GetFormatJs(sbDepartment.ToString()) + "\";");
        }

        /// <summary>
        /// HTML-encodes the value's text, with null and DBNull becoming empty, then turns every
        /// remaining backslash into &amp;#92; so the markup carries no raw backslash once it is
        /// placed inside the quoted script string.
        /// </summary>
        private static string EncodeHtmlTextValue(object value)
        {
            return HtmlEncoder.Default.Encode(Convert.ToString(value) ?? string.Empty).Replace("\\", "&#92;");
        }

        private static string EncodeJsAttributeValue(object value)
        {
            return EncodeHtmlTextValue(JavaScriptEncoder.Default.Encode(Convert.ToString(value) ?? string.Empty));
        }
    }
}
