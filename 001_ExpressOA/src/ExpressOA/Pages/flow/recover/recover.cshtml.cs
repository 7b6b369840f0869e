using System.Runtime.CompilerServices;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.flow.recover;

#nullable disable
/// <summary>
/// Only authenticated users reach this page.
/// </summary>
[Authorize]

public class recoverModel : PageModel
{
    // 定义本地化资源
    private readonly IStringLocalizer<recoverModel> _stringLocalizer;


    [MethodImpl(MethodImplOptions.NoInlining)]
    public recoverModel(IStringLocalizer<recoverModel> stringLocalizer)
    {

    }

    public string strMessage;


    /// <summary>
    /// Bound from the "id_str" request value, including the query string on GET.
    /// </summary>
    [BindProperty(Name = "id_str", SupportsGet = true)]
    public string strIds { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnGet()
    {

    }
}
