using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using ExpressOA.Code;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Shared set-up of the workflow runtime tests: users A-D and a manager, a flow type with three steps made through
/// the design core's own code (FlowTypeService, FlowTypeDao, FlowProcessDao), and the page helpers.
/// </summary>
public abstract class FlowTestBase
{
    protected const string PasswordHash = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";
    protected const string FormModel = "<p><input name=\"DATA_1\" title=\"Applicant\" /><input name=\"DATA_2\" title=\"Amount\" /><textarea name=\"DATA_3\" title=\"Reason\"></textarea></p>";
    protected readonly AppFixture app;

    protected FlowTestBase(AppFixture app) => this.app = app;

    protected record Person(string Login, int Id);

    protected record Flow(int FlowId, string Name, Person A, Person B, Person C, Person D, Person Manager);

    protected async Task<HttpClient> SignedIn(string ip, Person person)
    {
        HttpClient client = app.NewClient(ip);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, person.Login, AppFixture.AdminPassword)).StatusCode);
        return client;
    }

    protected static async Task<string> Get(HttpClient client, string url)
    {
        HttpResponseMessage response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    protected static async Task<string> Token(HttpClient client, string url)
    {
        string page = await client.GetStringAsync(url);
        return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }

    protected static async Task<HttpResponseMessage> Send(HttpClient client, string url, params (string Name, string Value)[] form)
    {
        List<KeyValuePair<string, string>> fields = form.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)).ToList();
        fields.Add(new("__RequestVerificationToken", await Token(client, url)));
        return await client.PostAsync(url, new FormUrlEncodedContent(fields));
    }

    protected static async Task<string> Post(HttpClient client, string url, params (string Name, string Value)[] form)
    {
        HttpResponseMessage response = await Send(client, url, form);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    /// <summary>
    /// Posts the handling page as multipart, with files (field, name, text).
    /// </summary>
    protected static async Task<HttpResponseMessage> PostWithFiles(HttpClient client, string url, (string Name, string Value)[] form, params (string Field, string Name, string Text)[] files)
    {
        MultipartFormDataContent content = new MultipartFormDataContent();
        foreach ((string name, string value) in form)
            content.Add(new StringContent(value), name);
        content.Add(new StringContent(await Token(client, url)), "__RequestVerificationToken");
        foreach ((string field, string name, string text) in files)
        {
            ByteArrayContent file = new ByteArrayContent(Encoding.UTF8.GetBytes(text));
            file.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
            content.Add(file, field, name);
        }
        return await client.PostAsync(url, content);
    }

    protected object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        object value = command.ExecuteScalar();
        return value == DBNull.Value ? null : value;
    }

    protected Person NewUser()
    {
        string login = "r" + Guid.NewGuid().ToString("N")[..10];
        int id = (int)Scalar($"INSERT INTO org_user (user_id, user_name, password, role_id, dept_id) VALUES ('{login}', 'Name {login}', '{PasswordHash}', 0, 1) RETURNING id");
        return new Person(login, id);
    }

    /// <summary>
    /// A fixed flow (or a free one) made through the design core: step 1 by A (fields DATA_1, DATA_2), step 2 by B (DATA_3),
    /// step 3 by C or D with a 24-hour limit, then the end; A may start it, the manager monitors it.
    /// </summary>
    protected Flow NewFlow(int flowType = 1)
    {
        _ = app.Services;
        Person a = NewUser(), b = NewUser(), c = NewUser(), d = NewUser(), manager = NewUser();
        int formId = (int)Scalar($"INSERT INTO org_flow_form (form_name, form_model) VALUES ('Form {Guid.NewGuid():N}', '{FormModel}') RETURNING form_id");
        string name = "Leave " + Guid.NewGuid().ToString("N")[..8];
        int flowId = FlowTypeService.InsertFlowType(new ExpressOA.Model.FlowType
        {
            FLOW_NAME = name, FLOW_NO = Guid.NewGuid().ToString("N"), FLOW_TYPE = flowType, FORM_ID = formId, AUTO_NAME = "{F}-{N}", AUTO_LEN = 3,
            NEW_USER = FlowTypeService.WrapIds(a.Id.ToString()), NEW_DEPT = null
        });
        FlowTypeDao.UpdateManageUser(flowId, FlowTypeService.WrapIds(manager.Id.ToString()));
        if (flowType == 1)
        {
            Step(flowId, 1, "Apply", "2", a.Id.ToString(), ",DATA_1,DATA_2,|,|,", null);
            Step(flowId, 2, "Approve", "3", b.Id.ToString(), ",DATA_3,|,|,", null);
            Step(flowId, 3, "Archive", "", c.Id + "," + d.Id, ",|,|,", 24);
        }
        return new Flow(flowId, name, a, b, c, d, manager);
    }

    protected static void Step(int flowId, int prcsId, string name, string prcsTo, string users, string items, int? timeOut)
    {
        FlowProcessDao.Insert(new FlowProcessData
        {
            FlowId = flowId, PrcsId = prcsId, PrcsName = name, PrcsTo = prcsTo, PrcsUser = FlowTypeService.WrapIds(users), AutoUserOp = users.Split(',')[0],
            PrcsItem = items, HiddenItem = ",|,|,", AttachPriv = ",new,delete,attach,", Comment = 1, TopDefault = true, TimeOut = timeOut
        });
    }

    /// <summary>
    /// A starts a run of a new fixed flow (start), forwards it to B at step 2 (forward) and hands that step over to D on the
    /// hand-over page (fixup_entrust), which shows step 2; D then finds the run in the to-do list.
    /// </summary>
    protected async Task<(Flow Flow, long RunId, HttpResponseMessage Answer)> HandOver(string ip, Func<HttpClient, Flow, Task<long>> start,
        Func<HttpClient, long, int, Person, Task> forward, string page)
    {
        Flow flow = NewFlow();
        HttpClient a = await SignedIn(ip, flow.A);
        long runId = await start(a, flow);
        await forward(a, runId, 2, flow.B);
        Assert.Contains("<span id=\"prcs-id\">2</span> <span id=\"prcs-name\">Approve</span>", await Get(a, $"{page}?run_id={runId}"));
        HttpResponseMessage answer = await Send(a, $"{page}?run_id={runId}", ("strToUserId", flow.D.Id.ToString()));
        Assert.Equal($"2:{flow.D.Id}:1", Active(runId));
        Assert.Contains($"get?id={runId}\"", await Get(await SignedIn(ip, flow.D), "/mobile/web/flow/list/index"));
        return (flow, runId, answer);
    }

    /// <summary>
    /// Active rows of a run: "step:user:host" in order.
    /// </summary>
    protected string Active(long runId) => Convert.ToString(Scalar($"SELECT string_agg(concat_ws(':', prcs_id, user_id, host_flag), ';' ORDER BY turn_id, id) FROM org_flow_run_prcs WHERE run_id = {runId} AND op_flag = '1'"));
}
