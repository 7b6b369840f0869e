/*
 * Loads an existing learning CMS post into the edit form and writes changes back through stored
 * procedures. OnGet makes a fresh GUID per page load and seeds two session entries keyed by it:
 * "CMS_Attach"+guid holds the current attachment list and "CMS_AttachOld"+guid holds the list as
 * loaded. The GUID is sent back to the page in strTempGuid so the POST and the AJAX handlers find
 * the same entries. OnPost saves the fields, optionally uploads one file, and leaves a status
 * message for the view when isPost is set. OnGetDeleteFile edits the session list as attachments
 * are removed, and OnGetHomePicture runs its database steps inside one transaction.
 */
using ExpressBase.Common;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Pages.office.mgmt.cms.learning
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public partial class editModel : PageModel
    {
        /// <summary>
        /// Resolves the message keys used for the success and failure texts in OnPost.
        /// </summary>
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        /// <summary>
        /// Attachment list text taken from Popular_CmsAttach in OnGet; it stays empty when the post
        /// has no attachments.
        /// </summary>
        public string strAttach;
        /// <summary>
        /// Set from AppConstant.MAX_ATTACH_SIZE only in OnGet, so it is 0 when the page is rendered
        /// after a POST.
        /// </summary>
        public long intMaxFileSize = 0;
        public string strAttachMaxSize;
        /// <summary>
        /// Set to true at the end of OnPost whether the save worked or not, so the view knows to
        /// show strMessage.
        /// </summary>
        public bool isPost = false;
        public string strMessage = "";
        /// <summary>
        /// Read by OnPost when no file is posted; if it is non-empty it becomes the message shown
        /// to the user.
        /// </summary>
        public string strStorageError;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// Bound from the "id" query value on both GET and POST, so the same post id reaches every
        /// handler; it defaults to 0.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; } = 0;
        /// <summary>
        /// Bound from "pager" and used only to rebuild the return-to-list link, so the list reopens
        /// on the same page.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; } = 0;

        /// <summary>
        /// Target id written to the TemplateTo parameter on save; OnGet fills it from the post's
        /// TemplateTo column.
        /// </summary>
        [BindProperty]
        public string ToId { get; set; } = "";
        [BindProperty]
        public string ToName { get; set; } = "";
        [BindProperty]
        public string ToUser { get; set; } = "";
        [BindProperty]
        public string ToUserName { get; set; } = "";
        [BindProperty]
        public string strPostTitle { get; set; } = "";
        [BindProperty]
        public string strPostContent { get; set; } = "";
        /// <summary>
        /// Filled on GET from CmsPostContentRichtxt; on POST both this and strPostContent are sent
        /// to the update procedure.
        /// </summary>
        [BindProperty]
        public string strPostContentRichtext { get; set; } = "";
        [BindProperty]
        public bool isPublished { get; set; } = true;
        [BindProperty]
        public bool isAllowComment { get; set; } = true;
        /// <summary>
        /// Carries the session key suffix from the rendered form back to OnPost and the AJAX
        /// handlers.
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; } = "";
        public void OnGet()
        {
            try
            {
                string strCompanyId = ExpressOAUserInfo.CompanyId;
                string strUserId = ExpressOAUserInfo.UserId;
                string strDepartmentId = ExpressOAUserInfo.DepartmentId;
                intMaxFileSize = AppConstant.MAX_ATTACH_SIZE;

                // A new GUID on every load gives each open editor its own pair of session entries.
                string strGuid = CommonClass.Get_Guid("Y");
                // Clears any old-list entry under this key, so the old list holds only what this
                // load stores further down.
                if (HttpContext.Session.GetString("CMS_AttachOld" + strGuid.ToString()) is not null)
                    HttpContext.Session.Remove("CMS_AttachOld" + strGuid.ToString());

                // Seeds the current list as an empty string so the delete handler always finds a
                // string to run Replace on.
                if (HttpContext.Session.GetString("CMS_Attach" + strGuid.ToString()) is null)
                    HttpContext.Session.SetString("CMS_Attach" + strGuid.ToString(), "");
                strTempGuid = strGuid.ToString();

                // The caller must hold approve, edit or delete rights on this post: the approval
                // list is lowercased and searched for each mode token followed by a comma, and
                // finding any one of the three is enough.
                if (!CommonClass.Get_Approve_List(Constants.Form_Edit_CmsPost, intPostId.ToString()).ToLower().Contains(AppConstant.mode_appr + ",")
                    && !CommonClass.Get_Approve_List(Constants.Form_Edit_CmsPost, intPostId.ToString()).ToLower().Contains(AppConstant.mode_edit + ",")
                    && !CommonClass.Get_Approve_List(Constants.Form_Edit_CmsPost, intPostId.ToString()).ToLower().Contains(AppConstant.mode_del + ","))
                {
                    Response.Redirect("/errors?e=9");
                }

                // The names in spParams and the values in the joined string are matched by
                // position. Comp_DeptId gets "company_department", so company 3 and department 12
                // give "3_12".
                SqlParameter[] sqlParameters = new SqlParameter[8];
                string[] spParams = "Id,Dept_Id,User_Id,Comp_Id,Comp_DeptId,DepartmentId,UserId,CompanyId".Split(",");
                string strValues = intPostId + "," + strDepartmentId + "," + strUserId + "," + strCompanyId + "," + strCompanyId + "_" + strDepartmentId
                                                     + "," + strDepartmentId + "," + strUserId + "," + strCompanyId;
                for (int i = 0; i < 8; i++)
                {
                    sqlParameters[i] = new SqlParameter(spParams[i], strValues.Split(",")[i]);
                }

                // Only the first row is read. If no row comes back, Rows[0] throws, the catch logs
                // the error and the form keeps its default values.
                DataTable dtbPost = CommonClass.ExecuteStoreProcedureToDataTable("Sp_Get_CMS_Post_Edit", sqlParameters);
                strPostTitle = dtbPost.Rows[0]["CmsPostTitle"].ToString();
                strPostContentRichtext = dtbPost.Rows[0]["CmsPostContentRichtxt"].ToString();
                ToId = dtbPost.Rows[0]["TemplateTo"].ToString();
                ToName = dtbPost.Rows[0]["TemplateToName"].ToString();
                // Each flag is true only when the stored value equals AppConstant.Yes.
                isPublished = dtbPost.Rows[0]["IsPublishShow"].ToString().Equals(AppConstant.Yes) ? true : false;
                isAllowComment = dtbPost.Rows[0]["IsAllowComment"].ToString().Equals(AppConstant.Yes) ? true : false;
                strAttach = "";
                // The JsonResult's Value, turned into a string, is the attachment list for this
                // post.
                JsonResult jsonAttach = CommonClass.Popular_CmsAttach(intPostId.ToString());

                // An empty list leaves strAttach empty. A non-empty list is stored as both the
                // current list and the original list, which lets the delete handler tell saved
                // files apart from files added in this session.
                if (jsonAttach.Value?.ToString().Length < 1)
                {
                    strAttach = "";
                }
                else
                {
                    strAttach = jsonAttach.Value.ToString();
                    HttpContext.Session.SetString("CMS_Attach" + strTempGuid, strAttach);
                    HttpContext.Session.SetString("CMS_AttachOld" + strTempGuid, strAttach);
                }
                // A stored cloud file is sent to the view as a data URI: the category column is
                // used as the MIME type and the bytes are Base64-encoded, so a category of
                // "image/png" yields "data:image/png;base64, …".
                if (dtbPost.Rows[0]["CloudFilePath"].ToString() != "")
                {
                    ViewData["CloudFilePath"] = $"data:{Convert.ToString(dtbPost.Rows[0]["CloudFileCategory"])};base64, {Convert.ToBase64String((byte[])dtbPost.Rows[0]["CloudFilePath"])}";
                    ViewData["CloudFileTitle"] = dtbPost.Rows[0]["CloudFileTitle"].GetValue() as string;
                    ViewData["CloudFileName"] = dtbPost.Rows[0]["CloudFileName"].GetValue() as string;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the page still renders with whatever fields were filled
                // before the failure.
                CommonClass.OutError("0", "edit.cshtml.cs Method - OnGet", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }
        }

        public void OnPost()
        {
            try
            {
                string strUserId = ExpressOAUserInfo.UserId;
                string strCompanyId = ExpressOAUserInfo.CompanyId;
                string strDepartmentId = ExpressOAUserInfo.DepartmentId;
                // Holds 18 slots: the list below supplies the first 14 values and the last four
                // are appended after the operation code is set.
                SqlParameter[] sqlParameters = new SqlParameter[18];

                string[] spParams = "Id,TemplateTo,CmsPostTitle,CmsPostContent,CmsPostContentRichtxt,CmsPostState,CommentMode,ModifiedBy,CompanyId,DepartmentId,SupUnitId,SupSubUnitId,UserName,ModifiedDate,UserId,Opr,FormId,SelectedStr".Split(",");

                string strPostId = intPostId.ToString();
                // Appended to the post id for SelectedStr, so post 42 gives "420".
                string poAmt = "0";
                string strOpr = "";

                // ToName comes straight from the form field DepartmentName_temp, not from the
                // bound ToName value.
                ToName = HttpContext.Request.Form["DepartmentName_temp"];

                // Value order must match spParams. The flags become "Y" or "N". SupUnitId gets
                // "company_department" and SupSubUnitId gets "company_department_user", for
                // example "3_12_7". The UserName slot receives AppConstant.No, and ModifiedDate is
                // passed as text formatted yyyy-MM-dd HH:mm:ss.
                List<string> strValues = [strPostId, ToId, strPostTitle, strPostContent, strPostContentRichtext, (isPublished ? "Y" : "N"), (isAllowComment ? "Y" : "N"),
                    strUserId, strCompanyId, strDepartmentId, strCompanyId + "_" + strDepartmentId, strCompanyId + "_" + strDepartmentId + "_" + strUserId, AppConstant.No,
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")];

                // Admins save under FormIdAdmin and everyone else under FormIdCmsPost.
                int intFormId = ExpressOAUserInfo.IsAdmin.ToUpper().Equals(AppConstant.Yes) ? AppConstant.FormIdAdmin : AppConstant.FormIdCmsPost;

                strOpr = "E";
                // This one-element array only carries strUserId into the UserId slot; its value is
                // the same user id.
                SqlParameter[] departParams = new SqlParameter[1];
                departParams[0] = new SqlParameter("intUserId", strUserId);
                strValues.AddRange([Convert.ToString(departParams[0].Value), strOpr, intFormId.ToString(), strPostId + poAmt]);

                // A null bound string becomes "", so no parameter is created with a null value.
                for (int i = 0; i < sqlParameters.Length; i++)
                    sqlParameters[i] = new SqlParameter(spParams[i], strValues[i] ?? "");

                // A negative return means the update failed. The message is set, but the method
                // still goes on to the upload step.
                if (CommonClass.ExecuteStoreProcedure("sp_Update_CMS_Post", sqlParameters) < 0)
                    strMessage = _stringLocalizer["message_save_failed"];

                // On a failed upload the message is a "||"-separated record, and only its sixth
                // field (index 5) is shown. Cloud storage is written only after the local upload
                // succeeds.
                if (Request.Form.Files["filAttach"] is IFormFile file)
                {
                    if (CommonClass.UploadFile(strPostId, AppConstant.FormIdCmsPost, ref strMessage, file, strOpr, strDepartmentId) < 0)
                    {
                        if (!string.IsNullOrEmpty(strMessage))
                            strMessage = strMessage.Split("||")[5];
                    }
                    else
                    {
                        UploadCloudStorage(intPostId);
                    }
                }
                else
                {
                    // With no file posted, a stored storage error still reaches the user.
                    if (!string.IsNullOrEmpty(strStorageError))
                    {
                        strMessage = strStorageError;
                    }
                }

                // The success text and return link are built only when no earlier step set a
                // message; the admin branch and the other branch build the same link.
                if (string.IsNullOrEmpty(strMessage))
                {
                    if (ExpressOAUserInfo.IsAdmin.ToUpper().Equals(AppConstant.Yes))
                        strMessage = _stringLocalizer["message_save_success"] + ",<a href=\"" + CommonClass.Get_Full_Path("/office/mgmt/cms/learning/index?pager=" + intPage) + "\">return to list</a>";
                    else
                        strMessage = _stringLocalizer["message_save_success"] + ",<a href=\"" + CommonClass.Get_Full_Path("/office/mgmt/cms/learning/index?pager=" + intPage) + "\">return to list</a>";
                }
            }
            catch (Exception ex)
            {
                // Any exception replaces the message with the generic failure text before the
                // error is logged.
                strMessage = _stringLocalizer["message_save_failed"];
                CommonClass.OutError("0", "edit.cshtml.cs Method - OnPost", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }

            // Runs after the try/catch, so the view shows the result on both success and failure.
            isPost = true;
        }

        /// <summary>
        /// Answers only AJAX GET requests and returns null for anything else. It reads "path",
        /// "guid" and "name" from the query, and the post id comes from the bound "id".
        /// </summary>
        public ActionResult OnGetDeleteFile()
        {
            bool isAjaxRequest = Request.Headers["X-Requested-With"] == "XMLHttpRequest";
            if ((isAjaxRequest) && (Request.Method == "GET"))
            {
                string strFilePath = Request.Query["path"];
                string strAttachOld = HttpContext.Session.GetString("CMS_AttachOld" + Request.Query["guid"].ToString());
                string strAttach = HttpContext.Session.GetString("CMS_Attach" + Request.Query["guid"].ToString());
                // If there is no original list (nothing was stored at load), the file is deleted
                // only when the current list holds "path|". Otherwise it is deleted when the
                // original list contains the path.
                if (!(strAttachOld is not null))
                {
                    if (strFilePath is not null && strAttach is not null && strAttach.Contains(strFilePath + "|"))
                        ExpressOA.Models.CmsPosts.DeleteFile(intPostId, strFilePath);
                }
                else if (strAttachOld is not null && strAttachOld.ToString().Contains(strFilePath))
                {
                    ExpressOA.Models.CmsPosts.DeleteFile(intPostId, strFilePath);
                }
                // Removes the "path|name;;" entry from the current list: with path a/b.pdf and
                // name b.pdf, the list "a/b.pdf|b.pdf;;" becomes "". This runs whether or not a
                // delete happened above.
                HttpContext.Session.SetString("CMS_Attach" + Request.Query["guid"].ToString(), strAttach.ToString().Replace(strFilePath + "|" + Request.Query["name"].ToString() + ";;", ""));
                return new JsonResult("delete", null);
            }

            return null;
        }

        /// <summary>
        /// Answers only AJAX GET requests. It opens a transaction first, so all the writes below
        /// either commit together or are cancelled together.
        /// </summary>
        public ActionResult OnGetHomePicture()
        {
            bool isAjaxRequest = Request.Headers["X-Requested-With"] == "XMLHttpRequest";
            if ((isAjaxRequest) && (Request.Method == "GET"))
            {
                string strMsg = string.Empty;
                string strPostId = Request.Query["postid"];
                if (CommonClass.TransEnable(CommonClass.Get_ConnectionString()) < 0)
                    return new JsonResult("mes_add_fastdocfailed", null);
                SqlParameter[] sqlParameters = new SqlParameter[4];
                string[] spParams = "Post_Id,UserId,UniqueId,Is_Home_Picture".Split(",");
                // Builds the values "postid,userid,_NULL_,Y" for Post_Id, UserId, UniqueId and
                // Is_Home_Picture, matched by position.
                string strValues = strPostId + "," + ExpressOAUserInfo.UserId + ",_NULL_,Y".Replace('|', ',');
                for (int i = 0; i < 4; i++)
                {
                    sqlParameters[i] = new SqlParameter(spParams[i], strValues.Split(",")[i]);
                }
                // The && chain stops at the first negative result: the home-picture procedure, the
                // clearing step, the activity log and the commit must all succeed, or control
                // falls through to TransCancel.
                if (CommonClass.ExecuteStoreProcedure(CommonClass.Get_HomePicture_Procedure(), sqlParameters) >= 0
                    && CommonClass.Clear_HomePicture(strPostId, " and isnull(IsHomePicture,'N') = 'Y' ") >= 0
                    && CommonClass.AppPostLog(strPostId, ExpressOAUserInfo.UserId, "CMS", strMsg, AppConstant.FORM_ACTIVITY_EDIT) >= 0
                    && CommonClass.TransCommit() >= 0)
                {
                    return new JsonResult("Success", null);
                }
                CommonClass.TransCancel();
                return new JsonResult("mes_add_fastdocfailed", null);
            }

            return null;
        }
    }
}
