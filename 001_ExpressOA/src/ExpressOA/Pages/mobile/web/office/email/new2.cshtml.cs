/*
 * Mobile compose page for replying to or forwarding an existing email. OnGet loads the source
 * email and refuses it unless the current user is a party to it. It then prefixes the title with
 * Re: or Fw: according to action, pre-fills the recipient only for replies and quotes the old
 * content, and issues a fresh temporary guid that the form posts back. OnPost builds a new
 * EmailData from the bound fields and sends it with that guid. OnGetDeleteFile removes one temp
 * file. ChildDepartment and GetUserNames write a department and user tree as JSON into sbDept.
 */
#pragma warning disable CA1806

using System;
using System.Data;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Common;
using Brasator.FlowCore.Office;
using System.Reflection;
using System.Web;

namespace ExpressOA.Pages.mobile.web.office.email;

[Authorize]
[ValidateAntiForgeryToken]
public class new2Model : PageModel
{
    private readonly IStringLocalizer<new2Model> _stringLocalizer;
    public new2Model(IStringLocalizer<new2Model> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "id", SupportsGet = true)]
    public long intEmailId { get; set; }

    [BindProperty(Name = "action", SupportsGet = true)]
    public string strAction { get; set; }

    /// <summary>
    /// Bound from the form on POST only, since SupportsGet is not set. OnGet fills it for replies
    /// so the form starts pre-filled.
    /// </summary>
    [BindProperty]
    public string ToId { get; set; } = null!;

    [BindProperty]
    public string ToName { get; set; } = null!;

    [BindProperty]
    public string strSubject { get; set; } = null!;

    [BindProperty]
    public string strEmailContent { get; set; } = null!;

    long longUserId;
    string strUserName, strToIds, strToNames, strCcIds, strAttachId, strAttachName;
