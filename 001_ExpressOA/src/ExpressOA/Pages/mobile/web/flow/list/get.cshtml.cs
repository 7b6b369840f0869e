/*
 * Handles a single flow run on mobile, identified by the bound id. Both handlers pass this page, a
 * new desktop flow.list getModel and a callback that invokes the matching desktop handler to
 * MobileFlowPage.Run, so the desktop logic does the work. The public fields are what the view
 * renders. Afterwards the links in strButtons are rewritten to mobile paths, and the time spent is
 * recorded.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.mobile.web.flow.list;

[Authorize]
[ValidateAntiForgeryToken]
public class getModel : PageModel
{
    private readonly IStringLocalizer<getModel> _stringLocalizer;

    public getModel(IStringLocalizer<getModel> stringLocalizer)

    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "id", SupportsGet = true)]
    public long longRunId { get; set; }

    public DateTime runStartTime = DateTime.Now;

    public string strTitle = "";
    public string strJsVars = "";
    public string strSaveScript = "";
    public string strJSFiles = "";

    public string strFormScript = "";
    public string strFormCssHtml = "";

    public bool isHaveRichtext = false;
    public bool isMobileWebQrCode;
    public bool isWithESignature = false;
    public string esignHeight = "45px";
    public List<string> ImageControlList = new();
    public Dictionary<string, string> AttachmentControlList = new();

    public string strTop = "";
    public string strFormHtmlSource = "";
    public string strWorkflowCondition = "";

    public string strGoToDiagram = "";

    public string strESign = "";
    public string strRunName = "";
    /// <summary>
    /// This default is overwritten with the measured time at the end of OnGetAsync and is shown
    /// only if that step is never reached.
    /// </summary>
    public string strRunTime = "1.2ms";
    public string strPrcsName;

    public string strOp;

    public long intMaxFileSize;

    public string strAttachMaxSize;

    private long _flowId;

    private string _userId = "";
    public string strErrorMessage;

    public bool isFiles = false;
    public string strFiles = "";
    public bool isFilesUpload;
    public bool isFileUploadEnable;

    public bool isComment;

    [BindProperty] public string strCommentContent { get; set; }

    public string strComment;

    public string strMenu;

    public string strButtons;

    public void OnGetAsync()
    {
        // The start time is reset here, so the figure measures the handler's own work rather than
        // the time since the page was constructed.
        runStartTime = DateTime.Now;
        // 与桌面办理页面相同（表单、附件、会签意见、流程图），操作链接指向手机端页面
        ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.getModel(null), page => page.OnGetAsync());
        // Only hrefs that begin with /flow/list/ change, so href="/flow/list/get?id=5" becomes
        // href="/mobile/web/flow/list/get?id=5". A null strButtons stays null.
        strButtons = strButtons?.Replace("href=\"/flow/list/", "href=\"/mobile/web/flow/list/");
        // The time is formatted to one decimal place, so 12.345 ms becomes "12.3ms".
        strRunTime = (DateTime.Now - runStartTime).TotalMilliseconds.ToString("0.0") + "ms";
    }

    /// <summary>
    /// 保存经办人填写的表单字段与会签意见，然后回到本页
    /// </summary>
    public IActionResult OnPost()
    {
        IActionResult result = null;
        ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.getModel(null), page => result = page.OnPost(null, null));
        // If the desktop handler re-renders its page (a PageResult), this page is re-rendered too.
        // Any other result, including null when none was set, becomes a redirect back to this
        // mobile page for the same run.
        return result is PageResult ? Page() : Redirect("/mobile/web/flow/list/get?id=" + longRunId);
    }

    private void AttachmentView(bool isOp, string publicAttachmentId, string attachPriv)
    {
    }

    private void CommentView(long runId, int prcsId, string userId)
    {
    }

    private void GetMyCurrentComment(long runId, int prcsId, string userId, ref string commentAttachmentId,
        ref string commentContent)
    {
    }
}
