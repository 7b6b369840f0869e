using System.Runtime.CompilerServices;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.flow.query;

#nullable disable
/// <summary>
/// Only authenticated users reach this page.
/// </summary>
[Authorize]

public class deleteModel : PageModel
{
    // 定义本地化资源
    private readonly IStringLocalizer<deleteModel> _stringLocalizer;


    [MethodImpl(MethodImplOptions.NoInlining)]
    public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
    {

    }

    public string strMessage;

    /// <summary>
    /// Bound from the "run_id" request value on GET. A missing or non-numeric value leaves it at 0
    /// and adds a model state error only for a bad value.
    /// </summary>
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId { get; set; }


    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnGet()
    {

    }
}
