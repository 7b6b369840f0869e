/*
 * Drives the workflow monitor, query and recycle-bin pages over HTTP as signed-in users, and
 * checks each outcome in the returned HTML and directly in the org_flow_run, org_flow_run_prcs and
 * org_notification tables. Each test builds its own users and flow type through NewFlow, starts
 * runs through Start, then acts as the administrator, the flow manager or a plain step user. Post,
 * NewUser and NewFlow hide the FlowTestBase members of the same name, and Step adds a
 * five-argument overload, so within this class a flow has a one-field form and users get a "q"
 * login. Each sign-in in this class uses a distinct client address.
 */
using System.Net;
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using ExpressOA.Code;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Workflow monitor actions (forward, hand over, complete, pick users) by a flow manager or the system administrator,
/// the query pages (all / my work) with delete into the recycle bin, and the recycle bin (list, recover, purge).
/// Flow types and steps are made through the design core's own code; runs are started through the start page.
/// </summary>
[Collection("app")]
public class FlowMonitorQueryTests : FlowTestBase
{
    /// <summary>
    /// Only DATA_1 exists on this form, which matches the ",DATA_1,|,|," item list that Step gives
    /// every step here.
    /// </summary>
    private new const string FormModel = "<p><input name=\"DATA_1\" title=\"Applicant\" /></p>";

    public FlowMonitorQueryTests(AppFixture app) : base(app)
    {
    }

    /// <summary>
    /// The system administrator, with AppFixture.AdminUser as login and 1 as id; tests use it to
    /// act as monitor on flows it does not manage.
    /// </summary>
    private static readonly Person Admin = new Person(AppFixture.AdminUser, 1);

