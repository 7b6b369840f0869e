/*
 * Shows the user's recently handled runs, optionally limited to the flow ids passed in id. It also
 * offers per-row helpers: the label of the current step, whether the user can recall the run, and
 * a delete link for the run's creator.
 */
using ZalvaDex.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Brasator.FlowCore;

namespace ZalvaDex.Pages.mobile.web.flow.list;

[Authorize]
public class recentModel : PageModel
{
    private readonly IStringLocalizer<recentModel> _stringLocalizer;

    public recentModel(IStringLocalizer<recentModel> stringLocalizer)

    {
        _stringLocalizer = stringLocalizer;
    }

    public long TotalItems;

    public DataTable dtbFlowRun;

    public string strMenu;

    public string strPrintIcons;

    public string strMessage;

    [BindProperty(Name = "id", SupportsGet = true)]
    public string strId { get; set; }

    private string _userId;

    [BindProperty] public List<SelectListItem> listIdOptions { get; set; }

    private List<SelectListItem> _idOptions;

    /// <summary>
    /// 最近经办过的工作（id 为流程编号的逗号列表，空为全部流程）
    /// </summary>
    public void OnGet()
    {
        _userId = User.Identity.Name;
        // strId is passed on unchanged as the comma list, and a null id is first turned into an
        // empty string.
        dtbFlowRun = WorkflowCore.Recent(_userId, strId ?? "");
        TotalItems = dtbFlowRun.Rows.Count;
        if (TotalItems == 0)
            strMessage = "暂无最近的工作";
    }

    public string DisplayNowPrcsName(long runId)
    {
        int prcsId = 0;
        string prcsName = "";
        FlowRunDao.DisplayNowPrcsName(runId, ref prcsId, ref prcsName);
        // A prcsId of 0 shows the name alone; otherwise the step number is put in front, so 3 and
        // "Approve" give "3. Approve".
        return prcsId == 0 ? prcsName : prcsId + ". " + prcsName;
    }

    /// <summary>
    /// 该用户可以收回的工作为 true
    /// </summary>
    public bool DisplayCallback(long runId)
    {
        return FlowRunDao.DisplayCallback(runId, _userId ?? User.Identity.Name);
    }

    /// <summary>
    /// 删除链接：只给创建人，且只在工作还在办理中时
    /// </summary>
    public string DisplayDeleteWork(long runId, string beginUser, int status)
    {
        // 创建人可删除还在办理中（status 1）的工作
        return beginUser == User.Identity.Name && status == 1 ? "<a class=\"delete\" href=\"" + Request.PathBase + "/mobile/web/flow/list/delete?run_id=" + runId + "\">删除</a>" : "";
    }
}
