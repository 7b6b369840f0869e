/*
 * Streams an image from the images folder under wwwroot, named by the bound id including its
 * extension, with a content type inferred from that extension.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.io;

[EnableRateLimiting("openEndpoints")]
public class imagesModel : PageModel
{
    [BindProperty(Name = "id", SupportsGet = true)]
    public string strId { get; set; }

    private string _strImagePath;

    public ActionResult OnGet()
    {
        // 图片按编号（含扩展名）取自 wwwroot/images，编号只取文件名部分
        _strImagePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "images", Path.GetFileName(strId ?? string.Empty));
        // An empty id or a file that does not exist returns 404 instead of an empty body.
        if (string.IsNullOrEmpty(strId) || !System.IO.File.Exists(_strImagePath))
        {
            return NotFound();
        }
        // An unknown extension leaves the type null, so the response falls back to
        // application/octet-stream.
        new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(_strImagePath, out string strContentType);
        return PhysicalFile(_strImagePath, strContentType ?? "application/octet-stream");
    }
}
