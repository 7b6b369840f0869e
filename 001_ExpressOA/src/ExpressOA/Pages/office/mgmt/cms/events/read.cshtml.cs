/*
 * Shows one event post with its comments and handles replies. OnGet checks the query privilege,
 * reads the post for the events section, and fills the display fields, attachment list and comment
 * table. OnPostDeleteReply needs the scope-1 config to allow reply deletion, and the user must
 * hold the reply-delete privilege or own the post. OnPost checks the privilege and content, builds
 * the reply's POST_ID_TREE, and numbers it after the highest CommId. It stamps the post's LastTime
 * and saves both in one SaveChanges before redirecting.
 */
using ZalvaDex.Code;
using ZalvaDex.Models;
using ZalvaDex.Unrestricted;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Data;
using System.Linq;

namespace ZalvaDex.Pages.office.mgmt.cms.events
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;

        public readModel(IStringLocalizer<readModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty]
        public string strContent { get; set; }

        private long lngReplyId = 0;
        private string strText = "";

        public string strPostTitle = "";
        public string strDeptName = "";
        public string strUserName = "";
        public string strPostTime = "";
        public string strViewCount = "";
        public string strPostContent = "";
        public string strAttachment = "";

        public DataTable dtbCmsComment;
        public string strMessage = "";


        public void OnGet()
        {
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(OA.MyOfficeDefine.OFFICE_CMS, OA.MyOfficeDefine.PRIV_QUERY))
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_QUERY_PERMISSION"], "", true);
                return;
            }

            DataRow drCmsPost = ExpressOA.Models.CmsPosts.Read(intPostId, ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Events), false);
            if (drCmsPost == null)
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_NO_DATA"], "", true);
                return;
            }

            strPostTitle = Tools.Nvl(drCmsPost["post_title"]);
            strDeptName = Tools.Nvl(drCmsPost["dept_name"]);
            strUserName = Tools.Nvl(drCmsPost["user_name"]);
            // post_time is shown to the minute in yyyy-MM-dd HH:mm form.
            strPostTime = Convert.ToDateTime(drCmsPost["post_time"]).ToString("yyyy-MM-dd HH:mm");
            strViewCount = Tools.Nvl(drCmsPost["view_count"]);
            strPostContent = Tools.Nvl(drCmsPost["post_content"]);
            strAttachment = ExpressOA.Models.CmsPosts.FileListHtml(intPostId);
            dtbCmsComment = ExpressOA.Models.CmsPosts.Comments(intPostId);
        }

        public void OnPostDeleteReply()
        {
            // The reply id comes from the "strReply" request value, not from a bound property.
            lngReplyId = Tools.Conv2Long(Tools.Request2Str("strReply"));
            strText = Tools.Request2Str("strSubmitFlag").ToLower();

            using MyDbContext dbContext = Tools.GetDbContext();

            // A missing scope-1 config row stops with a message linking back to the query page.
            DataTable dtbCmsConfig = Tools.GetDataTable(dbContext, "SELECT ALLOW_REPLY, ALLOW_REPLY_DELETE FROM OFFICE_CMS_CONFIG WHERE CONFIG_SCOPE = 1");
            if (dtbCmsConfig.Rows.Count == 0)
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, ZalvaDex.OA.Skin1.MyPageTable(_stringLocalizer, "CMS"), "query", true);
                return;
            }

            if (Tools.Conv2Int(dtbCmsConfig.Rows[0]["ALLOW_REPLY_DELETE"]) != 1)
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_DEL_NOTES_BLOCKED"], "", true);
                return;
            }

            // The owning post is found through the comment's LIST_ID; no matching comment gives
            // the no-data message.
            DataTable dtbCmsPost = Tools.GetDataTable(dbContext, "SELECT LIST_ID, USER_ID FROM OFFICE_CMS_POST WHERE LIST_ID IN(SELECT LIST_ID FROM OFFICE_CMS_COMMENT WHERE LIST_ID_REPLY = " + lngReplyId + ")");
            if (dtbCmsPost.Rows.Count == 0)
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_NO_DATA"], "", true);
                return;
            }

            // Either the reply-delete privilege or matching the post's USER_ID is enough; the
            // refusal needs both to fail.
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(OA.MyOfficeDefine.OFFICE_CMS, OA.MyOfficeDefine.PRIV_REPLY_DELETE) && OA.Skin1.MySkin.PostUserId != Tools.Conv2Long(dtbCmsPost.Rows[0]["USER_ID"]))
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_DEL_NOTES_PERMISSION"], "", true);
                return;
            }

            // Every comment row with this LIST_ID_REPLY is deleted, with the id passed as a
            // parameter.
            dbContext.Database.ExecuteSqlRaw("DELETE FROM OFFICE_CMS_COMMENT WHERE LIST_ID_REPLY = {0}", lngReplyId);

            strText = _stringLocalizer["MSG_DEL_NOTES_SUCCESS"];

            // The success message links back to the read page of the owning post.
            strMessage = OA.HtmlTools.Message(_stringLocalizer, strText, "read.cshtml?id=" + Tools.Conv2Str(Tools.Conv2Long(dtbCmsPost.Rows[0]["LIST_ID"])), false);
        }

        public void OnPost()
        {
            strText = Tools.Request2Str("btnSubmitFlag");

            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(OA.MyOfficeDefine.OFFICE_CMS, OA.MyOfficeDefine.PRIV_REPLY_ADD))
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_NO_PERMISSION"], "read.cshtml?id=" + intPostId, false);
                return;
            }

            // Null, empty and whitespace-only content all count as blank.
            if (strContent == null || strContent.Trim() == "")
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_BLANK_REPLY"], "read.cshtml?id=" + intPostId, false);
                return;
            }

            using MyDbContext dbContext = Tools.GetDbContext();

            // Newest comment first; only its POST_ID_TREE is used below.
            DataTable dtbCmsComment = Tools.GetDataTable(dbContext,
                @"SELECT POST_ID_TREE
            FROM OFFICE_CMS_COMMENT
            WHERE LIST_ID = :LIST_ID
            ORDER BY COMM_ID DESC",
                new DataParameter[] {
                    new DataParameter {
                        ParameterName="LIST_ID",
                        Size=0,
                        DbType=DbType.Decimal,
                        Direction=ParameterDirection.Input,
                        Value=intPostId
                    }
                });

            // Example: post 12, PostUserId 7 and latest tree "12,5," give "12,7,12,5,"; with no
            // comments the tree is just "12,7,".
            string POST_ID_TREE =
                (dtbCmsComment.Rows.Count == 0) ? intPostId + "," + OA.Skin1.MySkin.PostUserId + ","
                                                : intPostId + "," + OA.Skin1.MySkin.PostUserId + "," + Tools.Nvl(dtbCmsComment.Rows[0]["POST_ID_TREE"]);

            // The nullable cast makes Max return null on an empty table, so the first comment gets
            // id 1; the same value fills CommIdReply.
            long maxId = dbContext.CmsComment.Max(c => (long?)c.CommId) ?? 0;

            CmsComment cms_comment = new()
            {
                ListId = intPostId,
                CommContent = Tools.FilterHtml(strContent),	//'主题只过滤HTML
                IsReply = 1,
                PostTime = DateTime.Now,
                DeptId = OA.Skin1.MySkin.PostDeptId,
                UserId = OA.Skin1.MySkin.PostUserId,
                PostUser = OA.Skin1.MySkin.PostUser,
                UserIp = OA.HttpHelper.GetUserIp(HttpContext),
                CommId = maxId + 1,
                CommIdReply = maxId + 1,
                PostIdTree = POST_ID_TREE
            };

            // Find returns a tracked entity, so the new LastTime is written by the same
            // SaveChanges as the comment.
            dbContext.CmsPost.Find(intPostId).LastTime = DateTime.Now;

            dbContext.CmsComment.Add(cms_comment);
            dbContext.SaveChanges();

            // Redirecting after the save means a browser refresh reloads the page instead of
            // posting the reply again.
            HttpContext.Response.Redirect("read?id=" + intPostId);
        }
    }
}
