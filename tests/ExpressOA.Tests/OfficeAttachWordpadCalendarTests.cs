/*
 * Exercises the attachment, wordpad and calendar pages over HTTP and checks results in the
 * org_attachment, org_wordpad and org_calendar tables and in the storage folders. Files go through
 * Upload into a temp attachment id; Attach then moves them to a new id the way a saving page does,
 * and the download, preview, image, thumbnail and web API routes read them by file_guid. Post
 * reads the antiforgery token from the page and appends a handler query, while SignedIn, NewUser
 * and Scalar give each test fresh accounts and direct SQL checks. Tests about other users seed
 * rows straight into the tables and then check that nothing was shown or changed.
 */
using System.Data;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.RegularExpressions;
using Brasator.FlowCore.Office;
using Npgsql;
using SkiaSharp;

namespace ExpressOA.Tests;

/// <summary>
/// Attachments (upload to temp, attach, download / preview / thumbnail, open API), wordpad and calendar.
/// </summary>
[Collection("app")]
public class OfficeAttachWordpadCalendarTests
{
    /// <summary>
    /// Every NewUser account gets this hash, and SignedIn signs any of them in with
    /// AppFixture.AdminPassword.
    /// </summary>
    private const string PasswordHash = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";

    private readonly AppFixture app;

    public OfficeAttachWordpadCalendarTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Unlike FlowTestBase.Scalar, a SQL NULL comes back as DBNull.Value here; callers cast or
    /// convert the result themselves.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// NewId("c") gives "c" followed by the first ten hex digits of a new GUID.
    /// </summary>
    private static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// A user with the administrator's password, in department 1 unless told otherwise.
    /// </summary>
    private string NewUser(int deptId = 1)
    {
        // No role is set; deptId decides which department the user belongs to, which the
        // management-scope test relies on.
        string userId = NewId("c");
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, dept_id) VALUES ('{userId}', 'Name {userId}', '{PasswordHash}', {deptId})");
        return userId;
    }

    /// <summary>
    /// With no user given, the client signs in as the administrator; a sign-in that does not
    /// redirect fails the test.
    /// </summary>
    private async Task<HttpClient> SignedIn(string ip, string userId = AppFixture.AdminUser)
    {
        HttpClient client = app.NewClient(ip);
        HttpResponseMessage response = await AppFixture.SignIn(client, userId, AppFixture.AdminPassword);
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return client;
    }

    private static async Task<string> Token(HttpClient client, string url) =>
        Regex.Match(await client.GetStringAsync(url), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>
    /// The token is written into the caller's dictionary, so a dictionary reused for a second call
    /// is sent with that call's token; the token is read from the page URL, without the handler.
    /// </summary>
    private static async Task<HttpResponseMessage> Post(HttpClient client, string page, string handler, Dictionary<string, string> form)
    {
        form["__RequestVerificationToken"] = await Token(client, page);
        // With handler "AddEvent", "/office/calendar/index" becomes
        // "/office/calendar/index?handler=AddEvent" and "/office/calendar/managed/user?user_id=x"
        // becomes "...?user_id=x&handler=AddEvent"; an empty handler posts to the page itself.
        return await client.PostAsync(handler == "" ? page : page + (page.Contains('?') ? "&" : "?") + "handler=" + handler, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// The image is a single colour; the images test compares a served length with a second
    /// encoding of the same size.
    /// </summary>
    private static byte[] Png(int width, int height)
    {
        using SKBitmap bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.OrangeRed);
        return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    private static async Task<HttpResponseMessage> Upload(HttpClient client, string tempId, params (string name, byte[] content)[] files)
    {
        MultipartFormDataContent form = new MultipartFormDataContent();
        // The token comes from the uploader page of the same temp id; with no files only the token
        // is posted, which the uploader answers with "No files uploaded.".
        form.Add(new StringContent(await Token(client, "/office/attach/uploader?id=" + tempId)), "__RequestVerificationToken");
        foreach ((string name, byte[] content) in files)
        {
            form.Add(new ByteArrayContent(content), "uploadFiles", name);
        }
        return await client.PostAsync("/office/attach/uploader?id=" + tempId, form);
    }

    /// <summary>
    /// What a page does when a record with uploaded files is saved: move the temp folder to a new attachment id and
    /// record each file under it.
    /// </summary>
    private static string Attach(string tempId, string attachType)
    {
        // GenerateUniquePath makes a new storage folder and hands back its attachment id.
        string path = OfficeStorage.GenerateUniquePath(out string attachmentId);
        // The whole temp folder moves, so it no longer exists afterwards, as the first test
        // asserts.
        OfficeStorage.MoveFolder(OfficeStorage.GetTempPath(tempId), path);
        // Each temp row is copied under the new id with the given type, carrying only name, user,
        // content type and length.
        foreach (DataRow row in OfficeFilesDao.SelectByAttachmentId(tempId).Rows)
        {
            OfficeFilesDao.Insert(new OfficeFilesData
            {
                AttachmentId = attachmentId, AttachType = attachType, Name = (string)row["name"], UserId = (string)row["user_id"],
                UserName = (string)row["user_name"], ContentType = (string)row["content_type"], ContentLength = (long)row["content_length"]
            });
        }
        // Clearup removes the temp rows once their copies exist.
        OfficeFilesDao.Clearup(tempId);
        return attachmentId;
    }

    /// <summary>
    /// Returns the file_guid of the file with this name under the attachment id; the routes below
    /// take it as guid or id.
    /// </summary>
    private string FileGuid(string attachmentId, string name) =>
        (string)Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = '{attachmentId}' AND name = '{name}'");

    [Fact]
    public async Task Files_uploaded_to_temp_and_attached_are_downloaded_previewed_and_thumbnailed()
    {
        HttpClient client = await SignedIn("10.43.1.1");
        string tempId = Guid.NewGuid().ToString("N");
        // Both files go into one temp id in a single request.
        HttpResponseMessage upload = await Upload(client, tempId, ("note.txt", "hello attachment"u8.ToArray()), ("red.png", Png(80, 40)));
        JsonElement result = JsonDocument.Parse(await upload.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal("success", result.GetProperty("result").GetString());
        // The message comes URL-escaped in the JSON, so it is unescaped before comparing.
        Assert.Equal("2 files uploaded.", Uri.UnescapeDataString(result.GetProperty("message").GetString()));
        Assert.Equal(2L, Scalar($"SELECT count(*) FROM org_attachment WHERE attachment_id = '{tempId}' AND attach_type = 'temp' AND user_id = 'admin' AND add_ip = '10.43.1.1'"));
        // "hello attachment" is 5 + 1 + 10 = 16 bytes, stored as text/plain.
        Assert.Equal(16L, Scalar($"SELECT content_length FROM org_attachment WHERE attachment_id = '{tempId}' AND name = 'note.txt' AND content_type = 'text/plain'"));

        string attachmentId = Attach(tempId, "email");
        Assert.False(Directory.Exists(OfficeStorage.GetTempPath(tempId)));
        string note = FileGuid(attachmentId, "note.txt"), image = FileGuid(attachmentId, "red.png");

        HttpResponseMessage download = await client.GetAsync("/office/attach/download?guid=" + note);
        Assert.Equal(HttpStatusCode.OK, download.StatusCode);
        // Download sends the file as an attachment under its stored name.
        Assert.Equal("note.txt", download.Content.Headers.ContentDisposition.FileName);
        Assert.Equal("hello attachment", await download.Content.ReadAsStringAsync());

        // preview and pdfinline both serve the text inline: text/plain and no Content-Disposition.
        foreach (string page in new[] { "preview", "pdfinline" })
        {
            HttpResponseMessage preview = await client.GetAsync($"/office/attach/{page}?guid={note}");
            Assert.Equal("text/plain", preview.Content.Headers.ContentType.MediaType);
            Assert.Null(preview.Content.Headers.ContentDisposition);
            Assert.Equal("hello attachment", await preview.Content.ReadAsStringAsync());
        }
        HttpResponseMessage images = await client.GetAsync("/office/attach/images?id=" + image);
        Assert.Equal("image/png", images.Content.Headers.ContentType.MediaType);
        // The images route returns the PNG at its full size.
        Assert.Equal(Png(80, 40).Length, (await images.Content.ReadAsByteArrayAsync()).Length);

        HttpResponseMessage thumbnail = await client.GetAsync($"/office/attach/thumbnail?guid={image}&h=10&w=40");
        Assert.Equal("image/png", thumbnail.Content.Headers.ContentType.MediaType);
        using SKBitmap small = SKBitmap.Decode(await thumbnail.Content.ReadAsByteArrayAsync());
        // A 10x40 box on an 80x40 image keeps the 2:1 shape: height 10 limits, so width is 80 * 10
        // / 40 = 20, while width 40 would need height 20.
        Assert.Equal((20, 10), (small.Width, small.Height));

        // The web API serves the same bytes and file name as the page route.
        HttpResponseMessage api = await client.GetAsync("/webapi/v2/office/download?guid=" + note);
        Assert.Equal("note.txt", api.Content.Headers.ContentDisposition.FileName);
        Assert.Equal("hello attachment", await api.Content.ReadAsStringAsync());
        HttpResponseMessage apiPreview = await client.GetAsync("/webapi/v2/office/preview?guid=" + image);
        Assert.Equal("image/png", apiPreview.Content.Headers.ContentType.MediaType);
        Assert.Null(apiPreview.Content.Headers.ContentDisposition);
    }

    [Fact]
    public async Task Uploader_removes_a_temp_file_and_refuses_a_second_file_of_the_same_name()
    {
        HttpClient client = await SignedIn("10.43.1.2");
        string tempId = Guid.NewGuid().ToString("N");
        await Upload(client, tempId, ("a.txt", "a"u8.ToArray()));
        // A second file with the same name in the same temp id is refused, and the first file's
        // content "a" stays on disk.
        HttpResponseMessage again = await Upload(client, tempId, ("a.txt", "b"u8.ToArray()));
        Assert.Equal("error", JsonDocument.Parse(await again.Content.ReadAsStringAsync()).RootElement.GetProperty("result").GetString());
        Assert.Equal("a", File.ReadAllText(Path.Combine(OfficeStorage.GetTempPath(tempId), "a.txt")));

        // Removing a temp file is a GET on the Remove handler, by temp id and file name.
        HttpResponseMessage remove = await client.GetAsync($"/office/attach/uploader?handler=Remove&id={tempId}&name=a.txt");
        Assert.Equal("removed", JsonDocument.Parse(await remove.Content.ReadAsStringAsync()).RootElement.GetProperty("result").GetString());
        Assert.False(File.Exists(Path.Combine(OfficeStorage.GetTempPath(tempId), "a.txt")));

        HttpResponseMessage none = await Upload(client, tempId);
        Assert.Equal("No files uploaded.", Uri.UnescapeDataString(JsonDocument.Parse(await none.Content.ReadAsStringAsync()).RootElement.GetProperty("message").GetString()));
    }

    [Fact]
    public async Task Another_user_gets_an_attachment_only_once_it_is_shown_to_them()
    {
        // The file is written straight into storage and recorded for admin, bypassing the
        // uploader.
        string path = OfficeStorage.GenerateUniquePath(out string attachmentId);
        File.WriteAllText(Path.Combine(path, "secret.txt"), "for admin");
        // ContentLength 9 is the byte count of "for admin".
        OfficeFilesDao.Insert(new OfficeFilesData { AttachmentId = attachmentId, AttachType = "email", Name = "secret.txt", UserId = "admin", ContentType = "text/plain", ContentLength = 9 });
        string guid = FileGuid(attachmentId, "secret.txt");

        string other = NewUser();
        HttpClient client = await SignedIn("10.43.2.1", other);
        // A user other than the owner cannot download before the attachment is shown to them.
        HttpResponseMessage download = await client.GetAsync("/office/attach/download?guid=" + guid);
        Assert.Contains("Attachment info does not exist in database.", await AppFixture.Text(download));
        // Every other file route answers the other user with an error page and none of the file's
        // text.
        foreach (string url in new[] { "/office/attach/preview?guid=", "/office/attach/pdfinline?guid=", "/office/attach/images?id=", "/office/attach/thumbnail?guid=" })
        {
            string page = await AppFixture.Text(await client.GetAsync(url + guid));
            Assert.Contains("An error occurred while processing your request.", page);
            Assert.DoesNotContain("for admin", page);
        }
        // The web API answers 404 to the signed-in other user and 401 to a client that never
        // signed in.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/webapi/v2/office/download?guid=" + guid)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient("10.43.2.2").GetAsync("/webapi/v2/office/download?guid=" + guid)).StatusCode);

        // A page that shows the record's attachments to the user lets them open the files.
        string list = OfficeStorage.Display(other, attachmentId, "en-US");
        // The rendered list links to the file by guid and shows its size, 9 B.
        Assert.Contains("/office/attach/download?guid=" + guid, list);
        Assert.Contains("secret.txt</a> (9 B)", list);
        // Once the list was rendered for this user, both the page route and the API serve the
        // file.
        Assert.Equal("for admin", await (await client.GetAsync("/office/attach/download?guid=" + guid)).Content.ReadAsStringAsync());
        Assert.Equal("for admin", await (await client.GetAsync("/webapi/v2/office/download?guid=" + guid)).Content.ReadAsStringAsync());

        // A deleted file is no longer served.
        OfficeFilesDao.Delete(attachmentId);
        // After OfficeFilesDao.Delete the record is gone, so the download reports the missing row
        // again.
        Assert.Contains("Attachment info does not exist in database.", await AppFixture.Text(await client.GetAsync("/office/attach/download?guid=" + guid)));
    }

    [Fact]
    public async Task Wordpad_entry_is_added_selected_updated_cloned_listed_found_and_deleted()
    {
        string userId = NewUser();
        // org_wordpad.creator holds the user's numeric id, not the login.
        long id = Convert.ToInt64(Scalar($"SELECT id FROM org_user WHERE user_id = '{userId}'"));
        HttpClient client = await SignedIn("10.43.3.1", userId);

        // The content holds double quotes and an apostrophe to check they are stored unchanged.
        HttpResponseMessage add = await Post(client, "/office/wordpad/index", "AddDocument", new() { ["strWordSubject"] = "Greeting", ["strWordContent"] = "Dear \"all\", it's done" });
        Assert.Equal(HttpStatusCode.OK, add.StatusCode);
        // In SQL the apostrophe is doubled ('it''s'); dept_code '1' comes from the user's
        // department 1 and a new entry has word_flag 0.
        long wordId = Convert.ToInt64(Scalar($"SELECT word_id FROM org_wordpad WHERE creator = {id} AND dept_code = '1' AND word_flag = 0 AND word_content = 'Dear \"all\", it''s done'"));
        string index = await AppFixture.Text(await client.GetAsync("/office/wordpad/index"));
        // One entry gives one item on one page.
        Assert.Contains("<span id=\"total-items\">1</span> / <span id=\"total-pages\">1</span>", index);
        Assert.Contains("Greeting", index);

        // SelectDocument returns a JSON array of the user's entries with id and content.
        JsonElement selected = JsonDocument.Parse(await client.GetStringAsync("/office/wordpad/index?handler=SelectDocument")).RootElement;
        Assert.Equal(wordId, selected[0].GetProperty("id").GetInt64());
        Assert.Equal("Dear \"all\", it's done", selected[0].GetProperty("content").GetString());

        await Post(client, "/office/wordpad/index", "UpdateDocument", new() { ["intWordId"] = wordId.ToString(), ["strWordSubject"] = "Thanks", ["strWordContent"] = "Thank you" });
        Assert.Equal("Thanks|Thank you", Scalar($"SELECT word_subject || '|' || word_content FROM org_wordpad WHERE word_id = {wordId}"));

        // Cloning is a GET on CloneDocument and leaves a second row with the same subject.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/office/wordpad/index?handler=CloneDocument&intWordId=" + wordId)).StatusCode);
        Assert.Equal(2L, Scalar($"SELECT count(*) FROM org_wordpad WHERE creator = {id} AND word_subject = 'Thanks'"));

        string list = await client.GetStringAsync("/office/wordpad/list?pager=1");
        // The list is a flat run of one-property objects per entry; the pattern expects the clone
        // first (any id), then the original entry's id.
        Assert.Matches("^\\[\\{\"id\":\\d+\\},\\{\"subject\":\"Thanks\"\\},\\{\"content\":\"Thank you\"\\}\\],\\[\\{\"id\":" + wordId + "\\},", list);

        await Post(client, "/office/wordpad/index", "AddDocument", new() { ["strWordSubject"] = "Other", ["strWordContent"] = "Unrelated" });
        string query = await AppFixture.Text(await Post(client, "/office/wordpad/query", "", new() { ["strWordSubject"] = "thank" }));
        Assert.Contains("<span id=\"total-items\">0</span>", query); // LIKE is case-sensitive
        query = await AppFixture.Text(await Post(client, "/office/wordpad/query", "", new() { ["strWordSubject"] = "Thank" }));
        Assert.Contains("<span id=\"total-items\">2</span>", query);
        // The other entry, "Other", does not match "Thank".
        Assert.DoesNotContain("Unrelated", query);

        // Deleting is a GET that redirects back, keeping the pager value in "./?pager=1".
        HttpResponseMessage delete = await client.GetAsync($"/office/wordpad/index?handler=DeleteDocument&intWordId={wordId}&pager=1");
        Assert.Equal(HttpStatusCode.Redirect, delete.StatusCode);
        Assert.Equal("./?pager=1", delete.Headers.Location.OriginalString);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_wordpad WHERE word_id = {wordId}"));
        // The clone and "Other" remain, so the total is 2.
        Assert.Contains("<span id=\"total-items\">2</span>", await AppFixture.Text(await client.GetAsync("/office/wordpad/")));
    }

    [Fact]
    public async Task Wordpad_entries_of_another_user_are_not_shown_changed_cloned_or_deleted()
    {
        string owner = NewUser(), other = NewUser();
        long ownerId = Convert.ToInt64(Scalar($"SELECT id FROM org_user WHERE user_id = '{owner}'"));
        string subject = NewId("Mine ");
        // The entry is seeded directly, owned by the first user.
        long wordId = Convert.ToInt64(Scalar($"INSERT INTO org_wordpad (word_subject, word_content, creator) VALUES ('{subject}', 'Private', {ownerId}) RETURNING word_id"));
        HttpClient client = await SignedIn("10.43.3.2", other);

        // The other user sees no items and no pages.
        Assert.Contains("<span id=\"total-items\">0</span> / <span id=\"total-pages\">0</span>", await AppFixture.Text(await client.GetAsync("/office/wordpad/index")));
        Assert.Equal("[]", await client.GetStringAsync("/office/wordpad/index?handler=SelectDocument"));
        // With no entries the list route answers with an empty body.
        Assert.Equal("", await client.GetStringAsync("/office/wordpad/list"));
        // These update, clone and delete attempts are expected to change nothing, as the checks
        // below show.
        await Post(client, "/office/wordpad/index", "UpdateDocument", new() { ["intWordId"] = wordId.ToString(), ["strWordSubject"] = "Taken", ["strWordContent"] = "x" });
        await client.GetAsync("/office/wordpad/index?handler=CloneDocument&intWordId=" + wordId);
        await client.GetAsync("/office/wordpad/index?handler=DeleteDocument&intWordId=" + wordId);
        Assert.Equal(subject + "|Private", Scalar($"SELECT word_subject || '|' || word_content FROM org_wordpad WHERE word_id = {wordId}"));
        // AND binds before OR, so this counts the seeded subject plus any "Taken" row by another
        // creator; a clone would repeat the subject, so 1 means only the original exists.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_wordpad WHERE word_subject = '{subject}' OR creator <> {ownerId} AND word_subject = 'Taken'"));
        Assert.Contains("<span id=\"total-items\">0</span>", await AppFixture.Text(await Post(client, "/office/wordpad/query", "", new() { ["strWordSubject"] = "Private" })));
        // An empty subject search brings back strMessage1 in the page.
        Assert.Contains("strMessage1", await AppFixture.Text(await Post(client, "/office/wordpad/query", "", new() { ["strWordSubject"] = "" })));
    }

    [Fact]
    public async Task Calendar_event_is_added_listed_selected_updated_and_deleted()
    {
        string userId = NewUser();
        HttpClient client = await SignedIn("10.43.4.1", userId);

        // Times are sent as "yyyy-MM-dd HH:mm" text with IsAllDay false.
        HttpResponseMessage add = await Post(client, "/office/calendar/index", "AddEvent", new()
        {
            ["strEventTitle"] = "Planning", ["strStartTime"] = "2026-03-02 09:00", ["strEndTime"] = "2026-03-02 10:30", ["IsAllDay"] = "false"
        });
        Assert.Equal(HttpStatusCode.Redirect, add.StatusCode);
        // Adding redirects to the user's own calendar.
        Assert.Equal("/office/calendar", add.Headers.Location.OriginalString);
        // The row records the user's name, the name of department 1 and the type "calendar", with
        // the given times.
        long eventId = Convert.ToInt64(Scalar($"SELECT event_id FROM org_calendar WHERE user_id = '{userId}' AND user_name = 'Name {userId}' AND dept_name = 'ExpressOA'" +
                                              " AND event_type = 'calendar' AND start_time = '2026-03-02 09:00' AND end_time = '2026-03-02 10:30' AND NOT is_all_day"));

        JsonElement events = JsonDocument.Parse(await client.GetStringAsync("/office/calendar/index?handler=EventsList")).RootElement;
        Assert.Equal(1, events.GetArrayLength());
        Assert.Equal("Planning", events[0].GetProperty("title").GetString());
        // EventsList serializes times in ISO form, e.g. 10:30 becomes "2026-03-02T10:30:00".
        Assert.Equal("2026-03-02T10:30:00", events[0].GetProperty("end").GetString());
        JsonElement selected = JsonDocument.Parse(await client.GetStringAsync("/office/calendar/index?handler=SelectEvent&longEventId=" + eventId)).RootElement;
        Assert.Equal(eventId, selected.GetProperty("id").GetInt64());

        // An all-day update with a date-only start and an empty end.
        HttpResponseMessage update = await Post(client, "/office/calendar/index", "UpdateEvent", new()
        {
            ["longEventId"] = eventId.ToString(), ["strEventTitle"] = "Review", ["strStartTime"] = "2026-03-03", ["strEndTime"] = "", ["IsAllDay"] = "true"
        });
        Assert.Equal(HttpStatusCode.Redirect, update.StatusCode);
        // The empty end is stored equal to the start, "2026-03-03", and the event becomes all-day.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_calendar WHERE event_id = {eventId} AND event_title = 'Review' AND start_time = '2026-03-03' AND end_time = '2026-03-03' AND is_all_day"));

        HttpResponseMessage delete = await Post(client, "/office/calendar/index", "DeleteEvent", new() { ["longEventId"] = eventId.ToString() });
        Assert.Equal(HttpStatusCode.Redirect, delete.StatusCode);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_calendar WHERE event_id = {eventId}"));
        // After the delete the user's event list is empty.
        Assert.Equal("[]", await client.GetStringAsync("/office/calendar/index?handler=EventsList"));
    }

    [Theory]
    [InlineData("", "2026-03-02 09:00", "")]
    [InlineData("Title", "not a time", "")]
    [InlineData("Title", "2026-03-02 09:00", "2026-03-02 08:00")]
    [InlineData("Title", "2026-03-02 09:00", "soon")]
    public async Task Calendar_event_needs_a_title_and_a_start_not_after_its_end(string title, string start, string end)
    {
        string userId = NewUser();
        HttpClient client = await SignedIn("10.43.4.2", userId);
        // A seeded event gives the update something to act on and shows afterwards that it was
        // left alone.
        long eventId = Convert.ToInt64(Scalar($"INSERT INTO org_calendar (event_title, user_id, start_time) VALUES ('Kept', '{userId}', '2026-01-01') RETURNING event_id"));
        Dictionary<string, string> form = new() { ["strEventTitle"] = title, ["strStartTime"] = start, ["strEndTime"] = end };

        // new(form) passes a copy, since Post writes the token into the dictionary it gets.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "/office/calendar/index", "AddEvent", new(form))).StatusCode);
        form["longEventId"] = eventId.ToString();
        // The update with the same bad input is also refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "/office/calendar/index", "UpdateEvent", form)).StatusCode);
        // Only the seeded "Kept" event exists, with its title unchanged.
        Assert.Equal("Kept", Scalar($"SELECT string_agg(event_title, ',') FROM org_calendar WHERE user_id = '{userId}'"));
    }

    [Fact]
    public async Task Calendar_events_of_another_user_are_not_shown_changed_or_deleted()
    {
        string owner = NewUser();
        long eventId = Convert.ToInt64(Scalar($"INSERT INTO org_calendar (event_title, user_id, start_time) VALUES ('Private', '{owner}', '2026-01-01') RETURNING event_id"));
        HttpClient client = await SignedIn("10.43.4.3", NewUser());

        // Another user's events appear neither in the list nor by id; SelectEvent answers the JSON
        // literal null.
        Assert.Equal("[]", await client.GetStringAsync("/office/calendar/index?handler=EventsList"));
        Assert.Equal("null", await client.GetStringAsync("/office/calendar/index?handler=SelectEvent&longEventId=" + eventId));
        // Updating another user's event is refused with 400 and deleting it with 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "/office/calendar/index", "UpdateEvent", new()
        {
            ["longEventId"] = eventId.ToString(), ["strEventTitle"] = "Taken", ["strStartTime"] = "2026-01-02"
        })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Post(client, "/office/calendar/index", "DeleteEvent", new() { ["longEventId"] = eventId.ToString() })).StatusCode);
        Assert.Equal("Private", Scalar($"SELECT event_title FROM org_calendar WHERE event_id = {eventId}"));
    }

    [Fact]
    public async Task Manager_opens_a_managed_users_calendar_and_adds_an_event_to_it()
    {
        string userId = NewUser();
        // The administrator acts as manager here.
        HttpClient client = await SignedIn("10.43.5.1");

        string managed = await AppFixture.Text(await client.GetAsync("/office/calendar/managed/index"));
        // The new user in department 1 is listed among the users the administrator manages.
        Assert.Contains($"<a href=\"/office/calendar/managed/user?user_id={userId}\">Name {userId}</a>", managed);

        string page = await AppFixture.Text(await client.GetAsync("/office/calendar/managed/user?user_id=" + userId));
        Assert.Contains($"<h1 id=\"user-name\">Name {userId}</h1>", page);
        // The event is added to the managed user's calendar through the managed page's AddEvent
        // handler.
        HttpResponseMessage add = await Post(client, "/office/calendar/managed/user?user_id=" + userId, "AddEvent", new()
        {
            ["strEventTitle"] = "Assigned", ["strStartTime"] = "2026-04-01 14:00", ["strEndTime"] = "2026-04-01 15:00", ["IsAllDay"] = "false"
        });
        Assert.Equal(HttpStatusCode.Redirect, add.StatusCode);
        // Adding redirects back to the same managed user page.
        Assert.Equal("/office/calendar/managed/user?user_id=" + userId, add.Headers.Location.OriginalString);
        // The row belongs to the managed user and records the administrator as manager, with their
        // name and department name.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_calendar WHERE user_id = '{userId}' AND user_name = 'Name {userId}' AND event_title = 'Assigned'" +
                                " AND manager_user_id = 'admin' AND manager_user_name = 'Administrator' AND manager_dept_name = 'ExpressOA'"));

        JsonElement events = JsonDocument.Parse(await client.GetStringAsync("/office/calendar/managed/user?handler=EventsList&user_id=" + userId)).RootElement;
        Assert.Equal("Assigned", events[0].GetProperty("title").GetString());
        // The managed EventsList also returns the manager's name for each event.
        Assert.Equal("Administrator", events[0].GetProperty("manager").GetString());

        // The user sees the event in their own calendar.
        HttpClient own = await SignedIn("10.43.5.2", userId);
        // The event sits in the user's own calendar, not a separate one.
        Assert.Equal("Assigned", JsonDocument.Parse(await own.GetStringAsync("/office/calendar/index?handler=EventsList")).RootElement[0].GetProperty("title").GetString());
    }

    [Fact]
    public async Task Calendar_of_a_user_outside_the_management_scope_stays_closed()
    {
        // A new department under department 1 keeps the outside user out of the manager's
        // department.
        int deptId = Convert.ToInt32(Scalar($"INSERT INTO org_department (dept_no, parent_dept, dept_name) VALUES ('C', 1, '{NewId("Dept ")}') RETURNING dept_id"));
        string outside = NewUser(deptId), colleague = NewUser(), manager = NewUser();
        app.Sql($"INSERT INTO org_user_management_scope (user_id, scope_type) VALUES ('{manager}', 2)"); // current department only
        app.Sql($"INSERT INTO org_calendar (event_title, user_id, start_time) VALUES ('Hidden', '{outside}', '2026-01-01')");
        HttpClient client = await SignedIn("10.43.5.3", manager);

        string managed = await AppFixture.Text(await client.GetAsync("/office/calendar/managed/index"));
        // The colleague in the manager's department is listed, the outside user is not.
        Assert.Contains("user_id=" + colleague + "\"", managed);
        Assert.DoesNotContain(outside, managed);

        // Opening the outside user's calendar shows the out-of-scope message.
        Assert.Contains("The user is not in your management scope.", await AppFixture.Text(await client.GetAsync("/office/calendar/managed/user?user_id=" + outside)));
        // The outside user's events stay hidden, and AddEvent adds nothing, so only "Hidden"
        // remains.
        Assert.Equal("[]", await client.GetStringAsync("/office/calendar/managed/user?handler=EventsList&user_id=" + outside));
        await Post(client, "/office/calendar/managed/user?user_id=" + outside, "AddEvent", new() { ["strEventTitle"] = "Pushed", ["strStartTime"] = "2026-04-01" });
        Assert.Equal("Hidden", Scalar($"SELECT string_agg(event_title, ',') FROM org_calendar WHERE user_id = '{outside}'"));
        // An unknown user id gets the same out-of-scope message.
        Assert.Contains("The user is not in your management scope.", await AppFixture.Text(await client.GetAsync("/office/calendar/managed/user?user_id=nobody")));
    }
}
