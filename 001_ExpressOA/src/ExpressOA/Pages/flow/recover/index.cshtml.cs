/*
 * Lists and restores runs in the recycle bin (delete_flag = 1). OnGet fills the flow dropdown.
 * OnPostQuery and OnPostRecove both call OnGet and then the private Query, which checks the posted
 * filters and returns matching rows, or null. OnPostRecove restores every row Query returns, not a
 * hand-picked subset. The static AllowedIds is also used by the delete page to narrow an id list
 * to what the user may handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brasator.FlowCore;
using ExpressOA.Data;
using System.Data;
using System.Runtime.CompilerServices;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.flow.recover;

#nullable disable
/// <summary>
/// Only authenticated users reach this page.
/// </summary>
[Authorize]

public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;

    [MethodImpl(MethodImplOptions.NoInlining)]


    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// BindProperty without SupportsGet, so these filter values bind on POST only and are empty on
    /// a plain GET.
    /// </summary>
    [BindProperty]
    public List<SelectListItem> listFlowId { get; set; } // 流程列表
    //查询条件
    [BindProperty]
    public string? strFlowId { get; set; }  //流程ID

    [BindProperty]
    public string? ToId { get; set; } //经办人

    [BindProperty]
    public string? strBeginDate { get; set; } //开始时间

    [BindProperty]
    public string? strEndDate { get; set; } //结束时间

    [BindProperty]
    public string? strRunId { get; set; } //查询文号

    [BindProperty]
    public string? strRunName { get; set; } //查询主题


    /// <summary>
    /// Plain fields, never bound from the request.
    /// </summary>
    public bool isQuery;//是否点了查询按钮
    public bool isPost;//是否点了恢复按钮

    public long TotalItems; //总共的记录条数
    public DataTable dtbFlowRun; //数据表
    public string strMessage; //信息返回

    /// <summary>
    /// The admin flag is sent as "True" or "False" and cast with ::boolean. Both the list and the
    /// user id are wrapped in commas, so manage_user "12,7" becomes ",12,7,", which matches ",7,"
    /// but not ",1,". strFlowId is not bound on GET, so no item is selected there; on POST the
    /// posted flow is selected.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnGet()
    {
        // 流程列表（系统管理员为全部，否则为自己管理的流程与自己删除过工作的流程）
        listFlowId = Funs.DB.ToDataTable("SELECT t.flow_id, t.flow_name FROM org_flow_type t WHERE @0::boolean"
            + " OR instr(',' || COALESCE(t.manage_user, '') || ',', ',' || @1 || ',') > 0"
            + " OR EXISTS (SELECT 1 FROM org_flow_run r WHERE r.flow_id = t.flow_id AND r.delete_user = @1) ORDER BY t.flow_id",
            User.IsInRole(ExpressOA.Common.SecurityAdmin.PrivAuth).ToString(), User.Identity.Name)
            .Rows.Cast<DataRow>().Select(dr => new SelectListItem(Convert.ToString(dr["flow_name"]), Convert.ToString(dr["flow_id"]), Convert.ToString(dr["flow_id"]) == strFlowId)).ToList();
    }

    /// <summary>
    /// Runs as the POST handler named "Query", chosen by the handler value in the request.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnPostQuery()
    {
        // Rebuilds the dropdown on every POST and reselects the posted flow.
        OnGet();
        isQuery = true;
        dtbFlowRun = Query();
        // Null means Query rejected a filter and has already set strMessage; TotalItems stays 0.
        if (dtbFlowRun == null)
            return;
        TotalItems = dtbFlowRun.Rows.Count;
        if (TotalItems == 0)
            strMessage = "回收站中没有符合条件的工作";
    }

    /// <summary>
    /// Runs as the POST handler named "Recove". The handler value must match this spelling or the
    /// POST does not reach this method.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnPostRecove()
    {
        // 恢复符合条件的全部工作
        OnGet();
        isPost = true;
        // Uses the same filters as the search, so with every filter blank it restores all runs in
        // the bin that this user may see.
        DataTable dtb = Query();
        if (dtb == null)
            return;
        foreach (DataRow dr in dtb.Rows)
            FlowRunDao.Recover(Convert.ToInt64(dr["run_id"]), User.Identity.Name);
        strMessage = "已恢复 " + dtb.Rows.Count + " 项工作";
    }
    /// <summary>
    /// 查询流转单
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    DataTable Query()
    {
        // 回收站中该用户可恢复的工作（系统管理员：全部；流程管理人员：所管理的流程；其他：自己删除的）：
        // 流程、经办人 ToId、创建日期 strBeginDate 至 strEndDate、流水号、名称（包含）；条件无效时为 null
        string Value(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        // Blank values count as unset. The rest must parse as long or DateTime, so ToId " 12 "
        // passes, but "abc" makes Query return null.
        if (new[] { strFlowId, ToId, strRunId }.Any(value => Value(value) != null && !long.TryParse(value.Trim(), out _))
            || new[] { strBeginDate, strEndDate }.Any(value => Value(value) != null && !DateTime.TryParse(value, out _)))
        {
            strMessage = "查询条件无效";
            return null;
        }
        // A null parameter turns its filter off through the IS NULL test. The end date is
        // inclusive because create_time is compared below the end date plus one day.
        return Funs.DB.ToDataTable("SELECT r.run_id, r.run_name, r.flow_id, t.flow_name, r.begin_user, bu.user_name AS begin_user_name, r.create_time, r.end_time,"
            + " r.delete_user, du.user_name AS delete_user_name, r.delete_time"
            + " FROM org_flow_run r JOIN org_flow_type t ON t.flow_id = r.flow_id LEFT JOIN org_user bu ON bu.id::text = r.begin_user"
            + " LEFT JOIN org_user du ON du.id::text = r.delete_user WHERE r.delete_flag = 1"
            + " AND (@0::boolean OR instr(',' || COALESCE(t.manage_user, '') || ',', ',' || @1 || ',') > 0 OR r.delete_user = @1)"
            + " AND (@2::int IS NULL OR r.flow_id = @2::int) AND (@3::text IS NULL OR EXISTS (SELECT 1 FROM org_flow_run_prcs p WHERE p.run_id = r.run_id AND p.user_id = @3::text))"
            + " AND (@4::date IS NULL OR r.create_time >= @4::date) AND (@5::date IS NULL OR r.create_time < @5::date + 1)"
            + " AND (@6::bigint IS NULL OR r.run_id = @6::bigint) AND (@7::text IS NULL OR r.run_name ILIKE '%' || @7::text || '%') ORDER BY r.delete_time DESC, r.run_id DESC",
            User.IsInRole(ExpressOA.Common.SecurityAdmin.PrivAuth).ToString(), User.Identity.Name, Value(strFlowId), Value(ToId), Value(strBeginDate), Value(strEndDate),
            Value(strRunId), Value(strRunName));
    }

    /// <summary>
    /// 回收站中该用户可以恢复、清除的工作编号（id_str 中的，逗号分隔）
    /// </summary>
    public static List<long> AllowedIds(string idStr, string userId, bool isAdministrator)
    {
        // Drops blanks, non-numbers, zero or negatives and duplicates, so "5, x,5,0,9" gives [5,
        // 9].
        long[] arrId = (idStr ?? "").Split(',').Select(id => long.TryParse(id.Trim(), out long lngId) ? lngId : 0).Where(id => id > 0).Distinct().ToArray();
        if (arrId.Length == 0)
            return new List<long>();
        // Only ids still in the bin come back, using the same admin, manager or deleter rule as
        // Query.
        return Funs.DB.ToDataTable("SELECT r.run_id FROM org_flow_run r JOIN org_flow_type t ON t.flow_id = r.flow_id WHERE r.delete_flag = 1"
            + " AND r.run_id = ANY (string_to_array(@2, ',')::bigint[])"
            + " AND (@0::boolean OR instr(',' || COALESCE(t.manage_user, '') || ',', ',' || @1 || ',') > 0 OR r.delete_user = @1)",
            isAdministrator.ToString(), userId, string.Join(",", arrId)).Rows.Cast<DataRow>().Select(dr => Convert.ToInt64(dr["run_id"])).ToList();
    }
}
