/*
 * Serves a stylesheet from the css folder under wwwroot, chosen by the bound id, copying its text
 * into strHtmlText for the view and setting a text/css content type.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;

namespace ZalvaDex.Pages.io;

[EnableRateLimiting("openEndpoints")]
public class cssModel : PageModel
{
    [BindProperty(Name = "id", SupportsGet = true)]
    public string strId { get; set; }

    public string strHtmlText;
    private string _strCssText;

    public void OnGet()
    {
        // 样式表按编号取自 wwwroot/css/{id}.css，编号只取文件名部分
        string strPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "css", Path.GetFileName(strId ?? string.Empty) + ".css");
        // A missing file gives an empty stylesheet rather than a 404.
        _strCssText = System.IO.File.Exists(strPath) ? System.IO.File.ReadAllText(strPath) : string.Empty;
        strHtmlText = _strCssText;
        Response.ContentType = "text/css; charset=utf-8";
    }
}
