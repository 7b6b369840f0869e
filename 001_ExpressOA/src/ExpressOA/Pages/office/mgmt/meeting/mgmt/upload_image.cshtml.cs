using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.StaticFiles;
using Brasator.FlowCore.Flow;
using Microsoft.Extensions.Localization;
namespace ExpressOA.Pages.office.mgmt.meeting.mgmt;

/// <summary>
/// Caps the whole request and the multipart body at 20 * 1024 * 1024 = 20971520 bytes. Antiforgery
/// is off for this page, so a post needs only sign-in.
/// </summary>
[Authorize]
[RequestSizeLimit(20 * 1024 * 1024)]
[RequestFormLimits(MultipartBodyLengthLimit = 20 * 1024 * 1024)]
[IgnoreAntiforgeryToken]
public class upload_imageModel : PageModel
{
    private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

    public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// The parameter name "upload" must match the form field name, or the file binds as null.
    /// </summary>
    public ActionResult OnPost(IFormFile upload)
    {
        return new EmptyResult();
    }
}
