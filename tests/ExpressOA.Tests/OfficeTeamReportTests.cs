/*
 * Exercises the office team and work-report pages end to end through HTTP clients, and checks
 * results both in the returned HTML and by querying PostgreSQL directly. Helpers insert users
 * straight into org_user and sign them in. Before each form post they fetch the anti-forgery token
 * from a page, and they upload files under a temporary id that a later team, comment or report
 * post attaches by the same id. All tests share the "app" collection fixture and its database, so
 * names get random suffixes to keep lookups by subject or title unique. Order matters: uploads
 * precede the post that claims their temp id, and a team must exist before edit, log, file or
 * comment posts.
 */
using System.Net;
using System.Text.RegularExpressions;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Teams (create, members, log, files, comments, delete) and work reports (write, received and sent lists, read, delete).
/// </summary>
[Collection("app")]
public class OfficeTeamReportTests
{
    /// <summary>
    /// Written as the password column of every user NewUser inserts; SignedIn always sends
    /// AppFixture.AdminPassword and asserts a redirect, so every test login relies on this value
    /// matching that password.
    /// </summary>
    private const string PasswordHash = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";

    /// <summary>
    /// Shared collection fixture supplying the connection string, HTTP clients, the Sql helper and
    /// sign-in.
    /// </summary>
    private readonly AppFixture app;

