using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Collections.Generic;
using System.Data;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;

using ZalvaDex.Base;
using static ZalvaDex.Base.cm_publicFun;
using static ZalvaDex.Base.cm_useroperate;
using static ZalvaDex.Base.data_operate;

namespace ZalvaDex.Pages.flow.monitor;

/// <summary>
/// Signed-in users only; the antiforgery check covers the POST that moves the run on to a later
/// step.
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public class fixup_forwardModel : PageModel
{
    #region "属性"
    private readonly IStringLocalizer<fixup_forwardModel>? _stringLocalizer;
    #endregion
    #region "本地变量"
    private long _runId;

    private string _prcsTo;

    private string _realPrcsTo;


    public int intPrcsTo;
    public int intUserFilter;
    public int intAutoType;
    public int intUserLock;
    public bool isTopDefault;

    public DataView dvwPassed;
    public string strCurrentPrcsId;
    public string strCurrentPrcsName;
    public string strCurrentUserName;
    public string strSelectFlowPrcs;
    public string strPrcsMessage;

    private List<SelectListItem> _flowPrcsList;

    private bool _firstGetDoIt;
    private string _toUserId;
    private string _hostUserId;

    private List<SelectListItem> _hostUserIdList;
    private string _prcsUserId;
    private string _prcsUserName;

    private bool _notification;

    private bool _workflowNoticeCreateUser;

    private bool _workflowNoticeAllUser;

    public string strRunName;
    public string strUserPrompt;
    public bool isUserVisible;
    public bool isNotificationVisible;
    public string strLitButton;
    public string strScript;

    private string _message;
    #endregion

    public fixup_forwardModel(IStringLocalizer<fixup_forwardModel>? stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region "接受参数"
    /// <summary>
    /// Both "run_id" and "prcs_to" bind on GET as well as POST, so the target step chosen in the
    /// link is known before any form is posted.
    /// </summary>
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId
    {
        get => _runId;
        set => _runId = value;
    }

    /// <summary>
    /// Kept as a string rather than a number, so an empty or non-numeric "prcs_to" binds as-is
    /// instead of failing model binding.
    /// </summary>
    [BindProperty(Name = "prcs_to", SupportsGet = true)]
    public string strPrcsTo
    {
        get => _prcsTo;
        set => _prcsTo = value;
    }

    /// <summary>
    /// Unlike strPrcsTo, this binds only from a posted form, never from the query string.
    /// </summary>
    [BindProperty]
    public string strRealPrcsTo
    {
        get => _realPrcsTo;
        set => _realPrcsTo = value;
    }

    [BindProperty]
    public List<SelectListItem> listFlowPrcs
    {
        get => _flowPrcsList;
        set => _flowPrcsList = value;
    }

    /// <summary>
    /// A posted bool that is missing from the form binds as false, so this flag is only true when
    /// the form sends it explicitly.
    /// </summary>
    [BindProperty]
    public bool isFirstGetDoIt
    {
        get => _firstGetDoIt;
        set => _firstGetDoIt = value;
    }

    [BindProperty]
    public string strToUserId
    {
        get => _toUserId;
        set => _toUserId = value;
    }

    [BindProperty]
    public string strHostUserId
    {
        get => _hostUserId;
        set => _hostUserId = value;
    }

    /// <summary>
    /// Posted lists such as this one and listFlowPrcs are rebuilt from form fields on POST; on GET
    /// they are null.
    /// </summary>
    [BindProperty]
    public List<SelectListItem> listHostUserId
    {
        get => _hostUserIdList;
        set => _hostUserIdList = value;
    }

    [BindProperty]
    public string strPrcsUserId
    {
        get => _prcsUserId;
        set => _prcsUserId = value;
    }

    [BindProperty]
    public string strPrcsUserName
    {
        get => _prcsUserName;
        set => _prcsUserName = value;
    }

    /// <summary>
    /// The three notice flags bind as false when their fields are absent from the post, because
    /// bool defaults to false.
    /// </summary>
    [BindProperty]
    public bool isNotification
    {
        get => _notification;
        set => _notification = value;
    }

    [BindProperty]
    public bool isWorkflowNoticeCreateUser
    {
        get => _workflowNoticeCreateUser;
        set => _workflowNoticeCreateUser = value;
    }

    [BindProperty]
    public bool isWorkflowNoticeAllUser
    {
        get => _workflowNoticeAllUser;
        set => _workflowNoticeAllUser = value;
    }
    #endregion

    public string strMessage
    {
        get => _message;
        set => _message = value;
    }

    public void OnGet()
    {
    }

    public void OnPost()
    {
    }
}
