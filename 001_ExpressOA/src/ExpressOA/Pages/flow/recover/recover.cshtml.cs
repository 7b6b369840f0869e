/*
 * Restores recycle-bin workflow runs named in the id_str request value: on GET,
 * indexModel.AllowedIds narrows the ids to those the current user may handle, given whether the
 * user holds the PrivAuth role, then FlowRunDao.Recover runs for each one and the count is
 * reported.
 */
using System.Runtime.CompilerServices;
using Brasator.FlowCore;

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
        _stringLocalizer = stringLocalizer;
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
        // id_str 中回收站里该用户可以处理的工作
        List<long> listRunId = indexModel.AllowedIds(strIds, User.Identity.Name, User.IsInRole(ExpressOA.Common.SecurityAdmin.PrivAuth));
        // When no id passes the filter, nothing is recovered and only the message is set.
        if (listRunId.Count == 0)
        {
            strMessage = "回收站中没有可处理的工作";
            return;
        }
        foreach (long lngRunId in listRunId)
            FlowRunDao.Recover(lngRunId, User.Identity.Name);
        // The count is the number of ids passed to Recover, so three allowed ids give "已恢复 3 项工作".
        strMessage = "已恢复 " + listRunId.Count + " 项工作";
    }
}
