/*
 * Lets a signed-in user start a new run of a workflow chosen by id. OnGet loads the flow row and
 * checks that the user may create it. When either check fails it only sets strMessage and leaves
 * isFlowNew false. Otherwise it fills the name, description, naming rule and step table the page
 * shows. OnPost calls OnGet again, builds the run name, starts and confirms the run, and redirects
 * to the handling page with the new run id. The formatting helpers read the step table OnGet
 * loaded.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Brasator.FlowCore;
using ExpressOA.Base;
using ExpressOA.Code;

namespace ZalvaDex.Pages.mobile.web.flow.create;

/// <summary>
/// Posting a new run needs a valid antiforgery token and a signed-in user.
/// </summary>
[ValidateAntiForgeryToken]
[Authorize]
public class newModel : PageModel
{
    private readonly IStringLocalizer<newModel> _stringLocalizer;

    public newModel(IStringLocalizer<newModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }


    /// <summary>
    /// Bound from "id" on GET too. A missing or non-numeric value leaves 0.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public int intFlowId { get; set; }

    /// <summary>
    /// Bound from "team_id" as a long, even though the name starts with "int". When absent it stays
    /// 0.
    /// </summary>
    [BindProperty(Name = "team_id", SupportsGet = true)]
    public long intTeamId { get; set; }

    /// <summary>
    /// The left, middle and right parts of the run name are bound only from the posted form.
    /// </summary>
    [BindProperty] public string strRunNameLeft { get; set; }

    [BindProperty] public string strRunName { get; set; }

    [BindProperty] public string strRunNameRight { get; set; }

    /// <summary>
    /// Set only after the flow row exists and the user passed the permission check; OnPost refuses
    /// to start a run while it is false.
    /// </summary>
    public bool isFlowNew;

    public bool isFlowDiagram;

    private int _intFormId;

    /// <summary>
    /// Null until OnGet passes its checks; FormatPrcsTo then falls back to printing the raw step
    /// ids.
    /// </summary>
    public DataTable dtbFlowProcess;

    private long _longRunId;

    public string strFlowName;

    private string _strUserId;

    private string _strUserName;

    private string _strDeptId;

    /// <summary>
    /// Starts at 0 unless a handler sets it.
    /// </summary>
    public int intAutoEdit = 0;

    public string strLitLeft;
    public string strLitRight;
    public bool isReadOnly;
    public string strMenu;
    public string strNav;
    public string strFlowDesc;

    public string strTeamName;

    public string strMessage;

    /// <summary>
    /// 新建工作：流程的名称、说明与步骤；工作名称按流程的自动编号模板（不可修改时只读）
    /// </summary>
    public void OnGet()
    {
        _strUserId = User.Identity.Name;
        strNav = "<a href=\"/mobile/web/flow/create/index\">新建工作</a>";
        DataRow drFlow = FlowTypeFactory.GetFlowTypeRow(intFlowId);
        if (drFlow == null || !FlowTypeDao.IsNewPopedom(intFlowId, _strUserId))
        {
            strMessage = drFlow == null ? "流程不存在" : "没有新建该流程的权限";
            return;
        }
        isFlowNew = true;
        strFlowName = Convert.ToString(drFlow["flow_name"]);
        strFlowDesc = Convert.ToString(drFlow["flow_desc"]);
        int.TryParse(Convert.ToString(drFlow["auto_edit"]), out intAutoEdit);
        // An auto_edit value that does not parse leaves intAutoEdit at 0. Example: a non-empty
        // auto_name with auto_edit "0" or unparsable gives read-only, while auto_edit "1" or an
        // empty auto_name keeps the name editable.
        isReadOnly = Convert.ToString(drFlow["auto_name"]) != "" && intAutoEdit == 0;
        strLitLeft = "";
        strLitRight = "";
        dtbFlowProcess = FlowProcessDao.SelectByFlowId(intFlowId);
        isFlowDiagram = dtbFlowProcess.Rows.Count > 0;
    }


    /// <summary>
    /// 开始工作：该用户成为第一步的主办人，然后打开手机端办理页面
    /// </summary>
    public IActionResult OnPost()
    {
        // Rerunning OnGet repeats the permission check and recomputes isReadOnly for the post
        // itself, so neither comes from the form.
        OnGet();
        if (!isFlowNew)
            return Page();
        // Null parts count as empty and only the joined ends are trimmed: " A-", "x " and null
        // give "A-x". A read-only name passes an empty string.
        string strName = isReadOnly ? "" : ((strRunNameLeft ?? "") + (strRunName ?? "") + (strRunNameRight ?? "")).Trim();
        WorkflowCore.StartWork(strName, intFlowId, null, _strUserId, new HostConfig(HttpContext).IpAddress, ref _longRunId);
        // Needs the run id that StartWork just wrote through ref.
        WorkflowCore.ConfirmStartWork(_longRunId, 0, _strUserId);
        return Redirect("/mobile/web/flow/list/get?id=" + _longRunId);
    }

    /// <summary>
    /// 下一步骤的编号与名称（空为结束）
    /// </summary>
    public string FormatPrcsTo(string prcsTo)
    {
        if (string.IsNullOrWhiteSpace(prcsTo) || prcsTo.Trim() == "0")
            return "结束";
        // Each trimmed, non-empty id is looked up by prcs_id; a non-numeric id filters on -1, and
        // an unmatched id prints as itself, or as the end label for "0". Example: "2, 0,x" with
        // step 2 named "Review" gives "2. Review,结束,x".
        return string.Join(",", prcsTo.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(id =>
            dtbFlowProcess?.Select("prcs_id = " + (int.TryParse(id, out int n) ? n : -1)).Select(dr => id + ". " + dr["prcs_name"]).FirstOrDefault() ?? (id == "0" ? "结束" : id)));
    }

    public string FormatPrcs(string strConditionInOut)
    {
        // Encoding comes before the newline swap, so the inserted <br /> tags are the only markup
        // left; null gives an empty string.
        return System.Net.WebUtility.HtmlEncode(strConditionInOut ?? "").Replace("\n", "<br />");
    }

    /// <summary>
    /// 步骤的经办人与经办部门的名称（部门 0 为全体）
    /// </summary>
    public string GetPrcsUserPrcsDept(string strPrcsUser, string strPrcsDept)
    {
        string strCulture = System.Globalization.CultureInfo.CurrentUICulture.Name;
        // A "0" anywhere in the list, such as "3,0", shows the all-departments label instead of
        // looking up names.
        string strDept = (strPrcsDept ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains("0") ? "全体部门"
            : StringHelper.GetDeptNames(strPrcsDept, strCulture);
        return string.Join(" ", new[] { StringHelper.GetUserNames(strPrcsUser, strCulture), strDept }.Where(text => text != ""));
    }

    /// <summary>
    /// 在部门名称前加上各上级部门的名称（dtbDepartment 含 dept_id、dept_parent、dept_name）
    /// </summary>
    public void PrentDeptName(int deptId, ref string deptName, DataTable dtbDepartment)
    {
        DataRow[] arrRow = dtbDepartment.Select("dept_id = " + deptId);
        // Each pass moves to the current row's parent and prepends its name, ending when a parent
        // row is missing or after 20 passes; the starting department's own name is not added.
        // Example: "Sales" for dept 5, whose parent 2 "East" has no parent row, becomes
        // "East/Sales".
        for (int i = 0; arrRow.Length > 0 && i < 20; i++)
        {
            arrRow = dtbDepartment.Select("dept_id = " + Convert.ToInt32(arrRow[0]["dept_parent"]));
            if (arrRow.Length > 0)
                deptName = arrRow[0]["dept_name"] + "/" + deptName;
        }
    }
}