    /// <summary>
    /// Post must get a 200 reply, so a refusal arrives as ordinary page text and is checked with
    /// Assert.Contains, not through a status code.
    /// </summary>
    private static new async Task<string> Post(HttpClient client, string url, params (string Name, string Value)[] form)
    {
        // The target page is fetched first to read its antiforgery token; a page with no form
        // falls back to the query page, whose token belongs to the same signed-in user.
        string page = await client.GetStringAsync(url);
        if (!page.Contains("__RequestVerificationToken"))
            page = await client.GetStringAsync("/flow/query/index"); // a page that shows no form: the user's token from another page
        List<KeyValuePair<string, string>> fields = form.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)).ToList();
        // If the pattern finds no token, Groups[1].Value is empty and an empty token is sent.
        fields.Add(new("__RequestVerificationToken", Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value));
        HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    private new Person NewUser()
    {
        // The login is "q" plus ten hex digits of a new GUID, so every call makes a fresh account;
        // the id returned by RETURNING is what steps, Active and org_flow_run_prcs.user_id hold.
        string login = "q" + Guid.NewGuid().ToString("N")[..10];
        int id = (int)Scalar($"INSERT INTO org_user (user_id, user_name, password, role_id, dept_id) VALUES ('{login}', 'Name {login}', '{PasswordHash}', 0, 1) RETURNING id");
        return new Person(login, id);
    }

    /// <summary>
    /// A fixed flow (step 1 by A, step 2 by B, step 3 by C or D) or a free one (flowType 2); A may start it, the manager monitors it.
    /// </summary>
    private new Flow NewFlow(int flowType = 1)
    {
        // The property is read only for what its getter does; the value is discarded, and the read
        // happens before the static FlowTypeService and DAO calls below.
        _ = app.Services;
        Person a = NewUser(), b = NewUser(), c = NewUser(), d = NewUser(), manager = NewUser();
        int formId = (int)Scalar($"INSERT INTO org_flow_form (form_name, form_model) VALUES ('Form {Guid.NewGuid():N}', '{FormModel}') RETURNING form_id");
        string name = "Trip " + Guid.NewGuid().ToString("N")[..8];
        // AUTO_NAME "{F}-{N}" with AUTO_LEN 3 names the first run of this fresh flow "<name>-001"
        // and the second "<name>-002", as the query and completion tests expect; NEW_USER lists A
        // as the starter.
        int flowId = FlowTypeService.InsertFlowType(new ExpressOA.Model.FlowType
        {
            FLOW_NAME = name, FLOW_NO = Guid.NewGuid().ToString("N"), FLOW_TYPE = flowType, FORM_ID = formId, AUTO_NAME = "{F}-{N}", AUTO_LEN = 3,
            NEW_USER = FlowTypeService.WrapIds(a.Id.ToString()), NEW_DEPT = null
        });
        // Making this user the flow's manager is what lets the manager pass the monitor pages and
        // find all runs under query type 1.
        FlowTypeDao.UpdateManageUser(flowId, FlowTypeService.WrapIds(manager.Id.ToString()));
        // A free flow (flowType 2) gets no steps; its monitor pages take users directly through
        // ToId.
        if (flowType == 1)
        {
            // Step 1 leads to 2 and step 2 to 3; step 3 has an empty prcsTo and is shared by C and
            // D.
            Step(flowId, 1, "Apply", "2", a.Id.ToString());
            Step(flowId, 2, "Approve", "3", b.Id.ToString());
            Step(flowId, 3, "Archive", "", c.Id + "," + d.Id);
        }
        return new Flow(flowId, name, a, b, c, d, manager);
    }

    private static void Step(int flowId, int prcsId, string name, string prcsTo, string users)
    {
        // AutoUserOp takes the first id of users, e.g. "C,D" gives C.
        FlowProcessDao.Insert(new FlowProcessData
        {
            FlowId = flowId, PrcsId = prcsId, PrcsName = name, PrcsTo = prcsTo, PrcsUser = FlowTypeService.WrapIds(users), AutoUserOp = users.Split(',')[0],
            PrcsItem = ",DATA_1,|,|,", HiddenItem = ",|,|,", AttachPriv = ",new,", Comment = 1, TopDefault = true
        });
    }

    /// <summary>
    /// A starts a run through the start page; returns its id.
    /// </summary>
    private async Task<long> Start(HttpClient a, Flow flow)
    {
        // The start page is read only for its antiforgery token.
        string page = await a.GetStringAsync("/flow/create/index");
        // strRunName is empty, and the tests then find the run named by the flow's AUTO_NAME rule.
        HttpResponseMessage started = await a.PostAsync("/flow/create/index", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["flow_id"] = flow.FlowId.ToString(), ["strRunName"] = "",
            ["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value
        }));
        Assert.Equal(HttpStatusCode.Redirect, started.StatusCode);
        // The anchored pattern accepts only "/flow/list/get?id=N"; any other Location leaves
        // Groups[1] empty and long.Parse throws.
        return long.Parse(Regex.Match(started.Headers.Location.OriginalString, @"^/flow/list/get\?id=(\d+)$").Groups[1].Value);
    }

    /// <summary>
    /// prcs_to in the URL and strRealPrcsTo in the form both name the target step; a null host
    /// sends an empty strHostUserId, and isNotification "true" goes with the notice that the
    /// administrator test counts.
    /// </summary>
    private Task<string> MonitorForward(HttpClient monitor, long runId, int prcsTo, Person host) =>
        Post(monitor, $"/flow/monitor/fixup_forward?run_id={runId}&prcs_to={prcsTo}", ("strRealPrcsTo", prcsTo.ToString()), ("strHostUserId", host?.Id.ToString() ?? ""),
            ("isNotification", "true"));

    [Fact]
    public async Task Administrator_forwards_a_run_to_the_next_step_as_monitor()
    {
        Flow flow = NewFlow();
        long runId = await Start(await SignedIn("10.84.1.1", flow.A), flow);
        HttpClient admin = await SignedIn("10.84.1.2", Admin);
        // Before the change the page shows A as current handler, step 2 preselected and B
        // preselected as host.
        string page = await Get(admin, $"/flow/monitor/fixup_forward?run_id={runId}");
        Assert.Contains($"<span id=\"user-name\">Name {flow.A.Login}</span>", page);
        Assert.Contains("<option value=\"2\" selected=\"selected\">2. Approve</option>", page);
        Assert.Contains($"<option value=\"{flow.B.Id}\" selected=\"selected\">Name {flow.B.Login} (", page);

        Assert.Contains("工作已转交", await MonitorForward(admin, runId, 2, flow.B));
        // "2:{B}:1" means a single active row: step 2, user B, host flag 1.
        Assert.Equal($"2:{flow.B.Id}:1", Active(runId));
        // The finished step 1 row reads "3|2": prcs_flag 3 and to_prcs 2.
        Assert.Equal("3|2", Scalar($"SELECT concat_ws('|', prcs_flag, to_prcs) FROM org_flow_run_prcs WHERE run_id = {runId} AND prcs_id = 1"));
        // Exactly one notice goes to B's login, and it links to the run's page.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_notification WHERE to_user_id = '{flow.B.Login}' AND notification_url = '/flow/list/get?id={runId}'"));
    }

    [Fact]
    public async Task Manager_forwards_a_free_flow_to_chosen_users()
    {
        Flow flow = NewFlow(2);
        long runId = await Start(await SignedIn("10.84.2.1", flow.A), flow);
        HttpClient manager = await SignedIn("10.84.2.2", flow.Manager);
        // The run is still at step 1, so the free forward page offers step 2 as next.
        Assert.Contains("<span id=\"next-prcs-id\">2</span>", await Get(manager, $"/flow/monitor/free_forward?run_id={runId}"));

        Assert.Contains("工作已转交", await Post(manager, $"/flow/monitor/free_forward?run_id={runId}", ("ToId", $"{flow.C.Id},{flow.D.Id}")));
        // Two active rows at step 2: C, listed first in ToId, is host (1) and D is not (0); Active
        // orders them by turn_id, then id.
        Assert.Equal($"2:{flow.C.Id}:1;2:{flow.D.Id}:0", Active(runId));
    }

    [Theory]
    [InlineData("fixup_entrust", "strToUserId")]
    [InlineData("free_entrust", "ToId")]
    public async Task Monitor_hands_the_current_step_over_to_another_user(string page, string field)
    {
        Flow flow = NewFlow();
        long runId = await Start(await SignedIn($"10.84.3.{page.Length}", flow.A), flow);
        HttpClient manager = await SignedIn($"10.84.3.{page.Length + 100}", flow.Manager);
        // Two monitor forwards move the run to B at step 2 and then to C at step 3, so the
        // hand-over acts on step 3.
        await MonitorForward(manager, runId, 2, flow.B);
        await MonitorForward(manager, runId, 3, flow.C);
        Assert.Contains("<span id=\"prcs-id\">3</span>", await Get(manager, $"/flow/monitor/{page}?run_id={runId}"));

        Assert.Contains("工作已移交", await Post(manager, $"/flow/monitor/{page}?run_id={runId}", (field, flow.D.Id.ToString())));
        // D is now the only active handler and host of step 3.
        Assert.Equal($"3:{flow.D.Id}:1", Active(runId));
        // C's own row keeps transfer 1 and prcs_flag 3; user_id is compared as text holding C's
        // numeric id.
        Assert.Equal("1|3", Scalar($"SELECT concat_ws('|', transfer, prcs_flag) FROM org_flow_run_prcs WHERE run_id = {runId} AND user_id = '{flow.C.Id}'"));
    }

    [Theory]
    [InlineData("fixup_complete", 1)]
    [InlineData("free_complete", 2)]
    public async Task Monitor_completes_a_running_run(string page, int flowType)
    {
        Flow flow = NewFlow(flowType);
        long runId = await Start(await SignedIn($"10.84.4.{flowType}", flow.A), flow);
        HttpClient admin = await SignedIn($"10.84.4.{flowType + 10}", Admin);
        // The first run of the fresh flow carries the name "<name>-001".
        Assert.Contains($"<h1 id=\"run-name\">{flow.Name}-001</h1>", await Get(admin, $"/flow/monitor/{page}?run_id={runId}"));

        // The complete post carries only the antiforgery token.
        Assert.Contains("工作已结束", await Post(admin, $"/flow/monitor/{page}?run_id={runId}"));
        Assert.NotNull(Scalar($"SELECT end_time FROM org_flow_run WHERE run_id = {runId}"));
        // With no active rows string_agg yields NULL, Scalar returns null, and Convert.ToString
        // turns that into "".
        Assert.Equal("", Active(runId));
        // Completing an ended run is refused with the not-running message.
        Assert.Contains("工作不在办理中", await Post(admin, $"/flow/monitor/{page}?run_id={runId}"));
    }

    [Fact]
    public async Task Monitor_user_picker_lists_the_users_of_a_step()
    {
        Flow flow = NewFlow();
        long runId = await Start(await SignedIn("10.84.5.1", flow.A), flow);
        // prcs_to=3 asks for the users of step 3, "Archive".
        string page = await Get(await SignedIn("10.84.5.2", flow.Manager), $"/flow/monitor/fixup_user_select?run_id={runId}&prcs_to=3");
        Assert.Contains("<h1 id=\"title\">3. Archive</h1>", page);
        Assert.Contains($"<span id=\"user-list\">{flow.C.Id},{flow.D.Id}</span>", page);
    }

    [Theory]
    [InlineData("fixup_forward", 1)]
    [InlineData("fixup_entrust", 2)]
    [InlineData("fixup_complete", 3)]
    [InlineData("fixup_user_select", 4)]
    [InlineData("free_forward", 5)]
    [InlineData("free_entrust", 6)]
    [InlineData("free_complete", 7)]
    public async Task Monitor_pages_refuse_users_who_do_not_manage_the_flow(string page, int n)
    {
        // B handles step 2, not step 1, and is not the flow's manager.
        Flow flow = NewFlow();
        long runId = await Start(await SignedIn($"10.84.6.{n}", flow.A), flow);
        HttpClient b = await SignedIn($"10.84.6.{n + 100}", flow.B);
        Assert.Contains("无监控此工作的权限", await Get(b, $"/flow/monitor/{page}?run_id={runId}"));
        // The user picker is only read, so it gets no post.
        if (page != "fixup_user_select")
            Assert.Contains("无监控此工作的权限", await Post(b, $"/flow/monitor/{page}?run_id={runId}", ("strRealPrcsTo", "0"), ("ToId", flow.B.Id.ToString()),
                ("strToUserId", flow.B.Id.ToString())));
        // The run is untouched: still at step 1 with A as host, and not ended.
        Assert.Equal($"1:{flow.A.Id}:1", Active(runId));
        Assert.Null(Scalar($"SELECT end_time FROM org_flow_run WHERE run_id = {runId}"));
    }

    [Fact]
    public async Task Query_finds_own_runs_and_all_runs_of_the_flows_a_user_may_query()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.84.7.1", flow.A);
        long runId = await Start(a, flow);
        long endedId = await Start(a, flow);
        // The second run is ended by the administrator, so one run is running and one is finished.
        await Post(await SignedIn("10.84.7.2", Admin), $"/flow/monitor/fixup_complete?run_id={endedId}");
        (string, string)[] all = { ("strQueryType", "1"), ("strFlowId", flow.FlowId.ToString()) };

        // Query type 0 finds A's own runs, both running and ended: 2 items, each with a delete
        // link.
        string found = await Post(a, "/flow/query/index", ("strQueryType", "0"), ("strFlowId", flow.FlowId.ToString()));
        Assert.Contains("共 2 项工作", found);
        Assert.Contains($"<a href=\"/flow/query/delete?run_id={runId}\">删除</a>", found);
        Assert.Contains($"Name {flow.A.Login}<span class=\"text_deptname\">", found);
        HttpClient manager = await SignedIn("10.84.7.3", flow.Manager);
        // The manager started no run, so type 0 finds 0 while type 1, over all runs of the flow,
        // finds 2.
        Assert.Contains("共 0 项工作", await Post(manager, "/flow/query/index", ("strQueryType", "0"), ("strFlowId", flow.FlowId.ToString())));
        Assert.Contains("共 2 项工作", await Post(manager, "/flow/query/index", all));
        // strStatus 1 keeps only the running first run, "-001".
        string running = await Post(manager, "/flow/query/index", all.Append(("strStatus", "1")).ToArray());
        Assert.Contains("共 1 项工作", running);
        Assert.Contains($"<a href=\"/flow/list/get?id={runId}\">{flow.Name}-001</a>", running);
        // A run-name filter of "-002" plus starter A narrows to the ended second run.
        Assert.Contains("共 1 项工作", await Post(manager, "/flow/query/index", all.Append(("strRunName", "-002")).Append(("ById", flow.A.Id.ToString())).ToArray()));
        // B started nothing and gets 0 under type 1 as well.
        Assert.Contains("共 0 项工作", await Post(await SignedIn("10.84.7.4", flow.B), "/flow/query/index", all));
        // An unparsable start date returns the invalid-conditions message.
        Assert.Contains("查询条件无效", await Post(manager, "/flow/query/index", all.Append(("strRunTimeStart", "not a date")).ToArray()));
    }

    [Fact]
    public async Task My_work_lists_the_runs_a_user_started_or_handled_by_page()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.84.8.1", flow.A);
        long first = await Start(a, flow);
        long second = await Start(a, flow);
        // Only the first run is forwarded to B; the second stays with A at step 1.
        await MonitorForward(await SignedIn("10.84.8.2", flow.Manager), first, 2, flow.B);
        string mine = await Get(a, "/flow/query/my");
        Assert.Contains("<span id=\"total\">2</span>", mine);
        Assert.Contains($"<a href=\"/flow/list/get?id={second}\">{flow.Name}-002</a>", mine);
        // B sees just the run forwarded to them, shown with the step name Approve, and not the
        // second run.
        string b = await Get(await SignedIn("10.84.8.3", flow.B), "/flow/query/my?pager=5");
        Assert.Contains("<span id=\"total\">1</span>", b);
        Assert.Contains($"<td>Approve</td>", b);
        Assert.DoesNotContain($"{flow.Name}-002", b);
    }

    [Fact]
    public async Task A_deleted_run_goes_to_the_recycle_bin_and_is_recovered_into_query()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.84.9.1", flow.A);
        long runId = await Start(a, flow);
        // A deletes their own run with a plain GET.
        Assert.Contains("工作已删除", await Get(a, $"/flow/query/delete?run_id={runId}"));
        // Deletion only flags the run: delete_flag 1 and delete_user A's id.
        Assert.Equal($"1|{flow.A.Id}", Scalar($"SELECT concat_ws('|', delete_flag, delete_user) FROM org_flow_run WHERE run_id = {runId}"));
        // A flagged run drops out of query results.
        Assert.Contains("共 0 项工作", await Post(a, "/flow/query/index", ("strQueryType", "0"), ("strFlowId", flow.FlowId.ToString())));

        // The Query handler of the recycle bin lists deleted runs of the flow, each with a recover
        // link.
        string bin = await Post(a, "/flow/recover/index?handler=Query", ("strFlowId", flow.FlowId.ToString()));
        Assert.Contains("<span id=\"total\">1</span>", bin);
        Assert.Contains($"<a href=\"/flow/recover/recover?id_str={runId}\">", bin);
        Assert.Contains("已恢复 1 项工作", await Get(a, $"/flow/recover/recover?id_str={runId}"));
        // Recovering clears delete_flag to 0, and the run shows in query again.
        Assert.Equal(0, Convert.ToInt32(Scalar($"SELECT delete_flag FROM org_flow_run WHERE run_id = {runId}")));
        Assert.Contains($"<a href=\"/flow/list/get?id={runId}\">", await Post(a, "/flow/query/index", ("strQueryType", "0"), ("strFlowId", flow.FlowId.ToString())));
    }

    [Fact]
    public async Task Recycle_bin_recovers_all_found_runs_and_purges_one()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.84.10.1", flow.A);
        long kept = await Start(a, flow);
        long purged = await Start(a, flow);
        HttpClient manager = await SignedIn("10.84.10.2", flow.Manager);
        // The manager may delete runs started by A.
        await Get(manager, $"/flow/query/delete?run_id={kept}");
        await Get(manager, $"/flow/query/delete?run_id={purged}");
        Assert.Contains("<span id=\"total\">2</span>", await Post(manager, "/flow/recover/index?handler=Query", ("strFlowId", flow.FlowId.ToString())));

        // Purging removes the run's step rows and the run row itself.
        Assert.Contains("已清除 1 项工作", await Get(manager, $"/flow/recover/delete?id_str={purged}"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_run_prcs WHERE run_id = {purged}"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_run WHERE run_id = {purged}"));
        // The "Recove" handler recovers every run the bin search finds; after the purge only the
        // kept run remains, hence 1.
        Assert.Contains("已恢复 1 项工作", await Post(manager, "/flow/recover/index?handler=Recove", ("strFlowId", flow.FlowId.ToString())));
        Assert.Equal(0, Convert.ToInt32(Scalar($"SELECT delete_flag FROM org_flow_run WHERE run_id = {kept}")));
    }

    [Fact]
    public async Task Delete_recover_and_purge_are_refused_to_users_without_rights()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.84.11.1", flow.A);
        long runId = await Start(a, flow);
        HttpClient b = await SignedIn("10.84.11.2", flow.B);
        // B neither started nor manages the flow and is refused deletion.
        Assert.Contains("无删除此工作的权限", await Get(b, $"/flow/query/delete?run_id={runId}"));
        Assert.Contains("工作不存在", await Get(a, "/flow/query/delete?run_id=999999999"));
        // Recovering a run that is not deleted finds nothing to handle in the bin.
        Assert.Contains("回收站中没有可处理的工作", await Get(a, $"/flow/recover/recover?id_str={runId}"));

        await Get(a, $"/flow/query/delete?run_id={runId}");
        // A run already flagged as deleted counts as missing for a second delete.
        Assert.Contains("工作不存在", await Get(a, $"/flow/query/delete?run_id={runId}"));
        // B's bin search by run id finds nothing, and B's recover and purge are refused.
        Assert.Contains("<span id=\"total\">0</span>", await Post(b, "/flow/recover/index?handler=Query", ("strRunId", runId.ToString())));
        Assert.Contains("回收站中没有可处理的工作", await Get(b, $"/flow/recover/recover?id_str={runId}"));
        Assert.Contains("回收站中没有可处理的工作", await Get(b, $"/flow/recover/delete?id_str={runId}"));
        // After all refusals the run is still flagged as deleted.
        Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT delete_flag FROM org_flow_run WHERE run_id = {runId}")));
    }
}
