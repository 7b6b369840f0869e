/*
 * Builds a printable, read-only view of a workflow run for the mobile web. OnGet checks view
 * rights with WorkflowCore.IsView and then reads the run's name and creation time. It then joins,
 * in order, each form filled with the run's data, the step diagram, the public attachment links
 * and the countersign comments into strPrintHtml. The diagram reuses the desktop getModel step
 * renderer. AttachmentView registers the attachment id and each file guid with
 * WorkflowFileAccessId for the current user as it writes the download links.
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
using Brasator.FlowCore;
using ExpressOA.Code;
using System.Text.Encodings.Web;

namespace ExpressOA.Pages.mobile.web.flow;

[Authorize]
public class printModel : PageModel
{
    private readonly IStringLocalizer<printModel> _stringLocalizer;
    public printModel(IStringLocalizer<printModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "id", SupportsGet = true)]
    public long longRunId { get; set; }

    long longUserId;
    public string strRunName;
    public string strRunTime;
    public string strDocxPdfPrint;

    /// <summary>
    /// 打印界面Html
    /// </summary>
    public string strPrintHtml;

    public string strMenu;
    public string strMessage;

    public string strPrintPreload;

    /// <summary>
    /// 页面加载
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnGet()
    {
        // 只读的表单（填有数据）、流程图、公共附件与会签意见
        if (!WorkflowCore.IsView(longRunId, User.Identity.Name))
        {
            strMessage = "工作不存在或无权查看";
            return;
        }
        DataRow drRun = FlowRunDao.SelectInfoByRunId(longRunId).Rows[0];
        strRunName = Convert.ToString(drRun["run_name"]);
        // The creation time is shown to the minute, using the same pattern the diagram uses for
        // step times.
        strRunTime = Convert.ToDateTime(drRun["create_time"]).ToString("yyyy-MM-dd HH:mm");
        DataTable dtbForms = WorkflowCore.Forms(longRunId);
        System.Collections.Hashtable hsbRunData = null;
        DataTable dtbRunData = null;
        // Both outputs are filled through ref. The Hashtable is what FlowFormItems.Fill reads each
        // form's field values from.
        FlowRunDataDao.SelectDataByRunId(longRunId, ref hsbRunData, ref dtbRunData);
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach (DataRow drForm in dtbForms.Rows)
            sb.Append("<style>" + drForm["form_css_html"] + "</style><div class=\"form\">" + FlowFormItems.Fill(Convert.ToString(drForm["form_model"]), hsbRunData, new List<string>(), new List<string>()) + "</div>");
        // The order of the appends fixes the printed layout: forms, then diagram, then
        // attachments, then comments. The attachments are found through the run row's
        // attachment_id column.
        strPrintHtml = sb.Append(FlowDiagramView(longRunId)).Append(AttachmentView(Convert.ToString(drRun["attachment_id"]))).Append(CommentView(longRunId)).ToString();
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
        DataTable dtbRunPrcs = WorkflowCore.GetAllRunPrcs(runId);
        DataTable dtbForms = WorkflowCore.Forms(runId);
        System.Text.StringBuilder sb = new System.Text.StringBuilder("<ol id=\"flow-diagram\">");
        // Distinct gives one entry per step id, in the order that id first appears among the run's
        // step rows.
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
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetPrcsDetail(DataTable dtbRunPrcs, int prcsId, DataTable dtbForms, string longDateTimePattern)
    {
        // Uses the same desktop getModel renderer as the mobile diagram page, so both show
        // identical step details.
        return new ExpressOA.Pages.flow.list.getModel(null).GetPrcsDetail(dtbRunPrcs, prcsId, dtbForms, longDateTimePattern);
    }

    /// <summary>
    /// 附件预览
    /// </summary>
    /// <param name="publicAttachmentId"></param>
    /// <returns></returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string AttachmentView(string publicAttachmentId)
    {
        // Takes a public attachment id, not an internal one. 每个文件一个下载链接
        WorkflowFileAccessId.Add(User.Identity.Name, publicAttachmentId);
        System.Text.StringBuilder sb = new System.Text.StringBuilder("<div id=\"files\">");
        foreach (DataRow dr in FlowFilesDao.SelectByAttachmentId(publicAttachmentId).Rows)
        {
            WorkflowFileAccessId.Add(User.Identity.Name, Convert.ToString(dr["file_guid"]));
            // The displayed file name is HTML-encoded, and each link points at the flow file
            // download endpoint with the file's guid as its guid parameter.
            sb.Append("<div class=\"attachment\"><a href=\"/webapi/v2/flowfile/download?guid=" + dr["file_guid"] + "\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["name"])) + "</a></div>");
        }
        // If the attachment has no files, the result is just the empty files div.
        return sb.Append("</div>").ToString();
    }

    /// <summary>
    /// 获取会签意见
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string CommentView(long runId)
    {
        // Gathers the countersign opinions for the run.
        System.Text.StringBuilder sb = new System.Text.StringBuilder("<div id=\"comments\">");
        // Each comment row becomes one line of the form user (step): text, with all three values
        // HTML-encoded. With no rows, an empty comments div is returned.
        foreach (DataRow dr in WorkflowCore.GetAllRunComment(runId).Rows)
            sb.Append("<div class=\"comment\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["user_name"])) + " (" + HtmlEncoder.Default.Encode(Convert.ToString(dr["prcs_name"])) + "): "
                + HtmlEncoder.Default.Encode(Convert.ToString(dr["comment_content"])) + "</div>");
        return sb.Append("</div>").ToString();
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
