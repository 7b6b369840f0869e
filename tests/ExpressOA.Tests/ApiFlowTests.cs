/*
 * Integration tests for the flow web API. Each test builds a fresh flow with three new users
 * through the flow design services, then drives a run through the v2 routes with a signed client.
 * It checks the JSON return codes ("01" for success, "02" for a refused handler or field) and the
 * rows written to the database. The constructor writes the v2 key, the secret and a token into the
 * running app's configuration, so the server checks signatures against values the tests know.
 * Signed makes QueryHandler append ApiKey, Expires and an HMAC-SHA512 signature to every request.
 * Create sends the acting user in a Base64 userId header. Serve starts a one-request local HTTP
 * server so that creating a run can fetch an attachment by URL.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Brasator.FlowCore;
using ExpressOA.Code;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// The web API's flow routes: a run created through webapi/v2/flow/create (header userId, Base64 of org_user.id; calls signed
/// with the open API key as OpenWebAPI checks), handled through the step routes, read and written through the query and post
/// routes; the v1 routes with an API key (table org_api_key).
/// </summary>
[Collection("app")]
public class ApiFlowTests
{
    private const string ApiKey = "api-test-key";
    private const string ApiSecret = "api-test-secret";
    /// <summary>
    /// Stored as the password of every user NewUser makes; the API tests never sign these users in.
    /// </summary>
    private const string PasswordHash = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";
    /// <summary>
    /// Four fields, DATA_1 to DATA_4, each with a title. The forms_model route is expected to list
    /// them in this order, and DATA_1's title is returned as its item name.
    /// </summary>
    private const string FormModel = "<p><input name=\"DATA_1\" title=\"Applicant\" /><input name=\"DATA_2\" title=\"Amount\" /><textarea name=\"DATA_3\" title=\"Reason\"></textarea><input name=\"DATA_4\" title=\"Quote\" /></p>";

    private readonly AppFixture app;

    public ApiFlowTests(AppFixture app)
    {
        this.app = app;
        // The settings are written into the live IConfiguration each time the class is built,
        // before any request, so the server reads these values when checking calls.
        IConfiguration config = app.Services.GetRequiredService<IConfiguration>();
        config["OpenWebAPI:V2ApiKey"] = ApiKey;
        config["OpenWebAPI:V2ApiSecret"] = ApiSecret;
        config["FlowApi:Mis_Token"] = "mis-token";
    }

    /// <summary>
    /// FlowId is the flow design. A, B and C are numeric org_user ids: A starts the run and handles
    /// step 1, B handles step 2 and C step 3. LoginA is A's text user_id.
    /// </summary>
    private record Flow(int FlowId, int A, int B, int C, string LoginA);

    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        object value = command.ExecuteScalar();
        // DBNull becomes null, and ExecuteScalar already gives null when no row matches, so
        // Assert.Null cannot tell a missing row from a null value.
        return value == DBNull.Value ? null : value;
    }

    private (int, string) NewUser()
    {
        // "f" plus ten hex digits of a new GUID, an 11-character login unique to this call.
        string login = "f" + Guid.NewGuid().ToString("N")[..10];
        // Every user gets role 0 and department 1; RETURNING id yields the numeric id that the API
        // routes take as userId.
        return ((int)Scalar($"INSERT INTO org_user (user_id, user_name, password, role_id, dept_id) VALUES ('{login}', 'Name {login}', '{PasswordHash}', 0, 1) RETURNING id"), login);
    }

    /// <summary>
    /// A flow made through the design core: fixed (step 1 by A with DATA_1, DATA_2, DATA_4; step 2 by B with DATA_3; step 3 by C)
    /// or free (flowType 2, no steps); A may start it.
    /// </summary>
    private Flow NewFlow(int flowType = 1)
    {
        (int a, string loginA) = NewUser();
        (int b, _) = NewUser();
        (int c, _) = NewUser();
        // The form name carries a full GUID so it stays unique. FormModel is spliced into the SQL,
        // which works because it holds double quotes but no single quote.
        int formId = (int)Scalar($"INSERT INTO org_flow_form (form_name, form_model) VALUES ('Form {Guid.NewGuid():N}', '{FormModel}') RETURNING form_id");
        // Only A is listed as a user who may start the flow, which Refusals relies on when B tries
        // to create a run.
        int flowId = FlowTypeService.InsertFlowType(new ExpressOA.Model.FlowType
        {
            FLOW_NAME = "Purchase " + Guid.NewGuid().ToString("N")[..8], FLOW_NO = Guid.NewGuid().ToString("N"), FLOW_TYPE = flowType, FORM_ID = formId,
            AUTO_NAME = "{F}-{N}", AUTO_LEN = 3, NEW_USER = FlowTypeService.WrapIds(a.ToString())
        });
        // Only a fixed flow (type 1) gets steps; a free flow is built with none.
        if (flowType == 1)
        {
            // Step 1 goes on to step 2 and lets A edit DATA_1, DATA_2 and DATA_4 but not DATA_3.
            // Refusals depends on that when A writes DATA_3 and gets "02".
            Step(flowId, 1, "Apply", "2", a, ",DATA_1,DATA_2,DATA_4,|,|,");
            // Step 2 goes on to step 3 and lets B edit DATA_3, which is why B's post of DATA_3
            // succeeds.
            Step(flowId, 2, "Approve", "3", b, ",DATA_3,|,|,");
            // The last step has no next step and no editable field.
            Step(flowId, 3, "Archive", "", c, ",|,|,");
        }
        return new Flow(flowId, a, b, c, loginA);
    }

    /// <summary>
    /// Every step shares the same hidden-item, attachment and comment settings; only the number,
    /// name, next step, handler and editable items differ.
    /// </summary>
    private static void Step(int flowId, int prcsId, string name, string prcsTo, int user, string items)
    {
        FlowProcessDao.Insert(new FlowProcessData
        {
            FlowId = flowId, PrcsId = prcsId, PrcsName = name, PrcsTo = prcsTo, PrcsUser = FlowTypeService.WrapIds(user.ToString()), AutoUserOp = user.ToString(),
            PrcsItem = items, HiddenItem = ",|,|,", AttachPriv = ",new,attach,", Comment = 1, TopDefault = true
        });
    }

    /// <summary>
    /// A client signed for the v2 API (ApiKey, Expires, Signature in the query string, as OpenWebAPI checks).
    /// </summary>
    private HttpClient Signed(string ip, string secret = ApiSecret)
    {
        // Expires is 60 seconds ahead in Unix seconds. The signature is the uppercase hex
        // HMAC-SHA512, keyed by the secret, of the text "ApiKey=api-test-key&Expires=" followed by
        // that number.
        string expires = DateTimeOffset.Now.AddSeconds(60).ToUnixTimeSeconds().ToString();
        using HMACSHA512 hmac = new HMACSHA512(Encoding.ASCII.GetBytes(secret));
        string signature = Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes($"ApiKey={ApiKey}&Expires={expires}")));
        // The handler adds the signing query to every request sent through this client. A wrong
        // secret still sends a well-formed query, but its signature does not match, so the call is
        // answered 401.
        HttpClient client = app.CreateDefaultClient(new QueryHandler($"ApiKey={ApiKey}&Expires={expires}&Signature={signature}"));
        client.DefaultRequestHeaders.Add("X-Forwarded-For", ip);
        return client;
    }

    private class QueryHandler(string query) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            UriBuilder uri = new UriBuilder(request.RequestUri);
            uri.Query = string.IsNullOrEmpty(uri.Query) ? query : uri.Query.TrimStart('?') + "&" + query;
            request.RequestUri = uri.Uri;
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>The token header of the last served request.</summary>
    private static string servedToken;

    /// <summary>
    /// Serves one file once over http on 127.0.0.1; returns its URL.
    /// </summary>
    private static string Serve(string name, byte[] content)
    {
        // Binding port 0 lets the system choose a free port, which is read back and released so
        // that HttpListener can take it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The task answers exactly one request: it records the token header, writes the bytes,
        // closes the response and stops the listener, so a second fetch of the URL finds nothing
        // listening.
        _ = Task.Run(async () =>
        {
            HttpListenerContext context = await listener.GetContextAsync();
            servedToken = context.Request.Headers["token"];
            await context.Response.OutputStream.WriteAsync(content);
            context.Response.Close();
            listener.Stop();
        });
        return $"http://127.0.0.1:{port}/{name}";
    }

    private static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    private static async Task<JsonElement> GetJson(HttpClient client, string url)
    {
        HttpResponseMessage response = await client.GetAsync(url);
        // A non-200 status fails with the response body as the message; refusals that come back as
        // 200 are returned as JSON so tests can read their return code.
        Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
        return await Json(response);
    }

    /// <summary>
    /// Creates a run of the flow as A through webapi/v2/flow/create; returns the result.
    /// </summary>
    private async Task<JsonElement> Create(HttpClient client, Flow flow, object body, int? headerUser = null)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "/webapi/v2/flow/create") { Content = JsonContent.Create(body) };
        // The header holds the Base64 of the decimal id, for example id 42 is sent as "NDI=".
        // headerUser lets a test act as someone other than A.
        request.Headers.Add("userId", Convert.ToBase64String(Encoding.UTF8.GetBytes((headerUser ?? flow.A).ToString())));
        HttpResponseMessage response = await client.SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await Json(response);
    }

    [Fact]
    public async Task CreateRunWithDataAndFile_ForwardAndReadAndWriteIt()
    {
        Flow flow = NewFlow();
        HttpClient client = Signed("10.92.1.1");
        string url = Serve("quote.txt", Encoding.UTF8.GetBytes("quote body"));
        // GLO sets DATA_1 and DATA_2; GFLs names DATA_4 as a file field; itemFileDatas gives
        // DATA_4 the URL that Serve answers.
        JsonElement created = await Create(client, flow, new
        {
            CreateUserId = flow.A.ToString(), flowId = flow.FlowId.ToString(), runName = "API purchase", createComment = "Please approve",
            GLO = new[] { new { Key = "DATA_1", Value = "Alice" }, new { Key = "DATA_2", Value = "300" } },
            GFLs = new[] { new { Key = "DATA_4", Value = "" } }, itemFileDatas = new[] { new { name = "DATA_4", url } }
        });
        Assert.Equal("01", created.GetProperty("returnCode").GetString());
        // The fetch of the attachment sent no token header.
        Assert.Null(servedToken);
        long runId = created.GetProperty("workflowId").GetInt64();
        Assert.Equal(flow.FlowId, created.GetProperty("flowId").GetInt64());
        Assert.Equal("API purchase", Scalar($"SELECT run_name FROM org_flow_run WHERE run_id = {runId}"));
        Assert.Equal("Alice", Scalar($"SELECT item_data FROM org_flow_run_data WHERE run_id = {runId} AND item_id = 'DATA_1'"));
        // DATA_4 holds the file_guid of the fetched attachment, whose row belongs to attachment_id
        // "run" followed by the run id.
        string fileGuid = (string)Scalar($"SELECT item_data FROM org_flow_run_data WHERE run_id = {runId} AND item_id = 'DATA_4'");
        Assert.Equal("quote.txt", Scalar($"SELECT name FROM org_attachment WHERE file_guid = '{fileGuid}' AND attachment_id = 'run{runId}'"));
        Assert.Equal("Please approve", Scalar($"SELECT comment_content FROM org_flow_run_comment WHERE run_id = {runId} AND user_id = '{flow.A}'"));

        JsonElement todoA = await GetJson(client, $"/webapi/v2/flow/todo?userId={flow.A}");
        Assert.Contains(todoA.GetProperty("flowToDoList").EnumerateArray(), item => item.GetProperty("workflowId").GetInt64() == runId);
        // Step 1 goes to step 2 with B as host; after this the run leaves A's to-do list and
        // appears on B's under the step name "Approve".
        JsonElement forwarded = await GetJson(client, $"/webapi/v2/flow/fixedsteps/forward?workflowId={runId}&userId={flow.A}&prcsTo=2&hostUserId={flow.B}&toUserIds=&isFirstGetDoIt=false");
        Assert.Equal("01", forwarded.GetProperty("returnCode").GetString());
        JsonElement todoB = await GetJson(client, $"/webapi/v2/flow/todo?userId={flow.B}");
        JsonElement item = todoB.GetProperty("flowToDoList").EnumerateArray().Single(i => i.GetProperty("workflowId").GetInt64() == runId);
        Assert.Equal("Approve", item.GetProperty("prcsName").GetString());
        Assert.DoesNotContain((await GetJson(client, $"/webapi/v2/flow/todo?userId={flow.A}")).GetProperty("flowToDoList").EnumerateArray(),
            i => i.GetProperty("workflowId").GetInt64() == runId);

        JsonElement steps = await GetJson(client, $"/webapi/v2/flow/query/run_steps?workflowId={runId}&userId={flow.B}");
        // Only the steps reached so far are listed, in order.
        Assert.Equal(new[] { "Apply", "Approve" }, steps.GetProperty("flowRunStepsList").EnumerateArray().Select(s => s.GetProperty("prcsName").GetString()).ToArray());
        JsonElement comments = await GetJson(client, $"/webapi/v2/flow/query/run_comments?workflowId={runId}&userId={flow.B}");
        Assert.Equal("Please approve", comments.GetProperty("flowRunCommentsList")[0].GetProperty("commentContent").GetString());
        // Both routes return the same data list, with each item's value and its form title, and
        // are checked in the same way.
        foreach (string route in new[] { "query/run_data", "run_data/get" })
        {
            JsonElement data = await GetJson(client, $"/webapi/v2/flow/{route}?workflowId={runId}&userId={flow.B}");
            JsonElement applicant = data.GetProperty("flowRunDataList").EnumerateArray().Single(d => d.GetProperty("itemId").GetString() == "DATA_1");
            Assert.Equal(("Alice", "Applicant"), (applicant.GetProperty("itemData").GetString(), applicant.GetProperty("itemName").GetString()));
        }
        JsonElement run = await GetJson(client, $"/webapi/v2/flow/query/run?workflowId={runId}&userId={flow.B}");
        Assert.Equal(("API purchase", flow.FlowId, true), (run.GetProperty("workflowName").GetString(), run.GetProperty("flowId").GetInt32(), run.GetProperty("isExist").GetBoolean()));
        // The files route finds the attachment under the same "run" id that create wrote.
        JsonElement files = await GetJson(client, $"/webapi/v2/flow/query/files?attachmentId=run{runId}");
        Assert.Equal("quote.txt", files.GetProperty("flowFilesList")[0].GetProperty("name").GetString());

        // B handles step 2, which allows DATA_3, so the write is accepted and stored.
        HttpResponseMessage posted = await client.PostAsJsonAsync("/webapi/v2/flow/run_data/post",
            new { WorkflowId = runId, UserId = flow.B.ToString(), ItemDataList = new[] { new { ItemId = "DATA_3", ItemData = "Needed" } } });
        Assert.Equal("01", (await Json(posted)).GetProperty("returnCode").GetString());
        Assert.Equal("Needed", Scalar($"SELECT item_data FROM org_flow_run_data WHERE run_id = {runId} AND item_id = 'DATA_3'"));
        HttpResponseMessage commented = await client.PostAsJsonAsync("/webapi/v2/flow/run_comment/post", new { WorkflowId = runId, UserId = flow.B.ToString(), CommentContent = "Agreed" });
        Assert.Equal("01", (await Json(commented)).GetProperty("returnCode").GetString());
        Assert.Equal("Agreed", Scalar($"SELECT comment_content FROM org_flow_run_comment WHERE run_id = {runId} AND user_id = '{flow.B}'"));
    }

    [Fact]
    public async Task CreateForward_StartsTheRunForAnotherUser()
    {
        Flow flow = NewFlow();
        HttpClient client = Signed("10.92.7.1");
        // create_forward is sent with A in the header but names B in toUserId. The run is stored
        // with B as begin_user and lands on B's to-do list.
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "/webapi/v2/flow/create_forward")
        {
            Content = JsonContent.Create(new { FlowId = flow.FlowId, WorkflowName = "For B", createComment = "On behalf", toUserId = flow.B.ToString(),
                GLO = new[] { new { Key = "DATA_1", Value = "Bob" } } })
        };
        request.Headers.Add("userId", Convert.ToBase64String(Encoding.UTF8.GetBytes(flow.A.ToString())));
        JsonElement created = await Json(await client.SendAsync(request));
        Assert.Equal("01", created.GetProperty("returnCode").GetString());
        long runId = created.GetProperty("workflowId").GetInt64();
        Assert.Equal((flow.B.ToString(), "For B"), ((string)Scalar($"SELECT begin_user FROM org_flow_run WHERE run_id = {runId}"), (string)Scalar($"SELECT run_name FROM org_flow_run WHERE run_id = {runId}")));
        Assert.Equal("Bob", Scalar($"SELECT item_data FROM org_flow_run_data WHERE run_id = {runId} AND item_id = 'DATA_1'"));
        Assert.Contains((await GetJson(client, $"/webapi/v2/flow/todo?userId={flow.B}")).GetProperty("flowToDoList").EnumerateArray(), i => i.GetProperty("workflowId").GetInt64() == runId);
    }

    [Fact]
    public async Task FixedSteps_EntrustAndComplete()
    {
        Flow flow = NewFlow();
        HttpClient client = Signed("10.92.2.1");
        long runId = (await Create(client, flow, new { CreateUserId = flow.A.ToString(), flowId = flow.FlowId.ToString(), runName = "Entrusted", createComment = "Go" }))
            .GetProperty("workflowId").GetInt64();
        Assert.Equal("01", (await GetJson(client, $"/webapi/v2/flow/fixedsteps/forward?workflowId={runId}&userId={flow.A}&prcsTo=2&hostUserId={flow.B}")).GetProperty("returnCode").GetString());
        // The second forward must come from B, the handler of step 2, to move the run on to C at
        // step 3.
        Assert.Equal("01", (await GetJson(client, $"/webapi/v2/flow/fixedsteps/forward?workflowId={runId}&userId={flow.B}&prcsTo=3&hostUserId={flow.C}")).GetProperty("returnCode").GetString());
        (int d, _) = NewUser();
        // C hands the step to a new user D, who then sees the run on their to-do list and can
        // complete it; completion sets end_time.
        Assert.Equal("01", (await GetJson(client, $"/webapi/v2/flow/fixedsteps/entrust?workflowId={runId}&userId={flow.C}&toUserId={d}")).GetProperty("returnCode").GetString());
        Assert.Contains((await GetJson(client, $"/webapi/v2/flow/todo?userId={d}")).GetProperty("flowToDoList").EnumerateArray(), i => i.GetProperty("workflowId").GetInt64() == runId);
        JsonElement completed = await GetJson(client, $"/webapi/v2/flow/fixedsteps/complete?workflowId={runId}&userId={d}");
        Assert.Equal("01", completed.GetProperty("returnCode").GetString());
        Assert.NotNull(Scalar($"SELECT end_time FROM org_flow_run WHERE run_id = {runId}"));
    }

    [Fact]
    public async Task FreeSteps_ForwardEntrustAndComplete()
    {
        Flow flow = NewFlow(2);
        HttpClient client = Signed("10.92.3.1");
        long runId = (await Create(client, flow, new { CreateUserId = flow.A.ToString(), flowId = flow.FlowId.ToString(), runName = "Free", createComment = "Start" }))
            .GetProperty("workflowId").GetInt64();
        // A free flow has no steps, so forward takes just a target user; forward, entrust and
        // complete each come from whoever holds the run at that moment.
        Assert.Equal("01", (await GetJson(client, $"/webapi/v2/flow/freesteps/forward?workflowId={runId}&userId={flow.A}&toUserId={flow.B}")).GetProperty("returnCode").GetString());
        Assert.Equal("01", (await GetJson(client, $"/webapi/v2/flow/freesteps/entrust?workflowId={runId}&userId={flow.B}&toUserId={flow.C}")).GetProperty("returnCode").GetString());
        Assert.Equal("01", (await GetJson(client, $"/webapi/v2/flow/freesteps/complete?workflowId={runId}&userId={flow.C}")).GetProperty("returnCode").GetString());
        Assert.NotNull(Scalar($"SELECT end_time FROM org_flow_run WHERE run_id = {runId}"));
    }

    [Fact]
    public async Task FlowDefinitionAndLists()
    {
        Flow flow = NewFlow();
        HttpClient client = Signed("10.92.4.1");
        long runId = (await Create(client, flow, new { CreateUserId = flow.A.ToString(), flowId = flow.FlowId.ToString(), runName = "Listed", createComment = "Go" }))
            .GetProperty("workflowId").GetInt64();
        JsonElement steps = await GetJson(client, $"/webapi/v2/flow/query/steps_model?flowId={flow.FlowId}");
        Assert.Equal(new[] { "Apply", "Approve", "Archive" }, steps.GetProperty("flowStepsModelList").EnumerateArray().Select(s => s.GetProperty("prcsName").GetString()).ToArray());
        // Each step's prcs_guid in the model matches the stored process row.
        Assert.Equal(Scalar($"SELECT prcs_guid FROM org_flow_process WHERE flow_id = {flow.FlowId} AND prcs_id = 1"), steps.GetProperty("flowStepsModelList")[0].GetProperty("prcsGuid").GetString());
        JsonElement todo = (await GetJson(client, $"/webapi/v2/flow/todo?userId={flow.A}")).GetProperty("flowToDoList").EnumerateArray().Single(i => i.GetProperty("workflowId").GetInt64() == runId);
        Assert.Equal(1, todo.GetProperty("flowType").GetInt32());
        JsonElement forms = await GetJson(client, $"/webapi/v2/flow/query/forms_model?flowId={flow.FlowId}&workflowId={runId}");
        Assert.Equal(new[] { "DATA_1", "DATA_2", "DATA_3", "DATA_4" }, forms.GetProperty("formModel").EnumerateArray().Select(f => f.GetProperty("fieldId").GetString()).ToArray());
        JsonElement list = await GetJson(client, $"/webapi/v2/flow/list?userId={flow.A}&pageSize=10&pageIndex=1");
        // A is a fresh user who created one run, so the list holds exactly one item.
        Assert.Equal(1, list.GetProperty("totalItems").GetInt64());
        Assert.Equal((runId, 1), (list.GetProperty("flowList")[0].GetProperty("workflowId").GetInt64(), list.GetProperty("flowList")[0].GetProperty("flowType").GetInt32()));
        JsonElement recent = (await GetJson(client, $"/webapi/v2/flow/recent?userId={flow.A}&strId=0")).GetProperty("flowRecentList")[0];
        Assert.Equal((runId, 1, "Name " + flow.LoginA, (string)Scalar("SELECT dept_name FROM org_department WHERE dept_id = 1")), (recent.GetProperty("workflowId").GetInt64(),
            recent.GetProperty("flowType").GetInt32(), recent.GetProperty("beginUserName").GetString(), recent.GetProperty("beginDeptName").GetString()));
        // strId filters the recent list: the run's own id still returns it, and one past it
        // returns nothing.
        Assert.Equal(1, (await GetJson(client, $"/webapi/v2/flow/recent?userId={flow.A}&strId={runId}")).GetProperty("flowRecentList").GetArrayLength());
        Assert.Equal(0, (await GetJson(client, $"/webapi/v2/flow/recent?userId={flow.A}&strId={runId + 1}")).GetProperty("flowRecentList").GetArrayLength());
        // onestep/complete is accepted for the run while A still holds step 1.
        JsonElement onestep = await GetJson(client, $"/webapi/v2/flow/onestep/complete?workflowId={runId}&userId={flow.A}");
        Assert.Equal("01", onestep.GetProperty("returnCode").GetString());
    }

    [Fact]
    public async Task V1_CreateAndListWithApiKey_WrongKeyRefused()
    {
        Flow flow = NewFlow();
        string key = "v1-" + Guid.NewGuid().ToString("N");
        // org_api_key stores the lowercase hex SHA-256 of the key, never the key itself, next to
        // A's numeric id.
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))).ToLowerInvariant();
        app.Sql($"INSERT INTO org_api_key (api_key_hash, user_id) VALUES ('{hash}', {flow.A})");
        HttpClient client = app.NewClient("10.92.5.1");
        // v1 takes A's login as createUserId, while begin_user is checked below against A's
        // numeric id.
        JsonElement created = await GetJson(client, $"/webapi/v1/flow/create?apiKey={key}&flowId={flow.FlowId}&createUserId={flow.LoginA}");
        Assert.Equal("01", created.GetProperty("returnCode").GetString());
        long runId = created.GetProperty("workflowId").GetInt64();
        Assert.Equal(flow.A.ToString(), Scalar($"SELECT begin_user FROM org_flow_run WHERE run_id = {runId} AND flow_id = {flow.FlowId}"));
        JsonElement todo = await GetJson(client, $"/webapi/v1/flow/todo?apiKey={key}");
        Assert.Contains(todo.GetProperty("flowToDoList").EnumerateArray(), i => i.GetProperty("workflowId").GetInt64() == runId);
        Assert.Equal(runId, (await GetJson(client, $"/webapi/v1/flow/query/run?apiKey={key}&workflowId={runId}")).GetProperty("workflowId").GetInt64());
        Assert.Equal(1, (await GetJson(client, $"/webapi/v1/flow/list?apiKey={key}&pageSize=10&pageIndex=1")).GetProperty("totalItems").GetInt64());
        Assert.Equal(runId, (await GetJson(client, $"/webapi/v1/flow/recent?apiKey={key}")).GetProperty("flowRecentList")[0].GetProperty("workflowId").GetInt64());

        JsonElement refused = await GetJson(client, $"/webapi/v1/flow/create?apiKey=wrong-{key}&flowId={flow.FlowId}&createUserId={flow.LoginA}");
        Assert.NotEqual("01", refused.GetProperty("returnCode").GetString());
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_flow_run WHERE flow_id = {flow.FlowId}"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync($"/webapi/v1/flow/todo?apiKey=wrong-{key}")).StatusCode);
    }

    /// <summary>
    /// Refusals: an unsigned or wrongly signed call, a user who may not start the flow, a user who is not the handler, a field the step
    /// does not let the handler edit, a user who may not view the run.
    /// </summary>
    [Fact]
    public async Task Refusals()
    {
        Flow flow = NewFlow();
        HttpClient client = Signed("10.92.6.1");
        HttpClient unsigned = app.NewClient("10.92.6.2");
        // A call with no signing query is refused before it reaches the route.
        Assert.Equal(HttpStatusCode.Unauthorized, (await unsigned.GetAsync($"/webapi/v2/flow/todo?userId={flow.A}")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Signed("10.92.6.3", "wrong-secret").GetAsync($"/webapi/v2/flow/list?userId={flow.A}")).StatusCode);
        // B is not among the users allowed to start the flow, so the create is refused and no run
        // exists yet.
        JsonElement notAllowed = await Create(client, flow, new { CreateUserId = flow.B.ToString(), flowId = flow.FlowId.ToString(), runName = "No", createComment = "No" }, flow.B);
        Assert.NotEqual("01", notAllowed.GetProperty("returnCode").GetString());
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_run WHERE flow_id = {flow.FlowId}"));

        long runId = (await Create(client, flow, new { CreateUserId = flow.A.ToString(), flowId = flow.FlowId.ToString(), runName = "Mine", createComment = "Go" }))
            .GetProperty("workflowId").GetInt64();
        // The run is at step 1, held by A, so B's forward is refused with "02".
        JsonElement notHandler = await GetJson(client, $"/webapi/v2/flow/fixedsteps/forward?workflowId={runId}&userId={flow.B}&prcsTo=2&hostUserId={flow.B}");
        Assert.Equal("02", notHandler.GetProperty("returnCode").GetString());
        // A holds step 1, which does not allow DATA_3, so the write is refused with "02" and no
        // value is stored.
        HttpResponseMessage posted = await client.PostAsJsonAsync("/webapi/v2/flow/run_data/post",
            new { WorkflowId = runId, UserId = flow.A.ToString(), ItemDataList = new[] { new { ItemId = "DATA_3", ItemData = "Not mine" } } });
        Assert.Equal("02", (await Json(posted)).GetProperty("returnCode").GetString());
        Assert.Null(Scalar($"SELECT item_data FROM org_flow_run_data WHERE run_id = {runId} AND item_id = 'DATA_3'"));
        // C has no part in the run yet, so the data route answers but reports no view or print
        // permission.
        JsonElement notViewer = await GetJson(client, $"/webapi/v2/flow/query/run_data?workflowId={runId}&userId={flow.C}");
        Assert.False(notViewer.GetProperty("isHaveViewOrPrintPermissions").GetBoolean());
    }
}
