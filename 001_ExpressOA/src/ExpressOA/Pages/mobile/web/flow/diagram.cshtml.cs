/*
 * Shows a read-only step diagram of one workflow run on the mobile web. OnGet first asks
 * WorkflowCore.IsView whether the signed-in user may see the run. If not, it sets strMessage and
 * returns, and strRunName and strDiagram stay null. Otherwise it reads the run name and builds the
 * diagram HTML in FlowDiagramView. FlowDiagramView writes one list entry per distinct step id and
 * gets each entry's markup from the desktop flow list getModel.
 */
#pragma warning disable CA1806

using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Common;
using ExpressOA.Module;
using Brasator.FlowCore;

namespace ExpressOA.Pages.mobile.web.flow;

[Authorize]
public class diagramModel : PageModel
{
    private readonly IStringLocalizer<diagramModel> _stringLocalizer;
    public diagramModel(IStringLocalizer<diagramModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "id", SupportsGet = true)]
    public long longRunId { get; set; }

    long longUserId;
    public string strRunName;

    public string strDiagram;

    public string strMenu;
    public string strMessage;

    /// <summary>
    /// 页面加载
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnGet()
    {
        if (!WorkflowCore.IsView(longRunId, User.Identity.Name))
        {
            strMessage = "工作不存在或无权查看";
            return;
        }
        // The run name is read from the first row of the run info, and this happens only after the
        // view check has passed.
        strRunName = Convert.ToString(FlowRunDao.SelectInfoByRunId(longRunId).Rows[0]["run_name"]);
        strDiagram = FlowDiagramView(longRunId);
    }

    /// <summary>
    /// 获取流程图
    /// </summary>
    /// <param name="runId"></param>
    /// <returns></returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private string FlowDiagramView(long runId)
    {
        // 经过的各步骤及其经办情况（与办理页面的流程图相同）
        DataTable dtbRunPrcs = WorkflowCore.GetAllRunPrcs(runId);
        DataTable dtbForms = WorkflowCore.Forms(runId);
        System.Text.StringBuilder sb = new System.Text.StringBuilder("<ol id=\"flow-diagram\">");
        // Distinct keeps the order in which step ids first appear, so rows with prcs_id 1, 2, 2, 3
        // give one entry each for 1, 2 and 3. GetPrcsDetail receives the whole table along with
        // the id.
        foreach (int intPrcsId in dtbRunPrcs.Rows.Cast<DataRow>().Select(dr => Convert.ToInt32(dr["prcs_id"])).Distinct())
            sb.Append(GetPrcsDetail(dtbRunPrcs, intPrcsId, dtbForms, "yyyy-MM-dd HH:mm"));
        return sb.Append("</ol>").ToString();
    }

    /// <summary>
    /// 获取流程步骤详细
    /// </summary>
    /// <param name="dtbRunPrcs"></param>
    /// <param name="prcsId"></param>
    /// <param name="dtbForms"></param>
    /// <param name="longDateTimePattern"></param>
    /// <returns></returns>
    public string GetPrcsDetail(DataTable dtbRunPrcs, int prcsId, DataTable dtbForms, string longDateTimePattern)
    {
        // Hands the work to the desktop getModel, built with a null argument, so the mobile and
        // desktop diagrams share one step renderer.
        return new ExpressOA.Pages.flow.list.getModel(null).GetPrcsDetail(dtbRunPrcs, prcsId, dtbForms, longDateTimePattern);
    }

    /// <summary>
    /// 格式化TimeSpan
    /// </summary>
    /// <param name="span"></param>
    /// <returns></returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private string TimeSpanFormat(TimeSpan span)
    {
        return null;
    }
}