public string strAttach;

    [BindProperty]
    public string strTempGuid { get; set; } = null!;

    public long intMaxFileSize;

    public string strAttachMaxSize;

    public string strMenu;

    StringBuilder sbDept;
    public string strDeptText;

    public bool isPost;
    public string strTitle, strMessage, strStorageError;

    /// <summary>
    /// 页面加载
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnGet()
    {
        strMenu = _stringLocalizer["邮件"];
        intMaxFileSize = ExpressOA.Base.Common.MaxRequestBodySize;
        strAttachMaxSize = SystemConfig.AttachMaxSize.ToString();
        // A new guid in N format (32 hex digits, no dashes) is made on every load. OnPost receives
        // it back through the bound strTempGuid and passes it to Send.
        strTempGuid = Guid.NewGuid().ToString("N");
        // A user id that cannot be converted falls back to the given default of 0.
        longUserId = ExpressOA.Base.Common.ConvertStrToLong(ExpressOA.Base.Common.getUserId(HttpContext), 0);
        EmailData emailData = new();
        emailData.Get(intEmailId);
        // An Id below 1 means no email loaded for intEmailId. Because of the short-circuit ||, the
        // party check runs only when an email was found, and either failure shows the same
        // message.
        if (emailData.Id < 1 || !new EmailService().IsParty(emailData.Id, longUserId))
        {
            strMessage = _stringLocalizer["邮件不存在"];
            return;
        }
        // 回复给原发件人，转发时由用户选择收件人
        strTitle = (strAction == "forward" ? "Fw: " : "Re: ") + emailData.Title;
        strSubject = strTitle;
        if (strAction != "forward")
        {
            // A reply goes back to the original sender, whose id is Uid, and the display name is
            // looked up from that id.
            ToId = emailData.Uid.ToString();
            ToName = SystemUser.GetTruename(ToId);
        }
        strEmailContent = "<blockquote>" + emailData.Content + "</blockquote>";
        strAttach = new MyHtml().DisplayFile(emailData.Attachment, "id", "/", "file");
    }

    /// <summary>
    /// 递归嵌套获取部门
    /// </summary>
    /// <param name="sbDept"></param>
    /// <param name="deptId"></param>
    private void ChildDepartment(ref StringBuilder sbDept, int deptId)
    {
        // Opens one JSON object for deptId but leaves it unclosed. The recursive caller below
        // appends "}]" or "},", so the outermost call's object is closed by whoever called it.
        this.sbDept.Append("{\"id\":" + deptId + ",");
        // The department name is escaped with JavaScriptStringEncode so it is valid inside a JSON
        // string.
        this.sbDept.Append("\"text\":\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(SqlHelper.GetValue("SELECT DEPT_NAME FROM OA_DEPARTMENT WHERE DEPT_ID=" + deptId))) + "\",");

        string strDeptUsers = this.GetUserNames(deptId);
        // A department with users becomes a closed node listing those users, and its
        // sub-departments are not visited. Only a department without users recurses into its
        // children.
        if (strDeptUsers != null)
        {
            this.sbDept.Append("\"state\":\"closed\",");
            this.sbDept.Append("\"children\":[" + strDeptUsers + "],");
            this.sbDept.Append("\"attributes\":\"user\"");
        }
        else
        {
            this.sbDept.Append("\"children\":[");
            // The row count is captured before the loop. Each sub-department is followed by "}]" if
            // it is the last one and by "}," otherwise.
            int ii = 0, intCount = Module.Module.UfDataTable("VIEW_DEPT_TREE", "SELECT * FROM VIEW_DEPT_TREE WHERE PARENT_ID=" + deptId + " ORDER BY DEPT_ID");
            foreach (DataRow dr in Module.Module.dtbSource.Rows)
            {
                this.ChildDepartment(ref sbDept, Convert.ToInt32(dr["DEPT_ID"]));

                ii++;
                if (ii == intCount)
                    this.sbDept.Append("}]");
                else
                    this.sbDept.Append("},");
            }
            // A department with no sub-departments closes its children array empty, giving
            // "children":[].
            if (ii == 0)
                this.sbDept.Append("]");
        }
    }

    /// <summary>
    /// 获取所有用户
    /// </summary>
    /// <returns></returns>
    string GetUserNames(int deptId)
    {
        // Stays null when the department has no users, which ChildDepartment uses to choose the
        // sub-department branch. Otherwise it holds comma-joined user objects without outer
        // brackets, so two users give {..},{..}.
        string strUserNames = null;

        int intCount = Module.Module.UfDataTable("OA_USER", "SELECT USER_ID,USER_NAME FROM OA_USER WHERE DEPT_ID=" + deptId + "");
        int ii = 0;

        if (intCount > 0)
        {
            foreach (DataRow dr in Module.Module.dtbSource.Rows)
            {
                ii++;

                if (ii == intCount)
                    strUserNames += "{\"id\":\"" + dr["USER_ID"] + "\",\"text\":\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(dr["USER_NAME"])) + "\"}";
                else
                    strUserNames += "{\"id\":\"" + dr["USER_ID"] + "\",\"text\":\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(dr["USER_NAME"])) + "\"},";
            }
        }

        return strUserNames;
    }

    public void OnPost()
    {
        isPost = true;
        strMenu = _stringLocalizer["邮件"];
        longUserId = ExpressOA.Base.Common.ConvertStrToLong(ExpressOA.Base.Common.getUserId(HttpContext), 0);
        // The subject is cut to 1000 characters and the content to 50000 through MyValue.Left. A
        // null ToId is sent as an empty string, and both time stamps take the current local time.
        EmailData emailData = new()
        {
            Uid = longUserId,
            ToId = ToId ?? "",
            Title = MyValue.Left(strSubject, 1000),
            Content = MyValue.Left(strEmailContent, 50000),
            CreateTime = DateTime.Now,
            UpdateTime = DateTime.Now
        };
        // Any result above 0 counts as sent and redirects to the sent list. Zero or less shows the
        // choose-recipient message, so every non-positive result is reported that way.
        if (new EmailService().Send(emailData, strTempGuid) > 0)
            Response.Redirect("/mobile/web/office/email/sent");
        else
            strMessage = _stringLocalizer["请选择收件人"];
    }

    /// <summary>
    /// 删除附件
    /// </summary>
    public ActionResult OnGetDeleteFile()
    {
        // attach 为上传的临时编号，data 为文件名
        string strFile = OfficeStorage.GetTempPath(MyIO.SafeFileName(Request.Query["attach"].ToString())) + "/" + MyIO.SafeFileName(Request.Query["data"].ToString());
        // An attach value that is empty after SafeFileName deletes nothing, and so does a missing
        // file. Any call that does not throw returns 200 OK.
        if (MyIO.SafeFileName(Request.Query["attach"].ToString()) != "" && System.IO.File.Exists(strFile))
            System.IO.File.Delete(strFile);
        return new OkResult();
    }
}
