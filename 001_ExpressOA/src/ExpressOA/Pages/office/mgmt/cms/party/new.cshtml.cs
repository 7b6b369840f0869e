/*
 * Creates a new party CMS post from the form. OnPost inserts the post through Sp_Insert_CMS_Post,
 * and when a positive new id comes back it sends a workflow notification whose links point to the
 * read page. It then renames files uploaded before the save (identified by hdnAttachUniqueId) to
 * the post id, handles one optional attached file, and leaves a message for the view through
 * isPost and strMessage. OnGet does nothing, so the form starts from the property defaults.
 */
using Microsoft.Data.SqlClient;
using ExpressBase.Common;
using ExpressOA.Base;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Web;

namespace ExpressOA.Pages.office.mgmt.cms.party
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public partial class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;
        public long intMaxFileSize = 0;
        public string strAttachMaxSize;
        public bool isPost = false;
        public string strMessage = "";
        /// <summary>
        /// Read only when no file is posted; if it is non-empty it becomes strMessage.
        /// </summary>
        public string strStorageError;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string ToId { get; set; } = "";
        [BindProperty]
        public string ToUser { get; set; } = "";
        [BindProperty]
        public string strPostTitle { get; set; } = "";
        [BindProperty]
        public string strPostContent { get; set; } = "";
        [BindProperty]
        public bool isPublished { get; set; } = true;
        [BindProperty]
        public bool isAllowComment { get; set; } = true;
        [BindProperty]
        public string strTempGuid { get; set; } = "";
        public void OnGet()
        {
        }

        public void OnPost()
        {
            try
            {
                // Temporary id under which attachments were uploaded before the post existed; it
                // is re-keyed to the real post id below.
                string strUniqueId = Request.Form["hdnAttachUniqueId"];
                SqlParameter[] sqlParameters = new SqlParameter[15];
                int intPostId;

                string[] spParams = "CmsPostId,TemplateTo,CmsPostTitle,CmsPostContent,CmsPostContentRichtxt,CmsPostState,CommentMode,ModifiedBy,SupUnitId,CompanyId,DepartmentId,IsAnonymous,ModifiedDate,FormId,CmsPostCategoryId".Split(",");

                string strUserId = ExpressOAUserInfo.UserId;
                string strCompanyId = ExpressOAUserInfo.CompanyId;
                string strDepartmentId = ExpressOAUserInfo.DepartmentId;

                string strPostId = "";
                // Starts from GetMaxId and is replaced by the id the insert returns, but only when
                // that id is positive. If the insert fails, the rename and upload steps still use
                // the GetMaxId value.
                long intPost = CommonClass.GetMaxId();

                int intEntityId = AppConstant.FormIdCmsPost;

                string strEntityCode = AppConstant.Get_Description(AppConstant.LetterHeaderBasicInfo, AppConstant.fm_cms_post, "");

                string strFlowId = CommonClass.GetWorkflowIdByCode(intEntityId, strCompanyId);

                string strFormName = AppConstant.Get_Description(AppConstant.LetterHeaderCMS, AppConstant.fm_cms_post_category, "");

                // Supplies the sup-unit id for the insert, and the sender id and name for the
                // notification.
                var (strSupUnitId, strFromUserId, strFromUserName) = CommonClass.GetUserBaseDataByAction(AppConstant.FORM_ACTIVITY_CREATE);

                // CmsPostId is passed as empty, and strPostContent fills both the plain and the
                // rich-text slots. Only the first 12 values are strings; the last three parameters
                // are added with typed values.
                string[] strValues = { strPostId, ToId, strPostTitle, strPostContent, strPostContent, (isPublished ? "Y" : "N"), (isAllowComment ? "Y" : "N"),
                    strUserId, strSupUnitId, strCompanyId, strDepartmentId, AppConstant.No };
                for (int i = 0; i < 12; i++)
                    sqlParameters[i] = new SqlParameter(spParams[i], strValues[i] ?? "");

                // ModifiedDate is passed as a DateTime here, FormId as the CMS post form id, and
                // the category id as 0.
                sqlParameters[12] = new SqlParameter(spParams[12], DateTime.Now);
                sqlParameters[13] = new SqlParameter(spParams[13], AppConstant.FormIdCmsPost);
                sqlParameters[14] = new SqlParameter(spParams[14], 0);

                // A positive return is taken as the new post id; anything else skips the
                // notification.
                intPostId = CommonClass.ExecuteStoreProcedure("Sp_Insert_CMS_Post", sqlParameters, true);

                if (intPostId > 0)
                {
                    intPost = intPostId;

                    // Names are HTML-encoded before they go into the message and mail text. The
                    // read link's csrf value joins user id, department id and post id, so user 7,
                    // department 12 and post 42 give "71242".
                    strMessage = CommonClass.PostMessage(RefId: intPost, RefCode: strEntityCode, FlowId: strFlowId,
                        From: strFromUserId, FromName: HttpUtility.HtmlEncode(strFromUserName), ToId: ToId, ToName: HttpUtility.HtmlEncode(ToUser), Comment: strPostContent,
                        action: AppConstant.FORM_ACTIVITY_CREATE, ActionType: AppConstant.FORM_ACTIVITY_CREATE,
                        FormId: intEntityId, FormName: strFormName, Url: CommonClass.Get_Full_Path("/office/mgmt/cms/party/read?csrf=" + strUserId + strDepartmentId + intPost + "&id=" + intPost),
                        path: CommonClass.Get_Full_Path("dashboard/home"), status: AppConstant.StateToDo,
                        subject: HttpUtility.HtmlEncode(strFromUserName) + " " + _stringLocalizer["mes_announcement"],
                        body: CommonClass.Get_MailBody(intPost, strEntityCode, strFormName, AppConstant.FORM_ACTIVITY_CREATE,
                                                    _stringLocalizer["mail_defaultCreateMessage"] + ": " + HttpUtility.HtmlEncode(strFromUserName) + _stringLocalizer["mail_announceHeader"] + " " + strPostTitle,
                                                    CommonClass.Get_Full_Path("/office/mgmt/cms/party/read?csrf=" + strUserId + strDepartmentId + intPost + "&id=" + intPost)),
                        UniqueId: intPost.ToString(), action12: _stringLocalizer[AppConstant.FORM_ACTIVITY_CREATE]);
                }

                // Runs whether or not the insert succeeded.
                if (!string.IsNullOrEmpty(strUniqueId))
                    CommonClass.RenameUploadFile(strUniqueId, intPost.ToString());

                if (Request.Form.Files["filAttach"] is IFormFile file)
                {
                    // Unlike the edit page, this call passes no operation code. On failure, the
                    // sixth "||" field (index 5) of the returned message is shown.
                    if (CommonClass.UploadFile(intPost.ToString(), intEntityId, ref strMessage, file, strDepartmentId) < 0)
                    {
                        if (!string.IsNullOrEmpty(strMessage))
                            strMessage = strMessage.Split("||")[5];
                    }
                    else
                    {
                        // Cloud storage is written only after the local upload succeeds.
                        UploadCloudStorage(intPost);
                    }
                }
                else if (!string.IsNullOrEmpty(strStorageError))
                {
                    strMessage = strStorageError;
                }

                // The success text is set only when no earlier step left a message, including the
                // notification result from PostMessage.
                if (string.IsNullOrEmpty(strMessage))
                {
                    strMessage = _stringLocalizer["message_save_success"];
                }
            }
            catch (Exception ex)
            {
                strMessage = _stringLocalizer["message_save_failed"];
                CommonClass.OutError("0", "new.cshtml.cs Method - OnPost", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }
            // Set after the try/catch, so the view shows strMessage on both success and failure.
            isPost = true;
        }
    }
}
