/*
 * Drives the workflow-design pages over HTTP as a signed-in user and checks the results directly
 * in PostgreSQL. Each test builds its own category, form, flow type, steps, runs and users with
 * raw SQL through the private helpers, giving them random unique names so tests sharing the
 * fixture don't collide. Form posts go through Send, which first loads the target page with the
 * same client to scrape its anti-forgery token. Checks of stored data often join several columns
 * with concat_ws into one string, so one comparison covers a whole row.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Workflow design: flow categories and types, steps and their settings, copy, XML export/import, rights,
/// run-data purge and the read-only views, signed in as the administrator.
/// </summary>
[Collection("app")]
public class FlowDesignTests
{
    /// <summary>
    /// Stored as the password of every user made by NewUser. Such users then sign in through
    /// SignedIn with the administrator's password.
    /// </summary>
    private const string PasswordHash = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";
    /// <summary>
    /// Form layout with three fields, DATA_1 to DATA_3, whose titles the step pages list (for
    /// example DATA_2 shows as "Amount"). NewForm puts it inside a SQL literal unescaped, so it
    /// must contain no single quote.
    /// </summary>
    private const string FormModel = "<p><input name=\"DATA_1\" title=\"Applicant\" /><input name=\"DATA_2\" title=\"Amount\" /><textarea name=\"DATA_3\" title=\"Reason\"></textarea></p>";
    /// <summary>
    /// Shared fixture of the "app" collection, giving clients, the connection string and direct
    /// SQL.
    /// </summary>
    private readonly AppFixture app;

    public FlowDesignTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Makes a client for the given source address and signs in; the asserted redirect is the
    /// sign-in being accepted. Each test passes its own address.
    /// </summary>
    private async Task<HttpClient> SignedIn(string ip, string userId = AppFixture.AdminUser)
    {
        HttpClient client = app.NewClient(ip);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, userId, AppFixture.AdminPassword)).StatusCode);
        return client;
    }

    /// <summary>
    /// Fetches a page, requires 200 and returns its body through AppFixture.Text.
    /// </summary>
    private static async Task<string> Get(HttpClient client, string url)
    {
        HttpResponseMessage response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    /// <summary>
    /// The handler parameter is stripped so the GET renders the page instead of running a named
    /// handler. For example "type_data?flow_id=5&amp;handler=DeleteData" is fetched as
    /// "type_data?flow_id=5". When no token is found, Groups[1].Value is an empty string.
    /// </summary>
    private static async Task<string> Token(HttpClient client, string url)
    {
        string page = await client.GetStringAsync(Regex.Replace(url, "[?&]handler=[^&]*", ""));
        // The attributes must appear in exactly this order (name, type, value) for the token to be
        // found.
        return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }

    /// <summary>
    /// Posts a form with the anti-forgery token of the page at url, as a browser would; pairs allow repeated names.
    /// </summary>
    private static async Task<HttpResponseMessage> Send(HttpClient client, string url, params (string Name, string Value)[] form)
    {
        // Pairs keep repeated names, so a checkbox can send "true" and "false" together as a
        // browser does. The first test relies on this: isDocxSplitPrint true then false is stored
        // as 1.
        List<KeyValuePair<string, string>> fields = form.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)).ToList();
        // The token comes from the same client, so it matches that client's anti-forgery cookie.
        fields.Add(new("__RequestVerificationToken", await Token(client, url)));
        return await client.PostAsync(url, new FormUrlEncodedContent(fields));
    }

    /// <summary>
    /// Like Send, but requires 200, meaning the page was rendered again rather than redirected. The
    /// page body is returned for message checks.
    /// </summary>
    private static async Task<string> Post(HttpClient client, string url, params (string Name, string Value)[] form)
    {
        HttpResponseMessage response = await Send(client, url, form);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    /// <summary>
    /// Opens a fresh connection for each call and returns the first column of the first row.
    /// count(*) comes back as a long, which is why counts are compared with 1L and 0L.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Prefix, a space and eight hex digits of a new GUID, for example "Sort 3f2a9c1b".
    /// </summary>
    private static string Unique(string prefix) => prefix + " " + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Returns the new category's id from RETURNING; the cast expects an integer column.
    /// </summary>
    private int NewSort() => (int)Scalar($"INSERT INTO org_flow_sort (sort_name) VALUES ('{Unique("Sort")}') RETURNING sort_id");

    private int NewForm() => (int)Scalar($"INSERT INTO org_flow_form (form_name, form_model) VALUES ('{Unique("Form")}', '{FormModel}') RETURNING form_id");

    /// <summary>
    /// The more and moreValues arguments must each start with a comma and list the same number of
    /// items, for example ", flow_desc, query_excel" with ", 'Old', 1". flow_no takes a full GUID
    /// so it never clashes. flow_type is always '1', and a formId of 0 means no form.
    /// </summary>
    private int NewFlow(int sortId, int formId = 0, string more = "", string moreValues = "") =>
        (int)Scalar($"INSERT INTO org_flow_type (flow_name, flow_no, sort_id, form_id, flow_type{more}) VALUES ('{Unique("Flow")}', '{Guid.NewGuid():N}', {sortId}, {formId}, '1'{moreValues}) RETURNING flow_id");

    /// <summary>
    /// Lays the step out at set_left = prcsId * 100 and set_top = 40, so step 2 sits at 200,40. A
    /// null prcsUser is written as SQL NULL rather than as text.
    /// </summary>
    private void NewStep(int flowId, int prcsId, string name, string prcsTo, string prcsUser = null) =>
        app.Sql($"INSERT INTO org_flow_process (flow_id, prcs_id, prcs_name, prcs_to, prcs_user, set_left, set_top) VALUES ({flowId}, {prcsId}, '{name}', '{prcsTo}', {(prcsUser == null ? "NULL" : "'" + prcsUser + "'")}, {prcsId * 100}, 40)");

    /// <summary>
    /// run_id comes back as a long, so the cast is to long.
    /// </summary>
    private long NewRun(int flowId, string createTime) =>
        (long)Scalar($"INSERT INTO org_flow_run (run_name, flow_id, create_time) VALUES ('Run', {flowId}, '{createTime}') RETURNING run_id");

    /// <summary>
    /// The login id is "f" plus ten hex digits. The department is always 1, and roleId picks the
    /// rights the user gets.
    /// </summary>
    private string NewUser(int roleId)
    {
        string userId = "f" + Guid.NewGuid().ToString("N")[..10];
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, role_id, dept_id) VALUES ('{userId}', 'Name {userId}', '{PasswordHash}', {roleId}, 1)");
        return userId;
    }

    /// <summary>
    /// The column argument may be any SQL expression, such as a concat_ws call. Convert.ToString
    /// turns a NULL into an empty string.
    /// </summary>
    private string Column(int flowId, string column) => Convert.ToString(Scalar($"SELECT {column} FROM org_flow_type WHERE flow_id = {flowId}"));

    private string StepColumn(int flowId, int prcsId, string column) =>
        Convert.ToString(Scalar($"SELECT {column} FROM org_flow_process WHERE flow_id = {flowId} AND prcs_id = {prcsId}"));

    [Fact]
    public async Task Create_page_saves_a_flow_type_in_its_category_and_the_list_shows_it()
    {
        // Builds a fresh category and form so their options can be found by id and name on the
        // create page.
        HttpClient admin = await SignedIn("10.71.1.1");
        int sortId = NewSort();
        int formId = NewForm();
        string sortName = (string)Scalar($"SELECT sort_name FROM org_flow_sort WHERE sort_id = {sortId}");
        string formName = (string)Scalar($"SELECT form_name FROM org_flow_form WHERE form_id = {formId}");
        string page = await Get(admin, "/flow/type/index");
        Assert.Contains($"<option value=\"{sortId}\">{sortName}</option>", page);
        Assert.Contains($"<option value=\"{formId}\">{formName}</option>", page);

        string name = Unique("Leave");
        // Posting the create form answers with a redirect to the new type's step list, not with
        // 200, so Send is used rather than Post.
        HttpResponseMessage created = await Send(admin, "/flow/type/index", ("strFlowName", name), ("strSortId", sortId.ToString()),
            ("strFlowNo", "LV-1"), ("strFlowType", "2"), ("strFormId", formId.ToString()), ("strFormId2", "0"), ("strFormId3", "0"),
            ("strAutoName", "{Y}-{N}"), ("strAutoLen", "4"), ("strAutoCounter", ""), ("strFlowDesc", "Leave requests"),
            ("isQueryExcel", "false"), ("isDocxSplitPrint", "true"), ("isDocxSplitPrint", "false"));
        Assert.Equal(HttpStatusCode.Redirect, created.StatusCode);
        // The generated id is looked up by the unique name, because the redirect is the only other
        // place it appears.
        int flowId = Convert.ToInt32(Scalar($"SELECT flow_id FROM org_flow_type WHERE flow_name = '{name}'"));
        Assert.Equal($"designer_list?flow_id={flowId}", created.Headers.Location.OriginalString);
        // choice "2" is stored as type 1 with the typed number
        Assert.Equal("1|LV-1|" + formId + "|" + sortId + "|0|1|4", Scalar($"SELECT concat_ws('|', flow_type, flow_no, form_id, sort_id, query_excel, docx_split_print, auto_len) FROM org_flow_type WHERE flow_id = {flowId}"));

        // The category is new, so the list for it holds exactly this one type.
        string list = await Get(admin, $"/flow/type/list?sort_id={sortId}");
        Assert.Contains($"<h1 id=\"sort-name\">{sortName}</h1>", list);
        Assert.Contains("<p id=\"total\">1</p>", list);
        Assert.Contains($"<td>{name}</td>", list);
    }

    [Fact]
    public async Task A_type_made_with_a_second_form_and_starters_opens_and_saves_on_the_edit_page()
    {
        HttpClient admin = await SignedIn("10.71.1.2");
        int sortId = NewSort(), formId = NewForm(), formId2 = NewForm();
        // starterId is the user's numeric id column, not the login name; the type pages store and
        // post that number.
        string starter = NewUser(0), starterId = Convert.ToString(Scalar($"SELECT id FROM org_user WHERE user_id = '{starter}'"));
        string name = Unique("Starters"), flowNo = Unique("No");
        // strNewUser and strNewDept are the users and departments who may start the type.
        await Send(admin, "/flow/type/index", ("strFlowName", name), ("strSortId", sortId.ToString()), ("strFlowNo", flowNo), ("strFlowType", "2"),
            ("strFormId", formId.ToString()), ("strFormId2", formId2.ToString()), ("strFormId3", "0"), ("strNewUser", starterId), ("strNewDept", "1"));
        int flowId = Convert.ToInt32(Scalar($"SELECT flow_id FROM org_flow_type WHERE flow_name = '{name}'"));
        // The second form is kept, and both starter lists are stored with a comma on each side,
        // for example ",7," and ",1,".
        Assert.Equal($"{formId2}|,{starterId},|,1,", Column(flowId, "concat_ws('|', form_id2, new_user, new_dept)"));

        string page = await Get(admin, $"/flow/type/type_edit?flow_id={flowId}");
        Assert.Contains($"<span id=\"form-name2\">{Scalar($"SELECT form_name FROM org_flow_form WHERE form_id = {formId2}")}</span>", page);
        Assert.Contains($"<span id=\"new-priv\">Name {starter}</span>", page);
        // The edit post sends no starter fields, yet the check below shows new_user survives the
        // save.
        string saved = await Post(admin, $"/flow/type/type_edit?flow_id={flowId}", ("strFlowName", name), ("strSortId", sortId.ToString()),
            ("strFlowNo", flowNo), ("strFormId", formId.ToString()), ("strFormId2", formId2.ToString()), ("strFormId3", "0"), ("strFlowType", "1"),
            ("strRuleOther", ""), ("strFlowDoc", ""), ("strFlowDesc", "Saved"), ("strAutoName", ""), ("strAutoCounter", ""), ("strAutoLen", ""), ("strAutoEdit", ""));
        Assert.Contains("flow.edit.successprompt", saved);
        Assert.Equal($"Saved|{formId2}|,{starterId},", Column(flowId, "concat_ws('|', flow_desc, form_id2, new_user)"));
    }

    [Fact]
    public async Task Edit_page_shows_the_settings_saves_them_and_keeps_the_editions_off_without_a_licence()
    {
        HttpClient admin = await SignedIn("10.71.2.1");
        int sortId = NewSort();
        int formId = NewForm();
        // Creates the type with query_excel set to 1, so the save below can show that an unposted
        // checkbox clears it.
        int flowId = NewFlow(sortId, formId, ", flow_desc, query_excel", ", 'Old', 1");
        string page = await Get(admin, $"/flow/type/type_edit?flow_id={flowId}");
        Assert.Contains($"value=\"{Column(flowId, "flow_name")}\"", page);
        Assert.Contains($"<span id=\"form-name\">{Scalar($"SELECT form_name FROM org_flow_form WHERE form_id = {formId}")}</span>", page);
        // The four edition flags all render as False in this environment.
        Assert.Contains("<span id=\"editions\">False False False False</span>", page);

        string name = Unique("Edited");
        // "Record" is stored as the flow type text as given. query_excel is not posted and ends as
        // 0, is_pdf_split_print sets pdf_split_print to 1, and an empty auto length is stored as
        // 0.
        string saved = await Post(admin, $"/flow/type/type_edit?flow_id={flowId}", ("strFlowName", name), ("strSortId", sortId.ToString()),
            ("strFlowNo", Unique("No")), ("strFormId", formId.ToString()), ("strFormId2", ""), ("strFormId3", ""), ("strFlowType", "Record"),
            ("strRuleOther", ""), ("strFlowDoc", ""), ("strFlowDesc", "New description"), ("strAutoName", ""), ("strAutoCounter", ""),
            ("strAutoLen", ""), ("strAutoEdit", ""), ("is_pdf_split_print", "true"));
        Assert.Contains("flow.edit.successprompt", saved);
        Assert.Equal(name + "|New description|Record|0|1|0", Scalar($"SELECT concat_ws('|', flow_name, flow_desc, flow_type, query_excel, pdf_split_print, auto_len) FROM org_flow_type WHERE flow_id = {flowId}"));
    }

    [Fact]
    public async Task Steps_with_handlers_show_in_the_designer_list_and_diagrams()
    {
        HttpClient admin = await SignedIn("10.71.3.1");
        int flowId = NewFlow(NewSort());
        // A type with no steps has no links, so the diagram draws no line.
        Assert.DoesNotContain("<v:line", await Get(admin, $"/flow/type/designer_diagram?flow_id={flowId}"));
        // A new step answers with a redirect to the designer list.
        HttpResponseMessage first = await Send(admin, $"/flow/type/step_new?flow_id={flowId}", ("strPrcsId", "1"), ("strPrcsName", "Apply"), ("dataPrcsTo", "2"));
        Assert.Equal(HttpStatusCode.Redirect, first.StatusCode);
        Assert.Equal($"designer_list?flow_id={flowId}", first.Headers.Location.OriginalString);
        // With graph=1 the step is still stored with its layout: set_left 200 and set_top 40 for
        // step 2, and time_out takes the posted 24.
        await Send(admin, $"/flow/type/step_new?flow_id={flowId}&graph=1", ("strPrcsId", "2"), ("strPrcsName", "Approve"), ("dataPrcsTo", ""), ("strTimeout", "24"));
        Assert.Equal("24|200|40", StepColumn(flowId, 2, "concat_ws('|', time_out, set_left, set_top)"));
        // The new-step page proposes one above the highest step number, 3 after steps 1 and 2.
        Assert.Contains("<input name=\"strPrcsId\" value=\"3\" />", await Get(admin, $"/flow/type/step_new?flow_id={flowId}"));

        // Step 1 gets user 1 and department 1. The stored user list is ",1," and auto_user_op
        // becomes 1.
        Assert.Contains("workflow.step_user.saved", await Post(admin, $"/flow/type/step_user?flow_id={flowId}&id=1", ("strToId", "1"), ("strToUser", "1")));
        // The repeated user "1,1" is stored once as ",1,".
        await Post(admin, $"/flow/type/step_user?flow_id={flowId}&id=2", ("strToId", ""), ("strToUser", "1,1"));
        Assert.Equal(",1,|1", StepColumn(flowId, 1, "concat_ws('|', prcs_user, auto_user_op)"));
        Assert.Equal(",1,", StepColumn(flowId, 2, "prcs_user"));
        Assert.Contains("<input name=\"strToId\" value=\"1\" />", await Get(admin, $"/flow/type/step_user?flow_id={flowId}&id=1"));

        // The list shows one row per step. The cells give step number, name, next steps and the
        // other settings in the order the matches below expect.
        string list = await Get(admin, $"/flow/type/designer_list?flow_id={flowId}");
        Assert.Contains("<p id=\"total\">2</p>", list);
        Assert.Matches("<td>1</td>\\s*<td>Apply</td>\\s*<td>2</td>\\s*<td></td>\\s*<td>,1,</td>", list);
        Assert.Matches("<td>2</td>\\s*<td>Approve</td>\\s*<td></td>\\s*<td>1</td>", list);

        string diagram = await Get(admin, $"/flow/type/designer_diagram?flow_id={flowId}");
        Assert.Contains(">1. Apply</div>", diagram);
        Assert.Contains(">2. Approve</div>", diagram);
        // The line id joins step 1 to step 2 because step 1's next-step list holds 2.
        Assert.Contains("<v:line id=\"line_1_2\" from=\"100px,80px\" to=\"260px,40px\"", diagram);
        // The read-only view page draws the same steps.
        Assert.Contains(">2. Approve</div>", await Get(admin, $"/flow/view/diagram?id={flowId}"));

        // the layout page moves a step
        await Get(admin, $"/flow/type/designer_save_layout?flow_id={flowId}&id=2&left=300&top=120");
        // The GET alone stores the new position.
        Assert.Equal("300|120", StepColumn(flowId, 2, "concat_ws('|', set_left, set_top)"));
    }

    [Fact]
    public async Task Condition_editable_hidden_and_auto_fields_of_a_step_are_saved()
    {
        HttpClient admin = await SignedIn("10.71.4.1");
        // The type has a form, so the step field pages can list the FormModel fields.
        int flowId = NewFlow(NewSort(), NewForm());
        NewStep(flowId, 1, "Apply", "");
        string url = $"/flow/type/step_editable_fields?flow_id={flowId}&id=1";
        // Each form field appears as a checkbox labelled with its title.
        Assert.Contains("<input type=\"checkbox\" name=\"FormItem\" value=\"DATA_2\" /> Amount", await Get(admin, url));

        // Each true flag among attachment-new, form and attach is added to attach_priv in that
        // order, while false ones are left out. isComment goes to its own column.
        string saved = await Post(admin, url, ("FormItem", "DATA_1"), ("FormItem", "DATA_3"), ("FormHidden", "DATA_2"),
            ("isAttachPrivNew", "true"), ("isAttachPrivDelete", "false"), ("isForm", "true"), ("isForm2", "false"), ("isForm3", "false"),
            ("isSignature", "false"), ("isAttach", "true"), ("isComment", "true"), ("isDiagram", "false"));
        Assert.Contains("<input type=\"checkbox\" name=\"FormItem\" value=\"DATA_3\" checked=\"checked\" /> Reason", saved);
        // Split on '#' this is prcs_item ",DATA_1,DATA_3,|,|,", hidden_item ",DATA_2,|,|,",
        // attach_priv ",new,form,attach," and comment "1".
        Assert.Equal(",DATA_1,DATA_3,|,|,#,DATA_2,|,|,#,new,form,attach,#1", StepColumn(flowId, 1, "concat_ws('#', prcs_item, hidden_item, attach_priv, comment)"));

        // The auto-fill fields are saved in the same comma-wrapped form followed by "|,|,".
        await Post(admin, $"/flow/type/step_auto_fields?flow_id={flowId}&id=1", ("AutoItem", "DATA_1"));
        Assert.Equal(",DATA_1,|,|,", StepColumn(flowId, 1, "auto_item"));

        string condition = $"/flow/type/step_condition?flow_id={flowId}&id=1";
        Assert.Contains("<option value=\"DATA_2\">Amount</option>", await Get(admin, condition));
        // The condition texts are stored exactly as typed, field references in brackets included.
        await Post(admin, condition, ("strConditionIn", "[DATA_2] > 100"), ("strConditionInFormula", "1"), ("strConditionOut", "[DATA_1] != ''"));
        Assert.Equal("[DATA_2] > 100|1|[DATA_1] != ''", StepColumn(flowId, 1, "concat_ws('|', condition_in, condition_in_formula, condition_out)"));
        // The saved entry condition is shown again in its textarea.
        Assert.Contains("[DATA_2] > 100</textarea>", await Get(admin, condition));

        // The SelectFormItemList handler returns the fields of the given form as JSON value/text
        // pairs.
        string items = await Get(admin, $"/flow/type/step_new?flow_id={flowId}&handler=SelectFormItemList&form_id={Column(flowId, "form_id")}");
        Assert.Contains("{\"value\":\"DATA_3\",\"text\":\"Reason\"}", items);
    }

    [Fact]
    public async Task Copy_makes_a_new_type_with_the_settings_and_steps()
    {
        HttpClient admin = await SignedIn("10.71.5.1");
        int sortId = NewSort();
        // The source type gets a description and a manager list so the copy can be checked to
        // carry them.
        int flowId = NewFlow(sortId, NewForm(), ", flow_desc, manage_user", ", 'Copied desc', ',1,'");
        NewStep(flowId, 1, "Apply", "2", ",1,");
        NewStep(flowId, 2, "Approve", "");
        string page = await Get(admin, $"/flow/type/type_clone?flow_id={flowId}");
        // The copy page proposes the source name behind a fixed prefix and keeps the source
        // category.
        Assert.Contains($"value=\"副本 - {Column(flowId, "flow_name")}\"", page);
        Assert.Contains($"<span id=\"sort-id\">{sortId}</span>", page);

        string name = Unique("Copy");
        // The copy is posted with an empty flow number and answers with a redirect.
        HttpResponseMessage copied = await Send(admin, $"/flow/type/type_clone?flow_id={flowId}", ("strNewFlowName", name), ("strFlowNo", ""));
        Assert.Equal(HttpStatusCode.Redirect, copied.StatusCode);
        int copyId = Convert.ToInt32(Scalar($"SELECT flow_id FROM org_flow_type WHERE flow_name = '{name}'"));
        Assert.Equal($"{sortId}|Copied desc|,1,|{Column(flowId, "form_id")}", Column(copyId, "concat_ws('|', sort_id, flow_desc, manage_user, form_id)"));
        // Steps are copied with their numbers, links and handlers. Step 2 has no next step and a
        // NULL handler list, which COALESCE shows as empty, giving "2:Approve::".
        Assert.Equal("1:Apply:2:,1,;2:Approve::", Scalar($"SELECT string_agg(concat_ws(':', prcs_id, prcs_name, prcs_to, COALESCE(prcs_user, '')), ';' ORDER BY prcs_id) FROM org_flow_process WHERE flow_id = {copyId}"));
    }

    [Fact]
    public async Task Exported_xml_imports_back_into_a_new_type_with_or_without_the_users()
    {
        HttpClient admin = await SignedIn("10.71.6.1");
        // query_user and title_item are set so the import can show which settings depend on
        // isUserOn.
        int flowId = NewFlow(NewSort(), 0, ", flow_desc, query_user, title_item, pindx", ", 'Exported', ',1,', ',DATA_1,|,|,', 5");
        // NewFlow always writes type '1', so the type is changed afterwards to check that other
        // values carry over.
        app.Sql($"UPDATE org_flow_type SET flow_type = '3' WHERE flow_id = {flowId}");
        NewStep(flowId, 1, "Apply", "2", ",1,");
        NewStep(flowId, 2, "Approve & sign", "");
        // Takes the raw text of the pre element; Singleline lets the match span line breaks.
        string xml = Regex.Match(await Get(admin, $"/flow/type/export_xml?flow_id={flowId}"), "<pre id=\"xml\">(.*)</pre>", RegexOptions.Singleline).Groups[1].Value;
        // In the page text the ampersand of the step name reads as &amp;. This text is what gets
        // uploaded, and the import still stores "Approve & sign".
        Assert.Contains("<prcs_name>Approve &amp; sign</prcs_name>", xml);

        // Imports the same XML twice, once with users kept and once without, each into a fresh
        // target type.
        foreach (bool isUserOn in new[] { true, false })
        {
            int targetId = NewFlow(NewSort());
            // The target starts with a step 9. The checks below find only steps 1 and 2, so the
            // import replaces the existing steps.
            NewStep(targetId, 9, "Old step", "");
            string url = $"/flow/type/import_xml?flow_id={targetId}";
            // The token is sent as an ordinary multipart field next to the file.
            MultipartFormDataContent form = new MultipartFormDataContent
            {
                { new StringContent(await Token(admin, url)), "__RequestVerificationToken" },
                { new StringContent(isUserOn ? "true" : "false"), "isUserOn" }
            };
            ByteArrayContent file = new ByteArrayContent(Encoding.UTF8.GetBytes(xml));
            file.Headers.ContentType = new MediaTypeHeaderValue("text/xml");
            form.Add(file, "fileXml", "flow.xml");
            HttpResponseMessage imported = await admin.PostAsync(url, form);
            Assert.Contains("flow.import.success", await AppFixture.Text(imported));
            // Without users, query_user ends NULL (shown as empty by COALESCE) while the
            // description and title fields are still imported.
            Assert.Equal("Exported|,DATA_1,|,|,|" + (isUserOn ? ",1," : ""), Column(targetId, "concat_ws('|', flow_desc, title_item, COALESCE(query_user, ''))"));
            Assert.Equal("1:Apply:2:" + (isUserOn ? ",1," : "") + ";2:Approve & sign::",
                Scalar($"SELECT string_agg(concat_ws(':', prcs_id, prcs_name, prcs_to, COALESCE(prcs_user, '')), ';' ORDER BY prcs_id) FROM org_flow_process WHERE flow_id = {targetId}"));
            // With users, every type column except id, number, name and category, and every step
            // column except its ids and guid, must equal the source. This covers flow_type '3' and
            // pindx too.
            if (isUserOn)
                foreach (string sql in new[] { "SELECT (to_jsonb(t) - '{flow_id,flow_no,flow_name,sort_id}'::text[])::text FROM org_flow_type t WHERE flow_id = ",
                    "SELECT string_agg((to_jsonb(p) - '{process_id,flow_id,prcs_guid}'::text[])::text, ';' ORDER BY prcs_id) FROM org_flow_process p WHERE flow_id = " })
                    Assert.Equal(Scalar(sql + flowId), Scalar(sql + targetId));
        }
    }

    [Theory]
    [InlineData("set_create_permission", "strToUser", "1", "new_user", ",1,")]
    [InlineData("set_create_permission", "strToId", "0,1", "new_dept", ",0,1,")]
    [InlineData("set_monitoring_admin", "strToUser", "1", "manage_user", ",1,")]
    [InlineData("set_query_admin", "strToUser", "1,,1", "query_user", ",1,")]
    [InlineData("set_title_fields", "TitleItem", "DATA_2", "title_item", ",DATA_2,|,|,")]
    [InlineData("excel", "QueryItem", "DATA_1", "query_item", ",DATA_1,|,|,")]
    public async Task Rights_and_field_settings_of_a_type_are_saved(string page, string field, string value, string column, string stored)
    {
        // Runs once per settings page. Each case gives the posted field, its value and the stored
        // result: "0,1" becomes ",0,1,", the duplicate in "1,,1" becomes ",1,", and field lists
        // gain "|,|,".
        HttpClient admin = await SignedIn("10.71.7.1");
        int flowId = NewFlow(NewSort(), NewForm());
        string url = $"/flow/type/{page}?flow_id={flowId}";
        // Each settings page names the type it edits.
        Assert.Contains($"<span id=\"flow-name\">{Column(flowId, "flow_name")}</span>", await Get(admin, url));
        await Post(admin, url, (field, value));
        Assert.Equal(stored, Column(flowId, column));
    }

    [Fact]
    public async Task Who_may_start_shows_in_the_list_and_managers_show_on_their_page()
    {
        HttpClient admin = await SignedIn("10.71.7.2");
        int sortId = NewSort();
        // Creates a type whose starters, starter departments and managers are all user 1 or
        // department 1.
        int flowId = NewFlow(sortId, 0, ", new_user, new_dept, manage_user", ", ',1,', ',1,', ',1,'");
        // The list's starter cell joins user 1's name and department 1's name with a comma.
        Assert.Contains("<td>Administrator,ExpressOA</td>", await Get(admin, $"/flow/type/list?sort_id={sortId}"));
        // The managers page fills the name field from the stored manager list.
        Assert.Contains("<input name=\"strToUserName\" value=\"Administrator\" />", await Get(admin, $"/flow/type/set_monitoring_admin?flow_id={flowId}"));
    }

    [Fact]
    public async Task Deleting_a_step_unlinks_it_and_deleting_the_type_removes_it_with_its_rules()
    {
        HttpClient admin = await SignedIn("10.71.8.1");
        int flowId = NewFlow(NewSort());
        // Step 1 leads to 2 and 3, and step 2 leads to 3.
        NewStep(flowId, 1, "Apply", "2,3");
        NewStep(flowId, 2, "Approve", "3");
        NewStep(flowId, 3, "Archive", "");
        // Deleting step 2 also takes 2 out of step 1's list, so the result "1:3;3:" keeps 1
        // leading to 3 and step 3 with no next step.
        Assert.Contains("workflow.step_delete.deleted", await Get(admin, $"/flow/type/step_delete?flow_id={flowId}&id=2"));
        Assert.Equal("1:3;3:", Scalar($"SELECT string_agg(prcs_id || ':' || prcs_to, ';' ORDER BY prcs_id) FROM org_flow_process WHERE flow_id = {flowId}"));

        // A rule row and a preset row for the type must go with it when it is deleted.
        app.Sql($"INSERT INTO org_flow_rule (flow_id, user_id, to_id) VALUES ({flowId}, '1', '1')");
        app.Sql($"INSERT INTO org_flow_preset (flow_id) VALUES ({flowId})");
        // A GET of the delete page removes nothing; only the POST below deletes.
        await Get(admin, $"/flow/type/type_delete?flow_id={flowId}");
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_flow_type WHERE flow_id = {flowId}"));
        await Post(admin, $"/flow/type/type_delete?flow_id={flowId}");
        Assert.Equal(0L, Scalar($"SELECT (SELECT count(*) FROM org_flow_type WHERE flow_id = {flowId}) + (SELECT count(*) FROM org_flow_rule WHERE flow_id = {flowId}) + (SELECT count(*) FROM org_flow_preset WHERE flow_id = {flowId})"));
    }

    [Fact]
    public async Task Run_data_of_a_period_or_all_of_it_is_deleted_by_a_manager_and_logged()
    {
        HttpClient admin = await SignedIn("10.71.9.1");
        int flowId = NewFlow(NewSort(), 0, ", manage_user", ", ',1,'");
        // Only this run falls in the 2020 period deleted below, and it has a handler row that must
        // go with it.
        long oldRun = NewRun(flowId, "2020-03-01 10:00:00");
        NewRun(flowId, "2024-06-01 10:00:00");
        NewRun(flowId, "2024-06-02 10:00:00");
        app.Sql($"INSERT INTO org_flow_run_prcs (run_id, prcs_id, user_id) VALUES ({oldRun}, 1, '1')");
        string url = $"/flow/type/type_data?flow_id={flowId}";
        // The end date field defaults to today.
        Assert.Contains("<input name=\"strEndDate\" value=\"" + DateTime.Now.ToString("yyyy-MM-dd"), await Get(admin, url));

        // The result message puts the number of deleted runs between two message keys: 1 here, as
        // only the 2020 run is in the period.
        string deleted = await Post(admin, url + "&handler=DeleteData", ("strBeginDate", "2020-01-01"), ("strEndDate", "2020-12-31"));
        Assert.Contains("<span>flow.data.message51flow.data.message2</span>", deleted);
        Assert.Equal(0L, Scalar($"SELECT (SELECT count(*) FROM org_flow_run WHERE run_id = {oldRun}) + (SELECT count(*) FROM org_flow_run_prcs WHERE run_id = {oldRun})"));
        // The deletion is logged under the administrator with type '105' and a remark naming the
        // run and the type.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_log WHERE user_id = 'admin' AND log_type = '105' AND remark LIKE 'flow run {oldRun} (flow {flowId}) deleted%'"));

        // Emptying removes the two remaining runs, so the count in the message is 2.
        Assert.Contains("flow.data.message52flow.data.message2", await Post(admin, url + "&handler=EmptyData"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_run WHERE flow_id = {flowId}"));
    }

    [Fact]
    public async Task Run_view_lists_the_steps_of_a_fixed_flow_and_the_default_handler_page_lists_the_handlers()
    {
        HttpClient admin = await SignedIn("10.71.10.1");
        // NewFlow writes type '1', which this test treats as a fixed flow.
        int flowId = NewFlow(NewSort());
        NewStep(flowId, 1, "Apply", "", ",1,");
        long runId = NewRun(flowId, "2024-06-01 10:00:00");
        app.Sql($"INSERT INTO org_flow_run_prcs (run_id, prcs_id, user_id) VALUES ({runId}, 1, '1')");
        string view = await Get(admin, $"/flow/view/list?id={flowId}");
        Assert.Contains($"<h1 id=\"title\">{Column(flowId, "flow_name")}</h1>", view);
        // A row gives run id, step number, step name, the handler's user name and an empty last
        // cell.
        Assert.Contains($"<tr><td>{runId}</td><td>1</td><td>Apply</td><td>Administrator</td><td></td></tr>", view);

        // process_id is the step row's own id, which the default-handler page expects, not the
        // step number.
        int processId = Convert.ToInt32(StepColumn(flowId, 1, "process_id"));
        // The page lists, for department 1, the users the step can go to by default.
        string handlers = await Get(admin, $"/flow/type/step_default_user?id={processId}&dept_id=1");
        Assert.Contains("<h1 id=\"title\">Apply</h1>", handlers);
        Assert.Contains("<tr><td>1</td><td>Administrator</td></tr>", handlers);
    }

    [Fact]
    public async Task Run_view_of_a_flow_that_is_not_fixed_lists_the_runs_handled_by_the_users_role_in_the_users_department()
    {
        HttpClient admin = await SignedIn("10.71.17.1");
        int flowId = NewFlow(NewSort());
        // Changing the type to 'Record' makes it a flow that is not fixed.
        app.Sql($"UPDATE org_flow_type SET flow_type = 'Record' WHERE flow_id = {flowId}");
        NewStep(flowId, 1, "Apply", "");
        long runId = NewRun(flowId, "2024-06-01 10:00:00");
        string sameRole = Unique("u"), otherRole = Unique("u"), otherDept = Unique("u");
        // The handler's user name is set to the sameRole text, so finding that text in the page
        // shows this row was listed.
        int handler = (int)Scalar($"INSERT INTO org_user (user_id, user_name) VALUES ('{Guid.NewGuid():N}', '{sameRole}') RETURNING id");
        // Three handler rows differ only in role and department. Only the row with role 1 and
        // department 1 should be listed, the other two should not.
        app.Sql($"INSERT INTO org_flow_run_prcs (run_id, prcs_id, user_id, role_id, dept_id) VALUES ({runId}, 1, '{handler}', 1, 1), ({runId}, 1, '{otherRole}', 2, 1), ({runId}, 1, '{otherDept}', 1, 2)");
        string view = await Get(admin, $"/flow/view/list?id={flowId}");
        // The last cell shows the handler's department followed by a slash.
        Assert.Contains($"<tr><td>{runId}</td><td>1</td><td>Apply</td><td>{sameRole}</td><td>ExpressOA/</td></tr>", view);
        Assert.DoesNotContain(otherRole, view);
        Assert.DoesNotContain(otherDept, view);
    }

    [Fact]
    public async Task Open_form_short_code_is_random_and_the_qr_code_is_a_png()
    {
        HttpClient admin = await SignedIn("10.71.11.1");
        string first = await Get(admin, "/flow/type/step_forms?handler=ShortCode");
        // The code is twelve lowercase letters or digits inside a small JSON object.
        Assert.Matches("^\\{\"code\":\"[a-z0-9]{12}\"\\}$", first);
        // A second call gives a different code.
        Assert.NotEqual(first, await Get(admin, "/flow/type/step_forms?handler=ShortCode"));

        HttpResponseMessage qr = await admin.GetAsync("/flow/type/step_forms?handler=QrCode&text=" + Uri.EscapeDataString("https://example.test/open?formsRandom=abc"));
        Assert.Equal("image/png", qr.Content.Headers.ContentType.MediaType);
        using SkiaSharp.SKBitmap bitmap = SkiaSharp.SKBitmap.Decode(await qr.Content.ReadAsByteArrayAsync());
        // Averages red, green and blue into one brightness byte per pixel. This gives the width
        // times height bytes PlanarYUVLuminanceSource reads.
        byte[] luminance = bitmap.Pixels.Select(p => (byte)((p.Red + p.Green + p.Blue) / 3)).ToArray();
        // Decodes the QR symbol from the image, so the check covers the encoded text, not just the
        // content type.
        ZXing.Result result = new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(
            new ZXing.PlanarYUVLuminanceSource(luminance, bitmap.Width, bitmap.Height, 0, 0, bitmap.Width, bitmap.Height, false))));
        Assert.Equal("https://example.test/open?formsRandom=abc", result.Text);
        // Without a text parameter the handler answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync("/flow/type/step_forms?handler=QrCode")).StatusCode);
    }

    /// <summary>
    /// Zero and non-numeric ids are refused as invalid, and 1 is refused because step 1 already
    /// exists.
    /// </summary>
    [Theory]
    [InlineData("0", "workflow.step_new.invalid_id")]
    [InlineData("x", "workflow.step_new.invalid_id")]
    [InlineData("1", "workflow.step_new.id_exist")]
    public async Task A_step_number_must_be_a_new_positive_number(string prcsId, string message)
    {
        HttpClient admin = await SignedIn("10.71.12.1");
        int flowId = NewFlow(NewSort());
        NewStep(flowId, 1, "Apply", "");
        Assert.Contains(message, await Post(admin, $"/flow/type/step_new?flow_id={flowId}", ("strPrcsId", prcsId), ("strPrcsName", "Again")));
        // However it is refused, the flow still has only its one step.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_flow_process WHERE flow_id = {flowId}"));
    }

    [Fact]
    public async Task Names_and_numbers_of_types_stay_unique_on_edit_and_copy()
    {
        HttpClient admin = await SignedIn("10.71.13.1");
        int sortId = NewSort();
        int flowId = NewFlow(sortId);
        int otherId = NewFlow(sortId);
        string otherName = Column(otherId, "flow_name");
        // Saving under another type's name is refused, and the message keys surround that name.
        string edited = await Post(admin, $"/flow/type/type_edit?flow_id={flowId}", ("strFlowName", otherName), ("strSortId", sortId.ToString()),
            ("strFlowNo", "x"), ("strFormId", "0"), ("strAutoName", ""), ("strAutoLen", ""));
        Assert.Contains("market.opinion.message23" + otherName + "market.opinion.message24", edited);
        Assert.NotEqual(otherName, Column(flowId, "flow_name"));
        // Saving with another type's flow number is refused with its own message.
        string numbered = await Post(admin, $"/flow/type/type_edit?flow_id={flowId}", ("strFlowName", Unique("Free")), ("strSortId", sortId.ToString()),
            ("strFlowNo", Column(otherId, "flow_no")), ("strFormId", "0"), ("strAutoName", ""), ("strAutoLen", ""));
        Assert.Contains("flow.edit.message1", numbered);

        // Copying under an existing name is refused, and a name of only a space is refused as
        // missing.
        Assert.Contains("market.opinion.message23", await Post(admin, $"/flow/type/type_clone?flow_id={flowId}", ("strNewFlowName", otherName), ("strFlowNo", "")));
        Assert.Contains("flow.edit.message3", await Post(admin, $"/flow/type/type_clone?flow_id={flowId}", ("strNewFlowName", " "), ("strFlowNo", "")));
        // Neither refused copy added a type, so the category still holds the two created here.
        Assert.Equal(2L, Scalar($"SELECT count(*) FROM org_flow_type WHERE sort_id = {sortId}"));
    }

    [Fact]
    public async Task A_type_with_runs_and_a_category_with_types_are_not_deleted()
    {
        HttpClient admin = await SignedIn("10.71.14.1");
        int sortId = NewSort();
        int flowId = NewFlow(sortId);
        NewRun(flowId, "2024-01-01 00:00:00");
        // A type that has runs is not deleted, and a category that still holds types is not
        // deleted.
        Assert.Contains("flow.data.message10", await Post(admin, $"/flow/type/type_delete?flow_id={flowId}"));
        Assert.Contains("flow.data.message9", await Post(admin, $"/flow/type/type_delete?sort_id={sortId}"));
        Assert.Equal(2L, Scalar($"SELECT (SELECT count(*) FROM org_flow_type WHERE flow_id = {flowId}) + (SELECT count(*) FROM org_flow_sort WHERE sort_id = {sortId})"));

        int emptySort = NewSort();
        // A category without types is deleted and the success message shown.
        Assert.Contains("flow.data.message11", await Post(admin, $"/flow/type/type_delete?sort_id={emptySort}"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_sort WHERE sort_id = {emptySort}"));
    }

    [Fact]
    public async Task Users_without_the_workflow_rights_or_not_managing_the_flow_are_refused()
    {
        // Role 0 gives the user none of the workflow-design rights.
        string userId = NewUser(0);
        HttpClient user = await SignedIn("10.71.15.1", userId);
        int flowId = NewFlow(NewSort());
        long runId = NewRun(flowId, "2024-01-01 00:00:00");
        // Design pages answer such a user with a redirect to the 403 error page rather than a 403
        // status.
        HttpResponseMessage edit = await user.GetAsync($"/flow/type/type_edit?flow_id={flowId}");
        Assert.Equal(HttpStatusCode.Redirect, edit.StatusCode);
        Assert.Equal("/errors/error403", edit.Headers.Location.OriginalString);
        // The delete post is redirected as well, and the type remains.
        Assert.Equal(HttpStatusCode.Redirect, (await Send(user, $"/flow/type/type_delete?flow_id={flowId}")).StatusCode);
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_flow_type WHERE flow_id = {flowId}"));

        // the user neither manages this flow nor holds the data right (406)
        HttpResponseMessage empty = await user.PostAsync($"/flow/type/type_data?flow_id={flowId}&handler=EmptyData",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["__RequestVerificationToken"] = await Token(user, "/mobile/web/login") }));
        // The handler refuses with its own message and the run stays.
        Assert.Contains("flow.data.message3", await AppFixture.Text(empty));
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_flow_run WHERE run_id = {runId}"));
    }

    [Fact]
    public async Task The_data_right_given_at_sign_in_lets_a_user_empty_a_flow_he_does_not_manage()
    {
        // the administrator's role holds the rights 402 to 408; the sign-in keeps them in the cookie UserPrivFlow
        HttpClient admin = await SignedIn("10.71.15.2");
        // The type lists no managers, so only the data right lets the administrator empty it.
        int flowId = NewFlow(NewSort());
        NewRun(flowId, "2024-01-01 00:00:00");
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync($"/flow/type/type_data?flow_id={flowId}")).StatusCode);
        Assert.Contains("flow.data.message51flow.data.message2", await Post(admin, $"/flow/type/type_data?flow_id={flowId}&handler=EmptyData"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_run WHERE flow_id = {flowId}"));
        // Signing out sets UserPrivFlow to an empty value, clearing the stored rights.
        Assert.Contains("UserPrivFlow=;", string.Join(";", (await admin.GetAsync("/init/logout")).Headers.GetValues("Set-Cookie")));
    }

    [Fact]
    public async Task Import_of_a_file_without_a_flow_definition_changes_nothing()
    {
        HttpClient admin = await SignedIn("10.71.16.1");
        // The step named "Kept" must survive every refused import.
        int flowId = NewFlow(NewSort());
        NewStep(flowId, 1, "Kept", "");
        string url = $"/flow/type/import_xml?flow_id={flowId}";
        // Tries well-formed XML with no flow definition, then text that is not XML at all.
        foreach (string content in new[] { "<other><x>1</x></other>", "not xml" })
        {
            MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent(await Token(admin, url)), "__RequestVerificationToken" } };
            // This file part carries no content type, unlike the one in the export test.
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(content)), "fileXml", "flow.xml");
            Assert.Contains("flow.import.invalid", await AppFixture.Text(await admin.PostAsync(url, form)));
        }
        // Both uploads were refused, and the existing step is unchanged.
        Assert.Equal("Kept", StepColumn(flowId, 1, "prcs_name"));
    }
}
