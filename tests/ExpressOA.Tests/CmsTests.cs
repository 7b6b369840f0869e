/*
 * Integration tests for the content pages, driving the running app over HTTP and checking the
 * results both in the returned HTML and in PostgreSQL. Each test signs in an administrator and,
 * where needed, a freshly created reader, then posts forms that carry the page's anti-forgery
 * token. The test then reads back rows with direct SQL through Scalar. Send fetches the token with
 * a GET on the same page before posting, so every form post costs two requests. Tests share one
 * fixture and one database, so they use unique titles from NewTitle and undo shared settings in
 * finally blocks.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Belsalia.FlowCore;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Content (CMS) pages: posts, notices, learning, gallery, events and regulations, reader and management sides.
/// </summary>
[Collection("app")]
public class CmsTests
{
    /// <summary>
    /// Base64 payload used as the uploaded file body in every upload here. Download tests compare
    /// received bytes against its decoded form, and data-URL checks match on its own leading
    /// characters.
    /// </summary>
    private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";
    /// <summary>
    /// Shared fixture for the "app" collection. It supplies clients, the connection string and raw
    /// SQL execution, so database state persists across tests.
    /// </summary>
    private readonly AppFixture app;

    public CmsTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Signs the built-in administrator in on a new client and asserts the Redirect that a
    /// successful sign-in returns. A failed sign-in stops the test here instead of surfacing later
    /// as a permission error.
    /// </summary>
    private async Task<HttpClient> Admin(string ip)
    {
        HttpClient client = app.NewClient(ip);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, AppFixture.AdminUser, AppFixture.AdminPassword)).StatusCode);
        return client;
    }

    /// <summary>
    /// A user who is no administrator (no role), in a department of its own; returns the client and the user's id.
    /// </summary>
    private async Task<(HttpClient, long, int)> Reader(string ip, int deptId = 0)
    {
        // A ten-hex-character suffix from a new Guid keeps logins unique across runs. Department
        // and display names reuse it, so rows are traceable.
        string login = "c" + Guid.NewGuid().ToString("N")[..10];
        // Zero means "make a new department" under parent 1. That isolates the reader from
        // department-targeted posts made for other readers.
        if (deptId == 0)
            deptId = Convert.ToInt32(Scalar($"INSERT INTO org_department (dept_no, parent_dept, dept_name) VALUES ('C', 1, 'Dept {login}') RETURNING dept_id"));
        // role_id 0 gives the user no administrator role. The stored password is the Sm3Hash of
        // the same plain text that SignIn sends next, and RETURNING id yields the numeric key used
        // to target posts by user.
        long id = Convert.ToInt64(Scalar($"INSERT INTO org_user (user_id, user_name, password, role_id, dept_id) VALUES ('{login}', 'Name {login}', " +
            $"'{WebCryptoHash.Sm3Hash("Reader#Pass1")}', 0, {deptId}) RETURNING id"));
        // The reader gets its own client, so cookies never mix with the administrator's session.
        HttpClient client = app.NewClient(ip);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, login, "Reader#Pass1")).StatusCode);
        return (client, id, deptId);
    }

    /// <summary>
    /// Opens a fresh connection per call and returns the first column of the first row. Callers
    /// rely on the boxed type: count(*) comes back as long, so it is cast with (long). Integer
    /// columns compare against int literals, so Assert.Equal(1, …) passes only when the column is
    /// returned as Int32.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// "T" plus twelve hex characters, unique enough that title lookups and Contains checks match
    /// only this test's rows.
    /// </summary>
    private static string NewTitle() => "T" + Guid.NewGuid().ToString("N")[..12];

    /// <summary>
    /// Fails the test on any non-200 status, so callers receive only page text from successful
    /// loads.
    /// </summary>
    private static async Task<string> Get(HttpClient client, string url)
    {
        HttpResponseMessage response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    /// <summary>
    /// Loads the page behind the URL to scrape its anti-forgery token from the hidden input.
    /// </summary>
    private static async Task<string> Token(HttpClient client, string url)
    {
        // Any handler query parameter is stripped first, so fetching the token never runs a GET
        // handler. For example, "edit?id=5&handler=DeleteFile" is fetched as "edit?id=5". Without
        // this, the token fetch would itself delete, and tests that prove a GET alone changes
        // nothing would be confounded.
        string page = await client.GetStringAsync(Regex.Replace(url, "[?&]handler=[^&]*", ""));
        // Group 1 is the token value. If the page has no such input, the match fails and an empty
        // string is posted, which the app will reject.
        return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }

    /// <summary>
    /// Posts a form (with files under fileField when given) with the page's anti-forgery token, as a browser would.
    /// </summary>
    private static async Task<HttpResponseMessage> Send(HttpClient client, string url, Dictionary<string, string> form, string fileField = null, string fileName = "pic.png")
    {
        // Multipart is used even for forms without files, so one code path covers both plain and
        // upload posts.
        MultipartFormDataContent content = new MultipartFormDataContent();
        foreach (var pair in form)
            content.Add(new StringContent(pair.Value), pair.Key);
        // The token comes from a separate GET made just before the POST, on the same client and
        // therefore with the same cookies.
        content.Add(new StringContent(await Token(client, url)), "__RequestVerificationToken");
        if (fileField != null)
        {
            // The file part always carries the Png bytes with an image/png type. Only the field
            // name and file name vary, and fileName defaults to pic.png, which later assertions
            // search for.
            ByteArrayContent file = new ByteArrayContent(Convert.FromBase64String(Png));
            file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            content.Add(file, fileField, fileName);
        }
        return await client.PostAsync(url, content);
    }

    /// <summary>
    /// Send plus an assertion of 200 OK. It is for posts whose result page is rendered directly,
    /// not redirected.
    /// </summary>
    private static async Task<string> Post(HttpClient client, string url, Dictionary<string, string> form, string fileField = null)
    {
        HttpResponseMessage response = await Send(client, url, form, fileField);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    /// <summary>
    /// The base fields shared by the post editors. ToId and ToUser are empty, which the tests treat
    /// as "no audience restriction". Callers overwrite or add keys such as strPostContentRichtext,
    /// postid or file-submit for particular pages.
    /// </summary>
    private static Dictionary<string, string> PostForm(string title, bool published = true) => new()
    {
        ["strPostTitle"] = title, ["strPostContent"] = "<p>Body of " + title + "</p>", ["ToId"] = "", ["ToUser"] = "",
        ["isPublished"] = published ? "true" : "false", ["isAllowComment"] = "true"
    };

    /// <summary>
    /// Looks a post up by its unique title. Convert.ToInt64 accepts whatever integer type the
    /// column returns.
    /// </summary>
    private long PostId(string title) => Convert.ToInt64(Scalar($"SELECT post_id FROM org_cms_post WHERE post_title = '{title}'"));

    /// <summary>
    /// attachment_id is compared as text, so the post id is quoted. Only 'cms' attachments count;
    /// editor images stored as 'office_cms' are excluded.
    /// </summary>
    private long Files(long postId) => (long)Scalar($"SELECT count(*) FROM org_attachment WHERE attach_type = 'cms' AND attachment_id = '{postId}'");

    /// <summary>
    /// Counts all comments on a post, replies included. Tests compare it before and after a delete
    /// request to see whether the delete took effect.
    /// </summary>
    private long Comments(long postId) => (long)Scalar($"SELECT count(*) FROM org_cms_comment WHERE post_id = {postId}");

    [Fact]
    public async Task Post_with_a_picture_is_listed_searched_read_and_commented_by_a_reader_and_the_reply_deleted_by_the_admin()
    {
        // The first post section is addressed on the management side by its category gid, while
        // reader pages use the numeric type_id 1.
        HttpClient admin = await Admin("10.51.1.1");
        string typeGid = (string)Scalar("SELECT gid FROM org_cms_type WHERE type_id = 1");
        string title = NewTitle();
        // "files" is the upload field of this editor, so the post starts with exactly one
        // attachment.
        string created = await Post(admin, $"/office/mgmt/cms/post/new?type_id={typeGid}", PostForm(title), "files");
        Assert.Contains("article-successfully", created);
        long id = PostId(title);
        Assert.Equal(1L, Files(id));
        // The author name is stored on the post, and the type_id filter also proves the gid
        // resolved to category 1.
        Assert.Equal("Administrator", Scalar($"SELECT user_name FROM org_cms_post WHERE post_id = {id} AND type_id = 1"));

        (HttpClient reader, _, _) = await Reader("10.51.1.2");
        Assert.Contains(title, await Get(reader, "/office/cms/post/index?type_id=1"));
        string found = await Post(reader, "/office/cms/post/query?type_id=1", new() { ["strPostTitle"] = title, ["strBeginTime"] = "", ["strEndTime"] = "" });
        Assert.Contains(title, found);
        // The search result reports its count in a TotalItems paragraph. One match shows the
        // unique title matched only this post.
        Assert.Contains("<p id=\"TotalItems\">1</p>", found);

        string read = await Get(reader, $"/office/cms/post/read?type_id=1&id={id}");
        Assert.Contains("Body of " + title, read);
        Assert.Contains("pic.png", read);
        // One reader view has just happened, so view_count is 1. This is the first of the test's
        // view-counting reads; the reader's later POST to the same page is not counted.
        Assert.Equal(1, Scalar($"SELECT view_count FROM org_cms_post WHERE post_id = {id}"));
        // "okClear" marks an accepted comment on reader pages.
        Assert.Contains("okClear", await Post(reader, $"/office/cms/post/read?type_id=1&id={id}", new() { ["strContent"] = "Nice, thanks" }));
        Assert.Equal(1L, Comments(id));

        string managed = await Get(admin, $"/office/mgmt/cms/post/read?type_id={typeGid}&id={id}");
        Assert.Contains("Nice, thanks", managed);
        Assert.Contains("pic.png", managed);
        await Post(admin, $"/office/mgmt/cms/post/read?type_id={typeGid}&id={id}", new() { ["strContent"] = "Reply from admin" });
        Assert.Equal(2L, Comments(id));
        string commentGid = (string)Scalar($"SELECT comment_gid FROM org_cms_comment WHERE post_id = {id} AND comment_content = 'Reply from admin'");
        // The same delete-reply link is tried three ways. The admin GET and the reader POST must
        // both leave the count at 2, and only the admin POST removes the reply.
        string deleteReply = $"/office/mgmt/cms/post/read?type_id={typeGid}&id={id}&op=delete_reply&tid={commentGid}&pid={id}";
        await Get(admin, deleteReply);
        await Post(reader, deleteReply, new());
        Assert.Equal(2L, Comments(id));
        await Post(admin, deleteReply, new());
        Assert.Equal(1L, Comments(id));

        // An unpublished post is the creator's alone, whatever user cookie the browser sends.
        string draft = NewTitle();
        await Post(admin, $"/office/mgmt/cms/post/new?type_id={typeGid}", PostForm(draft, published: false));
        // A raw request lets the test add its own Cookie header on the reader's client. The header
        // claims user 1, and the assertion proves the unpublished body is still not rendered.
        HttpRequestMessage forged = new HttpRequestMessage(HttpMethod.Get, $"/office/mgmt/cms/post/read?type_id={typeGid}&id={PostId(draft)}");
        forged.Headers.Add("Cookie", "CurrentUserGid=1");
        Assert.DoesNotContain("Body of " + draft, await AppFixture.Text(await reader.SendAsync(forged)));
    }

    [Fact]
    public async Task Post_management_lists_edits_replaces_files_and_deletes_a_post()
    {
        HttpClient admin = await Admin("10.51.2.1");
        string typeGid = (string)Scalar("SELECT gid FROM org_cms_type WHERE type_id = 1");
        string title = NewTitle();
        await Post(admin, $"/office/mgmt/cms/post/new?type_id={typeGid}", PostForm(title), "files");
        long id = PostId(title);

        Assert.Contains(title, await Get(admin, "/office/mgmt/cms/post/index?type_id=1"));
        Assert.Contains(title, await Post(admin, $"/office/mgmt/cms/post/query?type_id={typeGid}", new() { ["strPostTitle"] = title, ["strBeginTime"] = "", ["strEndTime"] = "" }));
        // The notices section list also shows section 1 posts, so a post created here appears
        // there too.
        Assert.Contains(title, await Get(admin, "/office/mgmt/cms/party/index"));

        Dictionary<string, string> form = PostForm(title + "b");
        // Editors read the body from strPostContentRichtext when it is present, and the assertion
        // at the next step expects that value rather than strPostContent.
        form["strPostContentRichtext"] = "<p>Edited</p>";
        Assert.Contains("儲存成功", await Post(admin, $"/office/mgmt/cms/post/edit?type_id=1&id={id}", form, "files"));
        Assert.Equal("<p>Edited</p>", Scalar($"SELECT post_content FROM org_cms_post WHERE post_id = {id} AND post_title = '{title}b'"));
        // Saving the edit with a file adds a second attachment instead of replacing the first, so
        // the count rises to 2.
        Assert.Equal(2L, Files(id));
        // min(file_guid) picks one attachment deterministically. The same guid is then made the
        // home picture and deleted.
        string fileGuid = (string)Scalar($"SELECT min(file_guid) FROM org_attachment WHERE attachment_id = '{id}' AND attach_type = 'cms'");
        await admin.GetAsync($"/office/mgmt/cms/post/edit?handler=HomePicture&type_id=1&id={id}&file_guid={fileGuid}");
        Assert.Equal(fileGuid, Scalar($"SELECT home_picture FROM org_cms_post WHERE post_id = {id}"));
        // On this editor the DeleteFile GET handler removes the file directly, so the count drops
        // back to 1.
        await admin.GetAsync($"/office/mgmt/cms/post/edit?handler=DeleteFile&type_id=1&id={id}&file_guid={fileGuid}");
        Assert.Equal(1L, Files(id));

        form = PostForm(title + "c");
        // Two user ids separated by a comma; the save must accept a multi-user audience.
        form["ToUser"] = "3,4";
        Assert.Contains("operation-successful", await Post(admin, $"/office/mgmt/cms/party/edit?id={id}", form));
        // The notice editor writes into cms_post with id/title columns, a different table from
        // org_cms_post that the other checks read.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM cms_post WHERE id = {id} AND title = '{title}c'"));
        Assert.Contains(title + "c", await Get(admin, $"/office/mgmt/cms/party/edit?id={id}"));
        string partyFile = Guid.NewGuid().ToString();
        app.Sql($"INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name) VALUES ('{id}', '{partyFile}', 'cms', 'party.txt')");
        // The row alone is not enough for this delete path, so a one-byte object is also stored
        // under the storage key built from post id and file guid.
        new Brasator.FlowCore.S3Compatible().UploadRequest($"upload/cms/party/{id}/files/{partyFile}", "text/plain", new MemoryStream(new byte[] { 1 }));
        string deleteFile = $"/office/mgmt/cms/party/edit?id={id}&type_id={typeGid}&file_guid={partyFile}&file_type=public-attach&handler=DeleteFile";
        // A plain GET with the delete handler leaves both attachments in place. Only the
        // token-bearing POST through Send removes the file.
        await admin.GetAsync(deleteFile);
        Assert.Equal(2L, Files(id));
        await Send(admin, deleteFile, new());
        Assert.Equal(1L, Files(id));

        // Deleting a post redirects and removes its attachment rows along with it.
        HttpResponseMessage deleted = await admin.GetAsync($"/office/mgmt/cms/post/delete?type_id=1&id={id}");
        Assert.Equal(HttpStatusCode.Redirect, deleted.StatusCode);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id}"));
        Assert.Equal(0L, Files(id));
    }

    [Fact]
    public async Task Editor_images_are_stored()
    {
        HttpClient admin = await Admin("10.51.3.1");
        string typeGid = (string)Scalar("SELECT gid FROM org_cms_type WHERE type_id = 1");
        MultipartFormDataContent content = new MultipartFormDataContent();
        ByteArrayContent file = new ByteArrayContent(Convert.FromBase64String(Png));
        file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
        content.Add(file, "upload", "editor.png");
        // The main editor's image upload returns JSON and stores the file under the category gid
        // with a "clipped_" name prefix.
        string json = await AppFixture.Text(await admin.PostAsync($"/office/mgmt/cms/post/upload_image?type_id={typeGid}", content));
        Assert.Contains("\"uploaded\":true", json);
        Assert.Contains("/upload/cms/subtype/" + typeGid + "/files/clipped_", json);

        // These three sections do not store the image. Their response embeds it as a data URL,
        // which starts with the Png constant's first characters.
        foreach (string url in new[] { "/office/mgmt/cms/regulation/upload_image", "/office/mgmt/cms/gallery/upload_image", "/office/mgmt/cms/learning/upload_image" })
        {
            content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(Convert.FromBase64String(Png)), "upload", "editor.png");
            Assert.Contains("data:image/png;base64,iVBOR", await AppFixture.Text(await admin.PostAsync(url, content)));
        }

        content = new MultipartFormDataContent();
        content.Add(new ByteArrayContent(Convert.FromBase64String(Png)), "upload", "party image.png");
        string script = await AppFixture.Text(await admin.PostAsync("/office/mgmt/cms/party/upload-image", content));
        // The notice editor saves under fckimages with a 32-hex-digit prefix. The space in "party
        // image.png" becomes a hyphen, giving "…-party-image.png".
        Assert.Matches(@"/fckimages/[0-9a-f]{32}-party-image\.png", script);
    }

    [Fact]
    public async Task Notice_is_created_with_an_attachment_notified_found_read_and_replied()
    {
        HttpClient admin = await Admin("10.51.4.1");
        (HttpClient reader, long readerId, int deptId) = await Reader("10.51.4.2");
        // The comma checks that titles containing commas survive storage and the later
        // comma-delimited read output intact.
        string title = NewTitle() + ", with a comma";
        Dictionary<string, string> form = PostForm(title);
        // Targets the reader's private department, so only that reader, plus the administrator,
        // should see the notice.
        form["ToId"] = deptId.ToString();
        Assert.Contains("<input type=\"file\" name=\"filAttach\" />", await Get(admin, "/office/mgmt/cms/party/new"));
        Assert.Contains("message_save_success", await Post(admin, "/office/mgmt/cms/party/new", form, "filAttach"));
        long id = PostId(title);
        // Notices are stored with post_type 4. The to_id and is_allow_comment filters prove the
        // department and the comment flag were saved.
        Assert.Equal(4, Scalar($"SELECT post_type FROM org_cms_post WHERE post_id = {id} AND is_allow_comment = 1 AND to_id = '{deptId}'"));
        Assert.Equal(1L, Files(id));
        // Notifications are keyed by login (user_id), so the join maps them back to the reader's
        // numeric id. Exactly one notification for this notice is expected.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_notification n JOIN org_user u ON u.user_id = n.to_user_id WHERE u.id = {readerId} AND n.related_id = {id}"));

        Assert.Contains(title, await Post(admin, "/office/mgmt/cms/party/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = "", ["strEndTime"] = "" }));
        string read = await Get(admin, $"/office/mgmt/cms/party/read?id={id}");
        // The read page embeds the title followed by a fixed sequence of Y/N flags. The test pins
        // that exact string for a published, commentable notice.
        Assert.Contains(title + "||N||Y||N||Y||Y||Y", read);
        Assert.Equal(1, Scalar($"SELECT view_count FROM org_cms_post WHERE post_id = {id}"));
        Assert.Contains("A reply, with commas", await Post(admin, $"/office/mgmt/cms/party/read?id={id}", new() { ["strContent"] = "A reply, with commas" }));
        long commentId = (long)Scalar($"SELECT comment_id FROM org_cms_comment WHERE post_id = {id}");
        // On this page DeleteReply takes the comment id itself in the id parameter, unlike the
        // learning and regulation pages that pass the post id plus comment_id.
        await Get(admin, $"/office/mgmt/cms/party/read?handler=DeleteReply&id={commentId}");
        Assert.Equal(0L, Comments(id));

        Assert.Contains(title, await Get(reader, "/office/cms/party/index"));
        Assert.Contains(title, await Post(reader, "/office/cms/party/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = "", ["strEndTime"] = "" }));
        await Post(reader, $"/office/cms/party/read?id={id}", new() { ["strContent"] = "Seen" });
        Assert.Equal(1L, Comments(id));

        // A reader's delete must leave the post in place; the administrator's identical request
        // removes it.
        await Send(reader, $"/office/mgmt/cms/party/delete?id={id}", new());
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id}"));
        await Send(admin, $"/office/mgmt/cms/party/delete?id={id}", new());
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id}"));
    }

    [Fact]
    public async Task Post_file_is_downloaded_by_a_reader_of_the_post_only()
    {
        HttpClient admin = await Admin("10.51.4.3");
        (HttpClient reader, _, int deptId) = await Reader("10.51.4.4");
        (HttpClient other, _, _) = await Reader("10.51.4.5");
        string title = NewTitle();
        Dictionary<string, string> form = PostForm(title);
        form["ToId"] = deptId.ToString();
        await Post(admin, "/office/mgmt/cms/party/new", form, "filAttach");
        // The attachment link is scraped from the reader's page, so the test uses whatever numeric
        // path the page renders for pic.png.
        string link = Regex.Match(await Get(reader, $"/office/cms/party/read?id={PostId(title)}"), "<a href=\"(/attachment/\\d+/pic.png)\"").Groups[1].Value;

        HttpResponseMessage file = await reader.GetAsync(link);
        Assert.Equal(HttpStatusCode.OK, file.StatusCode);
        Assert.Equal(Convert.FromBase64String(Png), await file.Content.ReadAsByteArrayAsync());
        // The reader outside the audience is redirected instead of receiving the bytes.
        Assert.Equal(HttpStatusCode.Redirect, (await other.GetAsync(link)).StatusCode);
    }

    [Fact]
    public async Task Learning_post_is_created_listed_edited_read_replied_and_deleted()
    {
        HttpClient admin = await Admin("10.51.5.1");
        string title = NewTitle();
        Assert.Contains("新增成功", await Post(admin, "/office/mgmt/cms/learning/new", PostForm(title)));
        long id = PostId(title);
        // Learning posts are stored with post_type 0.
        Assert.Equal(0, Scalar($"SELECT post_type FROM org_cms_post WHERE post_id = {id}"));

        Assert.Contains(title, await Get(admin, "/office/mgmt/cms/learning/index"));
        // The new post sorts onto page 1, so page 2 must not list it.
        Assert.DoesNotContain(title, await Get(admin, "/office/mgmt/cms/learning/index?pager=2"));
        Assert.Contains(title, await Post(admin, "/office/mgmt/cms/learning/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = "", ["strEndTime"] = "" }));
        Assert.Contains(title, await Get(admin, $"/office/mgmt/cms/learning/edit?id={id}"));
        Dictionary<string, string> form = PostForm(title + ", edited", published: false);
        form["strPostContentRichtext"] = "<p>Rich, text</p>";
        // Saving with published false plus one file. The assertion below checks the title with its
        // comma, the rich-text body and is_published 0 together.
        await Post(admin, $"/office/mgmt/cms/learning/edit?id={id}", form, "filAttach");
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id} AND post_title = '{title}, edited' AND post_content = '<p>Rich, text</p>' AND is_published = 0"));
        Assert.Equal(1L, Files(id));

        (HttpClient reader, _, _) = await Reader("10.51.5.2");
        Assert.DoesNotContain(title, await Get(reader, "/office/cms/learning/index"));
        // Publishing directly in SQL isolates visibility: the same reader list hides the post
        // before this update and shows it after.
        app.Sql($"UPDATE org_cms_post SET is_published = 1 WHERE post_id = {id}");
        Assert.Contains(title, await Get(reader, "/office/cms/learning/index"));
        Assert.Contains(title, await Post(reader, "/office/cms/learning/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = "", ["strEndTime"] = "" }));
        Assert.Contains("okClear", await Post(reader, $"/office/cms/learning/read?id={id}", new() { ["strContent"] = "Learned" }));

        Assert.Contains("Learned", await Get(admin, $"/office/mgmt/cms/learning/read?id={id}"));
        await Post(admin, $"/office/mgmt/cms/learning/read?id={id}", new() { ["strContent"] = "Good" });
        long commentId = (long)Scalar($"SELECT comment_id FROM org_cms_comment WHERE post_id = {id} AND comment_content = 'Good'");
        // Deletes only the admin's "Good" comment, so the reader's "Learned" remains and the count
        // is 1.
        await Get(admin, $"/office/mgmt/cms/learning/read?handler=DeleteReply&id={id}&comment_id={commentId}");
        Assert.Equal(1L, Comments(id));

        HttpResponseMessage refused = await Send(reader, $"/office/mgmt/cms/learning/delete?id={id}", new());
        // A reader's delete is redirected to an error page.
        Assert.StartsWith("/errors", refused.Headers.Location.OriginalString);
        // A GET to delete only renders the page and deletes nothing; the count check right after
        // proves it.
        await Get(admin, $"/office/mgmt/cms/learning/delete?id={id}&pager=1");
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id}"));
        HttpResponseMessage deleted = await Send(admin, $"/office/mgmt/cms/learning/delete?id={id}&pager=1", new());
        // A successful delete returns to the list page named by pager, here page 1, and removes
        // the attachments as well.
        Assert.Equal("/office/mgmt/cms/learning/index?pager=1", deleted.Headers.Location.OriginalString);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id}"));
        Assert.Equal(0L, Files(id));
    }

    [Fact]
    public async Task Learning_edit_tells_the_administrator_and_the_author_it_saved_and_removes_one_file()
    {
        HttpClient admin = await Admin("10.51.5.3");
        string title = NewTitle();
        await Post(admin, "/office/mgmt/cms/learning/new", PostForm(title));
        string url = $"/office/mgmt/cms/learning/edit?id={PostId(title)}";
        // An edit saved by the administrator reports message_save_success.
        Assert.Contains("message_save_success", await Post(admin, url, PostForm(title), "filAttach"));

        string page = await Get(admin, url);
        // Two values are scraped from the edit page. strTempGuid is the hidden upload group, and
        // the file entry has the form "path|pic.png;;", where group 1 captures the path.
        string guid = Regex.Match(page, "name=\"strTempGuid\" value=\"(\\w+)\"").Groups[1].Value, file = Regex.Match(page, "([-\\w]+)\\|pic\\.png;;").Groups[1].Value;
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{url}&handler=DeleteFile&guid={guid}&path={file}&name=pic.png");
        // The header marks the request as AJAX. The handler then answers with the JSON string
        // "delete" instead of a page.
        request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        Assert.Equal("\"delete\"", await (await admin.SendAsync(request)).Content.ReadAsStringAsync());
        Assert.Equal(0L, Files(PostId(title)));
        Assert.DoesNotContain("pic.png", await Get(admin, url));

        (HttpClient author, long authorId, _) = await Reader("10.51.5.4");
        // A post owned by the new reader (user_id holds its numeric id as text) in type 6. It
        // shows that an author without a role may open and save its own learning post.
        long mine = Convert.ToInt64(Scalar($"INSERT INTO org_cms_post (type_id, post_title, post_content, user_id) VALUES (6, '{NewTitle()}', 'Mine', '{authorId}') RETURNING post_id"));
        Assert.Contains("<input type=\"file\" name=\"filAttach\" />", await Get(author, $"/office/mgmt/cms/learning/edit?id={mine}"));
        Assert.Contains("message_save_success", await Post(author, $"/office/mgmt/cms/learning/edit?id={mine}", PostForm(title + "a")));
    }

    [Fact]
    public async Task Gallery_pictures_are_shown_as_thumbnails_previews_and_slideshow()
    {
        HttpClient admin = await Admin("10.51.6.1");
        string title = NewTitle();
        // A gallery post with one picture, which then becomes the home picture used for
        // thumbnails.
        await Post(admin, "/office/mgmt/cms/gallery/new", PostForm(title), "files");
        long id = PostId(title);
        Assert.Equal(1L, Files(id));
        string fileGuid = (string)Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = '{id}' AND attach_type = 'cms'");
        await admin.GetAsync($"/office/mgmt/cms/gallery/edit?handler=HomePicture&id={id}&file_guid={fileGuid}");
        Assert.Equal(fileGuid, Scalar($"SELECT home_picture FROM org_cms_post WHERE post_id = {id}"));
        // Thumbnails are inlined as base64 data URLs instead of linked files.
        Assert.Contains("<img src=\"data:image/png;base64,", await Get(admin, "/office/mgmt/cms/gallery/index"));
        Assert.Contains(title, await Post(admin, "/office/mgmt/cms/gallery/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = "", ["strEndTime"] = "" }));
        Assert.Contains("修改成功", await Post(admin, $"/office/mgmt/cms/gallery/edit?id={id}", PostForm(title + "x")));
        // The slideshow also renders pictures inline.
        Assert.Contains("<img src=\"data:image/png", await Get(admin, $"/office/mgmt/cms/gallery/slideshow?id={id}"));

        (HttpClient reader, _, _) = await Reader("10.51.6.2");
        string index = await Get(reader, "/office/cms/gallery/index");
        Assert.Contains(title + "x", index);
        Assert.Contains("<img src=\"data:image/png;base64,", index);
        Assert.Contains(title, await Post(reader, "/office/cms/gallery/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = "", ["strEndTime"] = "" }));
        string read = await Get(reader, $"/office/cms/gallery/read?id={id}");
        // The reader's post page shows the first picture in the preview block.
        Assert.Contains("<div id=\"preview\"><img src=\"data:image/png", read);
        Assert.Contains("<img src=\"data:image/png", await Get(reader, $"/office/cms/gallery/slideshow?id={id}&guid={fileGuid}"));
        await Post(reader, $"/office/cms/gallery/read?id={id}", new() { ["strContent"] = "Pretty" });
        Assert.Contains("Pretty", await Get(admin, $"/office/mgmt/cms/gallery/read?id={id}"));

        // For the gallery a plain GET to delete is enough to remove the post.
        await admin.GetAsync($"/office/mgmt/cms/gallery/delete?id={id}");
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id}"));
    }

    [Fact]
    public async Task Event_is_created_edited_read_with_comments_and_deleted()
    {
        HttpClient admin = await Admin("10.51.7.1");
        string title = NewTitle();
        await Post(admin, "/office/mgmt/cms/events/new", PostForm(title));
        long id = PostId(title);
        // Events are stored with type_id 2.
        Assert.Equal(2, Scalar($"SELECT type_id FROM org_cms_post WHERE post_id = {id}"));
        Assert.Contains(title, await Get(admin, "/office/mgmt/cms/events/index"));
        await Post(admin, $"/office/mgmt/cms/events/edit?id={id}", PostForm(title + "e"), "files");
        Assert.Equal(1L, Files(id));

        (HttpClient reader, _, _) = await Reader("10.51.7.2");
        Assert.Contains(title + "e", await Get(reader, "/office/cms/events/index"));
        // Begin date today matches a post created during this run; the empty end date leaves the
        // range open.
        Assert.Contains(title, await Post(reader, "/office/cms/events/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = DateTime.Today.ToString("yyyy-MM-dd"), ["strEndTime"] = "" }));
        string read = await Get(reader, $"/office/cms/events/read?id={id}");
        Assert.Contains("pic.png", read);
        Assert.Contains("okClear", await Post(reader, $"/office/cms/events/read?id={id}", new() { ["strContent"] = "Joining" }));
        Assert.Equal(1L, Comments(id));

        await admin.GetAsync($"/office/mgmt/cms/events/delete?id={id}");
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id}"));
        // Deleting an event removes its comments too.
        Assert.Equal(0L, Comments(id));
    }

    [Fact]
    public async Task Regulation_is_listed_edited_found_read_replied_and_deleted()
    {
        HttpClient admin = await Admin("10.51.8.1");
        string title = NewTitle();
        // Inserted directly as a regulation (type_id 3) by user '1', so the test can exercise
        // editing without the new page.
        long id = Convert.ToInt64(Scalar($"INSERT INTO org_cms_post (type_id, post_title, post_content, user_id) VALUES (3, '{title}', 'Rule', '1') RETURNING post_id"));
        app.Sql($"INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name) VALUES ('{id}', '{Guid.NewGuid()}', 'cms', 'rule.pdf')");

        Assert.Contains(title, await Get(admin, "/office/mgmt/cms/regulation/index"));
        string edit = await Get(admin, $"/office/mgmt/cms/regulation/edit?id={id}");
        Assert.Contains("rule.pdf", edit);
        // The edit page accepts uploads as a JSON array of name, type and base64 data. The array
        // is URL-escaped before posting as file_datas.
        string json = "[{\"name\":\"rule2.pdf\",\"type\":\"application/pdf\",\"data\":\"" + Png + "\"}]";
        // file-submit "OK" takes the upload branch only. The post fields are saved by the
        // following request, where file-submit is empty.
        await Post(admin, $"/office/mgmt/cms/regulation/edit?id={id}", new() { ["file-submit"] = "OK", ["file_datas"] = Uri.EscapeDataString(json), ["postid"] = id.ToString() });
        Dictionary<string, string> form = PostForm(title + "r");
        form["postid"] = id.ToString();
        form["id"] = id.ToString();
        form["file-submit"] = "";
        form["strPostContentRichtext"] = "Rule 2";
        await Post(admin, $"/office/mgmt/cms/regulation/edit?id={id}", form);
        // After both requests the regulation has the new title and body, and last_modify_user
        // records the administrator.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id} AND post_title = '{title}r' AND post_content = 'Rule 2' AND last_modify_user = '1'"));
        Assert.Equal(2L, Files(id));

        string second = Convert.ToString(Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = '{id}' AND name = 'rule2.pdf'"));
        // The deleteFile query parameter, sent with the upload branch, marks rule2.pdf for
        // removal. Saving the form again leaves only rule.pdf, as string_agg shows.
        await Post(admin, $"/office/mgmt/cms/regulation/edit?id={id}&deleteFile={second}", new() { ["file-submit"] = "OK", ["file_datas"] = "", ["postid"] = id.ToString() });
        await Post(admin, $"/office/mgmt/cms/regulation/edit?id={id}", form);
        Assert.Equal("rule.pdf", Scalar($"SELECT string_agg(name, ',') FROM org_attachment WHERE attach_type = 'cms' AND attachment_id = '{id}'"));
        string found = await Post(admin, "/office/mgmt/cms/regulation/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = "", ["strEndTime"] = "" });
        Assert.Contains(title + "r", found);

        await Post(admin, $"/office/mgmt/cms/regulation/read?id={id}", new() { ["strContent"] = "Noted" });
        long commentId = (long)Scalar($"SELECT comment_id FROM org_cms_comment WHERE post_id = {id}");
        Assert.Contains("Noted", await Get(admin, $"/office/mgmt/cms/regulation/read?id={id}"));
        await Get(admin, $"/office/mgmt/cms/regulation/read?handler=DeleteReply&id={id}&comment_id={commentId}");
        Assert.Equal(0L, Comments(id));
        // The reader-side read page, opened by the administrator, shows the saved body.
        Assert.Contains("Rule 2", await Get(admin, $"/office/cms/regulation/read?id={id}"));

        (HttpClient reader, _, _) = await Reader("10.51.8.2");
        // Neither the admin GET nor the reader POST may set delete_flag; the count of flagged rows
        // stays 0.
        await admin.GetAsync($"/office/mgmt/cms/regulation/delete?id={id}&pager=2");
        await Send(reader, $"/office/mgmt/cms/regulation/delete?id={id}&pager=2", new());
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id} AND delete_flag = 1"));
        HttpResponseMessage deleted = await Send(admin, $"/office/mgmt/cms/regulation/delete?id={id}&pager=2", new());
        // Regulations are soft-deleted: the row stays, with delete_flag 1 and delete_user '1'. The
        // redirect keeps the page number in the form "index?Pager=2".
        Assert.Equal("index?Pager=2", deleted.Headers.Location.OriginalString);
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id} AND delete_flag = 1 AND delete_user = '1'"));
        Assert.DoesNotContain(title, await Get(admin, "/office/mgmt/cms/regulation/index"));
    }

    /// <summary>
    /// The regulation is listed and read by the administration and the readers; its file shows on the edit and reader pages.
    /// </summary>
    private async Task AssertRegulationShown(HttpClient admin, long id, string title, string file)
    {
        // Checks both list pages, the management read page, the edit page and the reader read
        // page, so a regulation made by either creation path is proven visible everywhere.
        Assert.Contains(title, await Get(admin, "/office/mgmt/cms/regulation/index"));
        Assert.Contains(title, await Get(admin, "/office/cms/regulation/index"));
        string read = await Get(admin, $"/office/mgmt/cms/regulation/read?id={id}");
        Assert.Contains(title, read);
        Assert.Contains(file, read);
        Assert.Contains(file, await Get(admin, $"/office/mgmt/cms/regulation/edit?id={id}"));
        Assert.Contains(file, await Get(admin, $"/office/cms/regulation/read?id={id}"));
    }

    [Fact]
    public async Task Regulation_made_on_the_new_page_takes_its_uploaded_files()
    {
        HttpClient admin = await Admin("10.52.7.1");
        string title = NewTitle(), group = Guid.NewGuid().ToString();
        // An attachment uploaded before the post exists is parked under a temporary group guid and
        // flagged deleted.
        app.Sql($"INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name, delete_flag) VALUES ('{group}', '{Guid.NewGuid()}', 'cms', 'new.pdf', true)");
        Dictionary<string, string> form = PostForm(title);
        // Passing the group as strTempGuid makes the new post adopt those files. The assertion
        // below finds the attachment moved to the post id and no longer flagged deleted.
        form["strTempGuid"] = group;
        Assert.Contains("新增成功", await Post(admin, "/office/mgmt/cms/regulation/new", form));
        long id = PostId(title);
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_attachment WHERE attachment_id = '{id}' AND NOT delete_flag"));
        await AssertRegulationShown(admin, id, title, "new.pdf");
    }

    [Fact]
    public async Task Regulation_made_on_the_edit_page_takes_an_id_no_other_post_holds()
    {
        HttpClient admin = await Admin("10.52.8.1");
        string title = NewTitle();
        long eventId = Event(title + "e");
        Dictionary<string, string> form = PostForm(title);
        // postid 0 on the edit page creates a new regulation instead of updating one.
        form["postid"] = "0";
        form["file-submit"] = "";
        form["strPostContentRichtext"] = "Rule";
        await Post(admin, "/office/mgmt/cms/regulation/edit", form);
        long id = PostId(title);
        // The new id must exceed an event made just before, and an event made just after must
        // exceed it. The id therefore comes from the same increasing sequence and not from another
        // post.
        Assert.True(id > eventId);
        app.Sql($"INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name) VALUES ('{id}', '{Guid.NewGuid()}', 'cms', 'edit.pdf')");
        await AssertRegulationShown(admin, id, title, "edit.pdf");
        Assert.True(Event(title + "f") > id);
    }

    [Fact]
    public async Task Unpublished_and_other_department_posts_are_hidden_from_readers()
    {
        HttpClient admin = await Admin("10.51.9.1");
        (HttpClient reader, long readerId, int deptId) = await Reader("10.51.9.2");
        string draft = NewTitle(), forOthers = NewTitle(), forReader = NewTitle();
        await Post(admin, "/office/mgmt/cms/events/new", PostForm(draft, published: false));
        Dictionary<string, string> others = PostForm(forOthers);
        // Department 1 is not the reader's, which lives in its own department, so this event must
        // stay hidden from the reader.
        others["ToId"] = "1";
        await Post(admin, "/office/mgmt/cms/events/new", others);
        Dictionary<string, string> mine = PostForm(forReader);
        // Targeting the reader's numeric id in ToUser makes this event visible to that reader
        // alone.
        mine["ToUser"] = readerId.ToString();
        await Post(admin, "/office/mgmt/cms/events/new", mine);

        string list = await Get(reader, "/office/cms/events/index");
        Assert.DoesNotContain(draft, list);
        Assert.DoesNotContain(forOthers, list);
        Assert.Contains(forReader, list);
        // Opening an unpublished post by id shows the "not-have-page-post" marker instead of its
        // body.
        Assert.Contains("not-have-page-post", await Get(reader, $"/office/cms/events/read?id={PostId(draft)}"));
        string managed = await Get(admin, "/office/mgmt/cms/events/index");
        Assert.Contains(draft, managed);
        Assert.Contains(forOthers, managed);
    }

    [Theory]
    [InlineData("/office/mgmt/cms/gallery/new")]
    [InlineData("/office/mgmt/cms/events/index")]
    [InlineData("/office/mgmt/cms/learning/query")]
    public async Task Readers_may_not_manage_sections(string url)
    {
        (HttpClient reader, _, _) = await Reader("10.51.10." + (url.Length % 200));
        // Pages whose action is a form post (new, query) are tried with a POST; the index page is
        // tried with a GET.
        HttpResponseMessage response = url.EndsWith("query") || url.EndsWith("new")
            ? await Send(reader, url, PostForm(NewTitle()))
            : await reader.GetAsync(url);
        Assert.Contains("没有管理此栏目的权限", await AppFixture.Text(response));
    }

    [Fact]
    public async Task Readers_may_not_delete_posts_or_post_in_closed_categories()
    {
        HttpClient admin = await Admin("10.51.11.1");
        string typeGid = (string)Scalar("SELECT gid FROM org_cms_type WHERE type_id = 1");
        string title = NewTitle();
        await Post(admin, $"/office/mgmt/cms/post/new?type_id={typeGid}", PostForm(title));
        long id = PostId(title);

        (HttpClient reader, _, _) = await Reader("10.51.11.2");
        HttpResponseMessage refused = await reader.GetAsync($"/office/mgmt/cms/post/delete?type_id=1&id={id}");
        // A reader's delete attempt redirects with a msg parameter, and the post survives.
        Assert.Contains("msg=", refused.Headers.Location.OriginalString);
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id}"));

        // A category open only to user '1' (the administrator), so the reader is refused on its
        // new page.
        string closed = (string)Scalar("INSERT INTO org_cms_type (type_name, allow_user) VALUES ('Closed', '1') RETURNING gid");
        Assert.Contains("current-mgmt-no-auth-page", await Get(reader, $"/office/mgmt/cms/post/new?type_id={closed}"));
        // A plain numeric type_id instead of a gid is rejected with the
        // "please-specify-correct-attribute" marker.
        Assert.Contains("please-specify-correct-attribute", await Get(admin, "/office/mgmt/cms/post/new?type_id=1"));
        // An empty title is refused, and the form comes back showing its title field.
        Assert.Contains("標題", await Post(admin, "/office/mgmt/cms/regulation/new", PostForm("")));
    }

    [Fact]
    public async Task Category_is_added_selected_renamed_and_deleted_by_the_administrator_only()
    {
        HttpClient admin = await Admin("10.51.12.1");
        string name = NewTitle();
        // Category handlers answer with bare status words instead of pages.
        Assert.Equal("ADD_CATEGORY_OK", await Post(admin, "/office/mgmt/cms/config/index?handler=AddCategory", new() { ["strTypeName"] = name }));
        int typeId = Convert.ToInt32(Scalar($"SELECT type_id FROM org_cms_type WHERE type_name = '{name}'"));
        // Select returns fields separated by "*|*". The leading field is 1 for an existing
        // category here and 0 after deletion, shown by the last assertion.
        Assert.Equal($"1*|*{name}*|**|*1*|*", await Get(admin, $"/office/mgmt/cms/config/index?handler=Select&intTypeId={typeId}"));
        Assert.Equal("UPDATE_CATEGORY_OK", await Post(admin, "/office/mgmt/cms/config/index?handler=UpdateCategory", new() { ["intTypeId"] = typeId.ToString(), ["strTypeName"] = name + "u" }));
        Assert.Equal(name + "u", Scalar($"SELECT type_name FROM org_cms_type WHERE type_id = {typeId}"));

        (HttpClient reader, _, _) = await Reader("10.51.12.2");
        // Non-administrators get 401 from the category handlers, and the category survives.
        Assert.Equal(HttpStatusCode.Unauthorized, (await reader.GetAsync($"/office/mgmt/cms/config/index?handler=Delete&intTypeId={typeId}")).StatusCode);
        Assert.Equal("DELETE_OK", await Get(admin, $"/office/mgmt/cms/config/index?handler=Delete&intTypeId={typeId}"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_cms_type WHERE type_id = {typeId}"));
        Assert.Equal("0*|*|*", await Get(admin, $"/office/mgmt/cms/config/index?handler=Select&intTypeId={typeId}"));
    }

    /// <summary>
    /// Makes a department the test's reader does not belong to.
    /// </summary>
    private string OtherDept() => Convert.ToString(Scalar("INSERT INTO org_department (dept_no, parent_dept, dept_name) VALUES ('C', 1, 'Other') RETURNING dept_id"));

    /// <summary>
    /// Inserts a regulation by administrator '1'. postTime is spliced in as raw SQL: the default is
    /// the localtimestamp expression, and callers pass a quoted literal for fixed dates. Empty toId
    /// and toUser mean no audience restriction.
    /// </summary>
    private long Regulation(string title, string toId = "", string toUser = "", int published = 1, int deleted = 0, string postTime = "localtimestamp") =>
        Convert.ToInt64(Scalar("INSERT INTO org_cms_post (type_id, post_title, post_content, user_id, to_id, to_user, is_published, delete_flag, post_time) " +
            $"VALUES (3, '{title}', 'Rule', '1', '{toId}', '{toUser}', {published}, {deleted}, {postTime}) RETURNING post_id"));

    [Fact]
    public async Task Regulation_reader_list_shows_the_rules_a_reader_may_see_ten_to_a_page()
    {
        (HttpClient reader, long readerId, int deptId) = await Reader("10.52.1.1");
        string title = NewTitle();
        Regulation(title + "public");
        Regulation(title + "dept", toId: deptId.ToString());
        Regulation(title + "user", toUser: readerId.ToString());
        Regulation(title + "other", toId: OtherDept());
        Regulation(title + "draft", published: 0);
        Regulation(title + "deleted", deleted: 1);
        string list = await Get(reader, "/office/cms/regulation/index");
        // The public rule is followed by the new-item icon image, while the user-targeted rule's
        // link closes its cell directly.
        Assert.Matches(title + "public</a><img src=\"/images/icons_new.png\"", list);
        Assert.Contains(title + "dept", list);
        Assert.Matches(title + "user</a></td>", list);
        foreach (string hidden in new[] { "other", "draft", "deleted" })
            Assert.DoesNotContain(title + hidden, list);

        // Eleven rules with far-future post times sort ahead of every other regulation, so p11 to
        // p02 fill page one and p01 spills onto page two.
        long[] paged = Enumerable.Range(1, 11).Select(i => Regulation(title + "p" + i.ToString("00"), postTime: $"'2999-01-{i:00}'")).ToArray();
        // The far-future rows would stay at the top of the list and crowd page one for other
        // tests, so they are deleted in finally even if an assertion fails.
        try
        {
            string first = await Get(reader, "/office/cms/regulation/index");
            Assert.Contains(title + "p11", first);
            Assert.Contains(title + "p02", first);
            Assert.DoesNotContain(title + "p01", first);
            long total = long.Parse(Regex.Match(first, "<p id=\"TotalItems\">(\\d+)</p>").Groups[1].Value);
            // Pages are total divided by ten, rounded up. For example, 11 items give (11+9)/10 =
            // 2, and 20 give 29/10 = 2.
            Assert.Contains($"<p id=\"TotalPages\">{(total + 9) / 10}</p>", first);
            Assert.Contains("pager=2", first);
            string second = await Get(reader, "/office/cms/regulation/index?pager=2");
            Assert.Contains(title + "p01", second);
            Assert.DoesNotContain(title + "p02", second);
        }
        finally
        {
            app.Sql($"DELETE FROM org_cms_post WHERE post_id IN ({string.Join(",", paged)})");
        }
    }

    [Fact]
    public async Task Regulation_reader_search_finds_visible_rules_by_title_and_date()
    {
        (HttpClient reader, _, int deptId) = await Reader("10.52.2.1");
        string title = NewTitle();
        Regulation(title + "public");
        long dept = Regulation(title + "dept", toId: deptId.ToString());
        long other = Regulation(title + "other", toId: OtherDept());
        string today = DateTime.Today.ToString("yyyy-MM-dd"), tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");

        // A range from today to tomorrow covers rules created now. The public and department rules
        // match, and the other department's rule does not.
        string found = await Post(reader, "/office/cms/regulation/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = today, ["strEndTime"] = tomorrow });
        Assert.Contains(title + "public", found);
        Assert.Contains(title + "dept", found);
        Assert.DoesNotContain(title + "other", found);
        Assert.Contains("<p id=\"TotalItems\">2</p>", found);

        // A begin date of tomorrow excludes everything. The empty result shows a zero count
        // together with the no-permission text.
        string none = await Post(reader, "/office/cms/regulation/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = tomorrow, ["strEndTime"] = "" });
        Assert.Contains("<p id=\"TotalItems\">0</p>", none);
        Assert.Contains("对不起，你没有浏览权限。", none);
        Assert.Contains(title + "dept", await Get(reader, $"/office/cms/regulation/read?id={dept}"));
        Assert.DoesNotContain(title + "other", await Get(reader, $"/office/cms/regulation/read?id={other}"));
    }

    /// <summary>
    /// Inserts an event (type_id 2) by the administrator with a recognisable body, for tests that
    /// skip the event editor.
    /// </summary>
    private long Event(string title) =>
        Convert.ToInt64(Scalar($"INSERT INTO org_cms_post (type_id, post_title, post_content, user_id) VALUES (2, '{title}', '<p>Plan of {title}</p>', '1') RETURNING post_id"));

    [Fact]
    public async Task Event_administration_search_sorts_filters_by_date_and_clears_stale_editor_images()
    {
        HttpClient admin = await Admin("10.52.3.1");
        string title = NewTitle();
        long a = Event(title + "a"), b = Event(title + "b");
        app.Sql($"INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name) VALUES ('{a}', '{Guid.NewGuid()}', 'cms', 'plan.pdf')");
        string stale = Guid.NewGuid().ToString(), fresh = Guid.NewGuid().ToString();
        // Two editor images not yet tied to a post (attachment_id '0', type office_cms), one added
        // two days ago and one now. Running the query must delete only the old one.
        app.Sql($"INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name, add_time) VALUES ('0', '{stale}', 'office_cms', 'old.png', localtimestamp - interval '2 days'), " +
            $"('0', '{fresh}', 'office_cms', 'new.png', localtimestamp)");
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        Dictionary<string, string> form = new() { ["strPostTitle"] = title, ["strBeginTime"] = today, ["strEndTime"] = today };

        string found = await Post(admin, "/office/mgmt/cms/events/query", form);
        Assert.Contains("<p id=\"TotalItems\">2</p>", found);
        // Rows link to read?id and end the title cell right after the link. The column pattern
        // below fixes the order of date, site, author and view count.
        Assert.Contains($"<a href=\"read?id={a}\">{title}a</a></td><td>", found);
        Assert.Matches($"{title}a</a></td><td>[^<]+</td><td>ExpressOA</td><td>Administrator</td><td>1</td>", found);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_attachment WHERE file_guid = '{stale}'"));
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_attachment WHERE file_guid = '{fresh}'"));

        // Sorting is chosen by query-string pager fields, and the title suffix plus "<" anchors on
        // the end of each link text.
        string ascending = await Post(admin, "/office/mgmt/cms/events/query?pager.sortBy=POST_TITLE&pager.sort=Asc", form);
        Assert.True(ascending.IndexOf(title + "a<") < ascending.IndexOf(title + "b<"));
        string descending = await Post(admin, "/office/mgmt/cms/events/query?pager.sortBy=POST_TITLE&pager.sort=Desc", form);
        Assert.True(descending.IndexOf(title + "a<") > descending.IndexOf(title + "b<"));

        // An end date before the begin date matches nothing and yields MSG_NO_DATA.
        form["strEndTime"] = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
        string none = await Post(admin, "/office/mgmt/cms/events/query", form);
        Assert.Contains("MSG_NO_DATA", none);
        Assert.DoesNotContain($"read?id={a}", none);

        (HttpClient reader, _, _) = await Reader("10.52.3.2");
        string refused = await Post(reader, "/office/mgmt/cms/events/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = "", ["strEndTime"] = "" });
        // Readers are refused the management search and see no rows.
        Assert.Contains("MSG_QUERY_PERMISSION", refused);
        Assert.DoesNotContain($"read?id={a}", refused);
    }

    [Fact]
    public async Task Event_administration_read_shows_the_event_adds_chained_replies_and_deletes_one()
    {
        HttpClient admin = await Admin("10.52.4.1");
        string title = NewTitle();
        long id = Event(title);
        app.Sql($"INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name) VALUES ('{id}', '{Guid.NewGuid()}', 'cms', 'agenda.pdf')");

        string read = await Get(admin, $"/office/mgmt/cms/events/read?id={id}");
        Assert.Contains($"<p id=\"strPostTitle\">{title}</p>", read);
        Assert.Contains("<p id=\"strUserName\">Administrator</p>", read);
        Assert.Contains($"<p>Plan of {title}</p>", read);
        Assert.Contains("agenda.pdf", read);

        // A reply is answered with a redirect back to read?id instead of a rendered page.
        HttpResponseMessage replied = await Send(admin, $"/office/mgmt/cms/events/read?id={id}", new() { ["strContent"] = "<b>First</b> reply" });
        Assert.Equal(HttpStatusCode.Redirect, replied.StatusCode);
        Assert.Equal($"read?id={id}", replied.Headers.Location.OriginalString);
        await Send(admin, $"/office/mgmt/cms/events/read?id={id}", new() { ["strContent"] = "Second reply" });
        // The first reply is stored without its HTML tags, as a reply to itself (reply_to =
        // comment_id), with post_id_tree "{id},1,". The author name, department 1 and the sign-in
        // address are stored with it.
        long first = (long)Scalar($"SELECT comment_id FROM org_cms_comment WHERE post_id = {id} AND comment_content = 'First reply' AND is_reply = 1" +
            $" AND post_id_tree = '{id},1,' AND user_name = 'Administrator' AND dept_id = 1 AND user_ip = '10.52.4.1' AND reply_to = comment_id");
        // The next reply gets the next comment id. Its tree repeats the "{id},1," pair, so the
        // chain grows by one pair per reply.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_cms_comment WHERE post_id = {id} AND comment_id = {first + 1} AND post_id_tree = '{id},1,{id},1,'"));
        // Replying also stamps the post's last_modify_time.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_cms_post WHERE post_id = {id} AND last_modify_time IS NOT NULL"));

        (HttpClient reader, _, _) = await Reader("10.52.4.2");
        Assert.Contains("okClear", await Post(reader, $"/office/cms/events/read?id={id}", new() { ["strContent"] = "Reader's note" }));
        Assert.Equal(3L, Comments(id));
        read = await Get(admin, $"/office/mgmt/cms/events/read?id={id}");
        Assert.Contains("First reply", read);
        Assert.Contains("Reader's note", read);

        // A GET to the delete handler deletes nothing. Only the POST with strReply removes the
        // first reply, leaving the second and the reader's note.
        await Get(admin, $"/office/mgmt/cms/events/read?handler=DeleteReply&id={id}&strReply={first}");
        Assert.Equal(3L, Comments(id));
        Assert.Contains("MSG_DEL_NOTES_SUCCESS", await Post(admin, $"/office/mgmt/cms/events/read?id={id}&strReply={first}&handler=DeleteReply", new()));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_cms_comment WHERE comment_id = {first}"));
        Assert.Equal(2L, Comments(id));
    }

    [Fact]
    public async Task Event_replies_are_refused_when_blank_missing_not_allowed_or_not_permitted()
    {
        HttpClient admin = await Admin("10.52.5.1");
        long id = Event(NewTitle());
        await Send(admin, $"/office/mgmt/cms/events/read?id={id}", new() { ["strContent"] = "Kept" });
        long kept = (long)Scalar($"SELECT comment_id FROM org_cms_comment WHERE post_id = {id}");

        // Whitespace-only content counts as blank.
        Assert.Contains("MSG_BLANK_REPLY", await Post(admin, $"/office/mgmt/cms/events/read?id={id}", new() { ["strContent"] = " " }));
        // Reply id 0 and post id 0 both resolve to no data instead of an error.
        Assert.Contains("MSG_NO_DATA", await Post(admin, $"/office/mgmt/cms/events/read?id={id}&strReply=0&handler=DeleteReply", new()));
        Assert.Contains("MSG_NO_DATA", await Get(admin, "/office/mgmt/cms/events/read?id=0"));

        (HttpClient reader, _, _) = await Reader("10.52.5.2");
        // A reader gets a distinct permission marker for viewing, replying and deleting on the
        // management page.
        Assert.Contains("MSG_QUERY_PERMISSION", await Get(reader, $"/office/mgmt/cms/events/read?id={id}"));
        Assert.Contains("MSG_NO_PERMISSION", await Post(reader, $"/office/mgmt/cms/events/read?id={id}", new() { ["strContent"] = "Mine" }));
        Assert.Contains("MSG_DEL_NOTES_PERMISSION", await Post(reader, $"/office/mgmt/cms/events/read?id={id}&strReply={kept}&handler=DeleteReply", new()));

        // CMS_ALLOW_REPLY_DELETE is a shared system setting. It is turned off for one request and
        // restored in finally so later tests still can delete replies.
        app.Sql("UPDATE org_sys_para SET para_value = '0' WHERE para_name = 'CMS_ALLOW_REPLY_DELETE'");
        try
        {
            Assert.Contains("MSG_DEL_NOTES_BLOCKED", await Post(admin, $"/office/mgmt/cms/events/read?id={id}&strReply={kept}&handler=DeleteReply", new()));
        }
        finally
        {
            app.Sql("UPDATE org_sys_para SET para_value = '1' WHERE para_name = 'CMS_ALLOW_REPLY_DELETE'");
        }
        // Every refused attempt left the single kept comment in place.
        Assert.Equal(1L, Comments(id));
    }

    [Fact]
    public async Task Event_editor_image_is_saved_under_the_upload_folder_and_served()
    {
        HttpClient admin = await Admin("10.52.6.1");
        MultipartFormDataContent content = new MultipartFormDataContent();
        // An upper-case extension is accepted. The stored file gets a numeric name with a
        // lower-case .png, as the regex below requires.
        content.Add(new ByteArrayContent(Convert.FromBase64String(Png)), "upload", "editor.PNG");
        string json = await AppFixture.Text(await admin.PostAsync("/office/mgmt/cms/events/upload_image", content));
        Match url = Regex.Match(json, "\"url\":\"http://localhost(/upload/news/1/([0-9]+\\.png))\"");
        Assert.True(url.Success, json);
        Assert.Contains("\"uploaded\":1", json);
        // The returned URL is fetched back by its path, and the served bytes must equal the
        // upload.
        Assert.Equal(Convert.FromBase64String(Png), await admin.GetByteArrayAsync(url.Groups[1].Value));
        // The upload is recorded as an unattached office_cms image under post '0', with its path,
        // uploader and content type. The events query later clears such rows once they are stale.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_attachment WHERE attach_type = 'office_cms' AND attachment_id = '0' AND name = '{url.Groups[2].Value}'" +
            $" AND file_path = 'upload/news/1/{url.Groups[2].Value}' AND user_id = '1' AND user_name = 'Administrator' AND content_type = 'image/png'"));

        content = new MultipartFormDataContent();
        content.Add(new ByteArrayContent(Convert.FromBase64String(Png)), "upload", "notes.txt");
        // A file without an image extension is refused with success false and MSG_UPLOAD_INVALID.
        string refused = await AppFixture.Text(await admin.PostAsync("/office/mgmt/cms/events/upload_image", content));
        Assert.Contains("\"success\":false", refused);
        Assert.Contains("MSG_UPLOAD_INVALID", refused);
    }
}