    public OfficeTeamReportTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Opens a new connection per call and returns the first column of the first row. It is also
    /// used for INSERTs, whose result is ignored. The boxed type follows the column: count(*) comes
    /// back as long, hence the 0L and 1L in assertions, while completed_percent is compared with a
    /// plain int.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Appends the first 10 hex digits of a hyphen-free GUID, so NewId("Search ") is 17 characters
    /// and name[7..] strips the 7-character prefix, leaving only the random part.
    /// </summary>
    private static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// A user with the administrator's password; returns its login id and numeric id.
    /// </summary>
    private (string login, long id) NewUser()
    {
        string login = NewId("t");
        // The user_name "Name {login}" is what the work page later shows for a participator.
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, dept_id) VALUES ('{login}', 'Name {login}', '{PasswordHash}', 1)");
        // The insert does not return the generated id, so it is read back by the unique login.
        return (login, Convert.ToInt64(Scalar($"SELECT id FROM org_user WHERE user_id = '{login}'")));
    }

    /// <summary>
    /// Each test signs in from its own 10.62.x.y address so clients do not share per-address state;
    /// a redirect is taken as a successful sign-in.
    /// </summary>
    private async Task<HttpClient> SignedIn(string ip, string login = AppFixture.AdminUser)
    {
        HttpClient client = app.NewClient(ip);
        HttpResponseMessage response = await AppFixture.SignIn(client, login, AppFixture.AdminPassword);
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return client;
    }

    /// <summary>
    /// Scrapes the hidden __RequestVerificationToken value from the page's HTML; the regex depends
    /// on the exact attribute order name, type, value.
    /// </summary>
    private static async Task<string> Token(HttpClient client, string url) =>
        Regex.Match(await client.GetStringAsync(url), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>
    /// Adds the token to the caller's dictionary, so that dictionary is modified. The token is read
    /// with a GET of tokenPage, or of the posted page itself when tokenPage is null; delete posts
    /// pass an empty form.
    /// </summary>
    private static async Task<HttpResponseMessage> Post(HttpClient client, string page, Dictionary<string, string> form, string tokenPage = null)
    {
        form["__RequestVerificationToken"] = await Token(client, tokenPage ?? page);
        return await client.PostAsync(page, new FormUrlEncodedContent(form));
    }

    private static async Task<string> Get(HttpClient client, string url) => await AppFixture.Text(await client.GetAsync(url));

    /// <summary>
    /// The token comes from the uploader page for the same temp id, and the file goes in the
    /// "uploadFiles" part; the tempId is what a later strTempGuid or hidAttachmentId refers to.
    /// </summary>
    private static async Task Upload(HttpClient client, string tempId, string name, string content)
    {
        MultipartFormDataContent form = new MultipartFormDataContent();
        form.Add(new StringContent(await Token(client, "/office/attach/uploader?id=" + tempId)), "__RequestVerificationToken");
        form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(content)), "uploadFiles", name);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/office/attach/uploader?id=" + tempId, form)).StatusCode);
    }

    /// <summary>
    /// Creates a team through the new page; returns its id.
    /// </summary>
    private async Task<long> NewTeam(HttpClient client, string name)
    {
        // An empty strTempGuid posts no attachments. The id is looked up by subject afterwards,
        // which only works because NewId makes the subject unique.
        string page = await AppFixture.Text(await Post(client, "/office/team/new", new Dictionary<string, string>
        {
            ["strName"] = name, ["strCompletedPercent"] = "0", ["strTeamContent"] = "About " + name, ["strTempGuid"] = ""
        }));
        Assert.Contains("The team has been successfully created.", page);
        return Convert.ToInt64(Scalar($"SELECT id FROM org_team WHERE subject = '{name}'"));
    }

    /// <summary>
    /// Covers creator, participator and outsider visibility, the log page, paging and the edit
    /// form's re-display of members.
    /// </summary>
    [Fact]
    public async Task A_team_created_with_members_is_seen_by_them_with_its_log()
    {
        (string memberLogin, long memberId) = NewUser();
        (string outsiderLogin, _) = NewUser();
        HttpClient admin = await SignedIn("10.62.1.1");
        string name = NewId("Team ");
        long teamId = await NewTeam(admin, name);
        // The creator is stored as the numeric id of the signed-in administrator, which is 1.
        Assert.Equal(1L, Scalar($"SELECT creator FROM org_team WHERE id = {teamId}"));

        string edited = await AppFixture.Text(await Post(admin, $"/office/team/edit?id={teamId}&pager=1", new Dictionary<string, string>
        {
            ["strName"] = name, ["strCompletedPercent"] = "40", ["strStatus"] = "In Progress", ["strTeamContent"] = "Plan",
            ["ToId"] = "1,", ["ParticipatorId"] = memberId + ",", ["ParticipatorName"] = "Member", ["ManagerId"] = "1,", ["ManagerName"] = "Administrator"
        }));
        Assert.Contains("The team has been successfully updated.", edited);
        Assert.Equal(40, Scalar($"SELECT completed_percent FROM org_team WHERE id = {teamId} AND status = 'In Progress'"));
        // Participator ids are posted with a trailing comma and stored wrapped in commas; memberId
        // 42 posted as "42," is stored as ",42,".
        Assert.Equal($",{memberId},", Scalar($"SELECT participators FROM team WHERE id = {teamId}"));

        string logged = await AppFixture.Text(await Post(admin, $"/office/team/log?id={teamId}", new Dictionary<string, string>
        {
            ["strProgress"] = "Kick-off", ["strLogContent"] = "First steps taken", ["strTempGuid"] = ""
        }));
        Assert.Contains("The log has been saved.", logged);

        string other = NewId("Other ");
        // Adds a member row for id memberId * 10 + 1; for memberId 42 that is 421, whose text
        // begins with "42". The member must still not see this team, so matching membership by a
        // prefix of the id text would break the next assertions.
        Scalar($"INSERT INTO org_team_member (team_id, user_id, member_role) VALUES ({await NewTeam(admin, other)}, {memberId * 10 + 1}, 'P')");
        HttpClient member = await SignedIn("10.62.1.2", memberLogin);
        string list = await Get(member, "/office/team/index");
        Assert.Contains(name, list);
        Assert.DoesNotContain(other, list);
        string paged = NewId("Paged ");
        // Eleven more teams created by the member, each with the next highest id, push "01", the
        // lowest, off the first page of the list and onto page 2.
        for (int i = 1; i <= 11; i++)
            Scalar($"INSERT INTO org_team (id, subject, creator) VALUES ((SELECT coalesce(max(id), 0) + 1 FROM org_team), '{paged} {i:00}', {memberId})");
        Assert.DoesNotContain($"{paged} 01", await Get(member, "/office/team/index"));
        Assert.Contains($"{paged} 01", await Get(member, "/office/team/index?pager=2"));
        string log = await Get(member, $"/office/team/log?id={teamId}");
        Assert.Contains("First steps taken", log);
        Assert.Contains("Kick-off", log);
        Assert.Contains("Administrator", log);
        // The edit form must re-show the comma-terminated participator id and the manager name
        // that were posted.
        string form = await Get(member, $"/office/team/edit?id={teamId}&pager=1");
        Assert.Contains($"value=\"{memberId},\"", form);
        Assert.Contains("value=\"Administrator\"", form);

        // A signed-in user who is neither creator nor member must not find the team in the list.
        HttpClient outsider = await SignedIn("10.62.1.3", outsiderLogin);
        Assert.DoesNotContain(name, await Get(outsider, "/office/team/index"));
    }

    /// <summary>
    /// Everything the edit form would set is posted to the new page at once, then checked in the
    /// edit form's value attributes.
    /// </summary>
    [Fact]
    public async Task A_team_made_on_new_opens_on_edit_with_its_members_status_and_percent()
    {
        (_, long memberId) = NewUser();
        HttpClient admin = await SignedIn("10.62.8.1");
        string name = NewId("Made ");
        await Post(admin, "/office/team/new", new Dictionary<string, string>
        {
            ["strName"] = name, ["strCompletedPercent"] = "25", ["strStatus"] = "In Progress", ["strTeamContent"] = "Plan", ["strTempGuid"] = "",
            ["ToId"] = "1,", ["ParticipatorId"] = memberId + ",", ["ParticipatorName"] = "Member", ["ManagerId"] = "1,", ["ManagerName"] = "Administrator"
        });
        string form = await Get(admin, $"/office/team/edit?id={Scalar($"SELECT id FROM org_team WHERE subject = '{name}'")}&pager=1");
        Assert.DoesNotContain("Error", form);
        foreach (string value in new[] { "1,", memberId + ",", "Member", "Administrator", "In Progress", "25" })
            Assert.Contains($"value=\"{value}\"", form);
        // Rich content keeps its markup but loses the onerror handler; the stored text is compared
        // exactly.
        string rich = NewId("Rich ");
        await Post(admin, "/office/team/new", new Dictionary<string, string>
        {
            ["strName"] = rich, ["strCompletedPercent"] = "0", ["strTeamContent"] = "<div class=\"note-editable\"><p>Plan</p><img src=\"x.png\" onerror=\"alert(1)\"></div>", ["strTempGuid"] = ""
        });
        Assert.Equal("<div class=\"note-editable\"><p>Plan</p><img src=\"x.png\"></div>", Scalar($"SELECT team_content FROM team WHERE subject = '{rich}'"));
    }

    /// <summary>
    /// A team with the given participator, made through the new and edit pages.
    /// </summary>
    private async Task<long> NewTeamWith(HttpClient admin, string name, long participatorId)
    {
        long teamId = await NewTeam(admin, name);
        await Post(admin, $"/office/team/edit?id={teamId}&pager=1", new Dictionary<string, string>
        {
            ["strName"] = name, ["strCompletedPercent"] = "60", ["strStatus"] = "In Progress", ["strTeamContent"] = "Work of " + name,
            ["ToId"] = "1,", ["ParticipatorId"] = participatorId + ",", ["ParticipatorName"] = "Member", ["ManagerId"] = "", ["ManagerName"] = ""
        });
        return teamId;
    }

    [Fact]
    public async Task Teams_are_searched_among_the_users_own()
    {
        (string memberLogin, long memberId) = NewUser();
        (string outsiderLogin, _) = NewUser();
        HttpClient admin = await SignedIn("10.62.6.1");
        string name = NewId("Search ");
        await NewTeamWith(admin, name, memberId);

        HttpClient member = await SignedIn("10.62.6.2", memberLogin);
        // Searches by the random part of the name, by a word of the content and by today's date
        // range; the team was created today, so exactly one match is expected.
        string found = await AppFixture.Text(await Post(member, "/office/team/query", new Dictionary<string, string>
        {
            ["strName"] = name[7..], ["strTeamContent"] = "Work", ["strBeginDate"] = DateTime.Today.ToString("yyyy-MM-dd"), ["strEndDate"] = DateTime.Today.ToString("yyyy-MM-dd")
        }));
        Assert.Contains(name, found);
        Assert.Contains("<p id=\"total-items\">1</p>", found);
        Assert.Contains("Administrator", found);

        HttpClient outsider = await SignedIn("10.62.6.3", outsiderLogin);
        // The same name search from a user outside the team must count zero.
        string none = await AppFixture.Text(await Post(outsider, "/office/team/query", new Dictionary<string, string> { ["strName"] = name[7..] }));
        Assert.Contains("<p id=\"total-items\">0</p>", none);
    }

    /// <summary>
    /// The work page must show the team's content, its people, its files and its percent to a
    /// member, and deny an outsider both the work and file pages.
    /// </summary>
    [Fact]
    public async Task The_work_page_shows_a_team_with_its_people_and_files_to_its_members()
    {
        (string memberLogin, long memberId) = NewUser();
        (string outsiderLogin, _) = NewUser();
        HttpClient admin = await SignedIn("10.62.7.1");
        string name = NewId("Work ");
        long teamId = await NewTeamWith(admin, name, memberId);
        string tempId = Guid.NewGuid().ToString("N");
        // Uploaded under tempId first; the file post below then attaches it to the team by that
        // id.
        await Upload(admin, tempId, "charter.txt", "team charter");
        await Post(admin, $"/office/team/file?id={teamId}", new Dictionary<string, string> { ["strTempGuid"] = tempId });

        HttpClient member = await SignedIn("10.62.7.2", memberLogin);
        string page = await Get(member, $"/office/team/work?id={teamId}");
        Assert.Contains(name, page);
        Assert.Contains("Work of " + name, page);
        Assert.Contains($"Name {memberLogin}", page);
        Assert.Contains("charter.txt", page);
        // 60% comes from the edit made in NewTeamWith.
        Assert.Contains("60%", page);
        Assert.Contains("leftNavi", page);
        Assert.Contains("if (\"1\" == 1)", page);
        // The attach row is keyed by the team id; downloading it as the member must return the
        // uploaded text.
        string guid = (string)Scalar($"SELECT file_id FROM attach WHERE tbl_id = {teamId}");
        Assert.Equal("team charter", await (await member.GetAsync("/office/attach/download?guid=" + guid)).Content.ReadAsStringAsync());

        HttpClient outsider = await SignedIn("10.62.7.3", outsiderLogin);
        string denied = await Get(outsider, $"/office/team/work?id={teamId}");
        // Outsiders get the denial text and none of the team's content or file names.
        Assert.Contains("您没有此权限", denied);
        Assert.DoesNotContain("charter.txt", denied);
        Assert.DoesNotContain("Work of " + name, denied);
        string files = await Get(outsider, $"/office/team/file?id={teamId}");
        Assert.Contains("您没有此权限", files);
        Assert.DoesNotContain("charter.txt", files);
    }

    [Fact]
    public async Task Files_uploaded_for_a_team_are_listed_and_deleted()
    {
        HttpClient admin = await SignedIn("10.62.2.1");
        long teamId = await NewTeam(admin, NewId("Files "));
        string tempId = Guid.NewGuid().ToString("N");
        await Upload(admin, tempId, "plan.txt", "team plan");
        string page = await AppFixture.Text(await Post(admin, $"/office/team/file?id={teamId}", new Dictionary<string, string> { ["strTempGuid"] = tempId }));
        Assert.Contains("plan.txt", page);
        string guid = (string)Scalar($"SELECT file_id FROM attach WHERE tbl_id = {teamId}");
        Assert.Equal("team plan", await (await admin.GetAsync("/office/attach/download?guid=" + guid)).Content.ReadAsStringAsync());

        // A GET to the DeleteFile handler with temp_guid=none removes the team's files; the reply
        // is a JSON string, hence the escaped quotes around 1,.
        string result = await (await admin.GetAsync($"/office/team/edit?handler=DeleteFile&id={teamId}&temp_guid=none")).Content.ReadAsStringAsync();
        Assert.Equal("\"1,\"", result);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM attach WHERE tbl_id = {teamId}"));
    }

    /// <summary>
    /// A comment carries an attachment through both strTempGuid and hidAttachmentId. Deleting the
    /// team must remove the team, its comments and that attachment row.
    /// </summary>
    [Fact]
    public async Task A_comment_with_a_file_is_shown_and_the_team_deleted_with_it()
    {
        HttpClient admin = await SignedIn("10.62.3.1");
        string name = NewId("Talk ");
        long teamId = await NewTeam(admin, name);
        string tempId = Guid.NewGuid().ToString("N");
        await Upload(admin, tempId, "notes.txt", "meeting notes");
        await Post(admin, $"/office/team/comment?id={teamId}", new Dictionary<string, string>
        {
            ["strCommentContent"] = "Agreed; next week", ["strTempGuid"] = tempId, ["hidAttachmentId"] = tempId
        });
        // comment_user_id is text, so the administrator's id is matched as '1'.
        Assert.Equal("Agreed; next week", Scalar($"SELECT comment_content FROM org_team_comment WHERE team_id = {teamId} AND comment_user_id = '1'"));
        string page = await Get(admin, $"/office/team/comment?id={teamId}");
        Assert.Contains("Agreed; next week", page);
        Assert.Contains("notes.txt", page);
        Assert.Contains(name, page);

        // A GET to the delete page must leave the team in place; only the POST below deletes it.
        await admin.GetAsync($"/office/team/delete?id={teamId}&pager=1");
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_team WHERE id = {teamId}"));
        HttpResponseMessage deleted = await Post(admin, $"/office/team/delete?id={teamId}&pager=1", new());
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_team WHERE id = {teamId}"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_team_comment WHERE team_id = {teamId}"));
        // The search is limited to the last minute so that older rows with the same name and type
        // do not count.
        Assert.Equal(0L, Scalar("SELECT count(*) FROM org_attachment WHERE name = 'notes.txt' AND attach_type = 'team_comment' AND user_id = 'admin' AND add_time > now() - interval '1 minute'"));
    }

    [Fact]
    public async Task Only_the_creator_a_leader_or_an_administrator_deletes_a_team()
    {
        (string login, _) = NewUser();
        HttpClient admin = await SignedIn("10.62.4.1");
        long teamId = await NewTeam(admin, NewId("Keep "));
        HttpClient other = await SignedIn("10.62.4.2", login);
        // A user who did not create the team posts a delete; the redirect keeps the pager value
        // and the team must remain.
        HttpResponseMessage response = await Post(other, $"/office/team/delete?id={teamId}&pager=2", new());
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("./?pager=2", response.Headers.Location.OriginalString);
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_team WHERE id = {teamId}"));
    }

    [Theory]
    [InlineData("", "0", "Name cannot be empty.")]
    [InlineData("Percent", "150", "Completed Percent must be 0-100.")]
    [InlineData("Percent", "x", "Completed Percent is not valid.")]
    public async Task A_team_needs_a_name_and_a_percent_from_0_to_100(string name, string percent, string message)
    {
        // The last address octet is the sum of the two lengths: 0+1=1, 7+3=10 and 7+1=8, so each
        // case signs in from a different address.
        HttpClient admin = await SignedIn("10.62.5." + (percent.Length + name.Length));
        string subject = name == "" ? "" : NewId(name);
        string page = await AppFixture.Text(await Post(admin, "/office/team/new", new Dictionary<string, string>
        {
            ["strName"] = subject, ["strCompletedPercent"] = percent, ["strTeamContent"] = "x", ["strTempGuid"] = ""
        }));
        Assert.Contains(message, page);
        // An empty name is not looked up, since counting rows with an empty subject would not
        // identify this post.
        if (subject != "")
        {
            Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_team WHERE subject = '{subject}'"));
        }
    }

    /// <summary>
    /// Sends a report from the signed-in user to the given users; returns the title.
    /// </summary>
    private async Task<string> SendReport(HttpClient client, string toIds, string tempId = "", string type = "2")
    {
        // ToId is a list of receiver ids; type defaults to "2", which the search test contrasts
        // with "3".
        string title = NewId("Report ");
        string page = await AppFixture.Text(await Post(client, "/office/workreport/new", new Dictionary<string, string>
        {
            ["ToId"] = toIds, ["strReportTitle"] = title, ["strReportType"] = type, ["strReportContent"] = "Done this week", ["strTempGuid"] = tempId
        }));
        Assert.Contains("The report has been sent.", page);
        return title;
    }

    /// <summary>
    /// Each receiver gets its own row, so a report is found by its unique title together with the
    /// receiver's id.
    /// </summary>
    private long ReportId(string title, long toId) => Convert.ToInt64(Scalar($"SELECT report_id FROM org_work_report WHERE report_title = '{title}' AND to_user_id = {toId}"));

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task A_report_is_in_the_receivers_and_the_senders_lists_and_each_deletes_its_copy(bool isSenderFirst)
    {
        (string login, long receiverId) = NewUser();
        // n makes the two cases sign in from 10.62.11.x and 10.62.12.x respectively.
        int n = isSenderFirst ? 2 : 1;
        HttpClient admin = await SignedIn($"10.62.{10 + n}.1");
        string tempId = Guid.NewGuid().ToString("N");
        await Upload(admin, tempId, "week.txt", "weekly figures");
        string title = await SendReport(admin, receiverId + ",", tempId);
        long reportId = ReportId(title, receiverId);

        HttpClient receiver = await SignedIn($"10.62.{10 + n}.2", login);
        string received = await Get(receiver, "/office/workreport/index");
        Assert.Contains(title, received);
        // The unread counter shows 1 before the receiver opens the report and 0 after reading it,
        // checked below.
        Assert.Contains("<span id=\"total-new\">1</span>", received);
        Assert.Contains(title, await Get(admin, "/office/workreport/sent/"));
        Assert.Contains(title, await Get(admin, $"/office/workreport/sent/read?id={reportId}"));

        // Deletes the sender's copy by GET and checks the redirect and that the sent list no
        // longer shows it; it is called before or after the receiver's delete depending on
        // isSenderFirst.
        async Task DeleteAsSender()
        {
            HttpResponseMessage response = await admin.GetAsync($"/office/workreport/sent/delete?id={reportId}&pager=1");
            Assert.Equal("./?pager=1", response.Headers.Location.OriginalString);
            Assert.DoesNotContain(title, await Get(admin, "/office/workreport/sent/"));
        }
        if (isSenderFirst)
        {
            await DeleteAsSender();
        }

        // Whichever side deletes first, the receiver must still read the content, sender and
        // attachment.
        string read = await Get(receiver, $"/office/workreport/read?id={reportId}&pager=1");
        Assert.Contains("Done this week", read);
        Assert.Contains("Administrator", read);
        Assert.Contains("week.txt", read);
        // The download guid is reached through the report's attachment_id, then fetched as the
        // receiver.
        string guid = (string)Scalar($"SELECT a.file_guid FROM org_attachment a JOIN org_work_report r ON r.attachment_id = a.attachment_id WHERE r.report_id = {reportId}");
        Assert.Equal("weekly figures", await (await receiver.GetAsync("/office/attach/download?guid=" + guid)).Content.ReadAsStringAsync());
        Assert.Contains("<span id=\"total-new\">0</span>", await Get(receiver, "/office/workreport/index"));

        HttpResponseMessage deleted = await receiver.GetAsync($"/office/workreport/delete?id={reportId}&pager=1");
        Assert.Equal("./?pager=1", deleted.Headers.Location.OriginalString);
        Assert.DoesNotContain(title, await Get(receiver, "/office/workreport/index"));
        if (!isSenderFirst)
        {
            Assert.Contains(title, await Get(admin, "/office/workreport/sent/"));
            await DeleteAsSender();
        }
        // Only after both copies are deleted must the row and its attachment be gone.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_work_report WHERE report_id = {reportId}"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_attachment WHERE file_guid = '{guid}'"));
    }

    [Fact]
    public async Task Only_the_receiver_reads_and_deletes_a_received_report_and_only_the_sender_a_sent_one()
    {
        (string receiverLogin, long receiverId) = NewUser();
        (string otherLogin, _) = NewUser();
        HttpClient admin = await SignedIn("10.62.20.1");
        // ToId is sent without a trailing comma here and is still accepted.
        string title = await SendReport(admin, receiverId.ToString());
        long reportId = ReportId(title, receiverId);
        HttpClient receiver = await SignedIn("10.62.20.2", receiverLogin);
        HttpClient other = await SignedIn("10.62.20.3", otherLogin);

        // Each pair is a caller who must be refused: others and the sender on the received view,
        // others and the receiver on the sent view.
        foreach ((HttpClient client, string url) in new[] { (other, "read"), (admin, "read"), (other, "sent/read"), (receiver, "sent/read") })
        {
            string page = await Get(client, $"/office/workreport/{url}?id={reportId}");
            Assert.Contains("This report cannot be read.", page);
            Assert.DoesNotContain("Done this week", page);
        }
        // Deletes by the wrong parties must not set delete_flag, which stays 0.
        await other.GetAsync($"/office/workreport/delete?id={reportId}");
        await other.GetAsync($"/office/workreport/sent/delete?id={reportId}");
        await receiver.GetAsync($"/office/workreport/sent/delete?id={reportId}");
        Assert.Equal(0, Scalar($"SELECT delete_flag FROM org_work_report WHERE report_id = {reportId}"));
    }

    [Fact]
    public async Task Reports_are_searched_in_both_lists_by_title_and_type()
    {
        (string login, long receiverId) = NewUser();
        HttpClient admin = await SignedIn("10.62.21.1");
        string weekly = await SendReport(admin, receiverId.ToString(), type: "2");
        string monthly = await SendReport(admin, receiverId.ToString(), type: "3");
        HttpClient receiver = await SignedIn("10.62.21.2", login);

        // The receiver filters by type "3" and the shared "Report" prefix, so only the monthly
        // report matches, and none of the receiver's own sent reports.
        string received = await AppFixture.Text(await Post(receiver, "/office/workreport/query", new Dictionary<string, string> { ["strType"] = "3", ["strTitle"] = "Report" }));
        Assert.Contains(monthly, received);
        Assert.DoesNotContain(weekly, received);
        Assert.Contains("<p id=\"received-total\">1</p>", received);
        Assert.Contains("<p id=\"sent-total\">0</p>", received);

        // The sender filters by the weekly report's random title part and the receiver's id.
        string sent = await AppFixture.Text(await Post(admin, "/office/workreport/query", new Dictionary<string, string> { ["strTitle"] = weekly[7..], ["ToId"] = receiverId.ToString() }));
        Assert.Contains(weekly, sent);
        Assert.DoesNotContain(monthly, sent);
        Assert.Contains("<p id=\"sent-total\">1</p>", sent);
    }

    [Theory]
    [InlineData("", "Title", "Choose at least one receiver.")]
    [InlineData("999999", "Title", "Choose at least one receiver.")]
    [InlineData("1", "", "The title cannot be empty.")]
    public async Task A_report_needs_an_existing_receiver_and_a_title(string toId, string title, string message)
    {
        // The last octet is again the sum of lengths: 0+5=5, 6+5=11, 1+0=1, one address per case.
        HttpClient client = await SignedIn("10.62.22." + (toId.Length + title.Length));
        string subject = title == "" ? "" : NewId(title);
        string page = await AppFixture.Text(await Post(client, "/office/workreport/new", new Dictionary<string, string>
        {
            ["ToId"] = toId, ["strReportTitle"] = subject, ["strReportType"] = "1", ["strReportContent"] = "x", ["strTempGuid"] = ""
        }));
        Assert.Contains(message, page);
        // An empty title is not counted, since it would not identify this post's row.
        if (subject != "")
        {
            Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_work_report WHERE report_title = '{subject}'"));
        }
    }
}
