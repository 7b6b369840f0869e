/*
 * Shows one email to the signed-in user on the mobile web. OnGet loads the email by id. If nothing
 * loads or the user is not a party to it, the page shows the same not-found message. Otherwise it
 * fills the subject, recipient and sender names, send time, content and attachment links, then
 * reads the receive record to decide whether forwarding is offered.
 */
#pragma warning disable CA1806

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Common;
using ExpressOA.Module;
using Brasator.FlowCore.Office;

namespace ExpressOA.Pages.mobile.web.office.email;

[Authorize]
public class readModel : PageModel
{
    private readonly IStringLocalizer<readModel> _stringLocalizer;
    public readModel(IStringLocalizer<readModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "id", SupportsGet = true)]
    public long intEmailId { get; set; }

    long longUserId;
    public string strSubject;

    public string strToName;

    public string strFromName;

    public string strSendTime;

    public string strEmailContent;

    public string strAttach;

    public string strMenu;
    public string strMessage;

    public bool isAllowForward;

    /// <summary>
    /// 页面加载
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnGet()
    {
        strMenu = _stringLocalizer["邮件"];
        longUserId = ExpressOA.Base.Common.ConvertStrToLong(ExpressOA.Base.Common.getUserId(HttpContext), 0);
        EmailData emailData = new();
        emailData.Get(intEmailId);
        if (emailData.Id < 1 || !new EmailService().IsParty(emailData.Id, longUserId))
        {
            strMessage = _stringLocalizer["邮件不存在"];
            return;
        }
        strSubject = emailData.Title;
        strToName = emailData.ToName;
        strFromName = SystemUser.GetTruename(emailData.Uid.ToString());
        // The send time is shown to the minute.
        strSendTime = emailData.SendTime.ToString("yyyy-MM-dd HH:mm");
        strEmailContent = emailData.Content;
        strAttach = new MyHtml().DisplayFile(emailData.Attachment, "id", "/", "file");
        EmailReceiveData emailReceiveData = new();
        emailReceiveData.GetByEmailId(emailData.Id);
        // Forwarding is offered only when a receive record exists for this email (Id above 0) and
        // its IsAllowForward is exactly 1. Any other value, or no record, hides it.
        isAllowForward = emailReceiveData.Id > 0 && emailReceiveData.IsAllowForward == 1;
    }
}
