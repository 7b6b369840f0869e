/*
 * Exercises the desktop workflow pages over HTTP, asserting both the HTML they return and the rows
 * they leave in the run, step, data, attachment, notification and log tables. Runs are started
 * with Start, which parses the new id from the redirect, and moved with Forward, which also
 * asserts the success message, so a failed hand-off stops a test at that call. State is read with
 * Active and Scalar. A few tests write rows directly with app.Sql to reach states the pages do not
 * produce, such as an aged step or an offline approval. Step rows hold users by numeric Id, while
 * the notification and log queries use Login.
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
/// Workflow runtime: starting a run, handling its steps (form, comments, attachments), forward, hand over, return,
/// recall, countersign, completion, delete, the monitor and the delegation overview. Flow types and steps are made
/// through the design core's own code (FlowTypeService, FlowTypeDao, FlowProcessDao); users A-D and a manager are
/// plain users.
/// </summary>
[Collection("app")]
public class FlowRunTests : FlowTestBase
{
    public FlowRunTests(AppFixture app) : base(app)
    {
    }

    /// <summary>
    /// A starts a run of the flow through the start page; returns its id.
    /// </summary>
    private async Task<long> Start(HttpClient a, Flow flow)
    {
        // Starts the run through the start page's form; flow_id is a posted field here, whereas
        // the phone start page takes it in the query string.
        HttpResponseMessage started = await Send(a, "/flow/create/index", ("flow_id", flow.FlowId.ToString()), ("strRunName", ""));
        Assert.Equal(HttpStatusCode.Redirect, started.StatusCode);
        // The run id comes only from the redirect. A non-matching Location leaves the group empty,
        // and long.Parse throws.
        return long.Parse(Regex.Match(started.Headers.Location.OriginalString, @"^/flow/list/get\?id=(\d+)$").Groups[1].Value);
    }

    /// <summary>
    /// Step 0 means the end, so the expected message switches to the completion one; any other step
    /// must answer with the forwarded message.
    /// </summary>
    private static async Task Forward(HttpClient client, long runId, int prcsTo, Person host) =>
        Assert.Contains(prcsTo == 0 ? "工作已结束" : "工作已转交", await Post(client, $"/flow/list/fixup_forward?run_id={runId}&prcs_to={prcsTo}",
            ("strRealPrcsTo", prcsTo.ToString()), ("strHostUserId", host?.Id.ToString() ?? "")));


    /// <summary>
    /// Checks that only A may start the flow and that a new run opens at step 1 with A as host.
    /// </summary>
    [Fact]
    public async Task Start_page_lists_the_startable_flows_and_starting_opens_the_first_step()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.1.1", flow.A);
        Assert.Contains($"data-flow-id=\"{flow.FlowId}\">{flow.Name}", await Get(a, "/flow/create/index"));
        Assert.DoesNotContain(flow.Name, await Get(await SignedIn("10.81.1.2", flow.B), "/flow/create/index"));

        long runId = await Start(a, flow);
        // The first run of a fresh flow gets the suffix "-001" and auto_counter 1.
        Assert.Equal($"{flow.Name}-001|{flow.A.Id}|1", Scalar($"SELECT concat_ws('|', run_name, begin_user, auto_counter) FROM org_flow_run WHERE run_id = {runId}"));
        Assert.Equal($"1:{flow.A.Id}:1", Active(runId));
        // A new run's single step row has prcs_flag 2 and turn_id 1. Later tests see the flag
        // become 3 once the step is forwarded and 4 on completion.
        Assert.Equal("2|1", Scalar($"SELECT concat_ws('|', prcs_flag, turn_id) FROM org_flow_run_prcs WHERE run_id = {runId}"));
        string page = await Get(a, $"/flow/list/get?id={runId}");
        Assert.Contains($"<h1 id=\"run-name\">{flow.Name}-001</h1>", page);
        Assert.Contains("<span id=\"prcs-name\">Apply</span> <span id=\"op\">1</span>", page);
        Assert.Contains($"href=\"/flow/list/fixup_forward?run_id={runId}\"", page);
    }

    [Fact]
    public async Task Handler_saves_the_editable_fields_a_comment_and_files()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.2.1", flow.A);
        long runId = await Start(a, flow);
        string url = $"/flow/list/get?id={runId}";
        string form = await Get(a, url);
        Assert.Contains("<input name=\"DATA_1\" title=\"Applicant\" />", form);
        // DATA_3 is read-only at step 1, so the value posted for it below is dropped.
        Assert.Contains("<textarea name=\"DATA_3\" title=\"Reason\" readonly=\"readonly\"></textarea>", form);

        // The post mixes a run file, a comment file and an .exe; the checks below expect only the
        // first two to be stored.
        HttpResponseMessage saved = await PostWithFiles(a, url, new[] { ("DATA_1", "Alice"), ("DATA_2", "300"), ("DATA_3", "not mine"), ("strCommentContent", "Please approve") },
            ("uploadFiles", "plan.txt", "the plan"), ("commentFiles", "note.txt", "a note"), ("uploadFiles", "evil.exe", "MZ"));
        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        // Only DATA_1 and DATA_2 are stored; "not mine" for DATA_3 is ignored because step 1 may
        // not edit that field.
        Assert.Equal("DATA_1=Alice;DATA_2=300", Scalar($"SELECT string_agg(item_id || '=' || item_data, ';' ORDER BY item_id) FROM org_flow_run_data WHERE run_id = {runId}"));
        // The comment's attachment id joins the run id, user Id and step, as in run{runId}_{A}_1,
        // while run files use run{runId} alone.
        Assert.Equal($"1|{flow.A.Id}|Please approve|run{runId}_{flow.A.Id}_1",
            Scalar($"SELECT concat_ws('|', prcs_id, user_id, comment_content, attachment_id) FROM org_flow_run_comment WHERE run_id = {runId}"));
        Assert.Equal($"workflow:run{runId}:plan.txt;workflow_comment:run{runId}_{flow.A.Id}_1:note.txt",
            Scalar($"SELECT string_agg(concat_ws(':', attach_type, attachment_id, name), ';' ORDER BY attach_type) FROM org_attachment WHERE attachment_id LIKE 'run{runId}%'"));
        Assert.Equal($"run{runId}", Scalar($"SELECT attachment_id FROM org_flow_run WHERE run_id = {runId}"));
        string guid = (string)Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = 'run{runId}'");
        // The file is written to disk under the folder WorkflowStorage.GetSavedPath derives from
        // its guid.
        Assert.True(File.Exists(Path.Combine(WorkflowStorage.GetSavedPath(guid), "plan.txt")));

        string page = await Get(a, url);
        Assert.Contains("<input name=\"DATA_1\" title=\"Applicant\" value=\"Alice\" />", page);
        Assert.Contains($"/webapi/v2/flowfile/download?guid={guid}\">plan.txt</a>", page);
        // The file's owner sees a delete link beside the download link.
        Assert.Contains($"/flow/list/delete_attach?run_id={runId}&guid={guid}\">", page);
        Assert.Contains("<span class=\"comment-content\">Please approve</span>", page);
        Assert.Contains("note.txt</a>", page);
    }

    [Fact]
    public async Task Forward_hands_the_run_to_the_next_step_and_its_handler_finds_it()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.3.1", flow.A);
        long runId = await Start(a, flow);
        // The forward page preselects the next step and B as its handler.
        string page = await Get(a, $"/flow/list/fixup_forward?run_id={runId}");
        Assert.Contains("<option value=\"2\" selected=\"selected\">2. Approve</option>", page);
        Assert.Contains($"<option value=\"{flow.B.Id}\" selected=\"selected\">Name {flow.B.Login} (", page);

        await Forward(a, runId, 2, flow.B);
        Assert.Equal($"2:{flow.B.Id}:1", Active(runId));
        // Forwarding marks step 1's row with prcs_flag 3 and to_prcs 2.
        Assert.Equal("3|2", Scalar($"SELECT concat_ws('|', prcs_flag, to_prcs) FROM org_flow_run_prcs WHERE run_id = {runId} AND prcs_id = 1"));

        HttpClient b = await SignedIn("10.81.3.2", flow.B);
        string notifications = await Get(b, "/init/notifications/index");
        Assert.Contains($"工作待办理：{flow.Name}-001", notifications);
        // The notification id is scraped from the ReadOne link; opening that link redirects to the
        // run's handling page.
        string notificationId = Regex.Match(notifications, "handler=ReadOne&id=(\\d+)").Groups[1].Value;
        HttpResponseMessage open = await b.GetAsync($"/init/notifications/index?handler=ReadOne&id={notificationId}");
        Assert.Equal($"/flow/list/get?id={runId}", open.Headers.Location.OriginalString);
        string handling = await Get(b, $"/flow/list/get?id={runId}");
        Assert.Contains("<span id=\"prcs-name\">Approve</span> <span id=\"op\">1</span>", handling);
        Assert.Contains("<input name=\"DATA_1\" title=\"Applicant\" readonly=\"readonly\" />", handling);
        // After B has opened the run, step 2's row still reads prcs_flag 2.
        Assert.Equal("2", Convert.ToString(Scalar($"SELECT prcs_flag FROM org_flow_run_prcs WHERE run_id = {runId} AND prcs_id = 2")));
        // A no longer handles it
        Assert.Contains("<span id=\"op\">0</span>", await Get(a, $"/flow/list/get?id={runId}"));
    }

    [Fact]
    public async Task Hand_over_gives_the_step_to_another_user()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.4.1", flow.A);
        long runId = await Start(a, flow);
        await Forward(a, runId, 2, flow.B);
        await Forward(await SignedIn("10.81.4.2", flow.B), runId, 3, flow.C);
        HttpClient c = await SignedIn("10.81.4.3", flow.C);
        // The hand-over page shows the step being handed over, here step 3.
        Assert.Contains("<span id=\"prcs-id\">3</span>", await Get(c, $"/flow/list/free_entrust?run_id={runId}"));

        Assert.Contains("工作已移交", await Post(c, $"/flow/list/free_entrust?run_id={runId}", ("ToId", flow.D.Id.ToString())));
        Assert.Equal($"3:{flow.D.Id}:1", Active(runId));
        // C's own row is kept with transfer 1 and prcs_flag 3, in turn 3.
        Assert.Equal("1|3|3", Scalar($"SELECT concat_ws('|', transfer, prcs_flag, turn_id) FROM org_flow_run_prcs WHERE run_id = {runId} AND user_id = '{flow.C.Id}'"));
        // Notifications are addressed by Login, unlike step rows, which hold the numeric Id.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_notification WHERE to_user_id = '{flow.D.Login}' AND notification_url = '/flow/list/get?id={runId}'"));
        // After handing the step over, C no longer holds it, and the hand-over page refuses C.
        Assert.Contains("无当前工作的办理权限", await Get(c, $"/flow/list/free_entrust?run_id={runId}"));
    }

    /// <summary>
    /// HandOver takes the start and forward helpers as delegates and returns the flow, the run id
    /// and the hand-over response. This test uses the desktop helpers and page, then checks that D
    /// can forward step 3 to C.
    /// </summary>
    [Fact]
    public async Task Fixed_hand_over_page_gives_the_active_step_to_the_chosen_user()
    {
        (Flow flow, long runId, HttpResponseMessage handed) = await HandOver("10.81.18.1", Start, Forward, "/flow/list/fixup_entrust");
        Assert.Equal(HttpStatusCode.Redirect, handed.StatusCode);
        await Forward(await SignedIn("10.81.18.2", flow.D), runId, 3, flow.C);
        Assert.Equal($"3:{flow.C.Id}:1", Active(runId));
        // D's notification text carries A's display name.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_notification WHERE to_user_id = '{flow.D.Login}' AND notification_content LIKE '%Name {flow.A.Login}%'"));
    }

    [Fact]
    public async Task Return_sends_the_run_back_to_the_handler_of_an_earlier_step()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.5.1", flow.A);
        long runId = await Start(a, flow);
        await Forward(a, runId, 2, flow.B);
        await Forward(await SignedIn("10.81.5.2", flow.B), runId, 3, flow.C);
        HttpClient d = await SignedIn("10.81.5.4", flow.D);
        // Before the hand-over D holds no step, so the return page lists no users.
        Assert.DoesNotContain("usr: ", await Get(d, $"/flow/list/fixup_back?run_id={runId}"));
        await Post(await SignedIn("10.81.5.3", flow.C), $"/flow/list/free_entrust?run_id={runId}", ("ToId", flow.D.Id.ToString()));
        string page = await Get(d, $"/flow/list/fixup_back?run_id={runId}");
        Assert.Contains($"<option value=\"1,{flow.A.Id}\">step: 1, usr: {flow.A.Id}</option>", page);
        Assert.Contains($"<option value=\"2,{flow.B.Id}\">step: 2, usr: {flow.B.Id}</option>", page);
        // C's step 3 is not offered as a return target; only steps 1 and 2, with their handlers,
        // are.
        Assert.DoesNotContain($"usr: {flow.C.Id}<", page);

        Assert.Contains("工作已回退", await Post(d, $"/flow/list/fixup_back?run_id={runId}", ("strPrcsId", $"2,{flow.B.Id}"), ("isNotification", "true")));
        Assert.Equal($"2:{flow.B.Id}:1", Active(runId));
        // D's row records back 1, prcs_flag 3 and to_prcs 2.
        Assert.Equal("1|3|2", Scalar($"SELECT concat_ws('|', back, prcs_flag, to_prcs) FROM org_flow_run_prcs WHERE run_id = {runId} AND user_id = '{flow.D.Id}'"));
        // Turns count each move: start is 1, forward to B is 2, forward to C is 3, the hand-over
        // stays in 3 (the hand-over test sees turn 3 on C's row), and the return to B is 4.
        Assert.Equal(4, Convert.ToInt32(Scalar($"SELECT max(turn_id) FROM org_flow_run_prcs WHERE run_id = {runId}")));
        // With isNotification set, B gets exactly one notification that starts with the return
        // message.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_notification WHERE to_user_id = '{flow.B.Login}' AND notification_content LIKE '工作已回退%'"));
    }

    [Fact]
    public async Task Forward_to_the_end_completes_the_run_and_the_monitor_shows_it()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.6.1", flow.A);
        long runId = await Start(a, flow);
        // A second run is left at step 1 so the monitor has a running row to compare with the
        // ended one.
        long runningId = await Start(a, flow);
        await Forward(a, runId, 2, flow.B);
        HttpClient b = await SignedIn("10.81.6.2", flow.B);
        await Forward(b, runId, 3, flow.C);
        HttpClient c = await SignedIn("10.81.6.3", flow.C);
        // At the last step the forward page preselects option 0, which ends the run.
        Assert.Contains("<option value=\"0\" selected=\"selected\">结束</option>", await Get(c, $"/flow/list/fixup_forward?run_id={runId}"));
        await Forward(c, runId, 0, null);
        Assert.NotNull(Scalar($"SELECT end_time FROM org_flow_run WHERE run_id = {runId}"));
        Assert.Equal("", Active(runId));
        // Completion leaves one row with prcs_flag 4 and to_prcs 0.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_flow_run_prcs WHERE run_id = {runId} AND prcs_flag = 4 AND to_prcs = 0"));

        // The manager sees both runs of the flow, while B sees none in the monitor.
        string monitor = await Get(await SignedIn("10.81.6.4", flow.Manager), $"/flow/monitor/index?flow_id={flow.FlowId}");
        Assert.Contains("<span id=\"total\">2</span>", monitor);
        // ".*" lets the regex skip the cells between the row start and the step cell.
        Assert.Matches($"<tr class=\"run\" data-run-id=\"{runId}\">.*<td class=\"prcs\">已结束 ", monitor);
        Assert.Matches($"<tr class=\"run\" data-run-id=\"{runningId}\">.*<td class=\"prcs\">1. Apply</td><td>Name {flow.A.Login}<span class=\"text_deptname\">", monitor);
        Assert.Contains("<span id=\"total\">0</span>", await Get(b, $"/flow/monitor/index?flow_id={flow.FlowId}"));
    }

    [Fact]
    public async Task Monitor_shows_the_time_left_and_the_time_spent_of_a_step_with_a_limit()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.7.1", flow.A);
        long runId = await Start(a, flow);
        await Forward(a, runId, 2, flow.B);
        await Forward(await SignedIn("10.81.7.2", flow.B), runId, 3, flow.C);
        // Moves step 3's create_time back 2 hours 5 minutes so the monitor has elapsed time to
        // show. This time the flow is chosen through the posted strFlowId.
        app.Sql($"UPDATE org_flow_run_prcs SET create_time = localtimestamp - interval '2 hours 5 minutes' WHERE run_id = {runId} AND prcs_id = 3");
        string monitor = await Post(await SignedIn("10.81.7.3", flow.Manager), "/flow/monitor/index", ("strFlowId", flow.FlowId.ToString()));
        // The character classes leave a minute of slack for the clock moving between the update
        // and the request: time spent may read 2h05 or 2h06, and time left any minute from 21h50
        // to 21h59.
        Assert.Matches("<span class=\"timeout\">21时5\\d分</span></td><td>2时[56]分</td>", monitor);
    }

    [Fact]
    public async Task Free_flow_is_forwarded_to_a_chosen_user_and_completed_by_its_host()
    {
        Flow flow = NewFlow(2);
        HttpClient a = await SignedIn("10.81.8.1", flow.A);
        long runId = await Start(a, flow);
        Assert.Contains("<span id=\"next-prcs-id\">2</span>", await Get(a, $"/flow/list/free_forward?run_id={runId}"));
        // ToId lists C, then D, and the test expects C as host and D as co-handler of step 2.
        Assert.Contains("工作已转交", await Post(a, $"/flow/list/free_forward?run_id={runId}", ("ToId", $"{flow.C.Id},{flow.D.Id}")));
        Assert.Equal($"2:{flow.C.Id}:1;2:{flow.D.Id}:0", Active(runId));

        // Only the host may complete a free run: D is refused, and C completes it.
        Assert.Contains("只有主办人可以结束工作", await Post(await SignedIn("10.81.8.2", flow.D), $"/flow/list/free_complete?run_id={runId}"));
        Assert.Contains("工作已结束", await Post(await SignedIn("10.81.8.3", flow.C), $"/flow/list/free_complete?run_id={runId}"));
        Assert.NotNull(Scalar($"SELECT end_time FROM org_flow_run WHERE run_id = {runId}"));
    }

    [Fact]
    public async Task Recall_takes_back_a_forwarded_step_until_the_next_handler_opens_it()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.9.1", flow.A);
        long runId = await Start(a, flow);
        await Forward(a, runId, 2, flow.B);
        // Until B opens the run, A's page offers recall.
        Assert.Contains($"href=\"/flow/list/callback?run_id={runId}\"", await Get(a, $"/flow/list/get?id={runId}"));
        Assert.Contains("<p id=\"message\"></p>", await Get(a, $"/flow/list/callback?run_id={runId}"));
        Assert.Equal($"1:{flow.A.Id}:1", Active(runId));
        // Recall removes step 2's row entirely and gives step 1 back to A.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_run_prcs WHERE run_id = {runId} AND prcs_id = 2"));

        await Forward(a, runId, 2, flow.B);
        // Once B has opened the run, recall is refused and step 2 stays with B.
        await Get(await SignedIn("10.81.9.2", flow.B), $"/flow/list/get?id={runId}");
        Assert.Contains("下一步骤已开始办理，无法收回", await Get(a, $"/flow/list/callback?run_id={runId}"));
        Assert.Equal($"2:{flow.B.Id}:1", Active(runId));
    }

    [Fact]
    public async Task Countersign_done_closes_the_users_part_of_the_step()
    {
        Flow flow = NewFlow(2);
        HttpClient a = await SignedIn("10.81.10.1", flow.A);
        long runId = await Start(a, flow);
        await Post(a, $"/flow/list/free_forward?run_id={runId}", ("ToId", $"{flow.C.Id},{flow.D.Id}"));
        HttpClient d = await SignedIn("10.81.10.2", flow.D);
        Assert.Contains("办理完毕", await Get(d, $"/flow/list/fixup_comment_done?run_id={runId}"));
        // D's row stays at op_flag 1 but top_flag becomes 0. After that, D is refused, and so is
        // B, who never held the step; C keeps top_flag 1.
        Assert.Equal("1|0", Scalar($"SELECT concat_ws('|', op_flag, top_flag) FROM org_flow_run_prcs WHERE run_id = {runId} AND user_id = '{flow.D.Id}'"));
        Assert.Contains("无当前工作的办理权限", await Get(d, $"/flow/list/fixup_comment_done?run_id={runId}"));
        Assert.Contains("无当前工作的办理权限", await Get(await SignedIn("10.81.10.3", flow.B), $"/flow/list/fixup_comment_done?run_id={runId}"));
        Assert.Equal("1", Scalar($"SELECT top_flag FROM org_flow_run_prcs WHERE run_id = {runId} AND user_id = '{flow.C.Id}'"));
    }

    [Fact]
    public async Task Offline_approval_is_finished_for_the_user()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.11.1", flow.A);
        long runId = await Start(a, flow);
        // Sets prcs_flag 5 directly, a state no page here produces, so data_finish has a step to
        // finish.
        app.Sql($"UPDATE org_flow_run_prcs SET prcs_flag = 5 WHERE run_id = {runId}");
        Assert.Contains("<p id=\"message\"></p>", await Get(a, $"/flow/list/data_finish?run_id={runId}"));
        // Finishing sets prcs_flag 2, top_flag 0 and today's deliver_time; DateTime.Today is
        // formatted to match the ::date cast.
        Assert.Equal($"2|0|{DateTime.Today:yyyy-MM-dd}", Scalar($"SELECT concat_ws('|', prcs_flag, top_flag, deliver_time::date) FROM org_flow_run_prcs WHERE run_id = {runId}"));
        // A second call on the same step answers "speed!" instead of the empty message.
        Assert.Contains("speed!", await Get(a, $"/flow/list/data_finish?run_id={runId}"));
    }

    [Fact]
    public async Task Delete_removes_the_run_with_its_files_for_its_current_handler_only()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.12.1", flow.A);
        long runId = await Start(a, flow);
        // A file is saved first so the delete must also remove its row and its folder on disk.
        await PostWithFiles(a, $"/flow/list/get?id={runId}", new[] { ("DATA_1", "x") }, ("uploadFiles", "plan.txt", "p"));
        string guid = (string)Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = 'run{runId}'");
        // B does not hold the run, so the delete is refused and the run row stays.
        Assert.Contains("无当前工作的办理权限！", await Post(await SignedIn("10.81.12.2", flow.B), $"/flow/list/delete?run_id={runId}"));
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_flow_run WHERE run_id = {runId}"));

        // A GET on the delete page leaves the run in place; only the POST below deletes it.
        await Get(a, $"/flow/list/delete?run_id={runId}");
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_flow_run WHERE run_id = {runId}"));
        Assert.Contains("delete!", await Post(a, $"/flow/list/delete?run_id={runId}"));
        // One query sums the counts from four tables, and the total must be zero after the delete.
        Assert.Equal(0L, Scalar($"SELECT (SELECT count(*) FROM org_flow_run WHERE run_id = {runId}) + (SELECT count(*) FROM org_flow_run_prcs WHERE run_id = {runId})"
            + $" + (SELECT count(*) FROM org_flow_run_data WHERE run_id = {runId}) + (SELECT count(*) FROM org_attachment WHERE attachment_id LIKE 'run{runId}%')"));
        Assert.False(Directory.Exists(WorkflowStorage.GetSavedPath(guid)));
        // The delete is logged under A's Login, with the run id in remark.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_log WHERE user_id = '{flow.A.Login}' AND log_type = 'FLOW' AND remark = 'FLOW_DELETE RUNID={runId}'"));
    }

    /// <summary>
    /// Each case pairs a delete page with the form field its file came from, the attach_type it is
    /// stored under and the exact refusal text.
    /// </summary>
    [Theory]
    [InlineData("delete_attach", "uploadFiles", "workflow", "当前办理人无附件删除权限！")]
    [InlineData("delete_comment_attach", "commentFiles", "workflow_comment", "当前办理人无会签意见附件删除权限！")]
    public async Task Attachments_are_deleted_by_their_owner_only(string page, string field, string attachType, string refused)
    {
        Flow flow = NewFlow();
        // The address ends in .1/.2 for delete_attach and .3/.4 for the other case, so the two
        // cases' clients never share an address.
        HttpClient a = await SignedIn($"10.81.13.{(page == "delete_attach" ? 1 : 3)}", flow.A);
        long runId = await Start(a, flow);
        await PostWithFiles(a, $"/flow/list/get?id={runId}", new[] { ("strCommentContent", "see file") }, (field, "own.txt", "mine"));
        // The guid is found through attach_type because run and comment attachment ids both start
        // with run{runId}.
        string guid = (string)Scalar($"SELECT file_guid FROM org_attachment WHERE attach_type = '{attachType}' AND attachment_id LIKE 'run{runId}%'");
        await Forward(a, runId, 2, flow.B);
        HttpClient b = await SignedIn($"10.81.13.{(page == "delete_attach" ? 2 : 4)}", flow.B);
        // B's page shows no delete link for A's file.
        Assert.DoesNotContain($"/flow/list/{page}?run_id={runId}&guid={guid}", await Get(b, $"/flow/list/get?id={runId}"));

        // The refusal is the whole response body, so it is trimmed and compared exactly.
        Assert.Equal(refused, (await Get(b, $"/flow/list/{page}?run_id={runId}&guid={guid}")).Trim());
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_attachment WHERE file_guid = '{guid}'"));
        Assert.Equal("附件已删除", (await Get(a, $"/flow/list/{page}?run_id={runId}&guid={guid}")).Trim());
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_attachment WHERE file_guid = '{guid}'"));
        Assert.False(File.Exists(Path.Combine(WorkflowStorage.GetSavedPath(guid), "own.txt")));
    }

    [Fact]
    public async Task Handler_picker_lists_the_users_of_the_next_step()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.14.1", flow.A);
        long runId = await Start(a, flow);
        await Forward(a, runId, 2, flow.B);
        // The picker for step 3 lists its users both as a comma-joined Id list and as one table
        // row each.
        string page = await Get(await SignedIn("10.81.14.2", flow.B), $"/flow/list/fixup_user_select?run_id={runId}&prcs_to=3");
        Assert.Contains("<h1 id=\"title\">3. Archive</h1>", page);
        Assert.Contains($"<span id=\"user-list\">{flow.C.Id},{flow.D.Id}</span>", page);
        Assert.Contains($"<tr><td>{flow.C.Id}</td><td>Name {flow.C.Login}</td>", page);
    }

    [Fact]
    public async Task Delegation_overview_lists_the_rules_from_and_to_the_user()
    {
        Flow flow = NewFlow();
        // The delegation rule is inserted directly: it runs from A to B and is visible to C and D.
        app.Sql($"INSERT INTO org_flow_rule (flow_id, user_id, to_id, visit_user_id) VALUES ({flow.FlowId}, '{flow.A.Id}', '{flow.B.Id}', '{flow.C.Id},{flow.D.Id}')");
        string from = await Get(await SignedIn("10.81.15.1", flow.A), "/flow/entrust/index");
        Assert.Contains("<span id=\"from-count\">1</span>", from);
        // A's side shows the target by display name and the visit users as a comma-joined list of
        // names.
        Assert.Contains($"<td>{flow.Name}</td><td>Name {flow.B.Login}</td>", from);
        Assert.Contains($"<td>Name {flow.C.Login},Name {flow.D.Login}</td>", from);
        // The same rule appears on B's side under the incoming count.
        string to = await Get(await SignedIn("10.81.15.2", flow.B), "/flow/entrust/index");
        Assert.Contains("<span id=\"to-count\">1</span>", to);
        Assert.Contains($"<td>{flow.Name}</td><td>Name {flow.A.Login}</td>", to);
    }

    [Fact]
    public async Task Users_without_rights_cannot_start_view_or_handle_a_run()
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn("10.81.16.1", flow.A);
        long runId = await Start(a, flow);
        HttpClient b = await SignedIn("10.81.16.2", flow.B);
        Assert.Contains("没有新建该流程的权限", await Post(b, "/flow/create/index", ("flow_id", flow.FlowId.ToString())));
        Assert.Contains("工作不存在或无权查看", await Get(b, $"/flow/list/get?id={runId}"));
        Assert.Contains("工作不存在或无权查看", await Get(a, "/flow/list/get?id=999999999"));
        // Neither the forward nor the return by B changes anything, and step 1 stays with A.
        Assert.Contains("无当前工作的办理权限", await Post(b, $"/flow/list/fixup_forward?run_id={runId}", ("strRealPrcsTo", "2"), ("strHostUserId", flow.B.Id.ToString())));
        Assert.Contains("无当前工作的办理权限", await Post(b, $"/flow/list/fixup_back?run_id={runId}", ("strPrcsId", $"1,{flow.A.Id}")));
        Assert.Equal($"1:{flow.A.Id}:1", Active(runId));
    }

    /// <summary>
    /// Step 3 is refused with the choose-step message; step 2 is refused with the choose-handler
    /// message whether C or nobody is sent.
    /// </summary>
    [Theory]
    [InlineData("3", "c", "请选择下一步骤")]
    [InlineData("2", "c", "请选择经办人")]
    [InlineData("2", "", "请选择经办人")]
    public async Task Forward_refuses_a_step_or_handler_the_design_does_not_allow(string prcsTo, string host, string message)
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn($"10.81.17.{prcsTo}{host.Length}", flow.A);
        long runId = await Start(a, flow);
        // "c" becomes C's Id, and the empty host is posted as an empty string.
        Assert.Contains(message, await Post(a, $"/flow/list/fixup_forward?run_id={runId}", ("strRealPrcsTo", prcsTo), ("strHostUserId", host == "c" ? flow.C.Id.ToString() : "")));
        // After every refusal the run is still at step 1 with A as host.
        Assert.Equal($"1:{flow.A.Id}:1", Active(runId));
    }
}
