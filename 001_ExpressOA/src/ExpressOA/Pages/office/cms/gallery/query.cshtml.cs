using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Brasator.FlowCore.Office;
using ExpressOA.Models;
#pragma warning disable

namespace ExpressOA.Pages.office.cms.gallery;

/// <summary>
/// 画廊－查询
/// </summary>
[ValidateAntiForgeryToken]
[Authorize]
public class queryModel : PageModel
{
    /// <summary>
    /// </summary>
    private readonly IStringLocalizer<queryModel> _stringLocalizer;
    /// <summary>
    /// 
    /// </summary>
    /// <param name="stringLocalizer"></param>
    /// <date>2022-10-26 09:52:18 星期二</date>
    public queryModel(IStringLocalizer<queryModel> stringLocalizer)  
    {  
        // Resources are looked up by this type's full name, so the events queryModel has its own
        // set.
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// These three are bound only on POST, so a GET leaves them null.
    /// </summary>
    [BindProperty]
    public string strPostTitle { get; set; } = null!;
    /// <summary>
    /// Bound as plain text, with no date parsing at binding time.
    /// </summary>
    [BindProperty]
    public string strBeginTime { get; set; } = null!;
    [BindProperty]
    public string strEndTime { get; set; } = null!;
    /// <summary>
    /// A page model is created per request, so this starts false every time.
    /// </summary>
    public bool isPost = false;
    public long TotalItems = 0L;
    private string strDeptIds = null!;
    private string strTitleTerm = null!;
    private string strTimeTerm = null!;
    /// <summary>
    /// Nullable, so the view has to allow for there being no result table.
    /// </summary>
    public DataTable? dtbCmsPost;
    public string strMessage = null!;
    /// <summary>
    /// 
    /// </summary>
    /// <date>2023-09-13 09:52:18 星期二</date>
    public void OnGet() { } // OnGet

    /// <summary>
    /// 
    /// </summary>
    /// <date>2023-05-16 09:52:18 星期二</date>
    public void OnPost()
    {
        isPost = true;
        dtbCmsPost = CmsPosts.List(CmsPosts.SectionTypeId(PostType.Gallery), true, strPostTitle, strBeginTime, strEndTime, 1, 1000, out TotalItems);
    } // OnPost

    /// <summary>
    /// 获取最新更新图片的附件id
    /// </summary>
    /// <param name="readers">通知id组成</param>
    /// <returns>通知id和附件id串</returns>
    /// <date>2022-10-25 02:26 星期二</date>
    public string GetNew(string readers) { return readers == null || readers == "|2" ? "new.gif" : ""; } // GetNew
    /// <summary>
    /// 画廊缩略图
    /// </summary>
    /// <param name="postId"></param>
    /// <param name="attachmentId"></param>
    /// <param name="homePicture"></param>
    /// <returns></returns>
    /// <date>2022-10-25 09:52:18 星期二</date>
    public string DisplayGalleryThumbnail(string postId, string attachmentId, string homePicture)
    { return long.TryParse(postId, out long id) ? CmsPosts.ImageTag(id, homePicture) : ""; } // DisplayGalleryThumbnail
} // end class
