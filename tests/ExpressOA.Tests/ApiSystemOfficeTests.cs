/*
 * Tests the web API's v2 system, user, office and PDF routes against the running app and its
 * PostgreSQL database. The helpers below seed data, and the tests check the results. User seeds
 * accounts through raw SQL, and Scalar reads values back. SignOn gets a session cookie from the
 * SSO service, while Signed adds the HMAC query string that the v2 API checks. Serve publishes
 * files on a loopback HTTP listener so the app can download them as attachments, and Pdf and
 * PageWidths build PDFs and read them back. Every test shares one AppFixture, so configuration
 * written here and database rows stay in place between tests.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Belsalia.FlowCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// The web API's system, user, office and PDF routes: sign-on through the SSO stand-in (stubs/sso-stub.js, at
/// SsoConfig:ServiceURL), v2 calls signed with the open API key (OpenWebAPI), PDF merge and split.
/// </summary>
[Collection("app")]
public class ApiSystemOfficeTests
{
    /// <summary>
    /// These values are written into the app's configuration by the constructor, and Signed uses
    /// them as its default key and secret, so a default Signed client passes the key check.
    /// </summary>
    private const string ApiKey = "api-test-key";
    private const string ApiSecret = "api-test-secret";

    /// <summary>
    /// This is the collection-wide fixture. Its database and configuration persist across every
    /// test class in the "app" collection.
    /// </summary>
    private readonly AppFixture app;
    /// <summary>
    /// This is the live configuration object of the started app. Writes to it are seen by the
    /// running host, not just by this class.
    /// </summary>
    private readonly IConfiguration config;

    /// <summary>
    /// The constructor runs before each test and stores the v2 key and secret in the app's
    /// configuration. Reading app.Services starts the host first if it is not yet running.
    /// </summary>
    public ApiSystemOfficeTests(AppFixture app)
    {
        this.app = app;
        config = app.Services.GetRequiredService<IConfiguration>();
        config["OpenWebAPI:V2ApiKey"] = ApiKey;
        config["OpenWebAPI:V2ApiSecret"] = ApiSecret;
    }

    /// <summary>
    /// Opens a fresh connection for each query and returns the first column of the first row.
    /// PostgreSQL count(*) comes back as a long, which is why the tests compare with 1L and 0L.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// A user of the root department with the given role (password Start@123); returns its numeric id.
    /// </summary>
    private long User(string userId, int roleId = 0)
    {
        // Because of ON CONFLICT DO NOTHING, a second call for the same userId keeps the existing
        // row, including its role. A later call with a different roleId therefore does not change
        // the user's role. The password is stored as the SM3 hash of Start@123.
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, dept_id, role_id, position) VALUES ('{userId}', 'Name {userId}', '{WebCryptoHash.Sm3Hash("Start@123")}', 1, {roleId}, 'Clerk') ON CONFLICT (user_id) DO NOTHING");
        // The id is read back separately so that the method also works when the row already
        // existed.
        return Convert.ToInt64(Scalar($"SELECT id FROM org_user WHERE user_id = '{userId}'"));
    }

    /// <summary>
    /// Signs on at the SSO stand-in; returns a client of the app carrying the sign-on cookies.
    /// </summary>
    private async Task<HttpClient> SignOn(string userId, string ip)
    {
        using HttpClient sso = new HttpClient();
        // TrimEnd('/') keeps a configured trailing slash from producing "//sso/login".
        HttpResponseMessage login = await sso.PostAsync(config["SsoConfig:ServiceURL"].TrimEnd('/') + "/sso/login",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["userid"] = userId, ["password"] = "Start@123" }));
        // The test stops here unless the login succeeds.
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        // The SSO response body is JSON carrying the session id under sappSessionId.
        JsonElement session = await login.Content.ReadFromJsonAsync<JsonElement>();
        HttpClient client = app.NewClient(ip);
        // The userid and session go into a default Cookie header so that every request from this
        // client carries them. A later test parses the session back out of this exact header
        // format.
        client.DefaultRequestHeaders.Add("Cookie", $"userid={userId}; sappSessionId={session.GetProperty("sappSessionId").GetString()}");
        return client;
    }

    /// <summary>
    /// A client signed for the v2 API: ApiKey, Expires and Signature (as the print service signs) in the query string.
    /// </summary>
    private HttpClient Signed(string ip, string key = ApiKey, string secret = ApiSecret, long expiresIn = 60)
    {
        // Expires is a Unix time in seconds. For example, expiresIn = 60 at time T gives T+60, and
        // -10 gives a time already past.
        string expires = DateTimeOffset.Now.AddSeconds(expiresIn).ToUnixTimeSeconds().ToString();
        using HMACSHA512 hmac = new HMACSHA512(Encoding.ASCII.GetBytes(secret));
        // The signature is an HMAC-SHA512 over "ApiKey=…&Expires=…" with the ASCII secret as its
        // key, written as uppercase hex. A wrong secret changes this value while leaving the key
        // and expiry untouched.
        string signature = Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes($"ApiKey={key}&Expires={expires}")));
        // The handler adds the three parameters to every request this client sends, whatever path
        // or query the test gives.
        HttpClient client = app.CreateDefaultClient(new QueryHandler($"ApiKey={key}&Expires={expires}&Signature={signature}"));
        // X-Forwarded-For sets the address the app sees for the call. The allowed-range test
        // depends on it.
        client.DefaultRequestHeaders.Add("X-Forwarded-For", ip);
        return client;
    }

    /// <summary>
    /// This delegating handler merges a fixed query string into each outgoing request URI before
    /// passing it on.
    /// </summary>
    private class QueryHandler(string query) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // UriBuilder.Query includes the leading '?', which is why it is trimmed before
            // joining.
            UriBuilder uri = new UriBuilder(request.RequestUri);
            // An existing query is kept and the fixed one is appended. For example,
            // "?userId=api_s1" becomes "userId=api_s1&ApiKey=…&Expires=…&Signature=…".
            uri.Query = string.IsNullOrEmpty(uri.Query) ? query : uri.Query.TrimStart('?') + "&" + query;
            request.RequestUri = uri.Uri;
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// Serves the given files once each over http on 127.0.0.1 (for AttachmentDownloadURLs); returns their URLs.
    /// </summary>
    private static List<string> Serve(Dictionary<string, byte[]> files)
    {
        // Binding to port 0 lets the OS pick a free loopback port. The probe is stopped at once so
        // that HttpListener can take that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Runs in the background and is not awaited, so the app can fetch the files while the test
        // awaits its own call.
        _ = Task.Run(async () =>
        {
            // Answers exactly files.Count requests, one per file, and then stops listening.
            for (int i = 0; i < files.Count; i++)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                // The URL path without its leading slash is the dictionary key. An unknown name
                // and a key mapped to null both give null here.
                byte[] content = files.GetValueOrDefault(context.Request.Url.AbsolutePath.TrimStart('/'));
                // Null content gets a 404. The announcement test uses a null entry to make one
                // download fail.
                context.Response.StatusCode = content == null ? 404 : 200;
                if (content != null)
                    await context.Response.OutputStream.WriteAsync(content);
                context.Response.Close();
            }
            listener.Stop();
        });
        // Returns one URL per file, in the dictionary's key order.
        return files.Keys.Select(name => $"http://127.0.0.1:{port}/{name}").ToList();
    }

    /// <summary>
    /// A PDF of blank pages of the given widths (points), so the pages can be told apart.
    /// </summary>
    private static byte[] Pdf(params int[] widths)
    {
        // Each page gets the given width and a default height, so page order can be checked by
        // width alone.
        PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
        foreach (int width in widths)
            document.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(width);
        MemoryStream stream = new MemoryStream();
        // The false argument leaves the memory stream open.
        document.Save(stream, false);
        return stream.ToArray();
    }

    /// <summary>
    /// Reads a PDF back and returns each page's width in points, rounded to an int. For example,
    /// merging Pdf(300) and Pdf(400) should read back as [300, 400].
    /// </summary>
    private static int[] PageWidths(byte[] pdf)
    {
        // Import mode is enough, because pages are only read.
        PdfSharp.Pdf.PdfDocument document = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(pdf), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
        return document.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(page => (int)Math.Round(page.Width.Point)).ToArray();
    }

    /// <summary>
    /// The department route must return every department row, including one added just before the
    /// call.
    /// </summary>
    [Fact]
    public async Task Departments_route_returns_the_programs_departments()
    {
        // The user's own id and department do not limit the list, because the final count is
        // compared with the whole table.
        User("api_d1");
        // A random eight-character suffix keeps the name unique on a database reused across runs.
        string deptName = "Dept " + Guid.NewGuid().ToString("N")[..8];
        app.Sql($"INSERT INTO org_department (dept_no, parent_dept, dept_name) VALUES ('901', 1, '{deptName}')");
        HttpClient client = await SignOn("api_d1", "10.91.1.1");

        JsonElement result = await client.GetFromJsonAsync<JsonElement>("/webapi/v2/system/departments");

        Assert.True(result.GetProperty("result").GetBoolean());
        List<string> names = result.GetProperty("department").EnumerateArray().Select(d => d.GetProperty("dept_name").GetString()).ToList();
        Assert.Contains("ExpressOA", names);
        Assert.Contains(deptName, names);
        // The response count must equal the table count, so no department is filtered out.
        Assert.Equal(Convert.ToInt64(Scalar("SELECT count(*) FROM org_department")), names.Count);
    }

    /// <summary>
    /// The menu route must list only what the user's role grants, and the users route must describe
    /// the signed-on user.
    /// </summary>
    [Fact]
    public async Task Menu_and_users_routes_answer_for_the_signed_on_user()
    {
        // a role that grants only the department function of the System menu
        app.Sql("INSERT INTO org_role (role_no, role_name, func_ids) SELECT '91', 'API clerks', (SELECT func_id::text FROM org_function WHERE func_code = 'system_dept')" +
            " WHERE NOT EXISTS (SELECT 1 FROM org_role WHERE role_name = 'API clerks')");
        // Read back by name, so the id is found whether the role was just inserted or already
        // existed.
        int roleId = Convert.ToInt32(Scalar("SELECT role_id FROM org_role WHERE role_name = 'API clerks'"));
        User("api_m1", roleId);
        HttpClient client = await SignOn("api_m1", "10.91.2.1");

        JsonElement menu = await client.GetFromJsonAsync<JsonElement>("/webapi/v2/system/menu");
        Assert.True(menu.GetProperty("result").GetBoolean());
        // Assert.Single fails unless exactly one menu and one function come back for this
        // one-function role.
        JsonElement system = Assert.Single(menu.GetProperty("menu").EnumerateArray());
        Assert.Equal("System", system.GetProperty("MenuName").GetString());
        JsonElement function = Assert.Single(system.GetProperty("Functions").EnumerateArray());
        Assert.Equal("/system/dept", function.GetProperty("FuncUrl").GetString());

        JsonElement users = await client.GetFromJsonAsync<JsonElement>("/webapi/v2/system/users");
        Assert.True(users.GetProperty("result").GetBoolean());
        Assert.Equal("api_m1", users.GetProperty("user").GetProperty("user_id").GetString());
        Assert.Equal("Name api_m1", users.GetProperty("user").GetProperty("user_name").GetString());
        Assert.Equal("ExpressOA", users.GetProperty("user").GetProperty("dept_name").GetString());
    }

    /// <summary>
    /// Checks the management scope route, which uses a session, and the user info route, which is
    /// signed.
    /// </summary>
    [Fact]
    public async Task User_scope_and_user_info_routes_return_the_users_settings()
    {
        User("api_s1");
        // RETURNING hands back the new department's id, which must appear in the scope list.
        string childDept = Convert.ToString(Scalar("INSERT INTO org_department (dept_no, parent_dept, dept_name) VALUES ('902', 1, 'Scope child') RETURNING dept_id"));
        // The upsert makes sure scope_type is 3 even if an earlier run left a different value.
        app.Sql("INSERT INTO org_user_management_scope (user_id, scope_type) VALUES ('api_s1', 3) ON CONFLICT (user_id) DO UPDATE SET scope_type = 3");
        HttpClient client = await SignOn("api_s1", "10.91.3.1");

        JsonElement scope = await client.GetFromJsonAsync<JsonElement>("/webapi/v2/user/scope");
        Assert.Equal("001", scope.GetProperty("returnCode").GetString());
        JsonElement model = scope.GetProperty("returnUserManagementScope");
        Assert.Equal(3, model.GetProperty("scopeType").GetInt32());
        // With scope type 3, the comma-separated list is expected to include the new child
        // department and to begin with the root department 1.
        Assert.Contains(childDept, model.GetProperty("scopeDepartments").GetString().Split(','));
        Assert.StartsWith("1,", model.GetProperty("scopeDepartments").GetString());

        // A signed call with no session. The userId query parameter is kept and the signature is
        // appended to it.
        JsonElement info = await Signed("10.91.3.2").GetFromJsonAsync<JsonElement>("/webapi/v2/user/info?userId=api_s1");
        Assert.Equal("001", info.GetProperty("returnCode").GetString());
        Assert.True(info.GetProperty("isUserExist").GetBoolean());
        Assert.Equal("Name api_s1", info.GetProperty("returnUserInfo").GetProperty("userName").GetString());
        Assert.Equal("ExpressOA", info.GetProperty("returnUserInfo").GetProperty("longDeptName").GetString());
    }

    /// <summary>
    /// Mail created through the API must create a receipt for the recipient and store the
    /// downloaded attachment.
    /// </summary>
    [Fact]
    public async Task Mail_created_through_the_api_reaches_the_inbox_with_its_attachment()
    {
        User("api_e1");
        long toId = User("api_e2");
        string subject = "Api mail " + Guid.NewGuid().ToString("N")[..8];
        // The served file is what the app downloads for AttachmentDownloadURLs.
        List<string> urls = Serve(new Dictionary<string, byte[]> { ["minutes.txt"] = Encoding.UTF8.GetBytes("minutes of " + subject) });

        HttpResponseMessage response = await Signed("10.91.4.1").PostAsJsonAsync("/webapi/v2/office/email/create", new
        {
            UserId = "api_e1", ToUserId = "api_e2", Subject = subject, EmailContent = "<p>Body</p>", AttachmentDownloadURLs = urls
        });
        // The response body is read as JSON whatever the status, so a failure shows up as a
        // missing or wrong returnCode.
        JsonElement result = await response.Content.ReadFromJsonAsync<JsonElement>();

        Assert.Equal("01", result.GetProperty("returnCode").GetString());
        string attachmentId = result.GetProperty("attachmentId").GetString();
        // Joins the receipt to its mail by title, recipient id and attachment id, and expects
        // exactly one match.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_email_receipt r JOIN org_email e ON e.id = r.parent_id WHERE e.title = '{subject}' AND r.to_userid = {toId} AND e.attachment = '{attachmentId}'"));
        HttpClient recipient = app.NewClient("10.91.4.2");
        // The recipient signs in through the web form, not SSO, to view the inbox page.
        await AppFixture.SignIn(recipient, "api_e2", "Start@123");
        string inbox = await AppFixture.Text(await recipient.GetAsync("/office/email/index?type=inbox"));
        Assert.Contains(subject, inbox);
        Assert.Contains("minutes.txt", inbox);

        JsonElement files = await Signed("10.91.4.3").GetFromJsonAsync<JsonElement>("/webapi/v2/office/query/files?attachmentId=" + attachmentId);
        JsonElement file = Assert.Single(files.GetProperty("officeFilesList").EnumerateArray());
        Assert.Equal("minutes.txt", file.GetProperty("name").GetString());
        // The text is all ASCII, since the suffix is hex, so its character count equals its UTF-8
        // byte count. For example, "minutes of Api mail 1a2b3c4d" is 28 bytes.
        Assert.Equal(("minutes of " + subject).Length, file.GetProperty("contentLength").GetInt64());
    }

    /// <summary>
    /// An announcement must be readable by its recipient only, and it must still be created when an
    /// attachment download fails.
    /// </summary>
    [Fact]
    public async Task Announcement_created_through_the_api_shows_to_its_reader()
    {
        User("api_a1");
        User("api_a2");
        string subject = "Api notice " + Guid.NewGuid().ToString("N")[..8];

        HttpResponseMessage response = await Signed("10.91.5.1").PostAsJsonAsync("/webapi/v2/office/ancmt/create", new
        {
            UserId = "api_a1", ToUser = "api_a2", Subject = subject, AnnouncementContent = "<p>Text</p>", Important = true,
            AttachmentDownloadURLs = Serve(new Dictionary<string, byte[]> { ["missing.txt"] = null })
        });
        // Despite the failed download, the call is expected to answer "01" and name the file in
        // downloadError.
        JsonElement result = await response.Content.ReadFromJsonAsync<JsonElement>();

        Assert.Equal("01", result.GetProperty("returnCode").GetString());
        Assert.Contains("missing.txt", result.GetProperty("downloadError").GetString());
        // Important = true is expected to be stored as is_com_priv = 1.
        Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT is_com_priv FROM org_announcement WHERE subject = '{subject}'")));
        HttpClient reader = app.NewClient("10.91.5.2");
        await AppFixture.SignIn(reader, "api_a2", "Start@123");
        Assert.Contains(subject, await AppFixture.Text(await reader.GetAsync("/office/ancmt/index")));
        HttpClient other = app.NewClient("10.91.5.3");
        await AppFixture.SignIn(other, "api_a1", "Start@123");
        // The sender is not a reader, so the subject must not appear on the sender's list.
        Assert.DoesNotContain(subject, await AppFixture.Text(await other.GetAsync("/office/ancmt/index")));
    }

    /// <summary>
    /// A notification must store the sender's display name and appear on the recipient's
    /// notifications page.
    /// </summary>
    [Fact]
    public async Task Notification_created_through_the_api_shows_on_the_recipients_list()
    {
        User("api_n1");
        User("api_n2");
        string content = "Api reminder " + Guid.NewGuid().ToString("N")[..8];

        HttpResponseMessage response = await Signed("10.91.6.1").PostAsJsonAsync("/webapi/v2/office/notification/create", new
        {
            UserId = "api_n1", ToUserId = "api_n2", NotificationType = "api", NotificationContent = content, NotificationUrl = "/office/ancmt/index"
        });

        Assert.Equal("01", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("returnCode").GetString());
        Assert.Equal("Name api_n1", Scalar($"SELECT from_user_name FROM org_notification WHERE to_user_id = 'api_n2' AND notification_content = '{content}'"));
        HttpClient recipient = app.NewClient("10.91.6.2");
        await AppFixture.SignIn(recipient, "api_n2", "Start@123");
        Assert.Contains(content, await AppFixture.Text(await recipient.GetAsync("/init/notifications/index")));
    }

    /// <summary>
    /// A work report must reach the receiver by numeric id and keep its title and report type.
    /// </summary>
    [Fact]
    public async Task Work_report_created_through_the_api_shows_in_the_receivers_list()
    {
        User("api_w1");
        long toId = User("api_w2");
        string title = "Api report " + Guid.NewGuid().ToString("N")[..8];

        HttpResponseMessage response = await Signed("10.91.12.1").PostAsJsonAsync("/webapi/v2/office/workreport/create", new
        {
            UserId = "api_w1", ToUserId = "api_w2", ReportTitle = title, ReportType = "2", ReportContent = "<p>Done</p>", Important = false
        });

        Assert.Equal("01", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("returnCode").GetString());
        // The row is looked up by the receiver's numeric id from User, not by the login name.
        Assert.Equal("Name api_w1", Scalar($"SELECT from_user_name FROM org_work_report WHERE to_user_id = {toId} AND report_title = '{title}' AND report_type = '2'"));
        HttpClient receiver = app.NewClient("10.91.12.2");
        await AppFixture.SignIn(receiver, "api_w2", "Start@123");
        Assert.Contains(title, await AppFixture.Text(await receiver.GetAsync("/office/workreport/index")));
    }

    /// <summary>
    /// Covers merge, split, merging a stored document ahead of uploaded files, and refusing a split
    /// to a user who was never shown the file.
    /// </summary>
    [Fact]
    public async Task Two_pdfs_merge_into_one_and_split_back_into_pages()
    {
        // api_p1 sends the announcement and api_p2 receives it, which is what makes the later
        // access checks differ.
        User("api_p1");
        User("api_p2");
        // This client sends only a userid cookie and no session, yet the PDF routes are expected
        // to accept it.
        HttpClient client = app.NewClient("10.91.7.1");
        client.DefaultRequestHeaders.Add("Cookie", "userid=api_p2");

        // No stored documents are given, only two uploads encoded in base64.
        HttpResponseMessage merged = await client.PostAsJsonAsync("/webapi/v2/power/pdf_merge", new
        {
            document_ids = new string[0], input_files = new[] { Convert.ToBase64String(Pdf(300)), Convert.ToBase64String(Pdf(400)) }
        });
        JsonElement mergeResult = await merged.Content.ReadFromJsonAsync<JsonElement>();
        Assert.True(mergeResult.GetProperty("result").GetBoolean());
        Assert.EndsWith(".pdf", mergeResult.GetProperty("file_name").GetString());
        byte[] pdf = Convert.FromBase64String(mergeResult.GetProperty("document_content").GetString());
        // Page order follows the input order: 300 then 400.
        Assert.Equal(new[] { 300, 400 }, PageWidths(pdf));

        // the merged file reaches api_p2 as an announcement's attachment; the announcement page shows it, so api_p2 may use it
        string subject = "Merged " + Guid.NewGuid().ToString("N")[..8];
        HttpResponseMessage created = await Signed("10.91.7.2").PostAsJsonAsync("/webapi/v2/office/ancmt/create", new
        {
            UserId = "api_p1", ToUser = "api_p2", Subject = subject, AttachmentDownloadURLs = Serve(new Dictionary<string, byte[]> { ["merged.pdf"] = pdf })
        });
        // The attachment id links the stored file to its file_guid, which the PDF routes take as a
        // document id.
        string attachmentId = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("attachmentId").GetString();
        string guid = (string)Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = '{attachmentId}'");
        long announcementId = Convert.ToInt64(Scalar($"SELECT announcement_id FROM org_announcement WHERE subject = '{subject}'"));
        HttpClient recipient = app.NewClient("10.91.7.3");
        await AppFixture.SignIn(recipient, "api_p2", "Start@123");
        // The recipient opens the read page for this announcement by its database id.
        Assert.Contains("merged.pdf", await AppFixture.Text(await recipient.GetAsync($"/office/ancmt/read?id={announcementId}")));

        // Splits the stored merged file into one PDF per page.
        JsonElement split = await (await client.PostAsJsonAsync("/webapi/v2/power/pdf_split", new { document_id = guid })).Content.ReadFromJsonAsync<JsonElement>();

        // The route's message is passed as the assertion text, so a failure shows why.
        Assert.True(split.GetProperty("result").GetBoolean(), split.GetProperty("message").GetString());
        using ZipArchive zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(split.GetProperty("file").GetString())));
        // Entries are named after the stored file with a 1-based page suffix. They are sorted
        // before comparing because zip order is not relied on.
        Assert.Equal(new[] { "merged_1.pdf", "merged_2.pdf" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
        // Copies one zip entry into a byte array so that PageWidths can open it.
        byte[] Entry(string name)
        {
            using MemoryStream stream = new MemoryStream();
            zip.GetEntry(name).Open().CopyTo(stream);
            return stream.ToArray();
        }
        Assert.Equal(new[] { 300 }, PageWidths(Entry("merged_1.pdf")));
        Assert.Equal(new[] { 400 }, PageWidths(Entry("merged_2.pdf")));

        // a document shown to the user merges before the given files
        JsonElement again = await (await client.PostAsJsonAsync("/webapi/v2/power/pdf_merge", new { document_ids = new[] { guid }, input_files = new[] { Convert.ToBase64String(Pdf(500)) } })).Content.ReadFromJsonAsync<JsonElement>();
        // Pages of the stored document come first, then the upload: [300, 400] followed by [500].
        Assert.Equal(new[] { 300, 400, 500 }, PageWidths(Convert.FromBase64String(again.GetProperty("document_content").GetString())));

        // a user to whom no page showed the file may not split it
        HttpClient stranger = app.NewClient("10.91.7.4");
        // api_p1 sent the announcement but never opened a page showing the file.
        stranger.DefaultRequestHeaders.Add("Cookie", "userid=api_p1");
        JsonElement refused = await (await stranger.PostAsJsonAsync("/webapi/v2/power/pdf_split", new { document_id = guid })).Content.ReadFromJsonAsync<JsonElement>();
        Assert.False(refused.GetProperty("result").GetBoolean());
        // A refused split returns no file content.
        Assert.Equal(JsonValueKind.Null, refused.GetProperty("file").ValueKind);
    }

    /// <summary>
    /// Each row breaks one part of the signature: a wrong key, a wrong secret, an expiry 10 seconds
    /// past, or an expiry an hour ahead, which must also be refused.
    /// </summary>
    [Theory]
    [InlineData("wrong-key", ApiSecret, 60)]
    [InlineData(ApiKey, "wrong-secret", 60)]
    [InlineData(ApiKey, ApiSecret, -10)]
    [InlineData(ApiKey, ApiSecret, 3600)]
    public async Task A_v2_call_with_a_wrong_key_signature_or_expiry_is_refused(string key, string secret, long expiresIn)
    {
        User("api_r1");
        string content = "Refused " + Guid.NewGuid().ToString("N")[..8];

        HttpResponseMessage response = await Signed("10.91.8.1", key, secret, expiresIn).PostAsJsonAsync("/webapi/v2/office/notification/create", new
        {
            UserId = "api_r1", ToUserId = "api_r1", NotificationContent = content
        });

        // A refused call is expected to answer 401 with returnCode "02".
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Equal("02", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("returnCode").GetString());
        // A zero count confirms the refused call wrote nothing. The unique content keeps rows from
        // other runs out of the count.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_notification WHERE notification_content = '{content}'"));
    }

    /// <summary>
    /// The address range is checked against the X-Forwarded-For address that Signed sets.
    /// </summary>
    [Fact]
    public async Task A_v2_call_from_outside_the_allowed_addresses_is_refused()
    {
        config["OpenWebAPI:AllowIPAddressRange"] = "10.91.9.0/24";
        try
        {
            HttpResponseMessage outside = await Signed("10.91.10.1").GetAsync("/webapi/v2/user/info?userId=admin");
            HttpResponseMessage inside = await Signed("10.91.9.1").GetAsync("/webapi/v2/user/info?userId=admin");

            Assert.Equal(HttpStatusCode.Unauthorized, outside.StatusCode);
            Assert.Equal("001", (await inside.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("returnCode").GetString());
        }
        finally
        {
            // Clearing the range in finally keeps the shared configuration from limiting later
            // tests, even when an assertion fails.
            config["OpenWebAPI:AllowIPAddressRange"] = "";
        }
    }

    /// <summary>
    /// One case sends a made-up session with the right user. The other sends a real session of
    /// api_x1 with api_x2's userid.
    /// </summary>
    [Theory]
    [InlineData("forged-session", false)]
    [InlineData(null, true)]
    public async Task A_sign_on_route_with_a_wrong_session_or_user_is_refused(string session, bool otherUser)
    {
        User("api_x1");
        User("api_x2");
        // Each case calls from its own address.
        HttpClient client = app.NewClient(otherUser ? "10.91.11.1" : "10.91.11.2");
        if (otherUser)
        {
            // a real session of api_x1 presented with the user cookie of api_x2
            HttpClient signedOn = await SignOn("api_x1", "10.91.11.3");
            // The session is taken from the Cookie header built by SignOn. It is the text after
            // "sappSessionId=", which is the last cookie in that header.
            session = signedOn.DefaultRequestHeaders.GetValues("Cookie").Single().Split("sappSessionId=")[1];
        }
        // The other-user case pairs api_x1's session with api_x2's userid cookie.
        client.DefaultRequestHeaders.Add("Cookie", $"userid={(otherUser ? "api_x2" : "api_x1")}; sappSessionId={session}");

        JsonElement departments = await client.GetFromJsonAsync<JsonElement>("/webapi/v2/system/departments");
        JsonElement users = await client.GetFromJsonAsync<JsonElement>("/webapi/v2/system/users");
        JsonElement scope = await client.GetFromJsonAsync<JsonElement>("/webapi/v2/user/scope");

        Assert.False(departments.GetProperty("result").GetBoolean());
        Assert.Equal(JsonValueKind.Null, departments.GetProperty("department").ValueKind);
        Assert.False(users.GetProperty("result").GetBoolean());
        // The scope route signals refusal through returnCode "002" rather than a result flag.
        Assert.Equal("002", scope.GetProperty("returnCode").GetString());
    }
}
