/*
 * Drives the running app over HTTP as signed-in users, then checks the PostgreSQL tables directly
 * to confirm what the app stored. Departments, users and news rows are seeded with raw SQL.
 * Announcements are created through the admin publish form, so the app itself writes their
 * recipient rows. Names, subjects and login ids carry a NewId suffix, so tests that share one
 * database find only their own rows. Every form post goes through Post, which first loads the same
 * page to copy its anti-forgery token; on read pages that extra load also counts as a view.
 */
using System.Net;
using System.Text.RegularExpressions;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// News (信息) and announcements (公告): reading, comments, search and deletion of news; publishing, reading,
/// replying, editing and deleting announcements, who sees them and who may manage them.
/// </summary>
[Collection("app")]
public class OfficeNewsAncmtTests
{
    /// <summary>
    /// Stored as the password of every user made by NewUser. SignedIn logs those users in with
    /// AppFixture.AdminPassword, so this value and that password must stay matched or every sign-in
    /// assertion fails.
    /// </summary>
    private const string Sm3OfAdminPassword = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";
    /// <summary>
    /// Evaluated once when the class loads, in the yyyy-MM-dd form the date fields of the forms are
    /// given.
    /// </summary>
    private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");
    /// <summary>
    /// Shared fixture of the "app" collection; it supplies the connection string, HTTP clients,
    /// sign-in and raw SQL execution.
    /// </summary>
    private readonly AppFixture app;

    public OfficeNewsAncmtTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Opens a new connection for each call and returns the first column of the first row. INSERT …
    /// RETURNING hands back new ids this way, and count(*) comes back as a long, hence the 0L/1L
    /// comparisons.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// "n" plus the first 10 hex digits of a GUID, e.g. "n3f9a0c12bd". Tests append it to names so
    /// that queries such as LIKE '% {id}' match only their own rows.
    /// </summary>
    private static string NewId() => "n" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Creates a department under parent department 1 and returns its dept_id. Tests pass that id
    /// as text in ToId or to_id to address the department.
    /// </summary>
    private int NewDepartment(string name) =>
        Convert.ToInt32(Scalar($"INSERT INTO org_department (dept_no, parent_dept, dept_name) VALUES ('N', 1, '{name}') RETURNING dept_id"));

    /// <summary>
    /// A user (password Admin@123) of the department, with the given role (0 = none); returns its org_user.id.
    /// </summary>
    private int NewUser(string loginId, int deptId, int roleId = 0) =>
        Convert.ToInt32(Scalar($"INSERT INTO org_user (user_id, user_name, password, role_id, dept_id) VALUES ('{loginId}', 'Name {loginId}', '{Sm3OfAdminPassword}', {roleId}, {deptId}) RETURNING id"));

