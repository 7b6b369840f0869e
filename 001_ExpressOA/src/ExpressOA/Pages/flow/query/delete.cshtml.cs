/*
 * Moves one flow run, chosen by the run_id query value, toward deletion through FlowRunDao.Destroy
 * on a plain GET, but only for the run's starter or a monitor of that run; every outcome is
 * reported only as text in strMessage.
 */
using System.Runtime.CompilerServices;
using System.Data;
using Brasator.FlowCore;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.flow.query;

#nullable disable
[Authorize]

public class deleteModel : PageModel
{
    // 定义本地化资源
    private readonly IStringLocalizer<deleteModel> _stringLocalizer;


    [MethodImpl(MethodImplOptions.NoInlining)]
    public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    public string strMessage;

    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId { get; set; }


    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnGet()
    {
        // 发起人或监控人把工作放入回收站
        string strUserId = User.Identity.Name;
        DataTable dtb = FlowRunDao.SelectByRunId(longRunId);
        // The short-circuit skips Rows[0] when no row came back, and any nonzero delete_flag is
        // reported as a missing run.
        if (dtb.Rows.Count == 0 || Convert.ToInt32(dtb.Rows[0]["delete_flag"]) != 0)
        {
            strMessage = "工作不存在！";
            return;
        }
        if (Convert.ToString(dtb.Rows[0]["begin_user"]) != strUserId && !WorkflowCore.IsMonitor(longRunId, strUserId))
        {
            strMessage = "无删除此工作的权限！";
            return;
        }
        FlowRunDao.Destroy(longRunId, strUserId);
        strMessage = "工作已删除";
    }
}
