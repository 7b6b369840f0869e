/*
 * Serves the work query page: GET only prepares the form, while POST prepares it again, validates
 * the criteria and runs one SQL query for matching undeleted flow runs. Fill builds the flow
 * dropdown from the flows this user may see and precomputes day, month and year boundary strings
 * for the date fields. OnPost passes every criterion through Value, so a blank field reaches SQL
 * as NULL and its condition drops out. The two public helpers format a starter with a department
 * name and return a delete link only for the run's starter or a monitor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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

namespace ZalvaDex.Pages.flow.query;

#nullable disable
[Authorize]
[ValidateAntiForgeryToken]

public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;
    public DateTime runStartTime = default;

    [MethodImpl(MethodImplOptions.NoInlining)]


    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// Fill rebuilds this list on every request, replacing anything bound from the form.
    /// </summary>
    [BindProperty]
    public List<SelectListItem> listFlowId { get; set; } // 流程列表
                                                         //查询条件
    [BindProperty]
    public string? strFlowId { get; set; }  //流程ID

    [BindProperty]
    public string? strStatus { get; set; }  //状态
    /// <summary>
    /// OnPost sends "1" only when this is exactly "1"; any other value, including null, is sent as
    /// "0" (personal).
    /// </summary>
    [BindProperty]
    public string strQueryType { get; set; }  //个人查询-0；全部工作查询-1  全部表示：所有有权限的流程；个人：仅自己参与的


    [BindProperty]
    public string? ToId { get; set; } //经办人

    [BindProperty]
    public string ById { get; set; } //发起人


    [BindProperty]
    public string? strRunId { get; set; } //查询文号

    [BindProperty]
    public string? strRunIdStart { get; set; } //流水号开始

    [BindProperty]
    public string? strRunIdEnd { get; set; } //流水号结束

    [BindProperty]
    public string? strRunTimeStart { get; set; } //开始时间

    [BindProperty]
    public string? strRunTimeEnd { get; set; } //结束时间

    [BindProperty]
    public string? strRunName { get; set; } //查询主题

    /// <summary>
    /// Only a positive whole number limits the rows; a blank, zero or negative value is sent as
    /// null.
    /// </summary>
    [BindProperty]
    public string? strLimit { get; set; } //查询主题数量限制-最大化由OA返回传递处理

    public bool isAdministrator;//是否为管理员
    public string strAdmin;//有权限管理的用户


    public string strToday; //可以传递回来的开始时间，也需要从客户端传递过来的。
    public string strThisMonthStart; //开始时间
    public string strThisMonthEnd; //结束时间
    public string strThisYearStart; //开始时间
    public string strThisYearEnd; //结束时间


    public bool isPost;//是否点了查询按钮
    public long TotalItems; //总共的记录条数
    /// <summary>
    /// Stays null on GET and when validation fails, because only a successful OnPost fills it.
    /// </summary>
    public DataTable dtbFlowRun; //数据表
    public string strCountText; //数量提示文本
    public string strMessage; //信息返回

    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnGet()
    {
        // On GET strFlowId is still null, so no flow in the dropdown is marked as selected.
        Fill();
    }

    /// <summary>
    /// 可查询的流程（系统管理员为全部；否则为查询、管理人员的流程与自己参与过的流程）与日期的预设值
    /// </summary>
    private void Fill()
    {
        runStartTime = DateTime.Now;
        string strUserId = User.Identity.Name;
        isAdministrator = User.IsInRole(ExpressOA.Common.SecurityAdmin.PrivAuth);
        // Wrapping both the stored list and the user id in commas makes the match whole-item only:
        // query_user "a,b" becomes ",a,b," and contains ",b,", but user "ab" does not match. Flows
        // the user started or handled in are included even without query or manage rights.
        listFlowId = Funs.DB.ToDataTable("SELECT t.flow_id, t.flow_name FROM org_flow_type t WHERE @0::boolean"
            + " OR instr(',' || COALESCE(t.query_user, '') || ',', ',' || @1 || ',') > 0 OR instr(',' || COALESCE(t.manage_user, '') || ',', ',' || @1 || ',') > 0"
            + " OR EXISTS (SELECT 1 FROM org_flow_run r WHERE r.flow_id = t.flow_id AND (r.begin_user = @1"
            + " OR EXISTS (SELECT 1 FROM org_flow_run_prcs p WHERE p.run_id = r.run_id AND p.user_id = @1))) ORDER BY t.flow_id", isAdministrator.ToString(), strUserId)
            .Rows.Cast<DataRow>().Select(dr => new SelectListItem(Convert.ToString(dr["flow_name"]), Convert.ToString(dr["flow_id"]), Convert.ToString(dr["flow_id"]) == strFlowId)).ToList();
        DateTime dtmToday = DateTime.Today;
        strToday = dtmToday.ToString("yyyy-MM-dd");
        strThisMonthStart = new DateTime(dtmToday.Year, dtmToday.Month, 1).ToString("yyyy-MM-dd");
        // The first of the next month minus one day gives the month's last day, so for February in
        // a leap year it yields the 29th.
        strThisMonthEnd = new DateTime(dtmToday.Year, dtmToday.Month, 1).AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd");
        strThisYearStart = new DateTime(dtmToday.Year, 1, 1).ToString("yyyy-MM-dd");
        strThisYearEnd = new DateTime(dtmToday.Year, 12, 31).ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Turns null, empty or whitespace-only input into null and trims everything else, so " 12 "
    /// becomes "12".
    /// </summary>
    private static string Value(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// 查询工作（未删除）：个人查询（strQueryType 0）为自己发起或经办过的工作，全部查询（1）另加可查询、管理的流程的工作；
    /// 条件：流程、状态（0 全部，1 办理中，2 已结束）、经办人 ToId、发起人 ById、流水号（strRunId，或 strRunIdStart 至 strRunIdEnd）、
    /// 创建日期（strRunTimeStart 至 strRunTimeEnd）、名称（包含 strRunName），最多 strLimit 条
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnPost()
    {
        // Fill runs first so the dropdown and date presets are present even when validation stops
        // early.
        Fill();
        isPost = true;
        // Numeric fields must parse as long after trimming, and dates must parse with
        // DateTime.TryParse under the current culture; blank fields are skipped. strRunName is not
        // checked because it is only matched as text.
        if (new[] { strFlowId, strStatus, ToId, ById, strRunId, strRunIdStart, strRunIdEnd, strLimit }.Any(value => Value(value) != null && !long.TryParse(value.Trim(), out _))
            || new[] { strRunTimeStart, strRunTimeEnd }.Any(value => Value(value) != null && !DateTime.TryParse(value, out _)))
        {
            strMessage = "查询条件无效";
            return;
        }
        // Parameters bind by position from @0 to @13 in the order of the argument list. A run is
        // visible if the user started it or handled one of its steps, or, for a type "1" query, if
        // the user is an administrator or named in the flow's query_user or manage_user. Comparing
        // with < @11::date + 1 includes runs created at any time on the end date. ILIKE makes the
        // name match case-insensitive, and a null LIMIT leaves the row count unbounded in
        // PostgreSQL.
        dtbFlowRun = Funs.DB.ToDataTable("SELECT r.run_id, r.run_name, r.flow_id, t.flow_name, r.begin_user, bu.user_name AS begin_user_name, bd.dept_name AS begin_dept_name,"
            + " r.create_time, r.end_time, CASE WHEN r.end_time IS NULL THEN 1 ELSE 2 END AS status"
            + " FROM org_flow_run r JOIN org_flow_type t ON t.flow_id = r.flow_id LEFT JOIN org_user bu ON bu.id::text = r.begin_user"
            + " LEFT JOIN org_department bd ON bd.dept_id = bu.dept_id WHERE r.delete_flag = 0"
            + " AND (r.begin_user = @1 OR EXISTS (SELECT 1 FROM org_flow_run_prcs p WHERE p.run_id = r.run_id AND p.user_id = @1) OR (@2 = '1' AND (@0::boolean"
            + " OR instr(',' || COALESCE(t.query_user, '') || ',', ',' || @1 || ',') > 0 OR instr(',' || COALESCE(t.manage_user, '') || ',', ',' || @1 || ',') > 0)))"
            + " AND (@3::int IS NULL OR r.flow_id = @3::int) AND (COALESCE(@4::int, 0) = 0 OR (@4::int = 1 AND r.end_time IS NULL) OR (@4::int = 2 AND r.end_time IS NOT NULL))"
            + " AND (@5::text IS NULL OR EXISTS (SELECT 1 FROM org_flow_run_prcs p WHERE p.run_id = r.run_id AND p.user_id = @5::text)) AND (@6::text IS NULL OR r.begin_user = @6::text)"
            + " AND (@7::bigint IS NULL OR r.run_id = @7::bigint) AND (@8::bigint IS NULL OR r.run_id >= @8::bigint) AND (@9::bigint IS NULL OR r.run_id <= @9::bigint)"
            + " AND (@10::date IS NULL OR r.create_time >= @10::date) AND (@11::date IS NULL OR r.create_time < @11::date + 1)"
            + " AND (@12::text IS NULL OR r.run_name ILIKE '%' || @12::text || '%') ORDER BY r.run_id DESC LIMIT @13::bigint",
            isAdministrator.ToString(), User.Identity.Name, strQueryType == "1" ? "1" : "0", Value(strFlowId), Value(strStatus), Value(ToId), Value(ById), Value(strRunId),
            Value(strRunIdStart), Value(strRunIdEnd), Value(strRunTimeStart), Value(strRunTimeEnd), Value(strRunName), long.TryParse(strLimit, out long lngLimit) && lngLimit > 0 ? strLimit.Trim() : null);
        // This counts only the returned rows, so it is capped by the limit and is not the full
        // number of matches.
        TotalItems = dtbFlowRun.Rows.Count;
        strCountText = "共 " + TotalItems + " 项工作";
        if (TotalItems == 0)
            strMessage = "没有符合条件的工作";
    }
    /// <summary>
    /// 格式化签章的发起人，加工展示部门名称用
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="deptName"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string formatUserNameWithDeptName(string userName,string deptName)
    {
        // The current UI culture name is passed on, so the same user and department may be
        // formatted differently per language.
        return StringHelper.FormatUserNameWithDeptName(userName, deptName, CultureInfo.CurrentUICulture.Name);
    }
    /// <summary>
    /// 是否为待删除工作
    /// </summary>
    /// <param name="beginUser"></param>
    /// <param name="status"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string DisplayDeleteWork(long runId, string beginUser, int status)
    {
        // 发起人与监控人可以删除（放入回收站）
        return beginUser == User.Identity.Name || WorkflowCore.IsMonitor(runId, User.Identity.Name) ? "<a href=\"/flow/query/delete?run_id=" + runId + "\">删除</a>" : "";
    }
}
