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
/// 文章－画廊
/// </summary>
[Authorize]
public class indexModel : PageModel
{
    /// <summary>
    /// </summary>
    private readonly IStringLocalizer<indexModel> _stringLocalizer;
    /// <summary>
    /// 
    /// </summary>
    /// <param name="stringLocalizer"></param>
    /// <date>2022-10-20 09:52:18 星期二</date>
    public indexModel(IStringLocalizer<indexModel> stringLocalizer)  
    {  
        // Resources are looked up by this type's full name, so this indexModel gets different
        // strings from the events indexModel.
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// Bound from the "pager" query value; when it is absent or non-numeric it stays 0.
    /// </summary>
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; }
    public long TotalItems = 0L;
    /// <summary>
    /// Rounds up: 31 items at 15 per page give (31 + 14) / 15 = 3 pages, and 0 items give 0 pages.
    /// A PageSize of 0 would throw on division.
    /// </summary>
    public long TotalPages => (((TotalItems + PageSize) - 1) / PageSize);
    public int PageSize = 15;
    private long intCurrentUserId;
    public string strPager = null!;
    public DataTable? dtbCmsPost;
    public string strMessage = null!;
    /// <summary>
    /// 
    /// </summary>
    /// <date>2022-10-20 09:52:18 星期二</date>
    public void OnGet()
    {
        dtbCmsPost = CmsPosts.List(CmsPosts.SectionTypeId(PostType.Gallery), true, "", null, null, Math.Max(1, CurrentPage), PageSize, out TotalItems);
    } // OnGet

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
