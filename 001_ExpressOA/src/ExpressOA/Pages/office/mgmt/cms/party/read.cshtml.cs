/*
 * Shows one party post and its comments. OnGet reads the post through Sp_Get_CMS_Posts, fills the
 * display fields and builds a "||"-separated string in strMessage: the title first, then a set of
 * Y/N flags and values the view reads by position. It then loads the comment list. OnPost adds a
 * comment and reloads only the comments. OnGetDeleteReply deletes by the bound id and returns
 * void, so the page renders without the post fields that OnGet fills.
 */
using ExpressBase.Common;
using ExpressOA.Base;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Pages.office.mgmt.cms.party
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public partial class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;

        public string strPostTitle;
        public string strDeptName;
        public string strUserName;
        public string strPostTime;
        public string strViewCount;
        public string strPostContent;
        public string strAttachment;
        /// <summary>
        /// Comment rows, loaded by OnGet and reloaded by OnPost after a comment is saved.
        /// </summary>
        public DataTable dtbCmsComment;
        /// <summary>
        /// After OnGet this holds "title||…" with twelve "||"-separated parts. On failure it holds
        /// a single localized error text.
        /// </summary>
        public string strMessage = "";

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from "id" on every handler. OnGetDeleteReply passes it as the reply id to delete.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; } = 0;
        [BindProperty]
        public string strContent { get; set; }
        public void OnGet()
        {
            try
            {
                string strUserId = ExpressOAUserInfo.UserId;
                string strCompanyId = ExpressOAUserInfo.CompanyId;
                string strDepartmentId = ExpressOAUserInfo.DepartmentId;
                SqlParameter[] sqlParameters = new SqlParameter[8];
                string[] spParams = "Post_Id,A_U_Id,A_C_Id,A_D_Id,TranType,Compare_Dept,Compare_User,Status".Split(",");
                // Compare_User receives AppConstant.ViewCountAdd, and Status receives
                // AppConstant.Yes.
                string strValues = intPostId + "," + strUserId + "," + strCompanyId + "," + strDepartmentId + ",L,N," + AppConstant.ViewCountAdd + "," + AppConstant.Yes;

                for (int i = 0; i < 8; i++)
                    sqlParameters[i] = new SqlParameter(spParams[i], strValues.Split(",")[i]);

                DataTable dtbPost = CommonClass.ExecuteStoreProcedureToDataTable("Sp_Get_CMS_Posts", sqlParameters);
                // Draft id: the FormDraftId found in WorkFlowSteps for the CMS post form; it is
                // compared with the post type below.
                long intDraft = CommonClass.GetIdByCondition(Constants.FormDraftId, "WorkFlowSteps", "FormId = '" + AppConstant.FormIdCmsPost + "'");
                string strApplyClaim = AppConstant.Get_Description(AppConstant.LetterHeaderFinClaim.ToLower(), AppConstant.fm_applyclaim.ToLower());
                strDeptName = dtbPost.Rows[0]["DeptName"].ToString();
                strUserName = dtbPost.Rows[0]["UserName"].ToString();
                // Reformatted as dd-MM-yyyy with the 12-hour clock hh, so 14:05 shows as 02:05.
                strPostTime = DateTime.Parse(dtbPost.Rows[0]["PostTime"].ToString()).ToString("dd-MM-yyyy hh:mm");
                // The view count is wrapped in a Bootstrap badge between two localized text
                // pieces.
                strViewCount = _stringLocalizer["label_viewedpreposttitle"] + "<span class='badge text-bg-success'>" + dtbPost.Rows[0]["ViewedCount"].ToString() + "</span>" + _stringLocalizer["label_viewedpostsuffix"];
                strPostContent = dtbPost.Rows[0]["Content"].ToString();
                strAttachment = dtbPost.Rows[0]["FilePath"].ToString();
                if (dtbPost.Rows[0]["CloudFilePath"].ToString() != "")
                {
                    ViewData["CloudFilePath"] = dtbPost.Rows[0]["CloudFilePath"].GetValue() as string;
                    ViewData["CloudFileTitle"] = dtbPost.Rows[0]["CloudFileTitle"].GetValue() as string;
                    ViewData["CloudFileName"] = dtbPost.Rows[0]["CloudFileName"].GetValue() as string;
                }

                // Index 0 is the title. The following parts are: 1 revise status, 2 editable
                // status, 3 draft type, 4–5 comment permissions, 6 is creator, 7 delete right in
                // the claim approval list, 8 creator and draft, 9 always No, 10 UniqueId, 11
                // WhatsApp send status.
                strMessage = dtbPost.Rows[0]["Title"].ToString();
                long intPostType = long.Parse(dtbPost.Rows[0]["PostType"].ToString());
                long intCreatedBy = long.Parse(dtbPost.Rows[0]["CreaterUserId"].ToString());
                string strEntityCode = AppConstant.Get_Description(AppConstant.LetterHeaderBasicInfo, AppConstant.fm_cms_post);
                string strFlowId = CommonClass.GetWorkflowIdByCode(AppConstant.FormIdCmsPost, strCompanyId);

                strMessage = strMessage + "||" + (dtbPost.Rows[0]["Status"].ToString().Equals(AppConstant.FormRevise.ToString()) ? AppConstant.Yes : AppConstant.No);
                strMessage = strMessage + "||" + (dtbPost.Rows[0]["Status"].ToString().Equals(AppConstant.FormAllowEditStatusId.ToString()) ? AppConstant.Yes : AppConstant.No);
                strMessage = strMessage + "||" + (intPostType.Equals(intDraft) ? AppConstant.Yes : AppConstant.No);
                // The permission result is a comma-joined string, and only its first two parts are
                // used.
                string[] strCommentPermission = Get_Comments_Permission(dtbPost.Rows[0]["CommentMode"].ToString(), dtbPost.Rows[0]["Status"].ToString(),
                                                        intPostId.ToString(), strUserId + strDepartmentId).Split(",");

                strMessage = strMessage + "||" + strCommentPermission[0];
                strMessage = strMessage + "||" + strCommentPermission[1];
                strMessage = strMessage + "||" + (intCreatedBy.ToString().Equals(strUserId) ? AppConstant.Yes : AppConstant.No);
                strMessage = strMessage + "||" + (CommonClass.Get_Approve_List(strApplyClaim, intPostId.ToString(), AppConstant.Yes).ToLower().Contains(AppConstant.mode_del + ",") ? AppConstant.Yes : AppConstant.No);
                strMessage = strMessage + "||" + (intCreatedBy.ToString().Equals(strUserId) && intPostType.Equals(intDraft) ? AppConstant.Yes : AppConstant.No);
                strMessage = strMessage + "||" + AppConstant.No;
                strMessage = strMessage + "||" + dtbPost.Rows[0]["UniqueId"].ToString();
                strMessage = strMessage + "||" + CommonClass.GetWhatsAppSendStatus(strCompanyId, strDepartmentId, FormId: AppConstant.FormIdCmsPost,
                                                        Type: AppConstant.Code_Type_PublicPost, parentType: AppConstant.Yes, IsType: 2);

                // Comment query: Is1st is 1, TranType is L, both Compare flags are N, and Status
                // is Y.
                sqlParameters = new SqlParameter[9];
                spParams = "Post_Id,R_U_Id,R_C_Id,R_D_Id,Is1st,TranType,Compare_Dept,Compare_User,Status".Split(",");
                strValues = intPostId + "," + strUserId + "," + strCompanyId + "," + strDepartmentId + ",1,L,N,N,Y";

                for (int i = 0; i < 9; i++)
                    sqlParameters[i] = new SqlParameter(spParams[i], strValues.Split(",")[i]);

                dtbCmsComment = CommonClass.ExecuteStoreProcedureToDataTable("Sp_Get_CMS_Comments", sqlParameters);
            }
            catch (Exception ex)
            {
                // Any failure replaces the packed string with a single error text.
                strMessage = _stringLocalizer["mes_launcherfailed"];
                CommonClass.OutError("0", "CompInterview/report.cshtml.cs Method - OnGet", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }
        }

        public void OnGetDeleteReply()
        {
            try
            {
                string strUserId = ExpressOAUserInfo.UserId;
                string strCompanyId = ExpressOAUserInfo.CompanyId;
                SqlParameter[] sqlParameters = new SqlParameter[2];
                string[] spParams = "Id,intD_U_Id".Split(",");
                // Only the bound id and the current user id are sent to the delete procedure.
                string strValues = intPostId + "," + strUserId;
                for (int i = 0; i < 2; i++)
                {
                    sqlParameters[i] = new SqlParameter(spParams[i], strValues.Split(",")[i]);
                }
                int intResult = CommonClass.ExecuteStoreProcedure("Sp_Delete_CmsCommentReply", sqlParameters);
                if (intResult < 0)
                {
                    // A negative result is treated as failure; on success strMessage stays empty.
                    strMessage = _stringLocalizer["vendor_deletefailed"];
                }
            }
            catch (Exception ex)
            {
                strMessage = _stringLocalizer["vendor_deletefailed"];
                CommonClass.OutError("0", "CI.cshtml.cs Method - OnGetDeleteReply", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }
        }

        /// <summary>
        /// Saves strContent as both the plain and the rich-text comment; a null value is sent as
        /// "".
        /// </summary>
        public void OnPost()
        {
            try
            {
                string strUserId = ExpressOAUserInfo.UserId;
                string strCompanyId = ExpressOAUserInfo.CompanyId;
                string strDepartmentId = ExpressOAUserInfo.DepartmentId;
                SqlParameter[] sqlParameters = new SqlParameter[7];
                string[] spParams = "Post_Id,CommentBy,CommentContent,CommentContentRichtxt,ModifiedBy,CompanyId,DepartmentId".Split(",");
                string[] strValues = { intPostId.ToString(), strUserId, strContent ?? "", strContent ?? "", strUserId, strCompanyId, strDepartmentId };
                for (int i = 0; i < 7; i++)
                {
                    sqlParameters[i] = new SqlParameter(spParams[i], strValues[i]);
                }
                int intResult = CommonClass.ExecuteStoreProcedure("Sp_Insert_CMS_Comment_Reply", sqlParameters);
                if (intResult < 0)
                {
                    strMessage = _stringLocalizer["vendor_deletefailed"];
                }
                else
                {
                    // After a successful insert, only the comment list is reloaded, with the same
                    // parameters OnGet uses; the post fields stay unset.
                    SqlParameter[] sqlParameters1 = new SqlParameter[9];
                    string[] spParams1 = "Post_Id,R_U_Id,R_C_Id,R_D_Id,Is1st,TranType,Compare_Dept,Compare_User,Status".Split(",");
                    string strValues1 = intPostId + "," + strUserId + "," + strCompanyId + "," + strDepartmentId + ",1,L,N,N,Y";

                    for (int i = 0; i < 9; i++)
                        sqlParameters1[i] = new SqlParameter(spParams1[i], strValues1.Split(",")[i]);

                    dtbCmsComment = CommonClass.ExecuteStoreProcedureToDataTable("Sp_Get_CMS_Comments", sqlParameters1);
                }
            }
            catch (Exception ex)
            {
                strMessage = _stringLocalizer["vendor_deletefailed"];
                CommonClass.OutError("0", "CI.cshtml.cs Method - OnPost", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }
        }
    }
}
