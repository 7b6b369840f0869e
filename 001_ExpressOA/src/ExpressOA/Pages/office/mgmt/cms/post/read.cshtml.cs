/*
 * Shows one post with its attachments and comments, records the view, adds replies and deletes
 * comments. OnGet checks the category and post ids and the category access, confirms the post
 * belongs to the category and shows unpublished posts only to their creator. It then loads the
 * post, counts the view at most once per cookie date, builds the attachment HTML and loads the
 * comments. OnPost hands op=delete_reply to OnPostDeleteReply; otherwise it checks the reply and
 * the post, inserts the comment, writes an audit log and updates the notice rows in
 * ic_inf_receive. The handlers share strSql, strSafeTypeId and postId, and each handler sets them
 * before it uses them.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using ZalvaDex.Common;
using ZalvaDex.Utils;
using static ZalvaDex.Common.Common;
using System.Linq;

namespace ZalvaDex.Pages.office.mgmt.cms.post
{
  [Authorize()]
  [ValidateAntiForgeryToken]
  public class readModel : PageModel
  {
    private readonly IStringLocalizer<readModel> _stringLocalizer;

    public readModel(IStringLocalizer<readModel> stringLocalizer)
    {
      _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "type_id", SupportsGet = true)]
    public string strTypeId { get; set; }
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPostId { get; set; }
    [BindProperty]
    public string strContent { get; set; }
    private string strSafeTypeId;
    private long postId;
    /// <summary>
    /// This is assigned only in OnPost; OnGet passes whatever value it holds to
    /// FetchStorageFileList.
    /// </summary>
    private string strRelatedKey;
    public string strPostTitle;
    public string strDeptName;
    public string strUserName;
    public string strPostTime;
    public string strViewCount;
    public string strPostContent;
    public string strAttachment;
    public string strTypeName { get; set; }
    public DataTable dtbCmsComment;
    private string strOperation;
    public string strMessage;

    public void OnGet()
    {
      dtbCmsComment = new DataTable();

      string strCreator;
      dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);
      DataTable dtbPostType;

      strSafeTypeId = ToSafeSQL(strTypeId);
      if (string.IsNullOrWhiteSpace(strSafeTypeId))
      {
        strMessage = _stringLocalizer["please-specify-attribute", _stringLocalizer["including"] + _stringLocalizer["page-classification"] + _stringLocalizer["attribute"]];
        return;
      }
      else if (strSafeTypeId.Length != 36)
      {
        strMessage = _stringLocalizer["please-specify-correct-attribute", _stringLocalizer["including"] + _stringLocalizer["page-classification"] + _stringLocalizer["attribute"]];
        return;
      }

      // The bound id is copied to postId; zero or a negative value is rejected, including the
      // default 0 when no id is bound.
      postId = intPostId;
      if (postId <= 0)
      {
        strMessage = _stringLocalizer["please-specify-attribute", "ID"];
        return;
      }

      strSql = @"SELECT name, allow_org_id, allow_user, forbidden_org_id, forbidden_user, manage_user 
					FROM cms_type WHERE id='" + strSafeTypeId + "' AND func_id='" + (int)emCmsType.post + "'";
      dtbPostType = conn.GetDataTable(strSql);
      if (dtbPostType.Rows.Count <= 0)
      {
        strMessage = _stringLocalizer["not-have-page-classification"];
        return;
      }

      strTypeName = dtbPostType.Rows[0]["name"].ToString();
      string strAllowOrgIds = dtbPostType.Rows[0]["allow_org_id"].ToString();
      string strAllowUsers = dtbPostType.Rows[0]["allow_user"].ToString();
      string strForbiddenOrgIds = dtbPostType.Rows[0]["forbidden_org_id"].ToString();
      string strForbiddenUsers = dtbPostType.Rows[0]["forbidden_user"].ToString();
      string strManageGids = dtbPostType.Rows[0]["manage_user"].ToString();

      // This page has no separate admin check; CurUserHasAuth itself grants access to admins and
      // managers unless a forbidden list names them.
      if (!Jdge.CurUserHasAuth(ExpressOA.Base.UserInfo.Current.strDeptId, ExpressOA.Base.UserInfo.Current.strUserID, strAllowOrgIds, strAllowUsers, strForbiddenOrgIds, strForbiddenUsers, strManageGids))
      {
        strMessage = _stringLocalizer["current-mgmt-no-auth-page"];
        return;
      }

      string strPublished, strAllowComment, strCreatorGid;
      int intReadCounted, intUsePrivateAttach;
      string[] strFileList;

      // Matching both id and type_id confirms that the post belongs to this category; the code
      // treats "$EOF" as no row.
      strSql = "SELECT creator FROM cms_post WHERE id='" + postId + "' AND type_id='" + strSafeTypeId + "'";
      strCreator = conn.GetFieldValue(strSql);
      if (strCreator == "$EOF")
      {
        strMessage = _stringLocalizer["not-have-page-post"];
        return;
      }

      // The inner join with sys_user needs the creator to exist as a user; the same query runs
      // once for each column read, and each read takes row 0.
      strSql = @"SELECT is_published, 
							T.name, 
							is_allow_comment, 
							T.gid 
					FROM cms_post A INNER JOIN sys_user T ON A.creator=T.gid WHERE A.id='" + postId + "'";
      strPublished = conn.GetDataTable(strSql).Rows[0]["is_published"].ToString();
      strUserName = conn.GetDataTable(strSql).Rows[0]["name"].ToString();
      strAllowComment = conn.GetDataTable(strSql).Rows[0]["is_allow_comment"].ToString();
      strCreatorGid = conn.GetDataTable(strSql).Rows[0]["gid"].ToString();

      // An unpublished post is shown only to its creator; for example, is_published "0" with a
      // viewer who is not the creator ends here with a message.
      if (strPublished != "1" && strCreatorGid != ExpressOA.Base.UserInfo.Current.strUserID)
      {
        strMessage = _stringLocalizer["not-have-permission-view"];
        return;
      }

      strSql = @"SELECT A.id, A.title, A.content, A.public_attach, A.private_attach, A.read_count, 
							TO_CHAR(A.create_time, '" + strSqlTimeFmt("YYYY-MM-DD HH24:mi:ss") + @"') AS create_time,
							T.name AS user_name FROM cms_post A INNER JOIN sys_user T ON A.creator=T.gid WHERE A.id='" + postId + @"'";
      var dtbPostRead = conn.GetDataTable(strSql);

      strPostTitle = dtbPostRead.Rows[0]["title"].ToString();
      strPostContent = dtbPostRead.Rows[0]["content"].ToString();
      strPostTime = dtbPostRead.Rows[0]["create_time"].ToString();

      intReadCounted = 0;
      // The cookie name joins "MyCmsPost_", the post id and the value of the CurrentUserGid
      // cookie, so post 12 with a gid cookie of "g1" gives "MyCmsPost_12g1"; an empty value counts
      // the view.
      if (Request.Cookies["MyCmsPost_" + postId + Request.Cookies["CurrentUserGid"]] == "")
      {
        strSql = "UPDATE cms_post SET read_count=read_count+1 WHERE id='" + postId + "'";
        conn.ExecuteNonQuery(strSql);

        // The cookie holds strCurrDate, so another view on the same date finds a matching value
        // and is not counted again.
        Response.Cookies.Append("MyCmsPost_" + postId + Request.Cookies["CurrentUserGid"] + "", strCurrDate);

        intReadCounted = 1;
      }
      else
      {
        // A missing cookie reads as null, which differs from strCurrDate, so such a view is
        // counted here too.
        if (Request.Cookies["MyCmsPost_" + postId + Request.Cookies["CurrentUserGid"]] != strCurrDate)
        {
          strSql = "UPDATE cms_post SET read_count=read_count+1 WHERE id='" + postId + "'";
          conn.ExecuteNonQuery(strSql);

          Response.Cookies.Append("MyCmsPost_" + postId + Request.Cookies["CurrentUserGid"] + "", strCurrDate);

          intReadCounted = 1;
        }
      }

      intUsePrivateAttach = 0;
      // An empty public_attach switches to the private list, and intUsePrivateAttach records that
      // choice; otherwise FetchStorageFileList is called with true.
      if (string.IsNullOrWhiteSpace(dtbPostRead.Rows[0]["public_attach"].ToString()))
      {
        intUsePrivateAttach = 1;
        strFileList = FetchStorageFileList(strRelatedKey, "cms", "post", postId).Split('|');
      }
      else
      {
        strFileList = FetchStorageFileList(strRelatedKey, "cms", "post", postId, true).Split('|');
      }

      // Only the text before the first '|' is used, split on commas with empty items dropped, so
      // "g1*a.pdf,g2*b.doc|x" gives two items.
      strFileList = strFileList[0].Split(',',StringSplitOptions.RemoveEmptyEntries);

      strAttachment = "";
      for(var i=0; i<strFileList.Length;i++)
      {
        // Each item is split on '*': part 0 goes into data-fileguid and part 1 becomes the link
        // text, so an item with no '*' throws at index 1.
        string[] strFileInfo = strFileList[i].Split('*');
        strAttachment += "<li name=\"download-file\" data-fileguid=\"" + strFileInfo[0] + "\"><a href=\"javascript:void(0)\"><i class=\"bi bi-file-earmark-arrow-down\"></i>" + strFileInfo[1] + "</a></li>";
      }

      if (intUsePrivateAttach == 1)
      {
        var strPrivateAttach = dtbPostRead.Rows[0]["private_attach"].ToString();
        // For the private list, FormatFileList receives private_attach and the HTML built so far,
        // and its result replaces strAttachment.
        strAttachment = conn.FormatFileList(strPrivateAttach, 1, "%20", strAttachment);
      }

      // read_count was read before the UPDATE, so a counted view adds one for display: a stored 5
      // shows as 6.
      if (intReadCounted == 1)
      {
        var strReadCount = dtbPostRead.Rows[0]["read_count"].ToString();
        strViewCount = Convert.ToString(Convert.ToInt64(strReadCount) + 1);
      }
      else
      {
        strViewCount = dtbPostRead.Rows[0]["read_count"].ToString();
      }

      // Marks this post's notice rows for the to_id token $userGid$ as inactive and signed now;
      // the comment delete uses the same token for creator.
      strSql = "UPDATE ic_inf_receive SET active=0, sign_time=" + strCurrTimeSql + " WHERE to_id='$userGid$' AND type_id='" + strSafeTypeId + "' AND inf_id='" + postId + "'";
      conn.ExecuteNonQuery(strSql);

      // The inner joins need the commenter's default position and its sys_dir row, so a comment
      // whose author lacks either is not listed; the oldest comments come first.
      strSql = @"SELECT A.id, A.content, TO_CHAR(A.create_time, '" + strSqlTimeFmt("YYYY-MM-DD HH24:mi:ss") + @"') AS create_time,
						T.name AS user_name, T2.name AS dept_name FROM cms_comment A 
						INNER JOIN sys_user T ON A.creator=T.gid INNER JOIN sys_user_position T1 ON T1.gid=T.default_position_gid 
					    INNER JOIN sys_dir T2 ON T1.dir_gid=T2.gid WHERE A.post_id='" + postId + "' ORDER BY A.create_time";
      dtbCmsComment = conn.GetDataTable(strSql);

      return;
    }

    /// <summary>
    /// Deletes one comment named by the query values tid and pid, and clears allow_comment on the
    /// post once it has no comments left.
    /// </summary>
    public void OnPostDeleteReply()
    {
      dtbCmsComment = new DataTable();

      string strCommentId, strReplyPostId;
      long intReplyPostId;
      dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);

      // tid must be 36 characters long after ToSafeSQL and pid must parse as a long; the failure
      // messages reuse the category and page wording.
      strCommentId = ToSafeSQL(Request.Query["tid"]);
      if (string.IsNullOrWhiteSpace(strCommentId))
      {
        strMessage = _stringLocalizer["please-specify-attribute", _stringLocalizer["including"] + _stringLocalizer["page-classification"] + _stringLocalizer["attribute"]];
        return;
      }
      else if (strCommentId.Length != 36)
      {
        strMessage = _stringLocalizer["please-specify-correct-attribute", _stringLocalizer["including"] + _stringLocalizer["page-classification"] + _stringLocalizer["attribute"]];
        return;
      }

      strReplyPostId = ToSafeSQL(Request.Query["pid"]);
      if (string.IsNullOrWhiteSpace(strReplyPostId))
      {
        strMessage = _stringLocalizer["please-specify-attribute", _stringLocalizer["including"] + _stringLocalizer["page"] + _stringLocalizer["attribute"]];
        return;
      }
      else if (!long.TryParse(strReplyPostId, out _))
      {
        strMessage = _stringLocalizer["please-specify-correct-attribute", _stringLocalizer["including"] + _stringLocalizer["page"] + _stringLocalizer["attribute"]];
        return;
      }

      // The bound id must also be positive, although the DELETE and the count use pid.
      intReplyPostId = intPostId;
      if (intReplyPostId <= 0)
      {
        strMessage = _stringLocalizer["please-specify-attribute", "ID"];
        return;
      }

      // 有删除回复权限者删除任何评论，其他人只删除自己的评论
      strSql = "DELETE FROM cms_comment WHERE id='" + strCommentId + "' AND post_id='" + strReplyPostId + "'"
        + (ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_CMS, ZalvaDex.OA.MyOfficeDefine.PRIV_REPLY_DELETE) ? "" : " AND creator='$userGid$'");
      conn.ExecuteNonQuery(strSql);

      // allow_comment is set to false only when the count reaches zero; OnPost sets it true after
      // each reply, so it tracks whether comments exist, apart from is_allow_comment.
      strSql = "SELECT COUNT(id) AS intCount FROM cms_comment WHERE post_id='" + strReplyPostId + "'";
      if (Convert.ToInt32(conn.GetDataTable(strSql).Rows[0]["intCount"]) <= 0)
      {
        strSql = "UPDATE cms_post SET allow_comment=" + ToBoolInt(false) + " WHERE id='" + strReplyPostId + "'";
        conn.ExecuteNonQuery(strSql);
      }

      return;
    }

    public void OnPost()
    {
      // op is read from the query string, so a delete request posts to this handler with
      // op=delete_reply and returns right after OnPostDeleteReply.
      strOperation = Request.Query["op"];

      if (strOperation == "delete_reply")
      {
        OnPostDeleteReply();
        return;
      }

      dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);

      if (string.IsNullOrWhiteSpace(strContent))
      {
        strMessage = _stringLocalizer["cannot-be-empty-with-label", _stringLocalizer["reply"]];
        return;
      }

      strSafeTypeId = ToSafeSQL(strTypeId);
      if (string.IsNullOrWhiteSpace(strSafeTypeId))
      {
        strMessage = _stringLocalizer["please-specify-attribute", _stringLocalizer["including"] + _stringLocalizer["page-classification"] + _stringLocalizer["attribute"]];
        return;
      }
      else if (strSafeTypeId.Length != 36)
      {
        strMessage = _stringLocalizer["please-specify-correct-attribute", _stringLocalizer["including"] + _stringLocalizer["page-classification"] + _stringLocalizer["attribute"]];
        return;
      }

      postId = intPostId;
      if (postId <= 0)
      {
        strMessage = _stringLocalizer["please-specify-attribute", "ID"];
        return;
      }

      // Unlike OnGet, this lookup does not filter on func_id and reads no access lists; it only
      // needs the category to exist.
      strSql = @"SELECT name, allow_org_id, allow_user, forbidden_org_id, forbidden_user
					FROM cms_type WHERE id='" + strSafeTypeId + "'";
      var dtbPostType = conn.GetDataTable(strSql);
      if (dtbPostType.Rows.Count <= 0)
      {
        strMessage = _stringLocalizer["not-have-correct-page-classification"];
        return;
      }

      string blnIsAllowComment;
      strSql = "SELECT is_allow_comment FROM cms_post WHERE id='" + postId + "'";
      blnIsAllowComment = conn.GetFieldValue(strSql);
      if (blnIsAllowComment == "$EOF")
      {
        strMessage = _stringLocalizer["not-have-correct-page-post"];
        return;
      }
      // Any value other than "1" refuses the reply.
      if (blnIsAllowComment != "1")
      {
        strMessage = _stringLocalizer["not-allow-reply-current-post"];
        return;
      }

      // The UNION finds the post when it is published and its creator has a sys_user_position row,
      // through any position in the first part or a non-default one in the second; UNION drops
      // duplicate rows, and user_gid of row 0 is the creator to notify.
      strSql = @"SELECT A.id, A.title, A.user_gid FROM ((SELECT T.id, T.title, T2.gid AS user_gid FROM cms_post T 
					INNER JOIN sys_user_position T1 ON T.creator=T1.user_gid 
					INNER JOIN sys_user T2 ON T1.user_gid=T2.gid WHERE T.id='" + postId + "' AND T.is_published=" + ToBoolInt(true) + ")";
      strSql += " UNION ";
      strSql += @"(SELECT T.id, T.title, T2.gid AS user_gid FROM cms_post T INNER JOIN sys_user T1 ON T.creator=T1.gid 
                    INNER JOIN sys_user T2 ON T.creator=T2.gid INNER JOIN sys_user_position T3 ON(T3.user_gid=T2.gid 
					AND T3.id NOT IN(SELECT default_position_gid FROM sys_user WHERE gid=T1.gid))
					WHERE T.id='" + postId + "' AND T.is_published=" + ToBoolInt(true) + ")) A";
      var dtbCmsPost = conn.GetDataTable(strSql);
      if (dtbCmsPost.Rows.Count <= 0)
      {
        strMessage = _stringLocalizer["not-have-correct-page-post"];
        return;
      }

      strRelatedKey = "cms_post#-#msgGuid=" + postId;
      // One new id is kept in strPostGuid for the comment id and the audit log, and a second
      // GetGuid value fills gid.
      string strPostGuid = GetGuid;
      strSql = @"INSERT INTO cms_comment(id, gid, post_id, content, create_time, creator)
					VALUES('" + strPostGuid + "', '" + GetGuid + "', '" + postId + "', '" + ToSafeSQL(strContent)
               + "', " + strCurrTimeSql + ", '" + ToSafeSQL(ZalvaDex.GVariable.CurUserGid) + "')";

      conn.ExecuteNonQuery(strSql);

      txtLogContent = ToLogJson(new
      {
        表名 = "cms_comment",
        功能 = "回复",
        文本 = strPostGuid,
        关联文本 = postId
      });

      conn.SaveAuditLog(txtLogContent, strSql);

      strSql = "";
      // A notice row for the creator is added only when someone else replies; $ID$ and $GID$ stay
      // as tokens in the SQL text.
      if (ZalvaDex.GVariable.CurUserGid != dtbCmsPost.Rows[0]["user_gid"].ToString())
      {
        strSql += @"INSERT INTO ic_inf_receive(id, gid, inf_type, type_id, to_id, inf_id, active, create_time)
						VALUES('$ID$', '$GID$', " + (int)emDocType.insread + ", '" + strSafeTypeId + "', '" + dtbCmsPost.Rows[0]["user_gid"]
                     + "', '" + postId + "', 1, " + strCurrTimeSql + ");" + strLineBreak;
      }

      // Order matters: every notice row of the post is reactivated first, then the replier's row,
      // matched through the CurrentUserGid cookie, is set to -1, and finally the post's
      // allow_comment is set to true.
      strSql += @"UPDATE ic_inf_receive SET active=1, sign_time=NULL WHERE type_id='" + strSafeTypeId + "' AND inf_id='" + postId + "';"
                  + strLineBreak;
      strSql += @"UPDATE ic_inf_receive SET active=-1, sign_time=NULL WHERE type_id='" + strSafeTypeId + "' AND inf_id='" + postId + "' AND to_id='" + ToSafeSQL(Request.Cookies["CurrentUserGid"]) + "';"
                  + "UPDATE cms_post SET allow_comment=" + ToBoolInt(true) + " WHERE id='" + postId + "';";

      conn.ExecuteNonQuery(strSql);
      // The display fields are cleared because OnPost does not reload the post.
      strPostContent = "";
      strDeptName = "";
      strUserName = "";
      strPostTime = "";
      strViewCount = "";
      strAttachment = "";

      return;
    }
  }
}
