using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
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
    /// <summary>
    /// Bound from "id" on GET and POST alike; a missing or non-numeric id leaves 0.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPostId { get; set; }
    /// <summary>
    /// Bound only on POST, so it stays null on GET.
    /// </summary>
    [BindProperty]
    public string strContent { get; set; } = null!;
    private long intCurrentUserId;
    private string strDeptIds = null!;
    /// <summary>
    /// Public fields are never model-bound; they only carry values to the view and stay null until
    /// set.
    /// </summary>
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
    public void OnGet() { } // OnGet

    /// <summary>
    /// 
    /// </summary>
    /// <date>2023-05-16 09:52:18 星期二</date>
    public void OnPost() { } // OnPost
    
} // end class
