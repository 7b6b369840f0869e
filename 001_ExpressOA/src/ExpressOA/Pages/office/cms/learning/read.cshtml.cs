/*
 * Shows one learning-notes post with its attachments and comments, and takes new comments. OnGet
 * loads the post from the learning section and fills the display fields, counting a view only on
 * GET. OnPost runs OnGet first to rebuild that state, then saves the comment when allowed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Brasator.FlowCore.Office;
using ExpressOA.Models;
#pragma warning disable

namespace ExpressOA.Pages.office.cms.learning;

/// <summary>
/// 学习笔记－展示
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public class readModel : PageModel
{
    /// <summary>
    /// </summary>
    private readonly IStringLocalizer<readModel> _stringLocalizer;
    /// <summary>
    /// 
    /// </summary>
    /// <param name="stringLocalizer"></param>
    /// <date>2023-03-28 09:52:18 星期二</date>
    public readModel(IStringLocalizer<readModel> stringLocalizer)  
    {  
        _stringLocalizer = stringLocalizer;
    }
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPostId { get; set; }
    [BindProperty]
    public string strContent { get; set; } = null!;
    private long intCurrentUserId;
    private string strDeptIds = null!;
    public string strPostTitle = null!;
    public string strDeptName = null!;
    public string strUserName = null!;
    public string strPostTime = null!;
    public string strViewCount = null!;
    public string strPostContent = null!;
    public string strAttachment = null!;
    public bool IsAllowComment = false;
    public DataTable dtbCmsComment = null!;
    public string strMessage = null!;
    /// <summary>
    /// 
    /// </summary>
    /// <date>2023-09-13 09:52:18 星期一</date>
    public void OnGet()
    {
        DataRow drPost = CmsPosts.Read(intPostId, CmsPosts.SectionTypeId(PostType.Learning), true);
        // A null row leaves strPostTitle null, and OnPost relies on that to skip saving for a
        // missing post.
        if (drPost == null)
        {
            strMessage = _stringLocalizer["not-have-page-post"];
            return;
        }
        strPostTitle = drPost["post_title"].ToString();
        strDeptName = drPost["dept_name"].ToString();
        strUserName = drPost["user_name"].ToString();
        strPostTime = ((DateTime)drPost["create_time"]).ToString("yyyy-MM-dd HH:mm");
        // Adds one for the current visit before AddView records it: a stored view_count of 0
        // displays as 1.
        strViewCount = (Convert.ToInt32(drPost["view_count"]) + 1).ToString();
        strPostContent = drPost["post_content"].ToString();
        strAttachment = CmsPosts.FileListHtml(intPostId);
        IsAllowComment = Convert.ToInt32(drPost["is_allow_comment"]) == 1;
        // Comments are read only for posts whose is_allow_comment is 1; for others dtbCmsComment
        // is null.
        dtbCmsComment = IsAllowComment ? CmsPosts.Comments(intPostId) : null;
        // Without this check, each comment POST would also count as a view, because OnPost calls
        // OnGet.
        if (HttpMethods.IsGet(Request.Method))
            CmsPosts.AddView(intPostId);
    } // OnGet

    /// <summary>
    /// 
    /// </summary>
    /// <date>2023-05-16 09:52:18 星期二</date>
    public void OnPost()
    {
        OnGet();
        // Returns without saving when the post was not found, comments are off, or the text is
        // empty or whitespace.
        if (strPostTitle == null || !IsAllowComment || string.IsNullOrWhiteSpace(strContent))
            return;
        CmsPosts.AddComment(intPostId, strContent, HttpContext.Connection.RemoteIpAddress?.ToString());
        // The comment list is read again so the new comment appears at once, and strMessage holds
        // the literal "okClear".
        dtbCmsComment = CmsPosts.Comments(intPostId);
        strMessage = "okClear";
    } // OnPost
    
} // end class
