/*
 * Shows one CMS post of a given type with its attachments and comments, and accepts new comments.
 * Page fields are rebuilt on every request, so both handlers resolve the type name and reload the
 * post joined to its department, plus its comments when they are allowed. OnGet then increments
 * the view count, commits, and gathers the user's roles. OnPost inserts the posted comment under
 * the session's user id and commits only when the insert succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA.Models;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.office.cms.post;

[ValidateAntiForgeryToken]
[Authorize]
public class readModel(IStringLocalizer<readModel> stringLocalizer) : CmsPageModel
{
    private readonly IStringLocalizer<readModel> _stringLocalizer = stringLocalizer;
    /// <summary>
    /// Used only to fetch the type name. The post is found by id alone, so the heading follows
    /// type_id even if the post belongs to another type.
    /// </summary>
    [BindProperty(Name = "type_id", SupportsGet = true)]
    public string? strTypeId { get; set; }

    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPostId { get; set; }

    [BindProperty]
    public string? strContent { get; set; }

    public string? strTypeName { get; set; }
    public string? strPostTitle, strDeptName, strUserName, strPostTime, strViewCount, strPostContent;
    public string? strAttachment;
    public bool IsAllowComment;
    public DataTable? dtbCmsComment;
    private string? strRoleList;
    private long intUserId;
    private string? strUserRoles;
    private string? strReaders;
    public string? strMessage;
    public void OnGet()
    {
        DataTable dtbPost;
        AdoHelper ado = new();
        string SQL;

        SQL = "SELECT type_name from cms_type where type_id= @type_id ";
        List<AdoParameter> lstType = [];
        // A TryParse failure leaves typeId 0, which looks up type 0.
        lstType.Add(AdoParameter.Create("@type_id", long.TryParse(strTypeId, out long typeId) ? typeId : 0L));
        strTypeName = ado.ExecuteScalar<string?>(SQL, lstType);
        SQL = "SELECT a.*,b.dept_name from cms_post a,dept b where a.dept_id=b.dept_id and post_id= @post_id ";
        List<AdoParameter> lstPost = [];
        lstPost.Add(AdoParameter.Create("@post_id", intPostId));
        dtbPost = ado.ExecuteDataTable(SQL, lstPost);
        // Inner join: a post whose dept_id has no dept row is not found, leaving the display
        // fields null.
        if (dtbPost.Rows.Count > 0)
        {
            strPostTitle = dtbPost.Rows[0]["post_title"].ToString();
            strDeptName = dtbPost.Rows[0]["dept_name"].ToString();
            strUserName = dtbPost.Rows[0]["user_name"].ToString();
            // Formatted to the minute, so a time of 14:05:33 shows as 14:05 after the date.
            strPostTime = DateTime.Parse(dtbPost.Rows[0]["create_time"].ToString()!).ToString("yyyy-MM-dd HH:mm");
            strViewCount = dtbPost.Rows[0]["view_count"].ToString();
            strPostContent = dtbPost.Rows[0]["post_content"].ToString();
            strAttachment = GetAttachmenDtb(dtbPost.Rows[0]["attachment"].ToString());
            // Only 1 enables comments; other numbers leave dtbCmsComment null, and non-numeric
            // text throws.
            if (Int32.Parse(dtbPost.Rows[0]["allow_comment"].ToString()!) == 1)
            {
                IsAllowComment = true;
                SQL = @"SELECT * from cms_comment where post_id= @post_id ";
                List<AdoParameter> lstPara = [];
                lstPara.Add(AdoParameter.Create("@post_id", intPostId));

                dtbCmsComment = ado.ExecuteDataTable(SQL, lstPara);


            }
            else
                IsAllowComment = false;
        };
        // Runs on every GET, even when no post matched; the update then touches no row.
        SQL = @"update cms_post set view_count=view_count + 1 where post_id= @post_id ";
        List<AdoParameter> list = [];
        list.Add(AdoParameter.Create("@post_id", intPostId));
        ado.ExecuteNonQuery(SQL, list);
        ado.SqlTransactionCommit();
        intUserId = long.Parse(HttpContext.Session.GetString("UserId")!);
        List<AdoParameter> lstUser = [];
        lstUser.Add(AdoParameter.Create("@user_id", intUserId));
        // string_agg joins all the user's role ids with '|': roles 3 and 7 give "3|7", wrapped as
        // "|3|7|". A NULL aggregate read as null gives "||".
        strUserRoles = "|" + ado.ExecuteScalar<string?>("select string_agg(role_id::text, '|') from user_role where user_id= @user_id ", lstUser) + "|";
        if (strUserRoles == "" || strUserRoles == null)
            strUserRoles = "|2') )";
    }

    public void OnPost()
    {
        DataTable dtbPost;
        AdoHelper ado = new();
        string SQL;

        SQL = "SELECT type_name from cms_type where type_id= @type_id ";
        List<AdoParameter> lstType = [];
        lstType.Add(AdoParameter.Create("@type_id", long.TryParse(strTypeId, out long typeId) ? typeId : 0L));
        strTypeName = ado.ExecuteScalar<string?>(SQL, lstType);
        SQL = "SELECT a.*,b.dept_name from cms_post a,dept b where a.dept_id=b.dept_id and post_id= @post_id ";
        List<AdoParameter> lstPost = [];
        lstPost.Add(AdoParameter.Create("@post_id", intPostId));
        dtbPost = ado.ExecuteDataTable(SQL, lstPost);
        if (dtbPost.Rows.Count > 0)
        {
            strPostTitle = dtbPost.Rows[0]["post_title"].ToString();
            strDeptName = dtbPost.Rows[0]["dept_name"].ToString();
            strUserName = dtbPost.Rows[0]["user_name"].ToString();
            strPostTime = DateTime.Parse(dtbPost.Rows[0]["create_time"].ToString()).ToString("yyyy-MM-dd HH:mm");
            strViewCount = dtbPost.Rows[0]["view_count"].ToString();
            strPostContent = dtbPost.Rows[0]["post_content"].ToString();
            strAttachment = GetAttachmenDtb(dtbPost.Rows[0]["attachment"].ToString());
            if (Int32.Parse(dtbPost.Rows[0]["allow_comment"].ToString()) == 1)
            {
                IsAllowComment = true;
                SQL = @"SELECT * from cms_comment where post_id= @post_id ";
                List<AdoParameter> lstPara = [];
                lstPara.Add(AdoParameter.Create("@post_id", intPostId));

                dtbCmsComment = ado.ExecuteDataTable(SQL, lstPara);


            }
            else
                IsAllowComment = false;

        }

        //提交留言
        SQL = @" INSERT INTO cms_comment (post_id,content,user_id,create_time)
        VALUES (@post_id,@content,@user_id,@create_time) ";

        // long.Parse needs the session's UserId to be a number; otherwise it throws before the
        // insert.
        long m = long.Parse(HttpContext.Session.GetString("UserId")!);

        List<AdoParameter> list = [];

        list.Add(AdoParameter.Create("@post_id", intPostId));
        // strContent comes from the form; a missing field passes null through despite the !
        // operator.
        list.Add(AdoParameter.Create("@content", strContent!));
        list.Add(AdoParameter.Create("@user_id", m));
        // DateTime.Now stores the server's local time, not UTC.
        list.Add(AdoParameter.Create("@create_time", DateTime.Now));
        try
        {
            ado.ExecuteNonQuery(SQL, list);
            strMessage = "okClear";
        }
        catch (Exception ex)
        {

            // Returning here skips SqlTransactionCommit, so only a successful insert reaches the
            // commit.
            strMessage = GetExceptionMsg(ex);
            return;
        }
        ado.SqlTransactionCommit();
    }
}