    /// <summary>
    /// Fails the test unless sign-in answers with a redirect, which is how success shows. The
    /// returned client then makes requests as that user.
    /// </summary>
    private async Task<HttpClient> SignedIn(string loginId, string ip)
    {
        HttpClient client = app.NewClient(ip);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, loginId, AppFixture.AdminPassword)).StatusCode);
        return client;
    }

    /// <summary>
    /// Asserts 200 and returns the body. Refused reads answer with a redirect, so tests expecting a
    /// refusal call GetAsync themselves instead.
    /// </summary>
    private static async Task<string> Get(HttpClient client, string url)
    {
        HttpResponseMessage response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    /// <summary>
    /// Posts a form with the anti-forgery token of the page at url, as a browser would.
    /// </summary>
    private static async Task<HttpResponseMessage> Post(HttpClient client, string url, Dictionary<string, string> form)
    {
        // The GET runs before the POST. On read pages this GET counts as one more view of the
        // item.
        string page = await client.GetStringAsync(url);
        // Writes the token into the caller's dictionary, so a form passed in is changed by the
        // call.
        form["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// Publishes an announcement through the admin page and returns its id.
    /// </summary>
    private async Task<long> Publish(HttpClient admin, string subject, string toId, string toUser, int fromDays = -1, int toDays = 5)
    {
        // With the defaults the announcement runs from yesterday to five days ahead, so it is
        // current. ToId takes department ids or ALLDEPT_PRIV; ToUser takes comma-separated
        // org_user ids or ALL_USER.
        HttpResponseMessage response = await Post(admin, "/office/mgmt/ancmt/new", new()
        {
            ["ToId"] = toId, ["ToUser"] = toUser, ["strSubject"] = subject, ["isImportant"] = "false",
            ["strBeginDate"] = DateTime.Today.AddDays(fromDays).ToString("yyyy-MM-dd"), ["strEndDate"] = DateTime.Today.AddDays(toDays).ToString("yyyy-MM-dd"),
            ["strAnnouncementContent"] = "Body of " + subject, ["strTempGuid"] = ""
        });
        // A redirect is the success answer. A rejected form comes back as 200 with a message, as
        // the validation theory shows.
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // The id is found by subject, which is unique because subjects include NewId.
        return Convert.ToInt64(Scalar($"SELECT announcement_id FROM org_announcement WHERE subject = '{subject}'"));
    }

    /// <summary>
    /// Inserts the news directly as user '1'. send_time is now() unless a literal such as
    /// "2020-01-15 10:00" is given, which is then quoted. In these tests to_id "0" is readable by a
    /// user of a fresh department, while "1" is refused to one.
    /// </summary>
    private long NewNews(string subject, string toId, string toUser, string sendTime = null) =>
        Convert.ToInt64(Scalar("INSERT INTO org_news (user_id, to_id, to_user, subject, news_content, send_time) " +
            $"VALUES ('1', '{toId}', '{toUser}', '{subject}', '<p>Text of {subject}</p>', {(sendTime == null ? "now()" : $"'{sendTime}'")}) RETURNING news_id"));

    /// <summary>
    /// A department recipient lets its member list and open the announcement. A user of another
    /// department neither lists it nor opens it, and the refused read leaves the view count
    /// untouched.
    /// </summary>
    [Fact]
    public async Task Announcement_to_a_department_is_seen_and_read_by_its_member_only()
    {
        string id = NewId();
        int deptA = NewDepartment("A " + id), deptB = NewDepartment("B " + id);
        int member = NewUser(id + "a", deptA);
        NewUser(id + "b", deptB);
        long announcementId = await Publish(await SignedIn("admin", "10.42.1.1"), "Ancmt " + id, deptA.ToString(), "");
        // The app stored the department id as the single recipient row.
        Assert.Equal(deptA.ToString(), Scalar($"SELECT to_id FROM org_announcement_to WHERE announcement_id = {announcementId}"));

        HttpClient memberClient = await SignedIn(id + "a", "10.42.1.2");
        Assert.Contains("Ancmt " + id, await Get(memberClient, "/office/ancmt/index"));
        string read = await Get(memberClient, "/office/ancmt/read?id=" + announcementId);
        Assert.Contains("Body of Ancmt " + id, read);
        // The read counter shows 1 after the member's first open.
        Assert.Contains("<span id=\"reads\">1</span>", read);
        // readers records the numeric org_user.id of the reader, not the login id.
        Assert.Equal(member.ToString(), Scalar($"SELECT readers FROM org_announcement WHERE announcement_id = {announcementId}"));
        Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT view_count FROM org_announcement WHERE announcement_id = {announcementId}")));

        HttpClient other = await SignedIn(id + "b", "10.42.1.3");
        Assert.DoesNotContain("Ancmt " + id, await Get(other, "/office/ancmt/index"));
        HttpResponseMessage refused = await other.GetAsync("/office/ancmt/read?id=" + announcementId);
        // Refusal is a redirect, not an error status.
        Assert.Equal(HttpStatusCode.Redirect, refused.StatusCode);
        // Still 1: the refused read did not increment view_count.
        Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT view_count FROM org_announcement WHERE announcement_id = {announcementId}")));
    }

    /// <summary>
    /// ALL_USER in ToUser reaches a user of a department created just now, on the mobile list and
    /// read pages alike.
    /// </summary>
    [Fact]
    public async Task Mobile_pages_list_and_show_the_announcements_of_the_user()
    {
        string id = NewId();
        int dept = NewDepartment("M " + id);
        NewUser(id, dept);
        long announcementId = await Publish(await SignedIn("admin", "10.42.2.1"), "Mobile " + id, "", "ALL_USER");

        HttpClient client = await SignedIn(id, "10.42.2.2");
        Assert.Contains("Mobile " + id, await Get(client, "/mobile/web/office/ancmt/index"));
        string read = await Get(client, "/mobile/web/office/ancmt/read?id=" + announcementId);
        Assert.Contains("Body of Mobile " + id, read);
        // The sender shows as the admin account's display name.
        Assert.Contains("<span id=\"sender\">Administrator</span>", read);
        // Exactly one view: listing the index does not count, only the read page does.
        Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT view_count FROM org_announcement WHERE announcement_id = {announcementId}")));
    }

    /// <summary>
    /// Covers the whole admin lifecycle: publish to one user, edit to a department, then delete in
    /// two steps.
    /// </summary>
    [Fact]
    public async Task Admin_publishes_edits_and_deletes_an_announcement()
    {
        string id = NewId();
        int dept = NewDepartment("E " + id);
        int user = NewUser(id, dept);
        HttpClient admin = await SignedIn("admin", "10.42.3.1");
        long announcementId = await Publish(admin, "Edit " + id, "", user.ToString());
        // isImportant "false" is stored as is_com_priv 0.
        Assert.Equal(0, Convert.ToInt32(Scalar($"SELECT is_com_priv FROM org_announcement WHERE announcement_id = {announcementId}")));
        Assert.Contains("Edit " + id, await Get(admin, "/office/mgmt/ancmt/index"));

        string edit = await Get(admin, $"/office/mgmt/ancmt/edit?id={announcementId}&pager=1");
        Assert.Contains("value=\"Edit " + id + "\"", edit);
        // The edit page lists the current recipient user by display name followed by <BR>.
        Assert.Contains("Name " + id + "<BR>", edit);

        // The edit moves the recipients from the single user to the department. It also sets
        // strIsImportant "on", which should turn is_com_priv into 1.
        HttpResponseMessage saved = await Post(admin, $"/office/mgmt/ancmt/edit?id={announcementId}&pager=1", new()
        {
            ["intAnnouncementID"] = announcementId.ToString(), ["ToId"] = dept.ToString(), ["ToUser"] = "", ["strSubject"] = "Edited " + id,
            ["strIsImportant"] = "on", ["strBeginDate"] = Today, ["strEndDate"] = DateTime.Today.AddDays(9).ToString("yyyy-MM-dd"),
            ["strAnnouncementContent"] = "New body", ["strDBRichtext"] = "", ["ATTACHMENT"] = "", ["ATTACHMENT_FILENAME"] = "",
            ["strCMSAttachment"] = "", ["strCMS"] = "", ["strTempGuid"] = "temp/"
        });
        // A successful edit answers 200, unlike publish, which redirects.
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        // One concatenated value checks several things at once: subject, importance flag 1, new
        // content, the recipient now being the department, and update_user_id 1 for the admin. For
        // example "Edited n…|1|New body|57|1".
        Assert.Equal("Edited " + id + "|1|New body|" + dept + "|1",
            Scalar("SELECT a.subject || '|' || a.is_com_priv || '|' || a.announcement_content || '|' || t.to_id || '|' || a.update_user_id " +
                   $"FROM org_announcement a JOIN org_announcement_to t USING (announcement_id) WHERE announcement_id = {announcementId}"));

        // A GET of delete only shows the page; the row must still exist afterwards.
        await Get(admin, $"/office/mgmt/ancmt/delete?id={announcementId}&pager=1");
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_announcement WHERE announcement_id = {announcementId}"));
        // Only the POST deletes. It removes the recipient rows as well as the announcement itself.
        string deleted = await AppFixture.Text(await Post(admin, $"/office/mgmt/ancmt/delete?id={announcementId}&pager=1", new()));
        Assert.Contains("MSG_DEL_SUCCESS", deleted);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_announcement_to WHERE announcement_id = {announcementId}"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_announcement WHERE announcement_id = {announcementId}"));
    }

    /// <summary>
    /// Two users in the addressed department, one of whom opens the announcement. The reader page
    /// should then split the recipients into 1 read, 1 unread, 2 total.
    /// </summary>
    [Fact]
    public async Task Reader_list_counts_read_and_unread_recipients_by_department()
    {
        string id = NewId();
        int dept = NewDepartment("R " + id);
        NewUser(id + "r", dept);
        NewUser(id + "u", dept);
        HttpClient admin = await SignedIn("admin", "10.42.4.1");
        long announcementId = await Publish(admin, "Readers " + id, dept.ToString(), "");
        // The client is thrown away after this read; only its side effect on readers matters.
        await Get(await SignedIn(id + "r", "10.42.4.2"), "/office/ancmt/read?id=" + announcementId);

        string reader = await Get(admin, "/office/mgmt/ancmt/reader?id=" + announcementId);
        Assert.Contains("<span id=\"read-num\">1</span>", reader);
        Assert.Contains("<span id=\"unread-num\">1</span>", reader);
        Assert.Contains("<span id=\"total-num\">2</span>", reader);
        // Each department line shows its name, a full-width colon, then read and unread names in
        // separately classed spans.
        Assert.Contains($"R {id}： <span class=\"read\">Name {id}r</span> <span class=\"unread\">Name {id}u</span>", reader);
        // The admin list links the read count to the reader page.
        Assert.Contains($"<a href=\"reader?id={announcementId}\">1</a>", await Get(admin, "/office/mgmt/ancmt/index"));
    }

    /// <summary>
    /// A recipient's reply is stored, then shown escaped, then counted and deleted by the admin.
    /// </summary>
    [Fact]
    public async Task Reply_to_an_announcement_is_listed_and_admin_deletes_it()
    {
        string id = NewId();
        int dept = NewDepartment("C " + id);
        NewUser(id, dept);
        HttpClient admin = await SignedIn("admin", "10.42.5.1");
        long announcementId = await Publish(admin, "Reply " + id, dept.ToString(), "");

        HttpClient user = await SignedIn(id, "10.42.5.2");
        // Markup is put in the reply to check how it is rendered; success is a redirect.
        HttpResponseMessage replied = await Post(user, "/office/ancmt/read?id=" + announcementId, new() { ["strContent"] = "Agreed <b>" + id + "</b>" });
        Assert.Equal(HttpStatusCode.Redirect, replied.StatusCode);
        // The <b> tag comes back HTML-escaped when the reply is shown.
        Assert.Contains("Agreed &lt;b&gt;" + id, await user.GetStringAsync("/office/ancmt/read?id=" + announcementId));

        string adminRead = await Get(admin, "/office/mgmt/ancmt/read?id=" + announcementId);
        Assert.Contains("<p id=\"comments-total\">1</p>", adminRead);
        long commentId = Convert.ToInt64(Scalar($"SELECT comment_id FROM org_announcement_comment WHERE announcement_id = {announcementId}"));
        // Replies are deleted through a GET handler that takes the announcement id and the comment
        // id (tid).
        string afterDelete = await Get(admin, $"/office/mgmt/ancmt/read?handler=DeleteReply&id={announcementId}&tid={commentId}");
        Assert.Contains("<p id=\"comments-total\">0</p>", afterDelete);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_announcement_comment WHERE announcement_id = {announcementId}"));
    }

    /// <summary>
    /// "early" begins three days ago and "late" begins today. A user search starting today should
    /// find only "late".
    /// </summary>
    [Fact]
    public async Task Announcement_search_finds_by_subject_and_start_date()
    {
        string id = NewId();
        HttpClient admin = await SignedIn("admin", "10.42.6.1");
        await Publish(admin, "Find " + id + " early", "", "ALL_USER", -3);
        await Publish(admin, "Find " + id + " late", "", "ALL_USER", 0);

        string found = await AppFixture.Text(await Post(admin, "/office/ancmt/query", new() { ["strSubject"] = "Find " + id, ["strBeginTime"] = Today, ["strEndTime"] = "" }));
        Assert.Contains("Find " + id + " late", found);
        Assert.DoesNotContain("Find " + id + " early", found);
        // The total marker confirms that exactly one match was found, not just which subject
        // appears.
        Assert.Contains("<p id=\"total\">1</p>", found);

        // The management search without dates finds both.
        string managed = await AppFixture.Text(await Post(admin, "/office/mgmt/ancmt/query", new() { ["strSubject"] = "Find " + id, ["strBeginTime"] = "", ["strEndTime"] = "" }));
        Assert.Contains("<p id=\"total\">2</p>", managed);
        // This post leaves out the date keys entirely, and the no-match message must still appear.
        Assert.Contains("没有符合条件的记录!", await AppFixture.Text(await Post(admin, "/office/ancmt/query", new() { ["strSubject"] = "Missing " + id })));
    }

    /// <summary>
    /// An image upload answers with JSON holding uploaded and url.
    /// </summary>
    [Fact]
    public async Task Image_upload_for_the_editor_is_stored_in_object_storage()
    {
        HttpClient admin = await SignedIn("admin", "10.42.7.1");
        byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
        MultipartFormDataContent form = new MultipartFormDataContent();
        ByteArrayContent file = new ByteArrayContent(png);
        file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
        form.Add(file, "upload", "dot.png");
        string json = await (await admin.PostAsync("/office/mgmt/ancmt/upload_image", form)).Content.ReadAsStringAsync();
        Assert.Contains("\"uploaded\":1", json);
        string url = Regex.Match(json, "\"url\":\"([^\"]+)\"").Groups[1].Value;
        // A new HttpClient without the admin's session fetches the url. It must get back the same
        // bytes, so the url is reachable without signing in.
        Assert.Equal(png, await new HttpClient().GetByteArrayAsync(url));

        // A text body named run.sh is refused even though it declares image/png.
        MultipartFormDataContent script = new MultipartFormDataContent();
        ByteArrayContent text = new ByteArrayContent("echo"u8.ToArray());
        text.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
        script.Add(text, "upload", "run.sh");
        Assert.Contains("\"uploaded\":0", await (await admin.PostAsync("/office/mgmt/ancmt/upload_image", script)).Content.ReadAsStringAsync());
    }

    /// <summary>
    /// A news attachment can only be downloaded once the reader has opened the news that lists it.
    /// </summary>
    [Fact]
    public async Task News_attachment_opens_for_a_reader_once_the_news_shows_it()
    {
        string id = NewId();
        int dept = NewDepartment("F " + id);
        NewUser(id, dept);
        // Gives a fresh storage directory and the attachment id it belongs to; the file is written
        // into that directory.
        string path = Brasator.FlowCore.Office.OfficeStorage.GenerateUniquePath(out string attachmentId);
        File.WriteAllText(Path.Combine(path, "minutes.txt"), "news file " + id);
        // Registers the file, and this creates the org_attachment row whose file_guid is read
        // below.
        Brasator.FlowCore.Office.OfficeFilesDao.Insert(new Brasator.FlowCore.Office.OfficeFilesData { AttachmentId = attachmentId, AttachType = "news", Name = "minutes.txt", UserId = "admin", ContentType = "text/plain" });
        long newsId = NewNews("Filed " + id, dept.ToString(), "");
        // The attachment is linked to the news only after the news exists, because the news id is
        // needed.
        app.Sql($"UPDATE org_news SET attachment_id = '{attachmentId}' WHERE news_id = {newsId}");
        string guid = Convert.ToString(Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = '{attachmentId}'"));

        HttpClient client = await SignedIn(id, "10.42.9.1");
        // Before the news is read the download still answers 200, but without the file's text.
        Assert.DoesNotContain("news file", await Get(client, "/office/attach/download?guid=" + guid));
        Assert.Contains("minutes.txt", await Get(client, "/office/news/read?id=" + newsId));
        // After the read page listed the file, the same guid serves its content.
        Assert.Equal("news file " + id, await Get(client, "/office/attach/download?guid=" + guid));
    }

    /// <summary>
    /// Reading news records the view and the reader. A recipient can comment; a user the news was
    /// not sent to cannot.
    /// </summary>
    [Fact]
    public async Task News_read_counts_views_and_takes_a_comment()
    {
        string id = NewId();
        int dept = NewDepartment("N " + id);
        int user = NewUser(id, dept);
        long newsId = NewNews("News " + id, dept.ToString(), "");

        HttpClient client = await SignedIn(id, "10.42.8.1");
        string read = await Get(client, "/office/news/read?id=" + newsId);
        Assert.Contains("<p>Text of News " + id + "</p>", read);
        // The sender's department and name come from user '1', which NewNews uses as sender.
        Assert.Contains("<span id=\"dept\">ExpressOA</span> <span id=\"sender\">Administrator</span>", read);
        // After one read: view_count 1 and readers holding the user's org_user.id.
        Assert.Equal("1|" + user, Scalar($"SELECT view_count || '|' || readers FROM org_news WHERE news_id = {newsId}"));

        HttpResponseMessage commented = await Post(client, "/office/news/read?id=" + newsId, new() { ["strContent"] = "Nice & short" });
        Assert.Equal(HttpStatusCode.Redirect, commented.StatusCode);
        // The comment is stored with & encoded as &amp;.
        Assert.Equal("Nice &amp; short", Scalar($"SELECT comment_content FROM org_news_comment WHERE news_id = {newsId} AND user_id = '{user}'"));
        string again = await Get(client, "/office/news/read?id=" + newsId);
        Assert.Contains("<p id=\"comments-total\">1</p>", again);
        Assert.Contains("Nice & short", again);
        // three page loads (the comment form was loaded once more for its token), one reader
        Assert.Equal("3|" + user, Scalar($"SELECT view_count || '|' || readers FROM org_news WHERE news_id = {newsId}"));

        // The outsider's department is not the news department, so this news is not theirs.
        string other = NewId();
        NewUser(other, NewDepartment("M " + other));
        HttpClient outsider = await SignedIn(other, "10.42.8.2");
        // The read of newsId would be refused, so Post cannot fetch a token there. The token comes
        // from open news (to_id "0") that the outsider may read.
        string open = await Get(outsider, "/office/news/read?id=" + NewNews("Open " + other, "0", ""));
        string token = Regex.Match(open, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        await outsider.PostAsync("/office/news/read?id=" + newsId, new FormUrlEncodedContent(new Dictionary<string, string> { ["strContent"] = "Not sent to me", ["__RequestVerificationToken"] = token }));
        // The comment from the outsider was not stored; only the recipient's comment remains.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_news_comment WHERE news_id = {newsId} AND user_id <> '{user}'"));
    }

    /// <summary>
    /// Subjects are matched by part of the text: searching for just the NewId finds both subjects.
    /// </summary>
    [Fact]
    public async Task News_list_and_search_by_subject_and_send_date()
    {
        string id = NewId();
        // Dated January 2020, so only a January 2020 date range separates it from the one sent
        // now.
        NewNews("Old " + id, "0", "", "2020-01-15 10:00");
        NewNews("New " + id, "0", "");
        HttpClient admin = await SignedIn("admin", "10.42.9.1");

        Assert.Contains("New " + id, await Get(admin, "/office/news/Index"));
        string found = await AppFixture.Text(await Post(admin, "/office/news/query", new() { ["strSubject"] = id, ["strBeginTime"] = "2020-01-01", ["strEndTime"] = "2020-01-31" }));
        Assert.Contains("Old " + id, found);
        Assert.DoesNotContain("New " + id, found);
        Assert.Contains("<p id=\"total\">1</p>", found);
        string all = await AppFixture.Text(await Post(admin, "/office/news/query", new() { ["strSubject"] = id }));
        Assert.Contains("<p id=\"total\">2</p>", all);
    }

    /// <summary>
    /// Deleting news also drops its comments, writes a log row and shows a success message on the
    /// news index.
    /// </summary>
    [Fact]
    public async Task News_delete_removes_the_news_with_its_comments_and_logs_it()
    {
        string id = NewId();
        long newsId = NewNews("Gone " + id, "0", "");
        NewNews("Stays " + id, "0", "");
        // The comment is inserted directly to check that the delete also removes comments.
        app.Sql($"INSERT INTO org_news_comment (news_id, user_id, comment_content) VALUES ({newsId}, '1', 'c')");
        HttpClient admin = await SignedIn("admin", "10.42.10.1");
        await Get(admin, "/office/news/Index");

        // A GET of delete only shows the page and deletes nothing.
        await Get(admin, $"/office/mgmt/news/delete?id={newsId}&pager=1");
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_news WHERE news_id = {newsId}"));
        HttpResponseMessage response = await Post(admin, $"/office/mgmt/news/delete?id={newsId}&pager=1", new());
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // After deleting, the app redirects to the news index.
        Assert.Equal("/office/news/Index", response.Headers.Location.OriginalString);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_news WHERE news_id = {newsId}"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_news_comment WHERE news_id = {newsId}"));
        // The log row is written under the admin's login id with the type and remark text given
        // here.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_log WHERE user_id = 'admin' AND log_type = '公告' AND remark = '删除: 删除标题为Gone {id}的公告!'"));
        // The success message appears on the next load of the index.
        Assert.Contains("公告删除成功!", await Get(admin, "/office/news/Index"));
    }

    /// <summary>
    /// News addressed to department 1 is refused to a user of a new department.
    /// </summary>
    [Fact]
    public async Task News_is_refused_to_a_user_it_was_not_sent_to()
    {
        string id = NewId();
        int dept = NewDepartment("X " + id);
        NewUser(id, dept);
        long newsId = NewNews("Private " + id, "1", "");

        HttpClient client = await SignedIn(id, "10.42.11.1");
        HttpResponseMessage response = await client.GetAsync("/office/news/read?id=" + newsId);
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // The refusal message on the index starts with the user's display name.
        Assert.Contains("Name " + id + "没有浏览此公告的权限!", await Get(client, "/office/news/Index"));
        // view_count stays 0 because the refused read counted nothing.
        Assert.Equal(0, Convert.ToInt32(Scalar($"SELECT view_count FROM org_news WHERE news_id = {newsId}")));
    }

    /// <summary>
    /// The user belongs to dept and holds roleId. Each case sets the announcement's recipients and
    /// checks both the list and the read page.
    /// </summary>
    [Theory]
    [InlineData("dept", true)]
    [InlineData("user", true)]
    [InlineData("role", true)]
    [InlineData("ALLDEPT_PRIV", true)]
    [InlineData("other dept", false)]
    [InlineData("other user", false)]
    public async Task Announcement_reaches_departments_users_and_roles_it_names(string recipient, bool seen)
    {
        string id = NewId();
        int dept = NewDepartment("T " + id), otherDept = NewDepartment("U " + id);
        int roleId = Convert.ToInt32(Scalar($"INSERT INTO org_role (role_name) VALUES ('Role {id}') RETURNING role_id"));
        int user = NewUser(id, dept, roleId);
        int otherUser = NewUser(id + "o", otherDept);
        (string toId, string toUser) = recipient switch
        {
            "dept" => (dept.ToString(), ""),
            "user" => ("", otherUser + "," + user),
            "ALLDEPT_PRIV" => ("ALLDEPT_PRIV", ""),
            "other dept" => (otherDept.ToString(), ""),
            "other user" => ("", otherUser.ToString()),
            _ => ("", otherUser.ToString())
        };
        long announcementId = await Publish(await SignedIn("admin", "10.42.12.1"), "To " + id, toId, toUser);
        // The role case is published with the default recipients, only otherUser. Setting
        // priv_other_id afterwards makes the role the only thing that can grant access.
        if (recipient == "role")
        {
            app.Sql($"UPDATE org_announcement_to SET priv_other_id = '{roleId}' WHERE announcement_id = {announcementId}");
        }

        HttpClient client = await SignedIn(id, "10.42.12.2");
        Assert.Equal(seen, (await Get(client, "/office/ancmt/index")).Contains("To " + id));
        // Recipients may open the read page (200); others are redirected.
        Assert.Equal(seen ? HttpStatusCode.OK : HttpStatusCode.Redirect, (await client.GetAsync("/office/ancmt/read?id=" + announcementId)).StatusCode);
    }

    /// <summary>
    /// The status shown depends on the dates relative to today. -10..-1 has ended, 2..5 has not
    /// begun, and 0..0 (begins and ends today) counts as running, so both end dates are inclusive.
    /// </summary>
    [Theory]
    [InlineData(-10, -1, "已过期")]
    [InlineData(2, 5, "未开始")]
    [InlineData(0, 0, "发布中")]
    public async Task Announcement_is_shown_only_within_its_dates(int fromDays, int toDays, string status)
    {
        string id = NewId();
        HttpClient admin = await SignedIn("admin", "10.42.13.1");
        long announcementId = await Publish(admin, "Dated " + id, "ALLDEPT_PRIV", "", fromDays, toDays);
        string list = await Get(admin, "/office/mgmt/ancmt/index");
        // The list is cut from this announcement's read link to its closing </tr>, so the status
        // cell checked belongs to this row.
        string row = list[list.IndexOf($"read?id={announcementId}\"")..];
        Assert.Contains($"<td>{status}</td>", row[..row.IndexOf("</tr>")]);

        bool current = status == "发布中";
        // The user list shows only running announcements, even to the admin and even though
        // ALLDEPT_PRIV reaches everyone.
        Assert.Equal(current, (await Get(admin, "/office/ancmt/index")).Contains("Dated " + id));
        string mobile = await Get(admin, "/mobile/web/office/ancmt/read?id=" + announcementId);
        // The mobile read page answers 200 in all cases but shows the refusal message unless the
        // announcement is running.
        Assert.Equal(current, !mobile.Contains("没有浏览此公告的权限!"));
    }

    /// <summary>
    /// Covers an empty subject, no readers, an end date before today's start, and an end date that
    /// cannot be parsed. Each is refused with the same message and stores nothing.
    /// </summary>
    [Theory]
    [InlineData("", "1", "2")]
    [InlineData("Subject", "", "2")]
    [InlineData("Subject", "1", "-1")]
    [InlineData("Subject", "1", "bad")]
    public async Task New_announcement_needs_subject_readers_and_valid_dates(string subject, string toId, string endDays)
    {
        string id = NewId();
        HttpClient admin = await SignedIn("admin", "10.42.14.1");
        // Numbers become dates relative to today; "bad" is posted as it is.
        string end = int.TryParse(endDays, out int days) ? DateTime.Today.AddDays(days).ToString("yyyy-MM-dd") : endDays;
        HttpResponseMessage response = await Post(admin, "/office/mgmt/ancmt/new", new()
        {
            ["ToId"] = toId, ["ToUser"] = "", ["strSubject"] = subject == "" ? "" : subject + " " + id,
            ["strBeginDate"] = Today, ["strEndDate"] = end, ["strAnnouncementContent"] = id
        });
        // A rejected form answers 200 rather than redirecting.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("请填写标题、阅读范围与有效的起止日期!", await AppFixture.Text(response));
        // The content is the unique NewId, so a count of 0 proves nothing was stored.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_announcement WHERE announcement_content = '{id}'"));
    }

    /// <summary>
    /// A plain user is refused at every management action and nothing changes. A role holding a
    /// function with code office_ancmt gets full management.
    /// </summary>
    [Fact]
    public async Task Only_announcement_managers_may_publish_edit_delete_or_remove_replies()
    {
        string id = NewId();
        int dept = NewDepartment("P " + id);
        NewUser(id, dept);
        // Adds the function that the manager role below lists in func_ids.
        int funcId = Convert.ToInt32(Scalar("INSERT INTO org_function (menu_id, func_name, func_code) VALUES (1, 'Announcements', 'office_ancmt') RETURNING func_id"));
        int managerRole = Convert.ToInt32(Scalar($"INSERT INTO org_role (role_name, func_ids) VALUES ('Manager {id}', '{funcId}') RETURNING role_id"));
        NewUser(id + "m", dept, managerRole);
        HttpClient admin = await SignedIn("admin", "10.42.15.1");
        long announcementId = await Publish(admin, "Guarded " + id, dept.ToString(), "");
        // The reply is inserted directly so the refused DeleteReply has something to remove.
        app.Sql($"INSERT INTO org_announcement_comment (announcement_id, user_id, comment_content) VALUES ({announcementId}, 1, 'kept')");
        long commentId = Convert.ToInt64(Scalar($"SELECT comment_id FROM org_announcement_comment WHERE announcement_id = {announcementId}"));

        HttpClient user = await SignedIn(id, "10.42.15.2");
        string list = await Get(user, "/office/mgmt/ancmt/index");
        Assert.Contains("没有管理公告的权限!", list);
        Assert.DoesNotContain("Guarded " + id, list);
        // The edit page answers 200 but shows the modify-permission message.
        Assert.Contains("MSG_MOD_PERMISSION", await Get(user, $"/office/mgmt/ancmt/edit?id={announcementId}&pager=1"));
        HttpResponseMessage edited = await Post(user, $"/office/mgmt/ancmt/edit?id={announcementId}&pager=1", new()
        {
            ["intAnnouncementID"] = announcementId.ToString(), ["ToId"] = dept.ToString(), ["strSubject"] = "Changed " + id,
            ["strBeginDate"] = Today, ["strEndDate"] = Today, ["ATTACHMENT"] = "", ["ATTACHMENT_FILENAME"] = "", ["strTempGuid"] = "temp/"
        });
        Assert.Contains("MSG_MOD_PERMISSION", await AppFixture.Text(edited));
        // The refused edit left the subject unchanged.
        Assert.Equal("Guarded " + id, Scalar($"SELECT subject FROM org_announcement WHERE announcement_id = {announcementId}"));
        Assert.Contains("MSG_DEL_PERMISSION", await AppFixture.Text(await Post(user, $"/office/mgmt/ancmt/delete?id={announcementId}&pager=1", new())));
        // Removing a file through the DeleteFile handler is refused with a redirect.
        Assert.Equal(HttpStatusCode.Redirect, (await user.GetAsync($"/office/mgmt/ancmt/edit?handler=DeleteFile&id={announcementId}&file=upload/temp/x.txt")).StatusCode);
        Assert.Contains("没有删除回复的权限!", await Get(user, $"/office/mgmt/ancmt/read?handler=DeleteReply&id={announcementId}&tid={commentId}"));
        HttpResponseMessage published = await Post(user, "/office/mgmt/ancmt/new", new()
        {
            ["ToId"] = dept.ToString(), ["strSubject"] = "Sneaky " + id, ["strBeginDate"] = Today, ["strEndDate"] = Today
        });
        Assert.Contains("没有发布公告的权限!", await AppFixture.Text(published));
        // Only "Guarded" exists: neither "Changed" nor "Sneaky" was stored.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_announcement WHERE subject LIKE '% {id}'"));
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_announcement_comment WHERE announcement_id = {announcementId}"));

        // a role holding the announcement function manages announcements too
        HttpClient manager = await SignedIn(id + "m", "10.42.15.3");
        // The manager's edit page shows the current subject, meaning access was granted.
        Assert.Contains("value=\"Guarded " + id + "\"", await Get(manager, $"/office/mgmt/ancmt/edit?id={announcementId}&pager=1"));
        Assert.Contains("MSG_DEL_SUCCESS", await AppFixture.Text(await Post(manager, $"/office/mgmt/ancmt/delete?id={announcementId}&pager=1", new())));
        // The manager's delete removed the announcement.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_announcement WHERE subject LIKE '% {id}'"));
    }

    /// <summary>
    /// An id that does not exist gets a message instead of an error, and the message differs by
    /// page.
    /// </summary>
    [Theory]
    [InlineData("edit", "MSG_NO_DATA")]
    [InlineData("delete", "MSG_NO_DATA")]
    [InlineData("read", "没有此公告!")]
    [InlineData("reader", "没有此公告!")]
    public async Task Admin_pages_report_a_missing_announcement(string page, string message)
    {
        HttpClient admin = await SignedIn("admin", "10.42.16.1");
        string url = $"/office/mgmt/ancmt/{page}?id=999999999&pager=1";
        // Delete is checked by POST, because only the POST performs the delete; the other pages
        // are checked by GET.
        Assert.Contains(message, page == "delete" ? await AppFixture.Text(await Post(admin, url, new())) : await Get(admin, url));
    }
}
