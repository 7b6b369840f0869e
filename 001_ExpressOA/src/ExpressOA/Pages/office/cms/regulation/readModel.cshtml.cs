/*
 * Shows one CMS post to a user who passes the reader filter, and on POST adds a comment to that
 * post. OnGet and OnPost both load the post joined to its department, with a WHERE clause from
 * ReaderFilter whose parameters go into the same list as @post_id. When the post allows comments,
 * both handlers also load its comments. OnGet then raises the view count, commits, and builds a
 * pipe-wrapped role list for the session user. OnPost inserts the comment as the session user and
 * commits only if the insert succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA.Models;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.cms.regulation;

[Authorize]
[ValidateAntiForgeryToken]
public class readModel(IStringLocalizer<readModel> stringLocalizer) : CmsPageModel
{
    private readonly IStringLocalizer<readModel> _stringLocalizer = stringLocalizer;
    /// <summary>
    /// Bound from the request on GET as well as POST, so both handlers know which post to load.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPostId { get; set; }

    /// <summary>
    /// Comment text; without SupportsGet it is bound only on POST.
    /// </summary>
    [BindProperty]
    public string? strContent { get; set; }
    /// <summary>
    /// Display fields, left null when the post is missing or the reader filter excludes it.
    /// </summary>
    public string? strPostTitle, strDeptName, strUserName, strPostTime, strViewCount, strPostContent;
    public string? strAttachment;
    public bool IsAllowComment;
    public DataTable? dtbCmsComment;
    private long intUserId;
    private string? strUserRoles;
    public string? strMessage;
    public void OnGet()
    {
        DataTable dtbPost;
        AdoHelper ado = new();
        string SQL;

        List<AdoParameter> lstPost = [];
        // If the reader filter matches nothing, no row comes back and every display field stays
        // null.
        SQL = "SELECT a.*,b.dept_name from cms_post a,dept b where a.dept_id=b.dept_id and post_id= @post_id " + ReaderFilter(lstPost);
        lstPost.Add(AdoParameter.Create("@post_id", intPostId));
        dtbPost = ado.ExecuteDataTable(SQL, lstPost);
        if (dtbPost.Rows.Count > 0)
        {
            strPostTitle = dtbPost.Rows[0]["post_title"].ToString();
            strDeptName = dtbPost.Rows[0]["dept_name"].ToString();
            strUserName = dtbPost.Rows[0]["user_name"].ToString();
            // The stored time is parsed and reformatted to minute precision, so seconds are
            // dropped.
            strPostTime = DateTime.Parse(dtbPost.Rows[0]["create_time"].ToString()).ToString("yyyy-MM-dd HH:mm");
            strViewCount = dtbPost.Rows[0]["view_count"].ToString();
            strPostContent = dtbPost.Rows[0]["post_content"].ToString();
            strAttachment = GetAttachmenDtb(dtbPost.Rows[0]["attachment"].ToString());
            // Only the value 1 enables comments, and a value that is not a number throws here.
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


        };
        // Runs whether or not the post was found or readable.
        SQL = @"update cms_post set view_count=view_count + 1 where post_id= @post_id ";
        List<AdoParameter> list = [];
        list.Add(AdoParameter.Create("@post_id", intPostId));
        ado.ExecuteNonQuery(SQL, list);

        // The update was issued on this same ado instance, and this call commits it.
        ado.SqlTransactionCommit();
        // long.Parse throws if the session has no UserId.
        intUserId = long.Parse(HttpContext.Session.GetString("UserId")!);
        List<AdoParameter> lstUser = [];
        lstUser.Add(AdoParameter.Create("@user_id", intUserId));
        // string_agg joins role ids as "2|5", which becomes "|2|5|", so any role can be matched as
        // "|id|"; with no roles the scalar adds nothing and the result is "||".
        strUserRoles = "|" + ado.ExecuteScalar<string?>("select string_agg(role_id::text, '|') from user_role where user_id= @user_id ", lstUser) + "|";
        if (strUserRoles == "" || strUserRoles == null)
            strUserRoles = "|2') )";
    }

    /// <summary>
    /// 阅读人条件（同 query 页）：当前用户在文章的阅读人中
    /// </summary>
    private string ReaderFilter(List<AdoParameter> list)
    {
        // The user id comes from the "UserID" claim here, while the handlers read it from the
        // session.
        string? strUserId = User.FindFirst("UserID")?.Value;
        // Each pattern has a tag and a claim value, e.g. DeptCode D01 gives "%#department#,D01,%".
        list.Add(AdoParameter.Create("@department", "%#department#," + User.FindFirst("DeptCode")?.Value + ",%"));
        list.Add(AdoParameter.Create("@department_level", "%#department-level#," + User.FindFirst("DeptLevelCode")?.Value + "%"));
        list.Add(AdoParameter.Create("@job_level", "%#job-level#," + User.FindFirst("JobCode")?.Value + "%"));
        list.Add(AdoParameter.Create("@membership_area", "%#membership-area#," + User.FindFirst("MemberCode")?.Value + "%"));
        list.Add(AdoParameter.Create("@public_area", "%#public-area#," + User.FindFirst("MemberArea")?.Value + "%"));
        list.Add(AdoParameter.Create("@user", "%#user#," + strUserId + ",%"));
        // For UserID 42 this gives "%,u42,%" and matches a to_be_read_id list that contains
        // ",u42,".
        list.Add(AdoParameter.Create("@to_be_read", "%,u" + strUserId + ",%"));
        // A readers list containing ",1," or a to_be_read_id containing ",0," admits every user.
        return "and (readers like '%,1,%' or readers like @department or readers like @department_level or readers like @job_level or readers like @membership_area"
            + " or readers like @public_area or readers like @user or to_be_read_id like '%,0,%' or to_be_read_id like @to_be_read) ";
    }

    public void OnPost()
    {
        DataTable dtbPost;
        AdoHelper ado = new();
        string SQL;

        List<AdoParameter> lstPost = [];
        // The post is reloaded so the page can show it again after the comment is submitted.
        SQL = "SELECT a.*,b.dept_name from cms_post a,dept b where a.dept_id=b.dept_id and post_id= @post_id " + ReaderFilter(lstPost);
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

        // Takes the author id from the session, and throws if it is missing.
        long m = long.Parse(HttpContext.Session.GetString("UserId")!);

        List<AdoParameter> list = [];

        list.Add(AdoParameter.Create("@post_id", intPostId));
        list.Add(AdoParameter.Create("@content", strContent!));
        list.Add(AdoParameter.Create("@user_id", m));
        // The server's local time is stored as the comment time.
        list.Add(AdoParameter.Create("@create_time", DateTime.Now));

        try
        {
            ado.ExecuteNonQuery(SQL, list);
            strMessage = "okClear";

        }
        catch (Exception ex)
        {

            // On failure the handler returns before SqlTransactionCommit, so the insert is never
            // committed.
            strMessage = GetExceptionMsg(ex);
            return;
        }
        ado.SqlTransactionCommit();
    }
}
