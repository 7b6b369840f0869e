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

namespace ExpressOA.Pages.mobile.web.flow;

/// <summary>
/// Requests must come from a signed-in user. Shows the step diagram of the workflow run given by
/// "id".
/// </summary>
[Authorize]
public class diagramModel : PageModel
{
    private readonly IStringLocalizer<diagramModel> _stringLocalizer;
    public diagramModel(IStringLocalizer<diagramModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// Bound from "id" on GET. If it is absent, it is 0, so no run is selected.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public long longRunId { get; set; }

    long longUserId;
    public string strRunName;

    /// <summary>
    /// Holds the diagram markup built for the run and rendered by the page.
    /// </summary>
    public string strDiagram;

    public string strMenu;
    public string strMessage;

    /// <summary>
    /// 页面加载
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnGet()
    {
    }

    /// <summary>
    /// 获取流程图
    /// </summary>
    /// <param name="runId"></param>
    /// <returns></returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private string FlowDiagramView(long runId)
    {
        // Returns null here, so callers must cope with a missing diagram.
        return null;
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
        // Builds the detail for a single step, prcsId, out of the run's steps and forms. Times are
        // written with the given long date-time pattern.
        return null;
    }

    /// <summary>
    /// 格式化TimeSpan
    /// </summary>
    /// <param name="span"></param>
    /// <returns></returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private string TimeSpanFormat(TimeSpan span)
    {
        // Returns null here, so the result must not be used without a check.
        return null;
    }
}
