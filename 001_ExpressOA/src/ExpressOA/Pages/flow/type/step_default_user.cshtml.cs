/*
 * Shows the default handlers of one step, looked up by process id alone. Flow id, title and
 * participant value are read from that step's row. All departments are loaded for display. The
 * step's users are listed, optionally narrowed to one department by the dept_id query value, and
 * their names are joined into one comma-separated string. Only GET is handled.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

[Authorize]
public class step_default_userModel : PageModel
{
    private readonly IStringLocalizer<step_default_userModel> _stringLocalizer;

    public step_default_userModel(IStringLocalizer<step_default_userModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "id", SupportsGet = true)]
    public int intProcessId { get; set; }

    int intFlowId;
    
    public DataTable dtbDept;
    
    public DataView dvwUser;
    
    public int intCurrentDeptId;
    
    public string strMessage { get; set; }
    
    public string strUserList;
    
    public string strTitle;
    
    private string strParticipant;

    public void OnGet()
    {
        // 选择缺省经办人：id 为步骤（process_id），列出各部门与该步骤的经办人（可按 ?dept_id 只列一个部门）
        DataTable dtbProcess = Brasator.FlowCore.FlowProcessDao.SelectById(intProcessId);
        if (dtbProcess.Rows.Count == 0)
        {
            strMessage = _stringLocalizer["workflow.step_user.step_not_exist"]; // 该步骤不存在或已删除
            return;
        }
        // Only id is bound here, so the flow id must come from the step row.
        intFlowId = Convert.ToInt32(dtbProcess.Rows[0]["flow_id"]);
        strTitle = dtbProcess.Rows[0]["prcs_name"].ToString();
        strParticipant = dtbProcess.Rows[0]["prcs_user"].ToString();
        dtbDept = Brasator.FlowCore.Data.DepartmentDao.SelectAll();
        // A missing or non-numeric dept_id gives 0, which means no filter. For example,
        // ?dept_id=abc gives 0, while ?dept_id=5 gives the filter "dept_id = 5".
        intCurrentDeptId = int.TryParse(Request.Query["dept_id"], out int intDeptId) ? intDeptId : 0;
        dvwUser = new DataView(Brasator.FlowCore.FlowProcessDao.ByUser(intProcessId));
        // Zero or negative ids skip the filter and list users of all departments.
        if (intCurrentDeptId > 0)
        {
            dvwUser.RowFilter = "dept_id = " + intCurrentDeptId;
        }
        // Names follow the filtered view. Rows named a and b give "a,b", and an empty view gives
        // an empty string.
        strUserList = string.Join(",", dvwUser.Cast<DataRowView>().Select(row => row["user_name"].ToString()));
    }
}
