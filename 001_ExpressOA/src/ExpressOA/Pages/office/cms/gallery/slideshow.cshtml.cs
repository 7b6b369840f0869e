/*
 * Loads a gallery post's images for a slideshow and can move the image chosen by the "guid" value
 * to the front. When the post is not found, only strMessage is set and listImages stays null.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore.Office;
using ExpressOA.Models;
#pragma warning disable

namespace ExpressOA.Pages.office.cms.gallery;

/// <summary>
/// 文章－画廊－幻灯
/// </summary>
[Authorize]
public class slideshowModel : PageModel
{
    /// <summary>
    /// 
    /// </summary>
    private readonly IStringLocalizer<slideshowModel> _stringLocalizer;
    /// <summary>
    /// 
    /// </summary>
    /// <param name="stringLocalizer"></param>
    /// <date>2022-10-20 10:52:18 星期二</date>
    public slideshowModel(IStringLocalizer<slideshowModel> stringLocalizer)  
    {  
        _stringLocalizer = stringLocalizer;
    }
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPostId { get; set; }
    [BindProperty(Name = "guid", SupportsGet = true)]
    public string strFileGuid { get; set; } = null!;
    private long intCurrentUserId;
    private string strDeptIds = null!;
    public List<string> listImages = null!;
    public string strPostTitle = null!;
    public string strMessage = null!;
    /// <summary>
    /// 
    /// </summary>
    /// <date>2022-10-20 09:52:18 星期二</date>
    public void OnGet()
    {
        System.Data.DataRow drPost = CmsPosts.Read(intPostId, CmsPosts.SectionTypeId(PostType.Gallery), true);
        if (drPost == null)
        {
            strMessage = _stringLocalizer["not-have-page-post"];
            return;
        }
        strPostTitle = drPost["post_title"].ToString();
        listImages = CmsPosts.Images(intPostId);
        // With no guid there is no tag to match, so the order from CmsPosts.Images is kept.
        string strFirst = string.IsNullOrEmpty(strFileGuid) ? "" : CmsPosts.ImageTag(intPostId, strFileGuid);
        // Sources found inside the tag built for the guid sort first, and OrderBy is stable, so
        // the rest keep their order: [a, b, c] with b matching becomes [b, a, c].
        if (strFirst != "")
            listImages = listImages.OrderBy(src => strFirst.Contains(src) ? 0 : 1).ToList();
    } // OnGet
} // end class
