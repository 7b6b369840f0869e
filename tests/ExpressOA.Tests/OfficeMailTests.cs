/*
 * Runs end-to-end checks of the internal mail pages, desktop and mobile, against the running app
 * and its PostgreSQL database. Each test signs in users on their own client addresses and sends
 * mail through the real compose and upload pages. It then checks the outcome two ways: raw SQL on
 * the mail, receipt and attachment tables, and fixed markup scraped from the rendered pages. Send
 * builds on SignedIn and Post. Subjects carry a random suffix, so a lookup by title finds one mail
 * even though every test shares the same database.
 */
using System.Net;
using System.Text.RegularExpressions;
using Belsalia.FlowCore;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Internal mail (desktop and mobile pages), its attachments and the contact picker.
/// </summary>
[Collection("app")]
public class OfficeMailTests
{
    /// <summary>
    /// Shared fixture of the "app" collection, giving the HTTP clients, the connection string and
    /// the raw SQL helper.
    /// </summary>
    private readonly AppFixture app;

    public OfficeMailTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Returns the first column of the first row exactly as Npgsql gives it. A count(*) comes back
    /// as a long, which is why the counts are compared with 1L and 0L.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        // A new connection per query keeps each lookup independent of the pages' own transactions,
        // so it sees what they have committed.
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        // A SQL NULL comes back here as DBNull rather than null; callers that convert the value
        // assume a row exists.
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Inserts (or keeps) a user of the root department, signs it in and returns the client and the numeric id.
    /// </summary>
    private async Task<(HttpClient client, long id)> SignedIn(string userId, string ip)
    {
        // ON CONFLICT DO NOTHING lets several tests sign in under the same login (ml_a10 and
        // ml_a11 are each used twice) without failing on the unique user_id.
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, dept_id) VALUES ('{userId}', 'Name {userId}', '{WebCryptoHash.Sm3Hash("Start@123")}', 1) ON CONFLICT (user_id) DO NOTHING");
        HttpClient client = app.NewClient(ip);
        // A redirect is the sign-in success answer; any other status stops the test here.
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, userId, "Start@123")).StatusCode);
        // The numeric id is read back rather than taken from the insert, because the insert
        // returns nothing when the user already existed.
        return (client, Convert.ToInt64(Scalar($"SELECT id FROM org_user WHERE user_id = '{userId}'")));
    }

    /// <summary>
    /// The anti-forgery token is scraped from tokenPage when it is given. This is for targets such
    /// as the delete and DeleteFile handlers, whose own URL is not fetched for a form.
    /// </summary>
    private static async Task<HttpResponseMessage> Post(HttpClient client, string url, Dictionary<string, string> form, string tokenPage = null)
    {
        string page = await client.GetStringAsync(tokenPage ?? url);
        // Adds the token to the caller's dictionary in place. If the page has no token field,
        // Groups[1].Value is an empty string and the post goes out without a usable token.
        form["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// Opens the compose page, uploads the file through its uploader link and sends the form with the page's temp id; returns the mail id.
    /// </summary>
    private async Task<long> Send(HttpClient client, long toId, string subject, string fileName = null, string url = "/office/email/new")
    {
        // The compose page embeds a temporary id that ties uploaded files to the mail; the same id
        // must be posted back as strTempGuid.
        string page = await client.GetStringAsync(url), guid = Regex.Match(page, "name=\"strTempGuid\" value=\"(\\w+)\"").Groups[1].Value;
        // The uploader link is found by its exact id, so a page whose link carries a different id
        // leaves uploader empty.
        string uploader = Regex.Match(page, "href=\"(/office/attach/uploader\\?id=" + guid + ")\"").Groups[1].Value;
        if (fileName != null)
        {
            // The uploader page has its own token, so it is fetched separately from the compose
            // page's token.
            string token = Regex.Match(await client.GetStringAsync(uploader), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // The file body is "content of " plus the subject; later tests compare downloads and
            // stored files against this text.
            MultipartFormDataContent files = new MultipartFormDataContent { { new StringContent(token), "__RequestVerificationToken" }, { new StringContent("content of " + subject), "uploadFiles", fileName } };
            Assert.Contains("success", await (await client.PostAsync(uploader, files)).Content.ReadAsStringAsync());
        }
        // The form is posted to the compose URL, which also supplies the token, so desktop and
        // mobile compose share this path.
        HttpResponseMessage sent = await Post(client, url, new Dictionary<string, string>
        {
            ["ToId"] = toId.ToString(),
            ["strSubject"] = subject,
            ["strEmailContent"] = "<p>Body of " + subject + "</p>",
            ["strTempGuid"] = guid
        });
        // Send insists on a redirect, so even a refused send (see
        // Refused_send_leaves_no_file_for_the_next_mail) must answer with one for that test to
        // pass.
        Assert.Equal(HttpStatusCode.Redirect, sent.StatusCode);
        // coalesce turns "no mail with this title" into 0, so a refused send returns 0L instead of
        // failing on a null.
        return Convert.ToInt64(Scalar($"SELECT coalesce(max(id), 0) FROM org_email WHERE title = '{subject}'"));
    }

    /// <summary>
    /// Checks the whole send path: the sender on the mail row, one unread receipt for the
    /// recipient, the uploaded file on disk and both mailbox listings.
    /// </summary>
    [Fact]
    public async Task Mail_with_an_attachment_reaches_the_recipients_inbox()
    {
        (HttpClient a, long aId) = await SignedIn("ml_a1", "10.41.1.1");
        (HttpClient b, long bId) = await SignedIn("ml_b1", "10.41.1.2");
        // The eight random hex characters keep the title unique for the lookup in Send.
        string subject = "Budget " + Guid.NewGuid().ToString("N")[..8];
        long mailId = await Send(a, bId, subject, "budget.txt");

        Assert.True(mailId > 0);
        Assert.Equal(aId, Convert.ToInt64(Scalar($"SELECT uid FROM org_email WHERE id = {mailId}")));
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_email_receipt WHERE parent_id = {mailId} AND to_userid = {bId} AND read_flag = '0'"));
        // The attachment row is reached through the mail's attachment key; its file_path is read
        // straight from disk on the next line.
        string path = (string)Scalar($"SELECT a.file_path FROM org_attachment a JOIN org_email e ON e.attachment = a.attachment_id WHERE e.id = {mailId} AND a.name = 'budget.txt'");
        Assert.Equal("content of " + subject, File.ReadAllText(path));

        string inbox = await AppFixture.Text(await b.GetAsync("/office/email/index?type=inbox"));
        Assert.Contains($"<a href=\"/office/email/read?id={mailId}\">{subject}</a>", inbox);
        Assert.Contains("budget.txt", inbox);
        // The unread counter only needs to be non-zero, because the recipient may hold other
        // unread mail.
        Assert.Matches("<p id=\"total-new\">[1-9]", inbox);
        string outbox = await AppFixture.Text(await a.GetAsync("/office/email/index?type=outbox"));
        Assert.Contains($"<a href=\"/office/email/item?id={mailId}\">{subject}</a>", outbox);
        Assert.Contains("Name ml_b1", outbox);
    }

    /// <summary>
    /// The recipient's read page must show subject, body and sender and carry a working attachment
    /// link.
    /// </summary>
    [Fact]
    public async Task Recipient_reads_the_mail_and_downloads_its_attachment()
    {
        (HttpClient a, _) = await SignedIn("ml_a2", "10.41.2.1");
        (HttpClient b, long bId) = await SignedIn("ml_b2", "10.41.2.2");
        string subject = "Report " + Guid.NewGuid().ToString("N")[..8];
        long mailId = await Send(a, bId, subject, "report.txt");

        string read = await AppFixture.Text(await b.GetAsync($"/office/email/read?id={mailId}"));
        Assert.Contains($"<p id=\"subject\">{subject}</p>", read);
        Assert.Contains("<p>Body of " + subject + "</p>", read);
        Assert.Contains("Name ml_a2", read);
        // The link is taken from a quoted path followed by '?', which is the form the read page
        // emits; an empty match fails the next assertion.
        string link = Regex.Match(read, "'(/attachment/\\d+/report\\.txt)\\?").Groups[1].Value;
        Assert.NotEqual("", link);

        HttpResponseMessage file = await b.GetAsync(link);
        Assert.Equal(HttpStatusCode.OK, file.StatusCode);
        Assert.Equal("content of " + subject, await file.Content.ReadAsStringAsync());

        // The sender's own view of the mail links the same file.
        string item = await AppFixture.Text(await a.GetAsync($"/office/email/item?id={mailId}"));
        Assert.Contains($"<h2 id=\"title\">{subject}</h2>", item);
        Assert.Contains("Name ml_b2", item);
        // The sender's page is only required to contain the link without its extension, so a
        // different suffix after the file name still matches.
        Assert.Contains(link.Replace(".txt", ""), item);
    }

    /// <summary>
    /// Replying through new2 with action=reply shows the quoted body, and the stored content is the
    /// typed text followed by the template text.
    /// </summary>
    [Fact]
    public async Task Reply_quotes_the_mail_and_reaches_the_sender()
    {
        (HttpClient a, long aId) = await SignedIn("ml_a3", "10.41.3.1");
        (HttpClient b, _) = await SignedIn("ml_b3", "10.41.3.2");
        string subject = "Plan " + Guid.NewGuid().ToString("N")[..8];
        // Looks the recipient's id up again by login instead of taking it from SignedIn; either
        // gives the same value.
        long mailId = await Send(a, (long)Convert.ToInt64(Scalar("SELECT id FROM org_user WHERE user_id = 'ml_b3'")), subject);

        string url = $"/office/email/new2?id={mailId}&action=reply";
        string form = await AppFixture.Text(await b.GetAsync(url));
        Assert.Contains("Body of " + subject, form);
        HttpResponseMessage replied = await Post(b, url, new Dictionary<string, string>
        {
            ["ToId"] = aId.ToString(),
            ["strSubject"] = "Re: " + subject,
            ["strEmailContent"] = "<p>Agreed</p>",
            ["strEmailContentTemplate"] = "<p>quoted</p>"
        });
        // A desktop reply redirects to the sender's outbox.
        Assert.Equal("/office/email/index?type=outbox", replied.Headers.Location.OriginalString);
        // Worked example: content "<p>Agreed</p>" and template "<p>quoted</p>" are stored as
        // "<p>Agreed</p><p>quoted</p>", the receipt join pinning the copy received by A.
        Assert.Equal("<p>Agreed</p><p>quoted</p>", Scalar($"SELECT e.content FROM org_email e JOIN org_email_receipt r ON r.parent_id = e.id WHERE e.title = 'Re: {subject}' AND r.to_userid = {aId}"));
        Assert.Contains("Re: " + subject, await AppFixture.Text(await a.GetAsync("/office/email/index?type=inbox")));
    }

    /// <summary>
    /// The mobile reply form must be prefilled with the original sender as ToId and the subject
    /// prefixed with "Re: ".
    /// </summary>
    [Fact]
    public async Task Mobile_reply_is_addressed_to_the_sender()
    {
        (HttpClient a, long aId) = await SignedIn("ml_a11", "10.41.11.1");
        (HttpClient b, long bId) = await SignedIn("ml_b11", "10.41.11.2");
        string subject = "Trip " + Guid.NewGuid().ToString("N")[..8];
        long mailId = await Send(a, bId, subject);

        string url = $"/mobile/web/office/email/new2?id={mailId}&action=reply";
        string form = await AppFixture.Text(await b.GetAsync(url));
        Assert.Contains($"name=\"ToId\" value=\"{aId}\"", form);
        Assert.Contains($"name=\"strSubject\" value=\"Re: {subject}\"", form);
        HttpResponseMessage replied = await Post(b, url, new Dictionary<string, string>
        {
            ["ToId"] = aId.ToString(),
            ["strSubject"] = "Re: " + subject,
            ["strEmailContent"] = "Fine"
        });
        // Mobile sends redirect to the mobile sent list, not to the desktop outbox.
        Assert.Equal("/mobile/web/office/email/sent", replied.Headers.Location.OriginalString);
        Assert.Contains("Re: " + subject, await AppFixture.Text(await a.GetAsync("/mobile/web/office/email/index")));
    }

    /// <summary>
    /// Calls the DeleteFile handler with relative paths and checks which files are removed. Only a
    /// file named inside the mail's own folder goes; files reached by climbing out with ".." stay.
    /// </summary>
    [Fact]
    public async Task Reply_page_deletes_an_attached_file_inside_the_mail_folder_only()
    {
        (HttpClient a, _) = await SignedIn("ml_a12", "10.41.12.2");
        (HttpClient b, long bId) = await SignedIn("ml_b12", "10.41.12.1");
        // Relative to the test's working directory, so the same relative layout must hold for the
        // app being tested.
        string dir = "../../uploads/attachment_email/" + await Send(a, bId, "Reply " + Guid.NewGuid().ToString("N")[..8]);
        (_, long cId) = await SignedIn("ml_c12", "10.41.12.3");
        // A second mail folder acts as a sibling whose file must survive.
        string other = "../../uploads/attachment_email/" + await Send(a, cId, "Other " + Guid.NewGuid().ToString("N")[..8]);
        foreach (string folder in new[] { dir, other })
        {
            // The folders and files are made by the test, not by the upload, so the deletions act
            // on known contents.
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "/a.txt", "a");
        }
        // Written in the working directory as a file that no deletion should reach.
        File.WriteAllText("outside.txt", "keep");
        // Posts to the reply page's handler with attach (the folder) and data (the file name); the
        // token comes from the compose page.
        Task DeleteFile(string attach, string data = "") =>
            Post(b, $"/office/email/new2?handler=DeleteFile&attach={Uri.EscapeDataString(attach)}&data={data}", new(), "/office/email/new");

        // Baseline: a plain name inside the mail folder is deleted.
        await DeleteFile(dir, "a.txt");
        Assert.False(File.Exists(dir + "/a.txt"));
        // A name that climbs several levels out of the folder must leave outside.txt in place.
        await DeleteFile(dir, "../../../../outside.txt");
        Assert.True(File.Exists("outside.txt"));
        // Naming the parent of all mail folders with no file is sent to show it has no visible
        // effect; nothing is asserted for it.
        await DeleteFile("../../uploads/attachment_email/");
        // Climbing from one mail folder into the sibling must not delete the sibling's a.txt.
        await DeleteFile(dir + "/../" + Path.GetFileName(other), "a.txt");
        Assert.True(File.Exists(other + "/a.txt"));
    }

    /// <summary>
    /// Deleting is two-sided: the sender's delete only clears the sender's view, and the row goes
    /// once the recipient deletes as well.
    /// </summary>
    [Fact]
    public async Task Sender_deletes_the_mail_from_the_outbox_and_the_recipient_keeps_it()
    {
        (HttpClient a, _) = await SignedIn("ml_a4", "10.41.4.1");
        (HttpClient b, long bId) = await SignedIn("ml_b4", "10.41.4.2");
        string subject = "Old " + Guid.NewGuid().ToString("N")[..8];
        long mailId = await Send(a, bId, subject);

        // A GET on the delete URL must change nothing; status is still 1 afterwards.
        await a.GetAsync($"/office/email/delete?id={mailId}&box_type=outbox");
        Assert.Equal(1, Scalar($"SELECT status FROM org_email WHERE id = {mailId}"));
        // Only the token-carrying POST deletes, setting status to 0 and redirecting to the outbox.
        HttpResponseMessage deleted = await Post(a, $"/office/email/delete?id={mailId}&box_type=outbox", new(), "/office/email/new");
        Assert.Equal("/office/email/index?type=outbox", deleted.Headers.Location.OriginalString);
        Assert.Equal(0, Scalar($"SELECT status FROM org_email WHERE id = {mailId}"));
        Assert.DoesNotContain(subject, await AppFixture.Text(await a.GetAsync("/office/email/index?type=outbox")));
        Assert.Contains(subject, await AppFixture.Text(await b.GetAsync("/office/email/index?type=inbox")));

        // Once the recipient deletes it too, nobody holds the mail and it is removed.
        long receiptId = Convert.ToInt64(Scalar($"SELECT id FROM org_email_receipt WHERE parent_id = {mailId}"));
        // The inbox delete takes the receipt id, not the mail id.
        await Post(b, $"/office/email/delete?id={receiptId}&box_type=inbox", new(), "/office/email/new");
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_email WHERE id = {mailId}"));
    }

    /// <summary>
    /// Opening the mobile item page marks the receipt read, turning read_flag from "0" to "1".
    /// </summary>
    [Fact]
    public async Task Mobile_list_and_item_show_the_mail_and_mark_it_read()
    {
        (HttpClient a, _) = await SignedIn("ml_a5", "10.41.5.1");
        (HttpClient b, long bId) = await SignedIn("ml_b5", "10.41.5.2");
        string subject = "Mobile " + Guid.NewGuid().ToString("N")[..8];
        long mailId = await Send(a, bId, subject, "photo.txt");

        string list = await AppFixture.Text(await b.GetAsync("/mobile/web/office/email/index"));
        Assert.Contains($"<a href=\"/mobile/web/office/email/item?id={mailId}\">{subject}</a>", list);
        Assert.Contains("<td>Name ml_a5</td>", list);
        Assert.Matches("<p id=\"total-new\">[1-9]", list);

        string item = await AppFixture.Text(await b.GetAsync($"/mobile/web/office/email/item?id={mailId}"));
        Assert.Contains($"<h2 id=\"subject\">{subject}</h2>", item);
        Assert.Contains("<p id=\"to\">Name ml_b5</p>", item);
        Assert.Matches("href=\"/attachment/\\d+/photo.txt\"", item);
        // read_flag is compared as the string "1", matching how the column comes back.
        Assert.Equal("1", Scalar($"SELECT read_flag FROM org_email_receipt WHERE parent_id = {mailId}"));

        // The sender's mobile sent list and read page show it.
        Assert.Contains(subject, await AppFixture.Text(await a.GetAsync("/mobile/web/office/email/sent")));
        Assert.Contains("<p id=\"to\">Name ml_b5</p>", await AppFixture.Text(await a.GetAsync($"/mobile/web/office/email/read?id={mailId}")));
    }

    /// <summary>
    /// Mobile compose goes through the same Send helper by passing the mobile URL. Its attachment
    /// is then looked up in sys_file by the mail id.
    /// </summary>
    [Fact]
    public async Task Mobile_compose_sends_the_mail()
    {
        (HttpClient a, _) = await SignedIn("ml_a6", "10.41.6.1");
        (_, long bId) = await SignedIn("ml_b6", "10.41.6.2");
        string subject = "Phone " + Guid.NewGuid().ToString("N")[..8];
        long mailId = await Send(a, bId, subject, "note.txt", "/mobile/web/office/email/new");
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_email_receipt WHERE parent_id = {mailId} AND to_userid = {bId}"));
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM sys_file WHERE file_id = {mailId} AND filename = 'note.txt'"));
    }

    /// <summary>
    /// The sender's sent list links the mail, and the recipient's query finds it through the inbox
    /// part of the search.
    /// </summary>
    [Fact]
    public async Task Sent_list_and_query_count_the_users_mail()
    {
        (HttpClient a, _) = await SignedIn("ml_a7", "10.41.7.1");
        (HttpClient b, long bId) = await SignedIn("ml_b7", "10.41.7.2");
        string subject = "Query " + Guid.NewGuid().ToString("N")[..8];
        long mailId = await Send(a, bId, subject);

        string sent = await AppFixture.Text(await a.GetAsync("/office/email/sent"));
        Assert.Contains($"<a href=\"/office/email/read?id={mailId}\">{subject}</a>", sent);

        // The recipient's search finds it in the inbox (the outbox part of the search counts forwarded mail only).
        string result = await AppFixture.Text(await Post(b, "/office/email/query", new Dictionary<string, string>
        {
            ["strType"] = "0",
            ["strReadFlag"] = "0",
            ["strBeginDate"] = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"),
            ["strEndDate"] = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"),
            ["strSubject"] = subject
        }));
        // The subject is unique, so exactly one inbox hit is expected.
        Assert.Contains("<p id=\"inbox-total\">1</p>", result);
    }

    /// <summary>
    /// Combines subject, attachment name and a one-day window each side of today; the result row
    /// starts with the subject and today's date.
    /// </summary>
    [Fact]
    public async Task Query_lists_the_received_mails_it_finds_by_subject_attachment_and_dates_and_a_query_without_dates_answers()
    {
        (HttpClient a, _) = await SignedIn("ml_a10", "10.41.10.1");
        (HttpClient b, long bId) = await SignedIn("ml_b10", "10.41.10.2");
        string subject = "Listed " + Guid.NewGuid().ToString("N")[..8];
        await Send(a, bId, subject, "listed.txt");
        Dictionary<string, string> form = new() { ["strType"] = "0", ["strReadFlag"] = "0", ["strSubject"] = subject, ["strAttachmentName"] = "listed.txt",
            ["strBeginDate"] = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), ["strEndDate"] = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd") };
        Assert.Contains($"<tr><td>{subject}</td><td>{DateTime.Now:yyyy-MM-dd}", await AppFixture.Text(await Post(b, "/office/email/query", form)));

        // Clearing both dates must still give a normal page rather than an error status.
        form["strBeginDate"] = form["strEndDate"] = "";
        HttpResponseMessage undated = await Post(b, "/office/email/query", form);
        Assert.Equal(HttpStatusCode.OK, undated.StatusCode);
    }

    /// <summary>
    /// The picker's SelectContact answer is split on '|'. Part 0 is the first public group, part 1
    /// lists "name,id" pairs joined by a backtick, part 2 the contacts and part 3 the recent
    /// recipients.
    /// </summary>
    [Fact]
    public async Task Contact_picker_lists_public_groups_contacts_and_recent_recipients()
    {
        (HttpClient a, _) = await SignedIn("ml_a8", "10.41.8.1");
        (_, long bId) = await SignedIn("ml_b8", "10.41.8.2");
        // Both contact tables are emptied first, so the expected lists hold exactly these rows;
        // group 9003 is not public and must not appear.
        app.Sql("DELETE FROM org_contact; DELETE FROM org_contact_group;" +
                "INSERT INTO org_contact_group (group_id, group_name, is_public) VALUES (9001, 'Suppliers', 1), (9002, 'Clients', 1), (9003, 'Mine', 0);" +
                "INSERT INTO org_contact (contact_name, group_id, department, job_title) VALUES ('Li Lei', 9001, 'Sales', 'Manager'), ('Han Mei', 9002, 'IT', 'Engineer')");
        // Sending to B is what makes B a recent recipient for part 3.
        await Send(a, bId, "Picker " + Guid.NewGuid().ToString("N")[..8]);

        string[] parts = (await a.GetStringAsync("/office/contact/public?handler=SelectContact")).Split('|');
        Assert.Equal("Suppliers", parts[0]);
        Assert.Equal("Suppliers,9001`Clients,9002", parts[1]);
        Assert.StartsWith("Li Lei,", parts[2]);
        Assert.EndsWith(",Sales,Manager", parts[2]);
        // A recent recipient is written as "display<login@>,id,display,login," and so on; only
        // this prefix is checked.
        Assert.StartsWith($"Name ml_b8<ml_b8@>,{bId},Name ml_b8,ml_b8,", parts[3]);
        Assert.Equal("Suppliers<span class=\"delimital\">,</span>Clients", await a.GetStringAsync("/office/contact/public?handler=SelectGroupTag"));

        string groups = await AppFixture.Text(await a.GetAsync("/office/mgmt/contact/group_list"));
        Assert.Contains("Clients", groups);
        Assert.DoesNotContain("Mine", groups);
        Assert.Contains("<td>Han Mei</td>", await AppFixture.Text(await a.GetAsync("/office/contact/contact_list?group_id=9002&is_public=true")));
    }

    /// <summary>
    /// A third user who neither sent nor received the mail must not see it on any page, download
    /// its file or delete it.
    /// </summary>
    [Fact]
    public async Task Another_users_mail_is_refused_everywhere()
    {
        (HttpClient a, _) = await SignedIn("ml_a9", "10.41.9.1");
        (_, long bId) = await SignedIn("ml_b9", "10.41.9.2");
        (HttpClient c, _) = await SignedIn("ml_c9", "10.41.9.3");
        string subject = "Secret " + Guid.NewGuid().ToString("N")[..8];
        long mailId = await Send(a, bId, subject, "secret.txt");
        // The attachment's numeric id is read directly so the download URL can be built without C
        // seeing any page.
        long fileId = Convert.ToInt64(Scalar($"SELECT a.id FROM org_attachment a JOIN org_email e ON e.attachment = a.attachment_id WHERE e.id = {mailId}"));

        foreach (string url in new[] { $"/office/email/item?id={mailId}", $"/office/email/read?id={mailId}", $"/office/email/new2?id={mailId}&action=forward",
                                       $"/mobile/web/office/email/item?id={mailId}", $"/mobile/web/office/email/read?id={mailId}" })
            Assert.DoesNotContain(subject, await AppFixture.Text(await c.GetAsync(url)));

        HttpResponseMessage download = await c.GetAsync($"/attachment/{fileId}/secret.txt");
        Assert.NotEqual(HttpStatusCode.OK, download.StatusCode);
        // The refusal body must not leak the file text either.
        Assert.DoesNotContain("content of", await download.Content.ReadAsStringAsync());

        await Post(c, $"/office/email/delete?id={mailId}&box_type=outbox", new(), "/office/email/new");
        // C's delete must leave the sender's status at 1, and the receipt stays unread, so none of
        // C's page visits marked it read.
        Assert.Equal(1, Scalar($"SELECT status FROM org_email WHERE id = {mailId}"));
        Assert.Equal("0", Scalar($"SELECT read_flag FROM org_email_receipt WHERE parent_id = {mailId}"));
    }

    /// <summary>
    /// A send refused for an unknown recipient must not leave its uploaded file waiting to be
    /// attached to the next mail.
    /// </summary>
    [Fact]
    public async Task Refused_send_leaves_no_file_for_the_next_mail()
    {
        (HttpClient a, _) = await SignedIn("ml_a11", "10.41.11.1");
        (HttpClient b, long bId) = await SignedIn("ml_b11", "10.41.11.2");
        string subject = "Retry " + Guid.NewGuid().ToString("N")[..8];
        // 999999 stands for a user id that exists nowhere here, so no mail is stored and Send
        // returns 0.
        Assert.Equal(0L, await Send(a, 999999, subject, "first.txt"));
        long mailId = await Send(a, bId, subject + "b", "second.txt");
        // Only the second file may be attached; string_agg would list first.txt as well if it had
        // carried over.
        Assert.Equal("second.txt", Scalar($"SELECT string_agg(a.name, ',') FROM org_attachment a JOIN org_email e ON e.attachment = a.attachment_id WHERE e.id = {mailId}"));
    }

    /// <summary>
    /// Both an unknown id and an empty ToId must leave no mail row.
    /// </summary>
    [Theory]
    [InlineData("999999")]
    [InlineData("")]
    public async Task Mail_without_a_valid_recipient_is_not_sent(string toId)
    {
        (HttpClient a, long aId) = await SignedIn("ml_a10", "10.41.10.1");
        string subject = "Nobody " + Guid.NewGuid().ToString("N")[..8];
        // The answer is not checked; only the absence of a row with this title for this sender
        // counts.
        await Post(a, "/office/email/new", new Dictionary<string, string> { ["ToId"] = toId, ["strSubject"] = subject, ["strEmailContent"] = "x" });
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_email WHERE title = '{subject}' AND uid = {aId}"));
    }
}
