/*
 * Lists the step records of one flow's runs that the signed-in user may see. OnGet reads the
 * flow's title, description, type and sort name, takes the user id from the identity name and
 * builds an extra filter. For flow types other than 1 and 2, a step matches on the user or on role
 * and department. For types 1 and 2, it matches on the user or on the clause from
 * FlowRun.GetRunFlowPrcsTo. The page's row helpers turn user ids into names, build department
 * paths and label co-signers.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using System.Data;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Base;
using ExpressOA.Code;

using ExpressOA.Data;
using Microsoft.EntityFrameworkCore;

namespace ExpressOA.Pages.flow.view
{
    [Authorize]
    public partial class listModel : PageModel
    {
        private readonly IStringLocalizer<listModel> _stringLocalizer;
        public listModel(IStringLocalizer<listModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from the id query value, not flow_id.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public int intFlowId { get; set; }

        private int OpUserId;
        public string strTitle, strFlowDesc, strTypeName;
        public int intFlowType;
        public DataTable dtbFlowProcess;
        public void OnGet()
        {
            //流程信息与当前用户
            ExpressOA.Model.FlowType typeModel = FlowTypeService.GetFlowTypeModel(intFlowId, ref strTitle, ref strFlowDesc);
            // When no flow model is found the type is 0, which takes the branch for types other
            // than 1 and 2 below.
            intFlowType = typeModel?.FLOW_TYPE ?? 0;
            strTypeName = typeModel?.SORT_NAME;
            // An identity name that is not an integer gives user id 0.
            OpUserId = int.TryParse(User.Identity?.Name, out int intUserId) ? intUserId : 0;
            string strAnd;
            strAnd = "";
            // The role test passes when prcs_role is empty or equals the user's user_priv; the
            // department test passes when prcs_dept is 0 or equals the user's dept_id.
            if (intFlowType != 1 && intFlowType != 2)
                //非固定流程--取出所有经办人中包含自己或者经办角色中包含自己角色或者经办部门中包含自己部门的记录或者授权范围譬如经办记录为EVERYONE的记录
                strAnd = " AND (prcs_user ='" + OpUserId + "' OR ((prcs_role='' OR prcs_role IN(SELECT user_priv FROM HR_USER WHERE user_id='" + OpUserId + "')) AND(prcs_dept = '0' OR prcs_dept = (SELECT dept_id FROM HR_USER WHERE user_id='" + OpUserId + "'))))";
            else
                //固定流程--取出所有经办人中包含自己和固定流程图中包含自己用户ID的记录或者授权范围譬如经办记录为EVERYONE的记录
                strAnd = " AND (prcs_user ='" + OpUserId + "' OR " + String.Format(FlowRun.GetRunFlowPrcsTo("prcs_user"), OpUserId) + ")";


            //取出表单的所有数据
            dtbFlowProcess = Funs.DB.GetDataTable(string.Format("SELECT PRCS_ITEM_NAME AS PrcsName,F.* " +
                "FROM FLOW_RUN_PRCS F,FLOW_RUN R,FLOW_PROCESS P WHERE F.RUN_ID = R.RUN_ID AND R.FLOW_ID = P.FLOW_ID AND R.FLOW_ID = {0} AND F.PRCS_ID = P.PRCS_ID {1} " +
                "ORDER BY RUN_ID,FP_ID,PRCS_ITEM", intFlowId, strAnd));
        }

        /// <summary>
        /// Builds "0," + users + "@" + depts, so users "3,7" and depts "2" give "0,3,7@2". Both
        /// parts on either side of the first @ are passed to createStr as id lists, and the names
        /// found are joined by commas.
        /// </summary>
        public string GetPrcsUserPrcsDept(string strPrcsUser, string strPrcsDept)
        {
            DataSet dst;
            string strDept = "";

            strPrcsDept = "0," + strPrcsUser + "@" + strPrcsDept;
            dst = Funs.DB.GetDataSet("SELECT USER_NAME,DEPT_NO FROM HR_USER,SYS_DEPT WHERE SYS_DEPT.DEPT_ID=HR_USER.DEPT_ID");
            if (strPrcsDept != "")
            {
                string[] arr = strPrcsDept.Split('@');
                createStr(ref strDept, arr[0], dst);
                createStr(ref strDept, arr[1], dst);
            }
            // Removes the leading separator that createStr adds before each name (none when no id names a user).
            return strDept.Length > 0 ? strDept.Substring(1) : strDept;
        }

        /// <summary>
        /// 逗号分隔的各用户编号（HR_USER.user_id，即 org_user.id）对应的人员姓名，每个前面加逗号接在 strResult 后；
        /// dst 只有姓名与部门代码（DEPT_NO，如 001），没有用户编号，故姓名按编号另取
        /// </summary>
        private static void createStr(ref string strResult, string strIds, DataSet dst)
        {
            // Each row that SystemUser.GetUsers returns for the comma-separated ids adds one name
            // with a leading comma.
            foreach (DataRow row in ExpressOA.Common.SystemUser.GetUsers(strIds).Rows)
            {
                strResult += "," + row["user_name"];
            }
        }

        //根据部门和部门流水号取得部门名称
        public void PrentDeptName(int deptId, ref string deptName, DataTable dtbDepartment)
        {
            // Same parent walk as in the designer list: each call puts the department name and a
            // slash in front of deptName, and Rows.Find needs a DEPT_ID primary key.
            string strParent = (string)Funs.DB.ExecuteScalar("SELECT DEPT_PARENT FROM SYS_DEPT WHERE DEPT_ID = @0",deptId);
            if (strParent == "" || strParent == null)
                deptName = dtbDepartment.Rows.Find(deptId)["DEPT_NAME"] + "/" + deptName;
            else
            {
                deptName = dtbDepartment.Rows.Find(deptId)["DEPT_NAME"] + "/" + deptName;
                PrentDeptName(Convert.ToInt32(strParent), ref deptName, dtbDepartment);
            }
        }

        //格式化显示会签经办人
        public string FormatPrcsTo(string prcsTo)
        {
            // For example, "@5" is padded to ".@5.", becomes "." + label + ".", and the final
            // Substring returns just the label.
            string strResult = "." + prcsTo + ".";
            //会签经办人
            Regex regex = new Regex(@"@[0-9]+");
            strResult = regex.Replace(strResult, m => _stringLocalizer["会签经办人"].Value);
            strResult = strResult.Substring(1, strResult.Length - 2);
            return strResult;
        }
    }
}
