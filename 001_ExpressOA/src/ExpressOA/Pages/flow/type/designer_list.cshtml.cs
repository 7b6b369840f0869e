/*
 * Lists the steps defined for one flow in the designer and gives the page helpers to format each
 * row. OnGet fills the flow name and description, the step count in TotalItems and the step rows
 * in dtbFlowProcess. When no step row is found, strMessage holds a localized table row instead.
 * FomatPrcsTo turns a dotted list of next-step ids into step names, GetPrcsUserPrcsDept maps codes
 * to user names, and PrentDeptName builds a department path by walking parent departments.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Data;
using ExpressOA.Code;
using Microsoft.AspNetCore.Html;

namespace ExpressOA.Pages.flow.type
{
    /// <summary>
    /// 设计器中定义步骤的流程
    /// </summary>
    [Authorize]
    public partial class designer_listModel : PageModel
    {
        private readonly IStringLocalizer<designer_listModel> _stringLocalizer;

        public designer_listModel(IStringLocalizer<designer_listModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        private int OpUserId;
        public string strFlowName, strFlowDesc;

        /// <summary>
        /// 流程分页所需
        /// </summary>
        public long TotalItems;

        public DataTable dtbFlowProcess;
        public string strMessage;

        public void OnGet()
        {
            //取得流程信息
            FlowTypeService.GetFlowTypeModel(intFlowId, ref strFlowName, ref strFlowDesc);

            //取得各个步骤信息
            TotalItems = FlowTypeService.GetFlowProcessCount(intFlowId);
            // The inner join keeps only steps that have a FLOW_PROCESS_ITEM row with the same flow
            // and step id; F1E2 is a second copy of PRCS_ID under its own alias.
            dtbFlowProcess = Funs.DB.ToDataTable("SELECT F.PRCS_ID AS F1E2,F.PRCS_ID,PRCS_NAME,PRCS_FROM,PRCS_TO,PRCS_FROM_SET,PRCS_ROLE,PRCS_ROLE_PRIV_OTHER," +
                      "PRCS_ITEM,OP_FLAG,PRCS_ITEM_AUTO,PRCS_UP_AUTO,PRCS_ITEM_PERCENT FROM FLOW_PROCESS F,FLOW_PROCESS_ITEM I " +
                      "WHERE F.FLOW_ID = @0 AND F.PRCS_ID = I.PRCS_ID AND F.FLOW_ID = I.FLOW_ID ORDER BY F.PRCS_ID", intFlowId);

            if (dtbFlowProcess.Rows.Count <= 0)
            {
                // The message is a whole table row spanning four columns, so the page can write it
                // where the data rows would go.
                strMessage = "<tr bgcolor='#ffffcc'><td colspan='4'>" + _stringLocalizer["没有找到符合条件的记录"] + "</td></tr>";
            }
        }

        /// <summary>
        /// Pads prcsTo with a dot on each side and replaces each .id. occurrence with that step's
        /// name when the id was matched and exists in FLOW_PROCESS. It then replaces each @ plus
        /// digits with the co-signer label and strips the padding. Finally it localizes the whole
        /// text when a resource exists for it.
        /// </summary>
        public string FomatPrcsTo(string prcsTo)
        {
            string strResult = "";
            DataSet dst = new DataSet();
            strResult = "." + prcsTo + ".";
            dst = Funs.DB.GetDataSet("SELECT PRCS_ID,PRCS_NAME FROM FLOW_PROCESS WHERE FLOW_ID='" + intFlowId + "'");
            //步骤ID
            Regex regex = new Regex(@"(?<!\.)[0-9]+");
            MatchCollection ms = regex.Matches(strResult);
            if (ms != null)
                foreach (Match m in ms)
                    if (dst.Tables["Table"].Select("PRCS_ID='" + m.Value + "'").Length > 0)
                        strResult = strResult.Replace("." + m.Value + ".", dst.Tables["Table"].Select(@"PRCS_ID='" + m.Value + "'")[0]["PRCS_NAME"].ToString());
            //会签经办人
            regex = new Regex(@"@[0-9]+");
            // For example, ".@12." becomes "." + label + "."; the number after @ is dropped.
            strResult = regex.Replace(strResult, m => _stringLocalizer["会签经办人"].Value);
            //去掉前后两个点
            strResult = strResult.Substring(1, strResult.Length - 2);
            // Text that has a resource entry is shown localized; otherwise the text as built is
            // returned.
            strResult = _stringLocalizer[strResult].ResourceNotFound ? strResult : _stringLocalizer[strResult];
            return strResult;
        }

        public string GetFlowName(int flowId)
        {
            // Takes the FLOW_NAME stored on the flow's FLOW_PROCESS_ITEM rows, not the one in the
            // flow type.
            return Funs.DB.ExecuteScalar(@"SELECT FLOW_NAME FROM FLOW_PROCESS_ITEM WHERE FLOW_ID=@0", flowId).ToString();
        }

        /// <summary>
        /// The strPrcsDept argument is replaced, so the list is always code 0 followed by the
        /// comma-separated codes in strPrcsUser, and the non-empty check always passes. For
        /// example, "001,002" gives the codes 0, 001 and 002. The names of users whose department
        /// DEPT_NO is 001 or 002 are then joined by commas, with the leading comma cut off.
        /// </summary>
        public string GetPrcsUserPrcsDept(string strPrcsUser, string strPrcsDept)
        {
            DataSet dst;
            string strDept = "";

            strPrcsDept = "0," + strPrcsUser;
            dst = Funs.DB.GetDataSet("SELECT USER_NAME,DEPT_NO FROM HR_USER,SYS_DEPT WHERE SYS_DEPT.DEPT_ID=HR_USER.DEPT_ID");
            if (strPrcsDept != "")
            {
                string[] arr = strPrcsDept.Split(',');
                createStr(ref strDept, arr, dst);
            }
            return strDept.Substring(1);
        }

        /// <summary>
        /// 各编号对应的人员姓名（编号与 DEPT_NO 相同的行），每个前面加逗号接在 strResult 后
        /// </summary>
        private static void createStr(ref string strResult, string[] arrId, DataSet dst)
        {
            foreach (string strId in arrId)
            {
                // Quotes in the code are doubled so the DataTable filter reads it as a literal;
                // each row with that DEPT_NO adds one name.
                foreach (DataRow row in dst.Tables[0].Select("DEPT_NO='" + strId.Replace("'", "''") + "'"))
                {
                    strResult += "," + row["USER_NAME"];
                }
            }
        }

        //根据部门和部门流水号取得部门名称
        public void PrentDeptName(int deptId, ref string deptName, DataTable dtbDepartment)
        {
            // Each call puts the department's name and a slash in front of deptName and then
            // recurses to the parent. Starting with "" at department 5, whose parent is 2 with no
            // parent, gives "N5/" and then "N2/N5/". Rows.Find needs dtbDepartment to have a
            // primary key on DEPT_ID.
            string strParent = (string)Funs.DB.ExecuteScalar("SELECT DEPT_PARENT FROM SYS_DEPT WHERE DEPT_ID = @0",deptId);
            if (strParent == "" || strParent == null)
                deptName = dtbDepartment.Rows.Find(deptId)["DEPT_NAME"] + "/" + deptName;
            else
            {
                deptName = dtbDepartment.Rows.Find(deptId)["DEPT_NAME"] + "/" + deptName;
                PrentDeptName(Convert.ToInt32(strParent), ref deptName, dtbDepartment);
            }
        }
    }
}
