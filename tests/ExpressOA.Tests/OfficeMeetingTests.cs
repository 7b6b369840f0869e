/*
 * Integration tests drive the meeting pages over HTTP as signed-in users, then check the outcome
 * twice: in the returned HTML or JSON, and directly in PostgreSQL through Scalar. The tests create
 * their own users, rooms and meetings under names made unique by NewId, so they can share one
 * database without reading each other's rows. The helpers build on one another: SignedIn inserts a
 * user and signs in, Post loads a page for its anti-forgery token before posting to it, and
 * NewMeeting and WriteMinutes post forms and then look up the new ids with SQL. Many checks join
 * several columns with '|' in one query, so a single string comparison covers a whole row.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Belsalia.FlowCore;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Meetings: rooms, meetings and their schedules (admin pages), the users' lists, minutes, deletion.
/// </summary>
[Collection("app")]
public class OfficeMeetingTests
{
    /// <summary>
    /// Supplied by xUnit as the fixture of the "app" collection, so one instance is shared by every
    /// class in that collection. It provides the connection string, raw SQL, new clients and the
    /// sign-in call.
    /// </summary>
    private readonly AppFixture app;

    public OfficeMeetingTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Opens a new connection on each call and returns the first column of the first row, disposing
    /// both objects on return. PostgreSQL count(*) is bigint and arrives as a long, which is why
    /// the count checks compare against 0L or 1L.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Appends the first 10 hex characters of a fresh GUID to the prefix. For example, NewId("mt")
    /// gives "mt" plus 10 characters, 12 in all, which keeps names unique across tests and runs.
    /// </summary>
    private static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// A new user of the root department, signed in; returns the client and the numeric id.
    /// </summary>
    private async Task<(HttpClient client, long id)> SignedIn(string ip)
    {
        string userId = NewId("mt");
        // Writes the user straight into the table, in department 1, with the password stored as
        // its Sm3Hash. The user name is "Name " plus the user id, and the room test relies on that
        // prefix when it checks creator_name.
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, dept_id) VALUES ('{userId}', 'Name {userId}', '{WebCryptoHash.Sm3Hash("Start@123")}', 1)");
        // Each test passes its own client address here, and each SignedIn call gets its own
        // client, so users in one test don't share a session.
        HttpClient client = app.NewClient(ip);
        // A successful sign-in answers with a redirect. Any other status fails the test before the
        // user is used.
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, userId, "Start@123")).StatusCode);
        // Returns the numeric primary key, not the text user_id. The meeting forms and the
        // attendee columns expect this number.
        return (client, Convert.ToInt64(Scalar($"SELECT id FROM org_user WHERE user_id = '{userId}'")));
    }

    private static async Task<string> Token(HttpClient client, string url)
    {
        string page = await client.GetStringAsync(url);
        // The pattern needs the attributes in the order name, type, value. If the page has no such
        // input, Groups[1].Value is empty and the later post goes out with an empty token.
        return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }

    /// <summary>
    /// Posts a form to postUrl with the anti-forgery token of the page at pageUrl.
    /// </summary>
    private static async Task<HttpResponseMessage> Post(HttpClient client, string pageUrl, string postUrl, Dictionary<string, string> form)
    {
        // Writes the token into the caller's dictionary and does a GET of pageUrl first, so each
        // Post costs two requests. Because of that GET, the token always comes from the page the
        // form belongs to, even when the form is posted to a handler URL.
        form["__RequestVerificationToken"] = await Token(client, pageUrl);
        return await client.PostAsync(postUrl, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// Parses the whole body as JSON. The handler tests read "success" as a string, so they compare
    /// it with "true" or "false" rather than with a boolean.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    /// <summary>
    /// Encodes an 8×8 solid-colour bitmap as PNG. The image upload test calls this twice and
    /// compares the served bytes with a second encoding, so it relies on the same input producing
    /// the same bytes.
    /// </summary>
    private static byte[] Png()
    {
        using SkiaSharp.SKBitmap bitmap = new SkiaSharp.SKBitmap(8, 8);
        bitmap.Erase(SkiaSharp.SKColors.SteelBlue);
        return bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();
    }

    private long NewRoom(string name)
    {
        // Adds the room with plain SQL rather than through the room page, so the meeting tests
        // don't depend on the AddRoom handler. RETURNING gives back the generated id in the same
        // round trip.
        return Convert.ToInt64(Scalar($"INSERT INTO org_meeting_room (room_name, capacity) VALUES ('{name}', '12') RETURNING room_id"));
    }

    /// <summary>
    /// Creates a meeting through the new-meeting page; returns its id.
    /// </summary>
    private async Task<long> NewMeeting(HttpClient client, string title, long roomId, string attendees, bool published = true, string date = "2031-05-06")
    {
        // The new-meeting page posts to itself. The date defaults to a fixed future day and the
        // times are 09:00 to 10:30, and the info-page checks expect those values.
        HttpResponseMessage created = await Post(client, "/office/mgmt/meeting/mgmt/new", "/office/mgmt/meeting/mgmt/new", new Dictionary<string, string>
        {
            ["strTitle"] = title,
            ["intRoomId"] = roomId.ToString(),
            ["Attendee"] = attendees,
            ["strGuest"] = "Visitor",
            ["strStartDate"] = date,
            ["strStartTime"] = "09:00",
            ["strEndTime"] = "10:30",
            ["isPublished"] = published ? "true" : "false",
            ["strMeetingContent"] = "<p>Agenda of " + title + "</p>",
            ["strTempGuid"] = ""
        });
        // A saved meeting redirects. A refused one comes back as 200 with the form shown again
        // (see the validation theory), so this assert stops NewMeeting at once on a refused post.
        Assert.Equal(HttpStatusCode.Redirect, created.StatusCode);
        // The meeting is found by its title, which works only because NewId makes every title in
        // these tests unique.
        long meetingId = Convert.ToInt64(Scalar($"SELECT meeting_id FROM org_meeting WHERE title = '{title}'"));
        // After creating a meeting, the app sends the user to the edit page of that meeting, on
        // list page 1.
        Assert.Equal($"/office/mgmt/meeting/mgmt/edit?id={meetingId}&pager=1", created.Headers.Location.OriginalString);
        return meetingId;
    }

    /// <summary>
    /// Writes minutes on the user's record page; returns the new record id.
    /// </summary>
    private async Task<long> WriteMinutes(HttpClient client, long meetingId, string content, string tempGuid = "")
    {
        string url = "/office/meeting/record?id=" + meetingId;
        // The record page posts to itself. The temp GUID names a folder of uploaded files that is
        // attached to the new minutes.
        HttpResponseMessage posted = await Post(client, url, url, new Dictionary<string, string> { ["strRecordContent"] = content, ["strTempGuid"] = tempGuid });
        Assert.Equal(HttpStatusCode.Redirect, posted.StatusCode);
        // Takes the highest record id of the meeting, or 0 if there are no minutes. A write that
        // was refused still passes the redirect check above and shows up as 0, which the
        // non-participant test relies on.
        return Convert.ToInt64(Scalar($"SELECT coalesce(max(record_id), 0) FROM org_meeting_minutes WHERE meeting_id = {meetingId}"));
    }

    [Fact]
    public async Task Room_is_added_listed_updated_and_deleted()
    {
        (HttpClient admin, long adminId) = await SignedIn("10.63.1.1");
        string name = NewId("Room ");
        const string page = "/office/mgmt/meeting/room/index";

        // AddRoom answers with JSON that holds "success" and the new "roomId". The city and
        // opening hours are posted too but are not checked afterwards.
        JsonElement added = await Json(await Post(admin, page, page + "?handler=AddRoom", new Dictionary<string, string>
        {
            ["strRoomName"] = name, ["intUsageStatus"] = "1", ["strCapacity"] = "20", ["strOpeningHours"] = "8-18", ["strCity"] = "Town",
            ["strLocation"] = "Floor 2", ["strEquipmentChecklist"] = "Projector", ["strDescription"] = "Big room"
        }));
        Assert.Equal("true", added.GetProperty("success").GetString());
        long roomId = added.GetProperty("roomId").GetInt64();
        // The joined columns show that the posted fields were stored, along with the signed-in
        // admin as creator. left(creator_name, 5) is "Name ", the fixed prefix SignedIn gives
        // every user name.
        Assert.Equal($"{name}|1|20|Floor 2|Projector|{adminId}|Name ", (string)Scalar($"SELECT room_name || '|' || usage_status || '|' || capacity || '|' || location || '|' || equipment_checklist || '|' || creator || '|' || left(creator_name, 5) FROM org_meeting_room WHERE room_id = {roomId}"));
        Assert.Equal("1", (string)Scalar($"SELECT creater_site FROM org_meeting_room WHERE room_id = {roomId}"));
        // The room list page shows the new name in its own table cell.
        Assert.Contains($"<td>{name}</td>", await AppFixture.Text(await admin.GetAsync("/office/mgmt/meeting/room/room_list")));

        // Only the id, name, status and capacity are posted. The check after this one confirms
        // those three fields changed, with the status going from 1 to 0 and the capacity from 20
        // to 8.
        JsonElement updated = await Json(await Post(admin, page, page + "?handler=UpdateRoom", new Dictionary<string, string>
        {
            ["intRoomId"] = roomId.ToString(), ["strRoomName"] = name + " B", ["intUsageStatus"] = "0", ["strCapacity"] = "8"
        }));
        Assert.Equal("true", updated.GetProperty("success").GetString());
        Assert.Equal($"{name} B|0|8", (string)Scalar($"SELECT room_name || '|' || usage_status || '|' || capacity FROM org_meeting_room WHERE room_id = {roomId}"));

        // DeleteRoom is called with a GET and echoes the id of the deleted room.
        JsonElement deleted = await Json(await admin.GetAsync(page + "?handler=DeleteRoom&intRoomId=" + roomId));
        Assert.Equal("true", deleted.GetProperty("success").GetString());
        Assert.Equal(roomId, deleted.GetProperty("roomId").GetInt64());
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_meeting_room WHERE room_id = {roomId}"));
    }

    [Fact]
    public async Task New_meeting_is_saved_with_its_first_schedule_and_shown_in_the_admin_list()
    {
        (HttpClient admin, long adminId) = await SignedIn("10.63.2.1");
        (_, long attendeeId) = await SignedIn("10.63.2.2");
        string room = NewId("Room ");
        long roomId = NewRoom(room);
        string title = NewId("Kick-off ");

        // Attendees are posted as numeric user ids. A later test joins two ids with a comma.
        long meetingId = await NewMeeting(admin, title, roomId, attendeeId.ToString());

        // Times come back with seconds, because the columns hold times, and the boolean column
        // prints as true. user_id is the creator's numeric id, and dept_name is the name of the
        // department the creator belongs to.
        Assert.Equal($"{roomId}|{attendeeId}|Visitor|2031-05-06|09:00:00|10:30:00|true|{adminId}|ExpressOA",
            (string)Scalar($"SELECT room_id || '|' || attendee || '|' || guest || '|' || start_date || '|' || start_time || '|' || end_time || '|' || is_published || '|' || user_id || '|' || dept_name FROM org_meeting WHERE meeting_id = {meetingId}"));
        // Creating a meeting also creates its first schedule, whose agenda is the meeting title
        // and whose date and times copy the meeting's.
        Assert.Equal($"{title}|2031-05-06|09:00:00|10:30:00",
            (string)Scalar($"SELECT meeting_agenda || '|' || start_date || '|' || start_time || '|' || end_time FROM org_meeting_schedule WHERE meeting_id = {meetingId}"));

        string edit = await AppFixture.Text(await admin.GetAsync($"/office/mgmt/meeting/mgmt/edit?id={meetingId}&pager=1"));
        Assert.Contains($"name=\"strTitle\" value=\"{title}\"", edit);
        Assert.Contains($"name=\"Attendee\" value=\"{attendeeId}\"", edit);
        // The edit page marks the meeting's room as the selected option of the room list.
        Assert.Contains($"<option selected=\"selected\" value=\"{roomId}\">{room}</option>", edit);

        string list = await AppFixture.Text(await admin.GetAsync("/office/mgmt/meeting/mgmt/index"));
        Assert.Contains($"<a href=\"info?id={meetingId}\">{title}</a>", list);
        // The delete link carries the meeting id and the list page, here page 1. The deletion test
        // uses the same URL form with page 2.
        Assert.Contains($"<a href=\"delete/{meetingId}/1\">Delete</a>", list);
        string info = await AppFixture.Text(await admin.GetAsync("/office/mgmt/meeting/mgmt/info?id=" + meetingId));
        // The info page shows the date, then the start and end times as hours and minutes joined
        // by "->".
        Assert.Contains("2031-05-06 09:00->10:30", info);
        Assert.Contains($"<p id=\"room\">{room}</p>", info);
    }

    [Fact]
    public async Task Schedules_are_arranged_updated_and_deleted_on_the_edit_page()
    {
        (HttpClient admin, _) = await SignedIn("10.63.3.1");
        (HttpClient attendee, long attendeeId) = await SignedIn("10.63.3.2");
        long roomId = NewRoom(NewId("Room "));
        long meetingId = await NewMeeting(admin, NewId("Workshop "), roomId, "");
        // Right after creation the meeting has exactly one schedule, so this query has one row to
        // read.
        long firstId = Convert.ToInt64(Scalar($"SELECT schedule_id FROM org_meeting_schedule WHERE meeting_id = {meetingId}"));
        string page = $"/office/mgmt/meeting/mgmt/edit?id={meetingId}&pager=1";

        // Room and people of the first day, for the meeting and for that schedule.
        JsonElement updated = await Json(await Post(admin, page, "/office/mgmt/meeting/mgmt/edit?handler=UpdateSchedule", new Dictionary<string, string>
        {
            ["id"] = meetingId.ToString(), ["pager"] = "1", ["intScheduleId"] = firstId.ToString(), ["Attendee"] = attendeeId.ToString(),
            ["AttendeeName"] = "Attendee", ["strGuest"] = "Guest", ["intRoomId"] = roomId.ToString(), ["ToId"] = "1", ["ToName"] = "Host"
        }));
        // UpdateSchedule writes the room, attendees, guest and host both to the meeting and to the
        // schedule named by intScheduleId. The next two checks read each table separately.
        Assert.Equal("true", updated.GetProperty("success").GetString());
        // Besides the posted fields, the meeting row now points at the updated schedule through
        // schedule_id.
        Assert.Equal($"{firstId}|{attendeeId}|Attendee|{roomId}|1|Host", (string)Scalar($"SELECT schedule_id || '|' || attendee || '|' || attendee_name || '|' || room_id || '|' || to_id || '|' || to_name FROM org_meeting WHERE meeting_id = {meetingId}"));
        Assert.Equal($"{attendeeId}|Guest|Host", (string)Scalar($"SELECT attendee || '|' || guest || '|' || to_name FROM org_meeting_schedule WHERE schedule_id = {firstId}"));

        // A second day; the handler writes it, then answers with a list read through a hidden field list (see README).
        await Post(admin, page, "/office/mgmt/meeting/mgmt/edit?handler=AddSchedule", new Dictionary<string, string>
        {
            ["id"] = meetingId.ToString(), ["pager"] = "1", ["intScheduleId"] = firstId.ToString(), ["strScheduleStartDate"] = "2031-05-07",
            ["strScheduleStartTime"] = "13:00", ["strScheduleEndTime"] = "15:00", ["strMeetingAgenda"] = "Day two", ["intRoomId"] = roomId.ToString()
        });
        // The new schedule is found by its agenda and date. It holds the posted times and is not
        // marked as an all-day schedule.
        Assert.Equal("13:00:00|15:00:00|false", (string)Scalar($"SELECT start_time || '|' || end_time || '|' || is_all_day FROM org_meeting_schedule WHERE meeting_id = {meetingId} AND meeting_agenda = 'Day two' AND start_date = '2031-05-07'"));
        // The schedule list shows the first day's date and the second day's time range in "HH:mm -
        // HH:mm" form.
        string schedules = await AppFixture.Text(await admin.GetAsync("/office/mgmt/meeting/mgmt/schedule_list?id=" + meetingId));
        Assert.Contains("<td>2031-05-06</td>", schedules);
        Assert.Contains("<td>13:00 - 15:00</td>", schedules);

        // An overlapping time on the same day replaces that day's schedule instead of adding one.
        await Post(admin, page, "/office/mgmt/meeting/mgmt/edit?handler=AddSchedule", new Dictionary<string, string>
        {
            ["id"] = meetingId.ToString(), ["pager"] = "1", ["intScheduleId"] = firstId.ToString(), ["strScheduleStartDate"] = "2031-05-07",
            ["strScheduleStartTime"] = "14:00", ["strScheduleEndTime"] = "16:00", ["strMeetingAgenda"] = "Day two, later"
        });
        // The meeting still has two schedules, the first day and the second day, and the second
        // day's latest start is now 14:00. So the overlapping 14:00 to 16:00 post replaced the
        // 13:00 schedule instead of adding a third.
        Assert.Equal("2|14:00:00", (string)Scalar($"SELECT count(*) || '|' || max(start_time) FILTER (WHERE start_date = '2031-05-07') FROM org_meeting_schedule WHERE meeting_id = {meetingId}"));

        // Deleting the first day: posted, and by the meeting's responsible person only.
        string deleteSchedule = $"/office/mgmt/meeting/mgmt/edit?handler=DeleteSchedule&id={meetingId}&pager=1&intScheduleId={firstId}";
        // This plain GET of the handler URL is not expected to delete anything. The count check
        // below, made after the attendee's post as well, shows the schedule survived both.
        await admin.GetAsync(deleteSchedule);
        await Post(attendee, page, deleteSchedule, new Dictionary<string, string>());
        // The schedule is still there after the GET by the admin and the post by an attendee, who
        // is not the meeting's responsible person.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_meeting_schedule WHERE schedule_id = {firstId}"));
        await Post(admin, page, deleteSchedule, new Dictionary<string, string>());
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_meeting_schedule WHERE schedule_id = {firstId}"));
        // After the admin's post only the first schedule is gone. The second day's schedule
        // remains.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_meeting_schedule WHERE meeting_id = {meetingId}"));
    }

    [Fact]
    public async Task Edit_page_saves_the_meeting_with_its_attachments()
    {
        (HttpClient admin, _) = await SignedIn("10.63.4.1");
        // The meeting starts unpublished. The edit post below publishes it, and the check after it
        // confirms is_published became true.
        long meetingId = await NewMeeting(admin, NewId("Review "), NewRoom(NewId("Room ")), "", published: false);
        string page = $"/office/mgmt/meeting/mgmt/edit?id={meetingId}&pager=1";
        // The edit page carries a temporary GUID in a hidden field. Files uploaded under that id
        // are attached to the meeting when the edit form is posted back with the same strTempGuid.
        string tempId = Regex.Match(await admin.GetStringAsync(page), "name=\"strTempGuid\" value=\"([^\"]+)\"").Groups[1].Value;
        // The uploader takes a multipart form with the anti-forgery token and two files under the
        // same field name, one text file and one PNG.
        MultipartFormDataContent files = new MultipartFormDataContent
        {
            { new StringContent(await Token(admin, page)), "__RequestVerificationToken" },
            { new ByteArrayContent("the agenda"u8.ToArray()), "uploadFiles", "agenda.txt" },
            { new ByteArrayContent(Png()), "uploadFiles", "room.png" }
        };
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/office/attach/uploader?id=" + tempId, files)).StatusCode);
        string title = NewId("Review moved ");

        // Saving the edit form renders the page again rather than redirecting. The response
        // therefore carries the new title, the saved message and the links to the attachments.
        HttpResponseMessage saved = await Post(admin, page, page, new Dictionary<string, string>
        {
            ["strTitle"] = title, ["strStartDate"] = "2031-06-01", ["strStartTime"] = "10:00", ["strEndTime"] = "11:00",
            ["isPublished"] = "true", ["strMeetingContent"] = "New agenda", ["Attendee"] = "1", ["strTempGuid"] = tempId
        });

        string edit = await AppFixture.Text(saved);
        Assert.Contains($"name=\"strTitle\" value=\"{title}\"", edit);
        Assert.Contains("The meeting is saved.", edit);
        Assert.Equal($"{title}|2031-06-01|10:00:00|true|New agenda|1", (string)Scalar($"SELECT title || '|' || start_date || '|' || start_time || '|' || is_published || '|' || meeting_content || '|' || attendee FROM org_meeting WHERE meeting_id = {meetingId}"));
        string attachmentId = (string)Scalar($"SELECT attachment_id FROM org_meeting WHERE meeting_id = {meetingId}");
        // Both uploaded files became rows under the meeting's attachment id, with the attach type
        // set to meeting.
        Assert.Equal(2L, Scalar($"SELECT count(*) FROM org_attachment WHERE attachment_id = '{attachmentId}' AND attach_type = 'meeting'"));
        string agenda = (string)Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = '{attachmentId}' AND name = 'agenda.txt'");
        Assert.Contains($"/office/attach/download?guid={agenda}", edit);
        // The download link from the page returns the uploaded file's contents unchanged.
        Assert.Equal("the agenda", await (await admin.GetAsync("/office/attach/download?guid=" + agenda)).Content.ReadAsStringAsync());

        // The HomePicture handler sets the meeting's home picture. The check that follows shows it
        // is the file guid of the uploaded PNG, not of the text file.
        JsonElement picture = await Json(await admin.GetAsync(page + "&handler=HomePicture"));
        Assert.Equal("true", picture.GetProperty("success").GetString());
        Assert.Equal((string)Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = '{attachmentId}' AND name = 'room.png'"),
            (string)Scalar($"SELECT home_picture FROM org_meeting WHERE meeting_id = {meetingId}"));

        // DeleteFile is posted with no fields besides the token. It clears the meeting's
        // attachment id to an empty string and removes every attachment row under the old id.
        Assert.Equal("true", (await Json(await Post(admin, page, page + "&handler=DeleteFile", new Dictionary<string, string>()))).GetProperty("success").GetString());
        Assert.Equal("", (string)Scalar($"SELECT attachment_id FROM org_meeting WHERE meeting_id = {meetingId}"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_attachment WHERE attachment_id = '{attachmentId}'"));
    }

    [Fact]
    public async Task Rich_text_image_is_uploaded_and_served()
    {
        (HttpClient admin, _) = await SignedIn("10.63.13.1");
        MultipartFormDataContent form = new MultipartFormDataContent { { new ByteArrayContent(Png()) { Headers = { ContentType = new("image/png") } }, "upload", "photo.png" } };

        // The image endpoint answers with JSON holding "uploaded" as a number, the file name and
        // the URL to fetch the image from.
        JsonElement uploaded = await Json(await admin.PostAsync("/office/mgmt/meeting/mgmt/upload_image", form));

        Assert.Equal(1, uploaded.GetProperty("uploaded").GetInt32());
        Assert.Equal("photo.png", uploaded.GetProperty("fileName").GetString());
        HttpResponseMessage image = await admin.GetAsync(uploaded.GetProperty("url").GetString());
        Assert.Equal(HttpStatusCode.OK, image.StatusCode);
        // The image served back has the same bytes as the upload.
        Assert.Equal(Png(), await image.Content.ReadAsByteArrayAsync());

        MultipartFormDataContent text = new MultipartFormDataContent { { new ByteArrayContent("x"u8.ToArray()) { Headers = { ContentType = new("text/plain") } }, "upload", "x.txt" } };
        // A text/plain upload is refused, with "uploaded" set to 0.
        Assert.Equal(0, (await Json(await admin.PostAsync("/office/mgmt/meeting/mgmt/upload_image", text))).GetProperty("uploaded").GetInt32());
    }

    [Fact]
    public async Task Attendee_sees_a_published_meeting_in_his_lists_and_its_info()
    {
        (HttpClient admin, _) = await SignedIn("10.63.5.1");
        (HttpClient attendee, long attendeeId) = await SignedIn("10.63.5.2");
        string room = NewId("Room ");
        string title = NewId("Planning ");
        long meetingId = await NewMeeting(admin, title, NewRoom(room), attendeeId.ToString());
        string attendeeName = (string)Scalar($"SELECT user_name FROM org_user WHERE id = {attendeeId}");

        string mine = await AppFixture.Text(await attendee.GetAsync("/office/meeting/index"));
        Assert.Contains($"<a href=\"info?id={meetingId}\">{title}</a>", mine);
        Assert.Contains($"<td>{room}</td>", mine);
        Assert.Contains($"<td>{attendeeName}</td>", mine);
        // The query_id parameter narrows the user's own list to one meeting, and the meeting still
        // appears.
        Assert.Contains($"<a href=\"info?id={meetingId}\">{title}</a>", await AppFixture.Text(await attendee.GetAsync("/office/meeting/index?query_id=" + meetingId)));

        string all = await AppFixture.Text(await attendee.GetAsync("/office/meeting/all"));
        Assert.Contains($"<a href=\"info?id={meetingId}\">{title}</a>", all);

        string info = await AppFixture.Text(await attendee.GetAsync("/office/meeting/info?id=" + meetingId));
        Assert.Contains($"<h2 id=\"title\">{title}</h2>", info);
        Assert.Contains("2031-05-06 09:00->10:30", info);
        Assert.Contains($"<p id=\"attendees\">{attendeeName}</p>", info);
        // The meeting content entered as HTML is written into the info page as markup.
        Assert.Contains("<p>Agenda of " + title + "</p>", info);

        JsonElement selected = await Json(await attendee.GetAsync($"/office/meeting/index?handler=SelectRoom&query_id={meetingId}"));
        // The SelectRoom handler returns a "result" array whose first item carries the meeting's
        // room name.
        Assert.Equal(room, selected.GetProperty("result")[0].GetProperty("room_name").GetString());
    }

    [Fact]
    public async Task Attendee_writes_minutes_with_a_file_then_edits_them()
    {
        (HttpClient admin, _) = await SignedIn("10.63.6.1");
        (HttpClient attendee, long attendeeId) = await SignedIn("10.63.6.2");
        long meetingId = await NewMeeting(admin, NewId("Retro "), NewRoom(NewId("Room ")), attendeeId.ToString());
        string guid = Guid.NewGuid().ToString("N");
        // Builds the temp folder in the form the app reads: TempPath with its {guid} placeholder
        // replaced, plus "/file". The file put there stands in for an upload made before the
        // minutes are posted.
        string temp = ExpressOA.Common.SystemConfig.TempPath.Replace("{guid}", guid) + "/file";
        Directory.CreateDirectory(temp);
        File.WriteAllText(Path.Combine(temp, "notes.txt"), "notes");

        long recordId = await WriteMinutes(attendee, meetingId, "<p>We agreed.</p>", guid);

        Assert.True(recordId > 0);
        Assert.Equal($"<p>We agreed.</p>|{attendeeId}", (string)Scalar($"SELECT record_content || '|' || user_id FROM org_meeting_minutes WHERE record_id = {recordId}"));
        // After saving, the files sit in a folder named after the new record id, under
        // attachment_repair/file in the attachment path.
        string folder = ExpressOA.Common.SystemConfig.AttachmentPath + "/attachment_repair/file/" + recordId + "/";
        Assert.Equal("notes", File.ReadAllText(folder + "notes.txt"));
        // The temp folder was moved or removed when the minutes were saved, so it no longer
        // exists.
        Assert.False(Directory.Exists(temp));
        Assert.Contains("<td><p>We agreed.</p></td>", await AppFixture.Text(await attendee.GetAsync("/office/meeting/record?id=" + meetingId)));
        // The admin's info page for the meeting also shows the minutes the attendee wrote.
        Assert.Contains("<p>We agreed.</p>", await AppFixture.Text(await admin.GetAsync("/office/mgmt/meeting/mgmt/info?id=" + meetingId)));

        string editUrl = "/office/meeting/record_edit?id=" + meetingId;
        string edit = await AppFixture.Text(await attendee.GetAsync(editUrl));
        // The edit page puts the stored minutes into the textarea as they are, markup included,
        // and lists the attached file.
        Assert.Contains("<textarea name=\"strRecordContent\"><p>We agreed.</p></textarea>", edit);
        Assert.Contains("notes.txt", edit);
        // The temp GUID here starts with "../", so the folder it names is one level above the
        // normal temp folder. After the edit is posted, the check below expects the file placed
        // there to still exist.
        string outside = "../" + NewId("outside");
        Directory.CreateDirectory(ExpressOA.Common.SystemConfig.TempPath.Replace("{guid}", outside) + "/file");
        File.WriteAllText(ExpressOA.Common.SystemConfig.TempPath.Replace("{guid}", outside) + "/file/kept.txt", "kept");
        await Post(attendee, editUrl, editUrl, new Dictionary<string, string> { ["strRecordContent"] = "<p>We agreed twice.</p>", ["strTempGuid"] = outside });
        Assert.True(File.Exists(ExpressOA.Common.SystemConfig.TempPath.Replace("{guid}", outside) + "/file/kept.txt"));
        // count(*) OVER () adds the total row count to each row. "|1" shows the edit changed the
        // one existing record instead of adding a second.
        Assert.Equal("<p>We agreed twice.</p>|1", (string)Scalar($"SELECT record_content || '|' || count(*) OVER () FROM org_meeting_minutes WHERE meeting_id = {meetingId}"));

        // DeleteFile takes the record's folder and the file name as query parameters. The folder
        // is URL-escaped because it contains slashes.
        await attendee.GetAsync($"{editUrl}&handler=DeleteFile&attach={Uri.EscapeDataString(folder)}&data=notes.txt");
        Assert.False(File.Exists(folder + "notes.txt"));
    }

    [Fact]
    public async Task Admin_writes_and_edits_his_minutes_on_the_admin_pages()
    {
        (HttpClient admin, long adminId) = await SignedIn("10.63.7.1");
        long meetingId = await NewMeeting(admin, NewId("Board "), NewRoom(NewId("Room ")), "");
        string url = "/office/mgmt/meeting/mgmt/record?id=" + meetingId;

        // The admin pages have their own record page, which redirects after saving just like the
        // users' page.
        Assert.Equal(HttpStatusCode.Redirect, (await Post(admin, url, url, new Dictionary<string, string> { ["strRecordContent"] = "Board minutes", ["strTempGuid"] = "" })).StatusCode);
        Assert.Equal($"Board minutes|{adminId}", (string)Scalar($"SELECT record_content || '|' || user_id FROM org_meeting_minutes WHERE meeting_id = {meetingId}"));
        Assert.Contains("<td>Board minutes</td>", await AppFixture.Text(await admin.GetAsync(url)));

        string editUrl = "/office/mgmt/meeting/mgmt/record_edit?id=" + meetingId;
        Assert.Contains("<textarea name=\"strRecordContent\">Board minutes</textarea>", await AppFixture.Text(await admin.GetAsync(editUrl)));
        // The admin's record edit page edits the record written above in place. The check below
        // finds only the amended text.
        await Post(admin, editUrl, editUrl, new Dictionary<string, string> { ["strRecordContent"] = "Board minutes, amended", ["strTempGuid"] = "" });
        Assert.Equal("Board minutes, amended", (string)Scalar($"SELECT record_content FROM org_meeting_minutes WHERE meeting_id = {meetingId}"));
    }

    [Fact]
    public async Task Meeting_is_deleted_with_its_schedules_and_minutes()
    {
        (HttpClient admin, _) = await SignedIn("10.63.8.1");
        (HttpClient attendee, long attendeeId) = await SignedIn("10.63.8.2");
        long meetingId = await NewMeeting(admin, NewId("Closing "), NewRoom(NewId("Room ")), attendeeId.ToString());
        long recordId = await WriteMinutes(attendee, meetingId, "Done.");
        Assert.True(recordId > 0);

        // The URL takes the meeting id and the list page. The redirect goes back to that page of
        // the admin list.
        HttpResponseMessage deleted = await admin.GetAsync($"/office/mgmt/meeting/mgmt/delete/{meetingId}/2");

        Assert.Equal(HttpStatusCode.Redirect, deleted.StatusCode);
        Assert.Equal("/office/mgmt/meeting/mgmt/index?pager=2", deleted.Headers.Location.OriginalString);
        // Adds the counts from the three tables into one number, so 0 means the meeting, its
        // schedules and its minutes are all gone.
        Assert.Equal(0L, Scalar($"SELECT (SELECT count(*) FROM org_meeting WHERE meeting_id = {meetingId}) + (SELECT count(*) FROM org_meeting_schedule WHERE meeting_id = {meetingId})" +
            $" + (SELECT count(*) FROM org_meeting_minutes WHERE meeting_id = {meetingId})"));
        // Deleting a meeting writes one log entry whose remark contains the meeting id.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_log WHERE remark LIKE '%删除编号为{meetingId}的会议%'"));
    }

    [Fact]
    public async Task Non_participant_can_neither_write_minutes_nor_see_an_unpublished_meeting()
    {
        (HttpClient admin, _) = await SignedIn("10.63.9.1");
        (HttpClient outsider, _) = await SignedIn("10.63.9.2");
        string title = NewId("Private ");
        // The meeting lists user 1 as its attendee, not the outsider, and stays unpublished.
        long meetingId = await NewMeeting(admin, title, NewRoom(NewId("Room ")), "1", published: false);

        // WriteMinutes still gets a redirect, so its own assert passes. Only the count below shows
        // that nothing was written.
        await WriteMinutes(outsider, meetingId, "Not mine to write.");
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_meeting_minutes WHERE meeting_id = {meetingId}"));

        string info = await AppFixture.Text(await outsider.GetAsync("/office/meeting/info?id=" + meetingId));
        Assert.DoesNotContain(title, info);
        Assert.Contains("The meeting does not exist or you may not view it.", info);
        Assert.DoesNotContain(title, await AppFixture.Text(await outsider.GetAsync("/office/meeting/all")));
        Assert.DoesNotContain(title, await AppFixture.Text(await outsider.GetAsync("/office/meeting/index")));
    }

    [Fact]
    public async Task Minutes_of_another_user_cannot_be_edited()
    {
        (HttpClient admin, _) = await SignedIn("10.63.10.1");
        (HttpClient author, long authorId) = await SignedIn("10.63.10.2");
        (HttpClient other, long otherId) = await SignedIn("10.63.10.3");
        // Both users are attendees, with their numeric ids joined by a comma.
        long meetingId = await NewMeeting(admin, NewId("Sync "), NewRoom(NewId("Room ")), authorId + "," + otherId);
        long recordId = await WriteMinutes(author, meetingId, "Author's words");
        string editUrl = "/office/meeting/record_edit?id=" + meetingId;

        // The other attendee names the author's record in the cookie the edit page reads.
        other.DefaultRequestHeaders.Add("Cookie", "intRecordId=" + recordId);
        // With the author's record id in the cookie, the other attendee's edit page still doesn't
        // show the author's text.
        Assert.DoesNotContain("Author's words", await AppFixture.Text(await other.GetAsync(editUrl)));
        await Post(other, editUrl, editUrl, new Dictionary<string, string> { ["strRecordContent"] = "Overwritten", ["strTempGuid"] = "" });

        // The author's text is unchanged and the meeting still has one record, so the post with
        // the cookie neither overwrote it nor added a record.
        Assert.Equal("Author's words|1", (string)Scalar($"SELECT record_content || '|' || count(*) OVER () FROM org_meeting_minutes WHERE meeting_id = {meetingId}"));
    }

    /// <summary>
    /// The three cases are a missing title, a date that can't be parsed, and an end time before the
    /// start. The first argument gives each case its own client address.
    /// </summary>
    [Theory]
    [InlineData(1, "", "2031-05-06", "09:00", "10:00")]
    [InlineData(2, "Title", "not a date", "09:00", "10:00")]
    [InlineData(3, "Title", "2031-05-06", "11:00", "10:00")]
    public async Task Meeting_without_a_title_or_a_valid_time_is_refused(int n, string title, string date, string start, string end)
    {
        (HttpClient admin, _) = await SignedIn("10.63.11." + n);
        string marker = NewId("Agenda ");

        HttpResponseMessage posted = await Post(admin, "/office/mgmt/meeting/mgmt/new", "/office/mgmt/meeting/mgmt/new", new Dictionary<string, string>
        {
            ["strTitle"] = title, ["strStartDate"] = date, ["strStartTime"] = start, ["strEndTime"] = end, ["strMeetingContent"] = marker, ["strTempGuid"] = ""
        });

        // A refused meeting is shown again with status 200 instead of the redirect that a saved
        // one gets.
        Assert.Equal(HttpStatusCode.OK, posted.StatusCode);
        Assert.Contains("Enter the title, the date and the times of the meeting.", await AppFixture.Text(posted));
        // The unique agenda text is how the test looks for a row, since the first case posts no
        // title to search by.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_meeting WHERE meeting_content = '{marker}'"));
    }

    /// <summary>
    /// An empty message means the page must show an empty message paragraph. null means the
    /// schedule list page is not checked for a message at all.
    /// </summary>
    [Theory]
    [InlineData(1, "/office/meeting/info?id=999999999", "The meeting does not exist or you may not view it.")]
    [InlineData(2, "/office/meeting/record?id=999999999", "")]
    [InlineData(3, "/office/meeting/record_edit?id=999999999", "")]
    [InlineData(4, "/office/mgmt/meeting/mgmt/info?id=999999999", "The meeting does not exist.")]
    [InlineData(5, "/office/mgmt/meeting/mgmt/edit?id=999999999", "The meeting does not exist.")]
    [InlineData(6, "/office/mgmt/meeting/mgmt/record?id=999999999", "The meeting does not exist.")]
    [InlineData(7, "/office/mgmt/meeting/mgmt/record_edit?id=999999999", "You have written no minutes for this meeting.")]
    [InlineData(8, "/office/mgmt/meeting/mgmt/schedule_list?id=999999999", null)]
    public async Task Pages_of_an_unknown_meeting_show_no_meeting(int n, string url, string message)
    {
        (HttpClient client, _) = await SignedIn("10.63.14." + n);

        HttpResponseMessage response = await client.GetAsync(url);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        string page = await AppFixture.Text(response);
        // No table cell on the page means no rows of any meeting were shown for the unknown id.
        Assert.DoesNotContain("<td>", page);
        if (message != null)
        {
            Assert.Contains($"<p id=\"message\">{message}</p>", page);
        }
    }

    [Fact]
    public async Task Room_without_a_name_or_unknown_room_is_refused()
    {
        (HttpClient admin, _) = await SignedIn("10.63.12.1");
        const string page = "/office/mgmt/meeting/room/index";
        string city = NewId("City ");

        // Only a city is posted, with no room name. The unique city lets the test prove that no
        // room row was created.
        JsonElement added = await Json(await Post(admin, page, page + "?handler=AddRoom", new Dictionary<string, string> { ["strCity"] = city }));
        Assert.Equal("false", added.GetProperty("success").GetString());
        // A refused room comes back with success "false" and a message that is not empty.
        Assert.NotEqual("", added.GetProperty("message").GetString());
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_meeting_room WHERE city = '{city}'"));

        // Deleting or updating a room id that doesn't exist also returns success "false".
        Assert.Equal("false", (await Json(await admin.GetAsync(page + "?handler=DeleteRoom&intRoomId=999999"))).GetProperty("success").GetString());
        JsonElement updated = await Json(await Post(admin, page, page + "?handler=UpdateRoom", new Dictionary<string, string> { ["intRoomId"] = "999999", ["strRoomName"] = "x" }));
        Assert.Equal("false", updated.GetProperty("success").GetString());
    }
}
