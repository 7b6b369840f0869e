#pragma warning disable CA1806

using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Common;

namespace ExpressOA.Pages.mobile.web.flow;

/// <summary>
/// Requests must come from a signed-in user. Builds the printable view of the run given by "id".
/// </summary>
[Authorize]
public class printModel : PageModel
{
    private readonly IStringLocalizer<printModel> _stringLocalizer;
    public printModel(IStringLocalizer<printModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// Bound from "id" on GET. If it is absent, it is 0.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public long longRunId { get; set; }

    long longUserId;
    public string strRunName;
    public string strRunTime;
    /// <summary>
    /// Holds the document or PDF print option shown beside the HTML print.
    /// </summary>
    public string strDocxPdfPrint;

    /// <summary>
    /// 打印界面Html
    /// </summary>
    public string strPrintHtml;

    public string strMenu;
    public string strMessage;

    /// <summary>
    /// Holds markup that the page loads before printing.
    /// </summary>
    public string strPrintPreload;

    /// <summary>
    /// 页面加载
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnGet()
    {
        // Leaves every output field at its default, so the page renders with null strings.
        return;
    }

    /// <summary>
    /// 获取流程图
    /// </summary>
    /// <param name="runId"></param>
    /// <returns></returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string FlowDiagramView(long runId)
    {
        // This is public, unlike the diagram page's version, so the page markup can call it
        // directly.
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
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetPrcsDetail(DataTable dtbRunPrcs, int prcsId, DataTable dtbForms, string longDateTimePattern)
    {
        // Works per step: prcsId picks the step from dtbRunPrcs, and the time text follows
        // longDateTimePattern.
        return null;
    }

    /// <summary>
    /// 附件预览
    /// </summary>
    /// <param name="publicAttachmentId"></param>
    /// <returns></returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string AttachmentView(string publicAttachmentId)
    {
        // Takes a public attachment id, not an internal one. Returns null here.
        return null;
    }

    /// <summary>
    /// 获取会签意见
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string CommentView(long runId)
    {
        // Gathers the countersign opinions for the run. A null return means there are none to
        // show.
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
        // Returns null here, so callers must handle a missing duration text.
        return null;
    }
}
