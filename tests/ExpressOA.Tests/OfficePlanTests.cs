/*
 * Integration tests that drive the running office application over HTTP and then check both the
 * returned HTML and the PostgreSQL rows behind it. Each test seeds its own departments, users,
 * plans and logs with raw SQL through Scalar, keyed by a fresh NewId so tests sharing the "app"
 * collection database do not collide. It then signs a user in from its own client address and
 * reads pages with Get. Forms are posted with Post or PostMultipart, which first scrape the
 * anti-forgery token from a page. Files travel through Upload to a temp id that a later form
 * names, and Download reads them back by the guid that FileGuid finds.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Brasator.FlowCore.Office;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Plans (计划): creating a plan with attachments, its list and search, progress logs with attachments, the content
/// page, editing, deleting, the shared files and comments; who may see, log, edit, delete and comment.
/// </summary>
[Collection("app")]
public class OfficePlanTests
{
    /// <summary>
    /// Written as the password of every user NewUser creates, so SignedIn can sign any of them in
    /// with AppFixture.AdminPassword; the string is stored exactly as given.
    /// </summary>
    private const string Sm3OfAdminPassword = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";
    /// <summary>
    /// Shared fixture of the "app" collection; it supplies the connection string, new HTTP clients,
    /// sign-in and response text.
    /// </summary>
    private readonly AppFixture app;

    public OfficePlanTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Opens a new connection for each call and returns the first column of the first row; the
    /// helpers also use it for INSERT and UPDATE statements with RETURNING, so one call both writes
    /// a row and yields its id.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Returns "p" plus the first 10 hex digits of a new GUID; tests add one-letter suffixes (c, l,
    /// p, m, t, x) to it for login ids, and use it in names, so rows from different tests and runs
    /// stay apart.
    /// </summary>
    private static string NewId() => "p" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Department under parent 1 with dept_no 'P'; the manager is written as quoted text or as SQL
    /// NULL, and the new dept_id is returned.
    /// </summary>
    private int NewDepartment(string name, string manager = null) =>
        Convert.ToInt32(Scalar($"INSERT INTO org_department (dept_no, parent_dept, dept_name, manager) VALUES ('P', 1, '{name}', {(manager == null ? "NULL" : $"'{manager}'")}) RETURNING dept_id"));

    /// <summary>
    /// A user (password Admin@123) of the department with the given role (0 = none); returns its org_user.id.
    /// </summary>
    private long NewUser(string loginId, int deptId, int roleId = 0) =>
        Convert.ToInt64(Scalar($"INSERT INTO org_user (user_id, user_name, password, role_id, dept_id) VALUES ('{loginId}', 'Name {loginId}', '{Sm3OfAdminPassword}', {roleId}, {deptId}) RETURNING id"));

    /// <summary>
    /// A plan written straight into the table: creator, leaders, participators and managers are org_user.id lists.
    /// </summary>
    private long NewPlan(string name, long creator, string toId, string participator = "", string manager = "", string attachmentId = null) =>
        Convert.ToInt64(Scalar("INSERT INTO org_plan (name, plan_content, to_id, participator, manager, creator, status, completed_percent, attachment_id) " +
            $"VALUES ('{name}', 'Content of {name}', '{toId}', '{participator}', '{manager}', '{creator}', 1, 20, {(attachmentId == null ? "NULL" : $"'{attachmentId}'")}) RETURNING plan_id"));

    /// <summary>
    /// Progress log row with log_user_id stored as the text of an org_user.id; the returned log_id,
    /// prefixed with "p", is the guid that comment pages take for that log.
    /// </summary>
    private long NewLog(long planId, long userId, string progress, string content) =>
        Convert.ToInt64(Scalar($"INSERT INTO org_plan_log (plan_id, progress, log_content, log_user_id) VALUES ({planId}, '{progress}', '{content}', '{userId}') RETURNING log_id"));

    /// <summary>
    /// Each test passes its own client address; a redirect from the sign-in post is taken as a
    /// successful sign-in and fails the test otherwise.
    /// </summary>
    private async Task<HttpClient> SignedIn(string loginId, string ip)
    {
        HttpClient client = app.NewClient(ip);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, loginId, AppFixture.AdminPassword)).StatusCode);
        return client;
    }

    /// <summary>
    /// Fails unless the status is 200, so a page that refuses access must still answer 200 with an
    /// alert script, as the permission tests expect.
    /// </summary>
    private static async Task<string> Get(HttpClient client, string url)
    {
        HttpResponseMessage response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    /// <summary>
    /// Loads the page and extracts the value of its hidden anti-forgery input; when the page has no
    /// such input, the unmatched group yields an empty string.
    /// </summary>
    private static async Task<string> Token(HttpClient client, string url) =>
        Regex.Match(await client.GetStringAsync(url), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>
    /// Posts a form with the anti-forgery token of the page at url, as a browser would.
    /// </summary>
    private static async Task<HttpResponseMessage> Post(HttpClient client, string url, Dictionary<string, string> form)
    {
        // The token is written into the caller's dictionary, so the same dictionary carries it
        // into the encoded body.
        form["__RequestVerificationToken"] = await Token(client, url);
        return await client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// Posts a multipart form (fields and files) with the anti-forgery token of the page at url.
    /// </summary>
    private static async Task<HttpResponseMessage> PostMultipart(HttpClient client, string url, Dictionary<string, string> form, params (string name, string content)[] files)
    {
        MultipartFormDataContent content = new MultipartFormDataContent();
        // A user who is shown no form on the page takes the token of another page, as a forged post would.
        string token = await Token(client, url);
        // An empty token means the page at url showed no form, so the token of the query page is
        // sent instead.
        content.Add(new StringContent(token != "" ? token : await Token(client, "/office/plan/query")), "__RequestVerificationToken");
        foreach (KeyValuePair<string, string> field in form)
        {
            // Each field becomes a text part named by its key.
            content.Add(new StringContent(field.Value), field.Key);
        }
        foreach ((string name, string text) in files)
        {
            // Files are sent as UTF-8 bytes in parts all named "files", each carrying its own file
            // name.
            content.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(text)), "files", name);
        }
        return await client.PostAsync(url, content);
    }

    /// <summary>
    /// Uploads files to a new temp id through the attachment uploader, as the pages' upload widget does; returns the temp id.
    /// </summary>
    private static async Task<string> Upload(HttpClient client, params (string name, string content)[] files)
    {
        // A 32-digit hex id; the same value goes into the uploader query string and is returned so
        // a later form can name it in strTempGuid or attachment.
        string tempId = Guid.NewGuid().ToString("N");
        MultipartFormDataContent form = new MultipartFormDataContent();
        // The token is taken from the uploader page opened with the same temp id.
        form.Add(new StringContent(await Token(client, "/office/attach/uploader?id=" + tempId)), "__RequestVerificationToken");
        foreach ((string name, string content) in files)
        {
            // Uploader parts are named "uploadFiles", unlike the "files" parts that PostMultipart
            // adds to a form post.
            form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(content)), "uploadFiles", name);
        }
        HttpResponseMessage response = await client.PostAsync("/office/attach/uploader?id=" + tempId, form);
        // The uploader answers with JSON whose "result" must be "success"; any other value, or a
        // body that is not JSON, fails the test.
        Assert.Equal("success", JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("result").GetString());
        return tempId;
    }

    /// <summary>
    /// Finds the file_guid of the attachment row with this attachment id and name that is not
    /// flagged deleted; the cast yields null when no row matches.
    /// </summary>
    private string FileGuid(string attachmentId, string name) =>
        (string)Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = '{attachmentId}' AND name = '{name}' AND NOT delete_flag");

    /// <summary>
    /// Reads the body whatever the status is, so a refused download can be compared against the
    /// real file text.
    /// </summary>
    private static async Task<string> Download(HttpClient client, string fileGuid) =>
        await (await client.GetAsync("/office/attach/download?guid=" + fileGuid)).Content.ReadAsStringAsync();

    [Fact]
    public async Task New_plan_is_saved_with_its_uploaded_and_posted_files()
    {
        // One run of NewId, e.g. "p3f2a9c01bd", names the department, both users ("…c", "…l") and
        // the plan.
        string id = NewId();
        int dept = NewDepartment("D " + id);
        long creator = NewUser(id + "c", dept), leader = NewUser(id + "l", dept);
        HttpClient client = await SignedIn(id + "c", "10.61.1.1");
        string form = await Get(client, "/office/plan/new");
        // The new-plan form fills ToId with the signed-in user's own org_user.id.
        Assert.Contains($"name=\"ToId\" value=\"{creator}\"", form);
        Assert.Contains("<span id=\"max-size\">20</span>", form);

        // One file reaches the temp id through the uploader before the post, and a second file
        // travels in the form itself; both must end up under the same id.
        string tempId = await Upload(client, ("uploaded.txt", "uploaded first"));
        HttpResponseMessage response = await PostMultipart(client, "/office/plan/new", new()
        {
            ["strName"] = "Plan " + id, ["ToId"] = leader.ToString(), ["ParticipatorId"] = creator + "," + leader, ["ManagerId"] = leader.ToString(),
            ["strStatus"] = "1", ["strCompletedPercent"] = "10", ["strPlanContent"] = "Aims <b>" + id + "</b>", ["strTempGuid"] = tempId, ["attachment"] = tempId
        }, ("posted.txt", "posted with the form"));
        // A successful save redirects to the relative location "index".
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("index", response.Headers.Location.ToString());

        long planId = Convert.ToInt64(Scalar($"SELECT plan_id FROM org_plan WHERE name = 'Plan {id}'"));
        // Id lists are stored wrapped in commas while creator is bare: with creator 41 and leader
        // 42, ParticipatorId "41,42" becomes ",41,42,", ToId "42" becomes ",42,", and the content
        // is stored HTML-encoded.
        Assert.Equal($"{creator}|,{leader},|,{creator},{leader},|,{leader},|1|10|{tempId}|Aims &lt;b&gt;{id}&lt;/b&gt;",
            Scalar($"SELECT concat_ws('|', creator, to_id, participator, manager, status, completed_percent, attachment_id, plan_content) FROM org_plan WHERE plan_id = {planId}"));
        // Both files are now rows of type 'plan', so string_agg joins two of them, and no 'temp'
        // row is left for the id.
        Assert.Equal("plan plan", Scalar($"SELECT string_agg(attach_type, ' ') FROM org_attachment WHERE attachment_id = '{tempId}' AND NOT delete_flag"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_attachment WHERE attach_type = 'temp' AND attachment_id = '{tempId}'"));
        Assert.Equal("uploaded first", await Download(client, FileGuid(tempId, "uploaded.txt")));
        Assert.Equal("posted with the form", await Download(client, FileGuid(tempId, "posted.txt")));
        // The temp directory of the upload is removed once the files are saved.
        Assert.False(Directory.Exists(OfficeStorage.GetTempPath(tempId)));
    }

    [Fact]
    public async Task New_plan_needs_a_name_and_its_people()
    {
        string id = NewId();
        NewUser(id, NewDepartment("D " + id));
        HttpClient client = await SignedIn(id, "10.61.1.2");
        HttpResponseMessage response = await PostMultipart(client, "/office/plan/new", new()
        {
            ["strName"] = "", ["ToId"] = "1", ["ParticipatorId"] = "1", ["ManagerId"] = "1", ["strStatus"] = "0", ["strCompletedPercent"] = "0",
            ["strPlanContent"] = "No name " + id, ["strTempGuid"] = "", ["attachment"] = ""
        });
        Assert.Contains("计划标题,负责人,参与人,主管都不能为空!", await AppFixture.Text(response));
        // The refused post leaves no plan row carrying its content.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_plan WHERE plan_content = 'No name {id}'"));
    }

    [Fact]
    public async Task List_and_search_show_the_plans_of_the_user_and_of_the_department()
    {
        string id = NewId();
        int dept = NewDepartment("D " + id), otherDept = NewDepartment("O " + id);
        // The member belongs to a department of its own and is linked to the plan only as
        // participator; the outsider's department has no link to the plan.
        long member = NewUser(id + "m", NewDepartment("M " + id)), outsider = NewUser(id + "o", otherDept);
        long creator = NewUser(id + "k", dept);
        // A second user of the creator's department, used at the end of the list check.
        NewUser(id + "c", dept);
        long planId = NewPlan("Listed " + id, creator, creator.ToString(), member.ToString());
        // The log reports 40 while NewPlan stores completed_percent 20; the list is expected to
        // show 40%.
        NewLog(planId, member, "40", "Half way");
        // A plan of an unrelated user that must stay out of the member's list.
        NewPlan("Elsewhere " + id, outsider, outsider.ToString());

        HttpClient client = await SignedIn(id + "m", "10.61.2.1");
        string index = await Get(client, "/office/plan/Index");
        Assert.Contains($"<a href=\"content?id={planId}\">Listed {id}</a>", index);
        Assert.Contains("40%</div>", index);
        Assert.Contains($"<a href=\"log?id={planId}\" title=\"添加日志\"", index);
        Assert.DoesNotContain("Elsewhere " + id, index);
        // The creator's colleague in the same department also sees the plan, reached here through
        // "/office/plan/".
        Assert.Contains("Listed " + id, await Get(await SignedIn(id + "c", "10.61.2.2"), "/office/plan/"));

        string today = DateTime.Today.ToString("yyyy-MM-dd");
        // Lower-case "listed" must match "Listed", and "Content of" must match the start of the
        // seeded content, with both dates set to today.
        string found = await AppFixture.Text(await Post(client, "/office/plan/query", new()
            { ["strName"] = "listed " + id, ["strPlanContent"] = "Content of", ["strBeginDate"] = today, ["strEndDate"] = today }));
        Assert.Contains("<p id=\"total\">1</p>", found);
        Assert.Contains("Listed " + id, found);
        // A begin date of tomorrow must exclude the plan created today, giving the empty-result
        // message and a total of 0.
        string none = await AppFixture.Text(await Post(client, "/office/plan/query", new()
            { ["strName"] = id, ["strPlanContent"] = "", ["strBeginDate"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), ["strEndDate"] = "" }));
        Assert.Contains("没有符合条件的记录!", none);
        Assert.Contains("<p id=\"total\">0</p>", none);
    }

    [Fact]
    public async Task Progress_log_is_written_with_files_and_sets_the_plan_progress()
    {
        string id = NewId();
        int dept = NewDepartment("D " + id);
        long creator = NewUser(id + "c", dept), participator = NewUser(id + "p", dept);
        // The plan has attachment id "att" + id, and log files are expected to be filed under it
        // rather than under the temp id.
        long planId = NewPlan("Logged " + id, creator, creator.ToString(), participator.ToString(), "", "att" + id);
        HttpClient client = await SignedIn(id + "p", "10.61.3.1");
        string page = await Get(client, "/office/plan/log?id=" + planId);
        // The progress selector lists 100 as 完成 and plain numbers such as 90.
        Assert.Contains("<option value=\"100\">完成</option>", page);
        Assert.Contains("<option value=\"90\">90</option>", page);

        string tempId = await Upload(client, ("report.txt", "weekly report"));
        // The log post carries both a temp upload and a file in the form.
        HttpResponseMessage response = await PostMultipart(client, "/office/plan/log?id=" + planId, new()
            { ["id"] = planId.ToString(), ["strProgress"] = "60", ["strLogContent"] = "Most done " + id, ["strTempGuid"] = tempId }, ("extra.txt", "extra file"));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // After saving, the browser is sent back to the log page of the same plan.
        Assert.Equal("log?id=" + planId, response.Headers.Location.ToString());

        Assert.Equal($"60|Most done {id}|{participator}", Scalar($"SELECT concat_ws('|', progress, log_content, log_user_id) FROM org_plan_log WHERE plan_id = {planId}"));
        // The log's 60 becomes the plan's completed_percent while status stays 1.
        Assert.Equal("60|1", Scalar($"SELECT concat_ws('|', completed_percent, status) FROM org_plan WHERE plan_id = {planId}"));
        Assert.Equal("weekly report", await Download(client, FileGuid("att" + id, "report.txt")));
        Assert.Equal("extra file", await Download(client, FileGuid("att" + id, "extra.txt")));

        string log = await Get(client, "/office/plan/log?id=" + planId);
        Assert.Contains("Most done " + id, log);
        Assert.Contains("<p id=\"total\">1</p>", log);
        Assert.Contains("report.txt</a>", log);
        // The log page heads the entry with the current year and month followed by 进度.
        Assert.Contains(DateTime.Today.ToString("yyyy年MM月") + "进度", log);

        // A second log at 100 is expected to set status 2 along with completed_percent 100.
        await PostMultipart(client, "/office/plan/log?id=" + planId, new() { ["id"] = planId.ToString(), ["strProgress"] = "100", ["strLogContent"] = "Done", ["strTempGuid"] = "" });
        Assert.Equal("100|2", Scalar($"SELECT concat_ws('|', completed_percent, status) FROM org_plan WHERE plan_id = {planId}"));
    }

    [Fact]
    public async Task Content_shows_the_plan_its_people_last_progress_files_and_log()
    {
        string id = NewId();
        int dept = NewDepartment("D " + id);
        long creator = NewUser(id + "c", dept), leader = NewUser(id + "l", dept), manager = NewUser(id + "m", dept);
        string attachmentId = "att" + id;
        // The leader is written in the comma-wrapped form that saved plans use, the creator as
        // participator and a third user as manager.
        long planId = NewPlan("Shown " + id, creator, $",{leader},", creator.ToString(), manager.ToString(), attachmentId);
        NewLog(planId, leader, "30", "Started " + id);
        // The file and its attachment row are placed directly in storage, so the content page
        // lists a file that never went through an upload; ContentLength 8 matches the eight
        // characters of "the spec".
        Directory.CreateDirectory(OfficeStorage.GetSavedPath(attachmentId));
        File.WriteAllText(Path.Combine(OfficeStorage.GetSavedPath(attachmentId), "spec.txt"), "the spec");
        OfficeFilesDao.Insert(new OfficeFilesData { AttachmentId = attachmentId, AttachType = "plan", Name = "spec.txt", UserId = id + "c", ContentType = "text/plain", ContentLength = 8 });

        // The page is read as the plan's manager.
        HttpClient client = await SignedIn(id + "m", "10.61.4.1");
        string page = await Get(client, "/office/plan/content?id=" + planId);
        Assert.Contains($"<h1 id=\"name\">Shown {id}</h1>", page);
        Assert.Contains($"<p id=\"leaders\">领导：Name {id}l</p>", page);
        Assert.Contains($"<p id=\"managers\">管理员：Name {id}m</p>", page);
        // The department shown is the creator's.
        Assert.Contains($"<span id=\"dept\">D {id}</span> <span id=\"creator\">Name {id}c</span>", page);
        // The last progress line names the month of the seeded log and its author, the leader.
        Assert.Contains($"之{DateTime.Today:yyyy年MM月}进度　由<font color=\"blue\">Name {id}l</font>", page);
        Assert.Contains($"<div id=\"content\">Content of Shown {id}</div>", page);
        Assert.Contains($"<td>Name {id}l</td><td>30%</td><td>Started {id}</td>", page);
        Assert.Contains("document.getElementById(\"leftNavi\")", page);
        Assert.Equal("the spec", await Download(client, FileGuid(attachmentId, "spec.txt")));

        // A user of an unrelated department gets the permission alert with neither the content nor
        // the file name.
        string outsider = await Get(await SignedIn(NewOutsider(id), "10.61.4.2"), "/office/plan/content?id=" + planId);
        Assert.Contains("alert(\"您没有此权限！\")", outsider);
        Assert.DoesNotContain("spec.txt", outsider);
        Assert.DoesNotContain($"Content of Shown {id}", outsider);
        // Id 0 matches no plan and gives the not-found message.
        Assert.Contains("错误：没有您所要查看的计划信息！", await Get(client, "/office/plan/content?id=0"));
    }

    /// <summary>
    /// A user of a freshly made department of its own, tied to no plan; returns its login id.
    /// </summary>
    private string NewOutsider(string id)
    {
        NewUser(id + "x", NewDepartment("X " + id));
        return id + "x";
    }

    [Fact]
    public async Task Edit_saves_the_plan_and_notifies_its_people()
    {
        string id = NewId();
        int dept = NewDepartment("D " + id);
        long creator = NewUser(id + "c", dept), leader = NewUser(id + "l", dept), participator = NewUser(id + "p", dept);
        long planId = NewPlan("Edited " + id, creator, creator.ToString());
        HttpClient client = await SignedIn(id + "c", "10.61.5.1");
        // The pager value rides along in the query string of both the form and its post.
        string form = await Get(client, $"/office/plan/edit?id={planId}&pager=2");
        Assert.Contains($"name=\"strName\" value=\"Edited {id}\"", form);
        // The leader field shows the name of the user stored in to_id, here the creator.
        Assert.Contains($"name=\"ToName\" value=\"Name {id}c\"", form);

        string page = await AppFixture.Text(await Post(client, $"/office/plan/edit?id={planId}&pager=2", new()
        {
            ["strName"] = "Renamed " + id, ["ToId"] = leader.ToString(), ["ParticipatorId"] = $"{participator},{creator}", ["ManagerId"] = leader.ToString(),
            ["strStatus"] = "2", ["strCompletedPercent"] = "100", ["strPlanContent"] = "New aims\nfor a < b", ["strPlanContentTemplate"] = "", ["strTempGuid"] = ""
        }));
        // The newline is stored as "<br />" and "<" as "&lt;"; the id lists get the same comma
        // wrapping as on create.
        Assert.Equal($"Renamed {id}|,{leader},|,{participator},{creator},|,{leader},|2|100|New aims<br />for a &lt; b",
            Scalar($"SELECT concat_ws('|', name, to_id, participator, manager, status, completed_percent, plan_content) FROM org_plan WHERE plan_id = {planId}"));
        // The leader and the participator are named as notified, while the editing creator is not
        // notified (checked at the end).
        Assert.Contains($"已通知：Name {id}l,Name {id}p", page);
        Assert.Contains("状态：已完成", page);
        Assert.Contains($"name=\"ParticipatorName\" value=\"Name {id}p,Name {id}c\"", page);
        // The edit form turns the stored content back into the raw text inside the textarea.
        Assert.Contains("New aims\nfor a < b</textarea>", await Get(client, $"/office/plan/edit?id={planId}"));
        // The leader gets one 'plan' notification from the creator that links to the content page
        // and begins with the new name and content.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_notification WHERE to_user_id = '{id}l' AND notification_type = 'plan' AND from_user_id = '{id}c' " +
            $"AND notification_url = '/office/plan/content?id={planId}' AND notification_content LIKE '计划 Renamed {id} 已由 Name {id}c 修改：New aims%'"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_notification WHERE to_user_id = '{id}c'"));
    }

    [Fact]
    public async Task Delete_removes_the_plan_its_logs_comments_and_files()
    {
        string id = NewId();
        int dept = NewDepartment("D " + id);
        long creator = NewUser(id + "c", dept);
        long planId = NewPlan("Deleted " + id, creator, creator.ToString(), "", "", "att" + id);
        long logId = NewLog(planId, creator, "10", "Begun");
        // A comment whose parent is the log, addressed by "p" + logId.
        Scalar($"INSERT INTO org_plan_comment (plan_id, comment_guid, parent_guid, comment_content, comment_user_id) VALUES ({planId}, 'c{id}', 'p{logId}', 'Note', '{creator}') RETURNING comment_id");
        OfficeFilesDao.Insert(new OfficeFilesData { AttachmentId = "att" + id, AttachType = "plan", Name = "a.txt", UserId = id + "c" });
        // Shared files of the plan are kept under the attachment id "Plan" + planId, separate from
        // the plan's own "att" attachments.
        string casePath = OfficeStorage.GetSavedPath("Plan" + planId);
        Directory.CreateDirectory(casePath);
        File.WriteAllText(Path.Combine(casePath, "shared.txt"), "shared");
        OfficeFilesDao.Insert(new OfficeFilesData { AttachmentId = "Plan" + planId, AttachType = "plan", Name = "shared.txt", UserId = id + "c" });

        HttpClient client = await SignedIn(id + "c", "10.61.6.1");
        // A GET on the delete page leaves the plan in place.
        await Get(client, $"/office/plan/delete?id={planId}&pager=3");
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_plan WHERE plan_id = {planId}"));
        // The POST deletes, and the success link returns to page 3, taken from the pager value.
        Assert.Contains("删除成功！<a href=\"/Office/Plan/Query?page=3\">点击返回</a>", await AppFixture.Text(await Post(client, $"/office/plan/delete?id={planId}&pager=3", new())));
        Assert.Equal(0L, Scalar($"SELECT (SELECT count(*) FROM org_plan WHERE plan_id = {planId}) + (SELECT count(*) FROM org_plan_log WHERE plan_id = {planId})" +
            $" + (SELECT count(*) FROM org_plan_comment WHERE plan_id = {planId})"));
        // The plan's own attachment rows are only flagged deleted, while its shared-file rows and
        // their directory are removed entirely.
        Assert.Equal(true, Scalar($"SELECT delete_flag FROM org_attachment WHERE attachment_id = 'att{id}'"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_attachment WHERE attachment_id = 'Plan{planId}'"));
        Assert.False(Directory.Exists(casePath));
        // Deleting the same id again, even as the admin user, answers that the plan no longer
        // exists.
        Assert.Contains("错误：没有您所要删除的计划!", await AppFixture.Text(await Post(await SignedIn(AppFixture.AdminUser, "10.61.6.2"), $"/office/plan/delete?id={planId}&pager=3", new())));
    }

    [Fact]
    public async Task Shared_files_are_added_by_members_and_opened_by_the_team()
    {
        string id = NewId();
        int dept = NewDepartment("D " + id);
        long creator = NewUser(id + "c", dept);
        NewUser(id + "t", dept);
        long planId = NewPlan("Files " + id, creator, creator.ToString());
        HttpClient client = await SignedIn(id + "c", "10.61.7.1");
        string tempId = await Upload(client, ("minutes.txt", "meeting minutes"));
        // Posting a temp id to the file page appends its files to the plan's shared id "Plan" +
        // planId.
        string result = await AppFixture.Text(await Post(client, "/office/plan/file?id=" + planId, new() { ["id"] = planId.ToString(), ["strTempGuid"] = tempId }));
        Assert.Contains("已追加 1 个文件", result);
        string fileGuid = FileGuid("Plan" + planId, "minutes.txt");

        // A colleague in the creator's department, not named in the plan, can list and download
        // the shared file.
        HttpClient colleague = await SignedIn(id + "t", "10.61.7.2");
        string page = await Get(colleague, "/office/plan/file?id=" + planId);
        Assert.Contains("<p id=\"total\">1</p>", page);
        Assert.Contains($"<a class=\"attachment\" href=\"/office/attach/download?guid={fileGuid}\">minutes.txt</a>", page);
        Assert.Equal("meeting minutes", await Download(colleague, fileGuid));

        HttpClient outsider = await SignedIn(NewOutsider(id), "10.61.7.3");
        // The outsider can upload to its own temp id, but appending it to the plan is refused and
        // the shared count stays 1.
        string refusedTemp = await Upload(outsider, ("intruder.txt", "x"));
        Assert.Contains("您没有此权限！", await AppFixture.Text(await Post(outsider, "/office/plan/file?id=" + planId, new() { ["id"] = planId.ToString(), ["strTempGuid"] = refusedTemp })));
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_attachment WHERE attachment_id = 'Plan{planId}'"));
        // Even after opening the file page, the outsider must not receive the file's text through
        // the download guid.
        await Get(outsider, "/office/plan/file?id=" + planId);
        Assert.NotEqual("meeting minutes", await Download(outsider, fileGuid));
    }

    [Fact]
    public async Task Comment_on_a_progress_log_is_saved_with_its_file_notified_and_answered()
    {
        string id = NewId();
        int dept = NewDepartment("D " + id);
        long creator = NewUser(id + "c", dept), participator = NewUser(id + "p", dept);
        long planId = NewPlan("Discussed " + id, creator, creator.ToString(), participator.ToString());
        long logId = NewLog(planId, creator, "50", "Halfway");
        HttpClient client = await SignedIn(id + "p", "10.61.8.1");
        // The comment page is addressed by the plan id and the log's guid "p" + logId.
        string page = await Get(client, $"/office/plan/comment?id={planId}&guid=p{logId}");
        Assert.Contains($"<h1 id=\"name\">Discussed {id}</h1>", page);
        // The heading names the progress month and the log's author, the creator.
        Assert.Contains($"月进度（Name {id}c", page);

        string tempId = await Upload(client, ("remark.txt", "a remark"));
        string posted = await AppFixture.Text(await Post(client, $"/office/plan/comment?id={planId}&guid=p{logId}", new() { ["strCommentContent"] = "Looks good " + id, ["strTempGuid"] = tempId }));
        // The author of the commented log is the one notified.
        Assert.Contains($"已通知：Name {id}c", posted);
        // The comment keeps the temp id itself as its attachment_id, so its file is looked up
        // under that id later.
        Assert.Equal($"p{logId}|Looks good {id}|{participator}|{tempId}",
            Scalar($"SELECT concat_ws('|', parent_guid, comment_content, comment_user_id, attachment_id) FROM org_plan_comment WHERE plan_id = {planId}"));
        string commentGuid = (string)Scalar($"SELECT comment_guid FROM org_plan_comment WHERE plan_id = {planId}");
        // New comment guids begin with "c", unlike "p" for logs.
        Assert.StartsWith("c", commentGuid);
        // The notification links back to the same log's comment page.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_notification WHERE to_user_id = '{id}c' AND notification_url = '/office/plan/comment?id={planId}&guid=p{logId}'"));

        HttpClient creatorClient = await SignedIn(id + "c", "10.61.8.2");
        string list = await Get(creatorClient, $"/office/plan/comment?id={planId}&guid=p{logId}");
        Assert.Contains($"<td>Name {id}p</td>", list);
        Assert.Contains($"<td>Looks good {id}</td>", list);
        Assert.Contains("remark.txt</a>", list);
        Assert.Equal("a remark", await Download(creatorClient, FileGuid(tempId, "remark.txt")));

        // Replying to a comment uses the comment's own guid as the parent guid.
        await Post(creatorClient, $"/office/plan/comment?id={planId}&guid={commentGuid}", new() { ["strCommentContent"] = "Thanks", ["strTempGuid"] = "" });
        string reply = await Get(client, $"/office/plan/comment?id={planId}&guid={commentGuid}");
        Assert.Contains($"Name {id}p（", reply);
        // A reply thread heads itself with the commenter's name and marks the nesting.
        Assert.Contains("的评论　的评论 回复里面的评论", reply);
        Assert.Contains("<td>Thanks</td>", reply);
    }

    [Theory]
    [InlineData("outsider", "您没有此权限！")]
    [InlineData("other plan", "不存在该项目的交流")]
    [InlineData("empty", "请输入评论内容！")]
    public async Task Comment_is_refused_to_outsiders_on_items_of_other_plans_and_when_empty(string kind, string message)
    {
        string id = NewId();
        int dept = NewDepartment("D " + id);
        long creator = NewUser(id + "c", dept);
        long planId = NewPlan("Guarded " + id, creator, creator.ToString());
        long otherLog = NewLog(NewPlan("Other " + id, creator, creator.ToString()), creator, "10", "Other log");
        long logId = NewLog(planId, creator, "10", "Own log");
        // Only the "outsider" case signs in a user outside the plan; the other two use the
        // creator.
        string login = kind == "outsider" ? NewOutsider(id) : id + "c";
        HttpClient client = await SignedIn(login, "10.61.9." + (kind.Length + 1));
        // In the "other plan" case the guid names a log that belongs to a different plan than the
        // id in the url.
        string guid = kind == "other plan" ? "p" + otherLog : "p" + logId;
        string page = await AppFixture.Text(await Post(client, $"/office/plan/comment?id={planId}&guid={guid}",
            new() { ["strCommentContent"] = kind == "empty" ? " " : "Sneaky", ["strTempGuid"] = "" }));
        Assert.Contains(message, page);
        Assert.Contains("本次交流没有成功！", page);
        // Every refusal also carries the general failure line and leaves no comment row.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_plan_comment WHERE plan_id = {planId}"));
    }

    [Theory]
    [InlineData("outsider", false)]
    [InlineData("colleague", false)]
    [InlineData("participator", true)]
    [InlineData("company manager", true)]
    [InlineData("department manager", true)]
    public async Task Delete_is_for_plan_members_and_managers(string kind, bool allowed)
    {
        string id = NewId();
        int dept = NewDepartment("D " + id);
        long creator = NewUser(id + "c", dept), participator = NewUser(id + "p", dept);
        NewUser(id + "t", dept);
        // A user with role_id 1 in a department of its own plays the company manager.
        NewUser(id + "a", NewDepartment("A " + id), 1);
        long deptManager = NewUser(id + "d", NewDepartment("M " + id));
        // The manager of a department other than the creator's, set directly on that department
        // row.
        Scalar($"UPDATE org_department SET manager = '{deptManager}' WHERE dept_name = 'M {id}' RETURNING dept_id");
        long planId = NewPlan("Kept " + id, creator, creator.ToString(), participator.ToString());
        string login = kind switch { "outsider" => NewOutsider(id), "colleague" => id + "t", "participator" => id + "p", "company manager" => id + "a", _ => id + "d" };
        // Kind lengths 8, 9, 12, 15 and 18 give each case its own client address.
        HttpClient client = await SignedIn(login, "10.61.10." + (kind.Length + 1));
        string page = await AppFixture.Text(await Post(client, $"/office/plan/delete?id={planId}&pager=1", new()));
        Assert.Equal(allowed ? 0L : 1L, Scalar($"SELECT count(*) FROM org_plan WHERE plan_id = {planId}"));
        // Only refused users get the alert that sends the browser back one page, and only for them
        // does the plan survive.
        Assert.Equal(!allowed, page.Contains("alert(\"您没有此权限！\");history.go(-1);"));
    }

    [Fact]
    public async Task A_user_outside_the_plan_neither_sees_logs_nor_edits_it()
    {
        string id = NewId();
        int dept = NewDepartment("D " + id);
        long creator = NewUser(id + "c", dept);
        NewUser(id + "t", dept);
        long planId = NewPlan("Private " + id, creator, creator.ToString());
        HttpClient outsider = await SignedIn(NewOutsider(id), "10.61.11.1");
        // A user outside the plan and its department does not see it in the list.
        Assert.DoesNotContain("Private " + id, await Get(outsider, "/office/plan/Index"));

        string edit = await Get(outsider, $"/office/plan/edit?id={planId}");
        Assert.Contains("alert(\"您没有此权限！\")", edit);
        Assert.DoesNotContain("Private " + id, edit);
        // The outsider's edit post must leave the stored name untouched.
        await Post(outsider, $"/office/plan/edit?id={planId}", new()
        {
            ["strName"] = "Taken", ["ToId"] = "1", ["ParticipatorId"] = "1", ["ManagerId"] = "1", ["strStatus"] = "0", ["strCompletedPercent"] = "0",
            ["strPlanContent"] = "Taken over", ["strPlanContentTemplate"] = "", ["strTempGuid"] = ""
        });
        Assert.Equal("Private " + id, Scalar($"SELECT name FROM org_plan WHERE plan_id = {planId}"));

        // A colleague of the department sees the plan in the list but is no member: no progress log.
        HttpClient colleague = await SignedIn(id + "t", "10.61.11.2");
        Assert.Contains("Private " + id, await Get(colleague, "/office/plan/Index"));
        // The colleague's log page has no log form, so PostMultipart falls back to the query
        // page's token.
        Assert.DoesNotContain("name=\"strLogContent\"", await Get(colleague, "/office/plan/log?id=" + planId));
        HttpResponseMessage log = await PostMultipart(colleague, "/office/plan/log?id=" + planId,
            new() { ["id"] = planId.ToString(), ["strProgress"] = "90", ["strLogContent"] = "Not mine", ["strTempGuid"] = "" });
        // The refused log post redirects to "default" and writes no log.
        Assert.Equal("default", log.Headers.Location.ToString());
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_plan_log WHERE plan_id = {planId}"));
        // completed_percent keeps the 20 that NewPlan stored.
        Assert.Equal(20, Scalar($"SELECT completed_percent FROM org_plan WHERE plan_id = {planId}"));
    }
}
