/*
 * Drives the phone workflow pages end to end over HTTP, checking both the HTML fragments they
 * return and the rows they leave behind. Most tests make a fresh flow with NewFlow and sign users
 * in through separate clients, each from its own address. A run is started with StartOnMobile and
 * moved with ForwardOnMobile, and the results are read back with Get, Active and Scalar.
 * StartOnMobile has to come before any step that needs a run id, since the id is known only from
 * its redirect. The assertions match exact markup, so changing a page's HTML makes these tests
 * fail.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using ExpressOA.Code;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Workflow runtime on the phone: start (create/index, create/new), the to-do, recent and query lists, the handling
/// page and its forward/complete/recall/delete pages (the desktop ones' work), the diagram and print pages, and the
/// flow-file download/preview API. Flow types and steps are made through the design core's own code.
/// </summary>
[Collection("app")]
public class FlowMobileTests : FlowTestBase
{
    public FlowMobileTests(AppFixture app) : base(app)
    {
    }

    /// <summary>
    /// A starts a run on the phone (create/new); returns its id.
    /// </summary>
    private async Task<long> StartOnMobile(HttpClient a, Flow flow)
    {
        // Posts the start form with an empty run name; the first test shows this yields an
        // auto-numbered name such as "{flow name}-001".
        HttpResponseMessage started = await Send(a, $"/mobile/web/flow/create/new?id={flow.FlowId}", ("strRunName", ""));
        Assert.Equal(HttpStatusCode.Redirect, started.StatusCode);
        // The run id comes only from the redirect target. If Location does not match the pattern,
        // Groups[1].Value is empty and long.Parse throws, so the test fails here rather than
        // later.
        return long.Parse(Regex.Match(started.Headers.Location.OriginalString, @"^/mobile/web/flow/list/get\?id=(\d+)$").Groups[1].Value);
    }

    /// <summary>
    /// Sends the chosen step both in the query string and as strRealPrcsTo. A null host posts an
    /// empty strHostUserId, which is how the tests end a run with step 0. The body is returned so
    /// callers can check the message.
    /// </summary>
    private static async Task<string> ForwardOnMobile(HttpClient client, long runId, int prcsTo, Person host) =>
        await Post(client, $"/mobile/web/flow/list/fixup_forward?run_id={runId}&prcs_to={prcsTo}", ("strRealPrcsTo", prcsTo.ToString()), ("strHostUserId", host?.Id.ToString() ?? ""));

    /// <summary>
    /// Follows one run through three steps on the phone. A starts it and fills it in, A forwards to
    /// B, B forwards to C, and C ends it with step 0; each hand-off is checked in the pages and in
    /// the tables.
    /// </summary>
    [Fact]
    public async Task A_run_started_on_the_phone_reaches_the_next_handler_and_is_handled_and_completed_on_the_phone()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.85.1.1", flow.A);
        Assert.Contains($"<a href=\"/mobile/web/flow/create/new?id={flow.FlowId}\">{flow.Name}</a>", await Get(a, "/mobile/web/flow/create/index"));
        string create = await Get(a, $"/mobile/web/flow/create/new?id={flow.FlowId}");
        Assert.Contains($"<h1 id=\"flow-name\">{flow.Name}</h1>", create);
        Assert.Contains("<td>Approve</td>", create);
        Assert.Contains($"<td>Name {flow.B.Login}</td>", create);

        long runId = await StartOnMobile(a, flow);
        // The empty run name becomes the flow name plus a three-digit counter, and begin_user
        // holds A's numeric Id.
        Assert.Equal($"{flow.Name}-001|{flow.A.Id}", Scalar($"SELECT concat_ws('|', run_name, begin_user) FROM org_flow_run WHERE run_id = {runId}"));
        string url = $"/mobile/web/flow/list/get?id={runId}";
        string page = await Get(a, url);
        Assert.Contains("<span id=\"prcs-name\">Apply</span> <span id=\"op\">1</span>", page);
        Assert.Contains($"href=\"/mobile/web/flow/list/fixup_forward?run_id={runId}\"", page);
        // Saving posts to the same handling URL and must redirect back to it; the data and comment
        // rows are then read straight from their tables.
        HttpResponseMessage saved = await Send(a, url, ("DATA_1", "Alice"), ("strCommentContent", "From my phone"));
        Assert.Equal(url, saved.Headers.Location.OriginalString);
        Assert.Equal("Alice", Scalar($"SELECT item_data FROM org_flow_run_data WHERE run_id = {runId} AND item_id = 'DATA_1'"));
        Assert.Equal("From my phone", Scalar($"SELECT comment_content FROM org_flow_run_comment WHERE run_id = {runId}"));

        Assert.Contains("工作已转交", await ForwardOnMobile(a, runId, 2, flow.B));
        // Active reports active handlers as step:user:host, so "2:{B}:1" means step 2 is held by B
        // as host.
        Assert.Equal($"2:{flow.B.Id}:1", Active(runId));
        HttpClient b = await SignedIn("10.85.1.2", flow.B);
        string todo = await Get(b, "/mobile/web/flow/list/index");
        Assert.Contains($"<a href=\"/mobile/web/flow/list/get?id={runId}\">{runId} {flow.Name}-001</a> <span class=\"prcs-name\">Approve</span>", todo);
        // Once the run is forwarded it must leave A's to-do list; the check looks only for the
        // run's link fragment.
        Assert.DoesNotContain($"get?id={runId}\"", await Get(a, "/mobile/web/flow/list/index"));
        string recent = await Get(b, $"/mobile/web/flow/list/recent?id={flow.FlowId}");
        Assert.Contains($"<a href=\"/mobile/web/flow/list/get?id={runId}\">{runId}</a>", recent);
        Assert.Contains("<td class=\"now-prcs\">2. Approve</td>", recent);
        Assert.Contains("<span id=\"prcs-name\">Approve</span> <span id=\"op\">1</span>", await Get(b, url));

        Assert.Contains("工作已转交", await ForwardOnMobile(b, runId, 3, flow.C));
        HttpClient c = await SignedIn("10.85.1.3", flow.C);
        Assert.Contains("工作已结束", await ForwardOnMobile(c, runId, 0, null));
        Assert.Equal("", Active(runId));
        Assert.NotNull(Scalar($"SELECT end_time FROM org_flow_run WHERE run_id = {runId}"));
        // The recent list, called without a flow id, still shows the ended run with an empty
        // current-step cell.
        Assert.Contains("<td class=\"now-prcs\"></td>", await Get(c, $"/mobile/web/flow/list/recent"));
    }

    /// <summary>
    /// Builds a run with form data and a comment, forwards it to B, then checks the two read-only
    /// views.
    /// </summary>
    [Fact]
    public async Task Diagram_and_print_show_the_run_its_steps_form_and_comments()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.85.2.1", flow.A);
        long runId = await StartOnMobile(a, flow);
        await Send(a, $"/mobile/web/flow/list/get?id={runId}", ("DATA_1", "Alice"), ("DATA_2", "300"), ("strCommentContent", "Please approve"));
        await ForwardOnMobile(a, runId, 2, flow.B);

        string diagram = await Get(a, $"/mobile/web/flow/diagram?id={runId}");
        Assert.Contains($"<h1 id=\"run-name\">{flow.Name}-001</h1>", diagram);
        // Assert.Matches takes a regex, so the parentheses around the host marker are escaped. The
        // pattern stops before the time text that follows the status.
        Assert.Matches($"<li class=\"prcs\">1. Apply <span class=\"prcs-user\">Name {flow.A.Login}\\(主办\\) 已转交 ", diagram);
        Assert.Matches($"<li class=\"prcs\">2. Approve <span class=\"prcs-user\">Name {flow.B.Login}\\(主办\\) 未接收 ", diagram);

        string print = await Get(a, $"/mobile/web/flow/print?id={runId}");
        Assert.Contains($"<h1 id=\"run-name\">{flow.Name}-001</h1>", print);
        // The print page shows the field's saved value as read-only.
        Assert.Contains("<input name=\"DATA_1\" title=\"Applicant\" value=\"Alice\" readonly=\"readonly\" />", print);
        Assert.Contains($"Name {flow.A.Login} (Apply): Please approve", print);
        Assert.Contains("<li class=\"prcs\">2. Approve", print);
    }

    [Fact]
    public async Task Flow_files_download_and_preview_only_for_a_user_the_run_showed_them_to()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.85.3.1", flow.A);
        long runId = await StartOnMobile(a, flow);
        // The file is attached through the desktop handling page. Its org_attachment row uses the
        // run-level id "run{runId}", which is how the guid is found next.
        HttpResponseMessage saved = await PostWithFiles(a, $"/flow/list/get?id={runId}", new[] { ("DATA_1", "x") }, ("uploadFiles", "plan.txt", "the plan"));
        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        string guid = (string)Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = 'run{runId}'");
        Assert.Contains($"/webapi/v2/flowfile/download?guid={guid}\">plan.txt</a>", await Get(a, $"/mobile/web/flow/list/get?id={runId}"));

        HttpResponseMessage download = await a.GetAsync($"/webapi/v2/flowfile/download?guid={guid}");
        Assert.Equal(HttpStatusCode.OK, download.StatusCode);
        Assert.Equal("the plan", await download.Content.ReadAsStringAsync());
        // Download names the file in Content-Disposition, while preview sends the same bytes with
        // no Content-Disposition header.
        Assert.Equal("plan.txt", download.Content.Headers.ContentDisposition.FileName);
        HttpResponseMessage preview = await a.GetAsync($"/webapi/v2/flowfile/preview?guid={guid}");
        Assert.Equal(HttpStatusCode.OK, preview.StatusCode);
        Assert.Equal("the plan", await preview.Content.ReadAsStringAsync());
        Assert.Null(preview.Content.Headers.ContentDisposition);

        // B never saw the run: refused; an unknown file: not found; nobody signed in: to the sign-in page
        HttpClient b = await SignedIn("10.85.3.2", flow.B);
        foreach (string page in new[] { "download", "preview" })
        {
            Assert.Equal(HttpStatusCode.Forbidden, (await b.GetAsync($"/webapi/v2/flowfile/{page}?guid={guid}")).StatusCode);
            // A fresh guid in "N" format (32 hex digits, no hyphens) matches no stored file, so
            // even A gets not found.
            Assert.Equal(HttpStatusCode.NotFound, (await a.GetAsync($"/webapi/v2/flowfile/{page}?guid={Guid.NewGuid():N}")).StatusCode);
            // A new client from another address carries no session, so it is sent to the phone
            // sign-in page.
            HttpResponseMessage anonymous = await app.NewClient("10.85.3.3").GetAsync($"/webapi/v2/flowfile/{page}?guid={guid}");
            Assert.Equal(HttpStatusCode.Redirect, anonymous.StatusCode);
            Assert.Contains("/mobile/web/login", anonymous.Headers.Location.OriginalString);
        }
    }

    /// <summary>
    /// Checks recall, query and delete on the phone against the state the desktop actions leave.
    /// </summary>
    [Fact]
    public async Task Recall_query_and_delete_on_the_phone_act_as_on_the_desktop()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.85.4.1", flow.A);
        long runId = await StartOnMobile(a, flow);
        await ForwardOnMobile(a, runId, 2, flow.B);
        Assert.Contains($"href=\"/mobile/web/flow/list/callback?run_id={runId}\"", await Get(a, "/mobile/web/flow/list/recent"));
        // A successful recall answers with an empty message element, and step 1 returns to A as
        // host.
        Assert.Contains("<p id=\"message\"></p>", await Get(a, $"/mobile/web/flow/list/callback?run_id={runId}"));
        Assert.Equal($"1:{flow.A.Id}:1", Active(runId));

        string query = await Post(a, "/mobile/web/flow/list/query", ("strRunId", runId.ToString()));
        Assert.Contains("<span id=\"total\">1</span>", query);
        Assert.Contains($"<td>{flow.Name}-001</td>", query);
        // The same query by C, who has no part in the run, counts no runs.
        Assert.Contains("<span id=\"total\">0</span>", await Post(await SignedIn("10.85.4.2", flow.C), "/mobile/web/flow/list/query", ("strRunId", runId.ToString())));

        await Post(a, $"/mobile/web/flow/list/delete?run_id={runId}");
        // count(*) comes back as a bigint, hence the long literal.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_run WHERE run_id = {runId}"));
    }

    /// <summary>
    /// Each case is one URL that a user outside the run is refused on. The expected message is
    /// matched in the page body, not in the status code.
    /// </summary>
    [Theory]
    [InlineData("/mobile/web/flow/create/new?id={flow}", "没有新建该流程的权限")]
    [InlineData("/mobile/web/flow/create/new?id=987654", "流程不存在")]
    [InlineData("/mobile/web/flow/list/get?id={run}", "工作不存在或无权查看")]
    [InlineData("/mobile/web/flow/diagram?id={run}", "工作不存在或无权查看")]
    [InlineData("/mobile/web/flow/print?id={run}", "工作不存在或无权查看")]
    [InlineData("/mobile/web/flow/list/fixup_forward?run_id={run}", "无当前工作的办理权限")]
    [InlineData("/mobile/web/flow/list/free_entrust?run_id={run}", "无当前工作的办理权限")]
    public async Task A_user_outside_the_run_or_flow_is_refused(string url, string message)
    {
        Flow flow = NewFlow();
        long runId = await StartOnMobile(await SignedIn("10.85.5.1", flow.A), flow);
        HttpClient d = await SignedIn("10.85.5.2", flow.D);
        // The {flow} and {run} placeholders are filled with this test's ids before D, who neither
        // starts nor handles the flow, asks for the page.
        Assert.Contains(message, await Get(d, url.Replace("{flow}", flow.FlowId.ToString()).Replace("{run}", runId.ToString())));
    }

    [Fact]
    public async Task Starting_a_flow_the_user_may_not_start_makes_no_run()
    {
        Flow flow = NewFlow();
        HttpClient b = await SignedIn("10.85.6.1", flow.B);
        // B may not start this flow, so it is missing from B's start list, and posting the start
        // form leaves no run row for the flow.
        Assert.DoesNotContain(flow.Name, await Get(b, "/mobile/web/flow/create/index"));
        Assert.Contains("没有新建该流程的权限", await Post(b, $"/mobile/web/flow/create/new?id={flow.FlowId}", ("strRunName", "mine")));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_run WHERE flow_id = {flow.FlowId}"));
    }

    [Fact]
    public async Task Free_flow_forward_countersign_and_completion_on_the_phone()
    {
        // NewFlow(2) gives the free-flow variant used by the free_forward and free_complete pages.
        Flow flow = NewFlow(2);
        HttpClient a = await SignedIn("10.85.7.1", flow.A);
        long runId = await StartOnMobile(a, flow);
        Assert.Contains($"href=\"/mobile/web/flow/list/free_forward?run_id={runId}\"", await Get(a, $"/mobile/web/flow/list/get?id={runId}"));
        Assert.Contains("工作已转交", await Post(a, $"/mobile/web/flow/list/free_forward?run_id={runId}", ("ToId", $"{flow.C.Id},{flow.D.Id}")));
        // ToId lists C, then D, and the test expects C as host (host_flag 1) with D as co-handler.
        // The query orders by host_flag descending so the host comes first.
        Assert.Equal($"2:{flow.C.Id}:1;2:{flow.D.Id}:0", Convert.ToString(Scalar($"SELECT string_agg(concat_ws(':', prcs_id, user_id, host_flag), ';' ORDER BY host_flag DESC) FROM org_flow_run_prcs WHERE run_id = {runId} AND op_flag = '1'")));

        HttpClient d = await SignedIn("10.85.7.2", flow.D);
        // When D finishes the countersign, D's row is kept with top_flag set to 0. D, not being
        // host, still may not complete the run, while C can.
        Assert.Contains("办理完毕", await Get(d, $"/mobile/web/flow/list/fixup_comment_done?run_id={runId}"));
        Assert.Equal("0", Scalar($"SELECT top_flag FROM org_flow_run_prcs WHERE run_id = {runId} AND user_id = '{flow.D.Id}'"));
        Assert.Contains("只有主办人可以结束工作", await Post(d, $"/mobile/web/flow/list/free_complete?run_id={runId}"));
        Assert.Contains("工作已结束", await Post(await SignedIn("10.85.7.3", flow.C), $"/mobile/web/flow/list/free_complete?run_id={runId}"));
        Assert.NotNull(Scalar($"SELECT end_time FROM org_flow_run WHERE run_id = {runId}"));
    }

    [Fact]
    public async Task Return_and_hand_over_on_the_phone()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.85.8.1", flow.A);
        long runId = await StartOnMobile(a, flow);
        await ForwardOnMobile(a, runId, 2, flow.B);
        HttpClient b = await SignedIn("10.85.8.2", flow.B);
        await ForwardOnMobile(b, runId, 3, flow.C);
        HttpClient c = await SignedIn("10.85.8.3", flow.C);
        Assert.Contains("工作已移交", await Post(c, $"/mobile/web/flow/list/free_entrust?run_id={runId}", ("ToId", flow.D.Id.ToString())));
        Assert.Equal($"3:{flow.D.Id}:1", Active(runId));

        HttpClient d = await SignedIn("10.85.8.4", flow.D);
        // The return page offers earlier handlers as "step,user" pairs; posting "2,{B}" gives step
        // 2 back to B as host, and the run reappears in B's to-do list.
        Assert.Contains($"<option value=\"2,{flow.B.Id}\">step: 2, usr: {flow.B.Id}</option>", await Get(d, $"/mobile/web/flow/list/fixup_back?run_id={runId}"));
        Assert.Contains("工作已回退", await Post(d, $"/mobile/web/flow/list/fixup_back?run_id={runId}", ("strPrcsId", $"2,{flow.B.Id}")));
        Assert.Equal($"2:{flow.B.Id}:1", Active(runId));
        Assert.Contains($"get?id={runId}\"", await Get(b, "/mobile/web/flow/list/index"));
    }

    /// <summary>
    /// Hands a run on through the phone's fixup_entrust page via HandOver, then checks the redirect
    /// and that D, who now holds step 3, can forward it to C.
    /// </summary>
    [Fact]
    public async Task Fixed_hand_over_on_the_phone_gives_the_active_step_to_the_chosen_user()
    {
        (Flow flow, long runId, HttpResponseMessage handed) = await HandOver("10.85.10.1", StartOnMobile, (client, run, prcsTo, host) => ForwardOnMobile(client, run, prcsTo, host),
            "/mobile/web/flow/list/fixup_entrust");
        // The phone hand-over redirects to the desktop handling page with an OP_TITLE parameter,
        // not to a phone page.
        Assert.StartsWith($"/flow/list/get?id={runId}&OP_TITLE=", handed.Headers.Location.OriginalString);
        Assert.Contains("工作已转交", await ForwardOnMobile(await SignedIn("10.85.10.2", flow.D), runId, 3, flow.C));
        Assert.Equal($"3:{flow.C.Id}:1", Active(runId));
    }

    [Fact]
    public async Task A_phone_e_signature_through_the_token_lands_on_the_run_once()
    {
        Flow flow = NewFlow();
        long runId = await StartOnMobile(await SignedIn("10.85.9.1", flow.A), flow);
        string token = null;
        // Create fills token through the ref parameter for A and this run; a phone client that has
        // not signed in then opens it.
        ESignatureToken.Create(flow.A.Id.ToString(), runId, ref token);
        HttpClient phone = app.NewClient("10.85.9.2");
        string url = $"/open/e?token={token}&orientation=1";
        string page = await Get(phone, url);
        Assert.Contains($"<h1 id=\"run-name\">{flow.Name}-001</h1>", page);
        // The countdown is read right after the token is made, so the regex accepts 290 to 300
        // seconds; for example, 3 seconds elapsed would show 297.
        Assert.Matches("<span id=\"seconds\">(29\\d|300)</span>", page);

        // A value that is not an image data URL is refused and leaves org_flow_sign empty.
        Assert.Contains("请先签名", await Post(phone, url, ("strHandSignData", "not an image!")));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_sign WHERE run_id = {runId}"));
        Assert.Contains("签名已提交", await Post(phone, url, ("strHandSignData", "data:image/png;base64,iVBORw0KGgo=")));
        // The stored row holds A's Id, step 1, the sign type "mobile" and the length of the stored
        // data.
        Assert.Equal($"{flow.A.Id}|1|mobile|8", Scalar($"SELECT concat_ws('|', user_id, prcs_id, sign_type, length(sign_data)) FROM org_flow_sign WHERE run_id = {runId}"));
        // the token is used up
        Assert.Contains("二维码已失效", await Get(phone, url));
        // An unknown token gets a page without any form.
        Assert.DoesNotContain("<form", await Get(phone, "/open/e?token=unknown"));
    }
}
