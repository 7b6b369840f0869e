/*
 * Integration tests drive the running app over HTTP for notifications, portal widgets, the check
 * handlers and the mobile password and e-signature pages, then check the outcome in PostgreSQL.
 * Each test first calls SignedIn, which resets a fixed or random user and their notifications and
 * returns a signed-in client. Rows are then seeded through app.Sql or Scalar, and pages are
 * fetched or posted through Post, which reads the antiforgery token. Assertions read both the
 * returned HTML and the table columns that each action should change.
 */
using System.Net;
using System.Text.RegularExpressions;
using Belsalia.FlowCore;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Notifications, portal widgets, the check page and the mobile personal settings (password, e-signature).
/// </summary>
[Collection("app")]
public class PortalPersonalTests
{
    /// <summary>
    /// Fixture shared by every class in the "app" collection; it supplies the connection string,
    /// raw SQL execution and new HTTP clients.
    /// </summary>
    private readonly AppFixture app;

    public PortalPersonalTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Inserts (or resets) a user of the root department with the given password and signs it in.
    /// </summary>
    private async Task<HttpClient> SignedIn(string userId, string password, string ip)
    {
        // The upsert lets reruns reuse the same user id: an existing row gets the new password
        // hash, and its pass_sha and e-signature settings are cleared, so each test starts from
        // the same state.
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, dept_id) VALUES ('{userId}', '{userId}', '{WebCryptoHash.Sm3Hash(password)}', 1) " +
                $"ON CONFLICT (user_id) DO UPDATE SET password = EXCLUDED.password, pass_sha = NULL, esign_color = NULL, esign_tip_size = NULL");
        // Clearing the user's notifications keeps the list and count assertions free of rows from
        // earlier runs.
        app.Sql($"DELETE FROM org_notification WHERE to_user_id = '{userId}'");
        HttpClient client = app.NewClient(ip);
        // A successful sign-in answers with a redirect, so this client does not follow redirects;
        // a refused one stays on the page with 200, which the password test relies on.
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, userId, password)).StatusCode);
        return client;
    }

    /// <summary>
    /// Opens a new connection for each call and returns the first column of the first row, so the
    /// SQL must select or RETURNING one value; a SQL NULL comes back as DBNull.Value, which the
    /// e-signature test compares against.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// A null url or parameter becomes the SQL literal NULL rather than a quoted string, and the
    /// same text fills both content columns.
    /// </summary>
    private void Notify(string userId, string content, string url = null, string parameter = null) =>
        app.Sql("INSERT INTO org_notification (to_user_id, notification_type, notification_content, notification_zh_content, notification_url, notification_parameter) " +
                $"VALUES ('{userId}', 'system', '{content}', '{content}', {(url == null ? "NULL" : $"'{url}'")}, {(parameter == null ? "NULL" : $"'{parameter}'")})");

    /// <summary>
    /// The GET must come first because the POST carries the token scraped from that page, together
    /// with the cookies the same client received from it.
    /// </summary>
    private static async Task<HttpResponseMessage> Post(HttpClient client, string url, Dictionary<string, string> form)
    {
        string page = await client.GetStringAsync(url);
        form["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// Posts the change_pass action with the old and new password fields that the mobile password
    /// page reads.
    /// </summary>
    private static Task<HttpResponseMessage> ChangePassword(HttpClient client, string oldPassword, string newPassword) =>
        Post(client, "/mobile/web/pass", new Dictionary<string, string>
        {
            ["action"] = "change_pass",
            ["strOldPass"] = oldPassword,
            ["strNewPass"] = newPassword
        });

    [Fact]
    public async Task Password_change_that_keeps_the_rules_is_stored_and_signs_in()
    {
        HttpClient client = await SignedIn("pd_pass", "Start@123", "10.14.1.1");
        string rules = await client.GetStringAsync("/mobile/web/pass");
        // The page HTML-encodes the rule text, so it is decoded before comparing against the four
        // rule lines joined by <br/>.
        Assert.Contains("密码长度为8~20位<br/>密码必须包含至少1个大写和1个小写字母<br/>密码必须包含至少1个数字<br/>密码必须包含至少1个特殊字符", WebUtility.HtmlDecode(rules));

        HttpResponseMessage changed = await ChangePassword(client, "Start@123", "Changed#456");
        Assert.Contains("您的密码已经修改成功", await AppFixture.Text(changed));
        // The stored value is the hash of the new password, and old_password keeps the previous
        // hash.
        Assert.Equal(WebCryptoHash.Sm3Hash("Changed#456"), Scalar("SELECT password FROM org_user WHERE user_id = 'pd_pass'"));
        Assert.Equal(WebCryptoHash.Sm3Hash("Start@123"), Scalar("SELECT old_password FROM org_user WHERE user_id = 'pd_pass'"));
        Assert.NotNull(Scalar("SELECT last_change_pass FROM org_user WHERE user_id = 'pd_pass'") as DateTime?);

        // The new password signs in, the old one no longer does; a second change checks the stored SHA-1.
        Assert.Equal(HttpStatusCode.OK, (await AppFixture.SignIn(app.NewClient("10.14.1.2"), "pd_pass", "Start@123")).StatusCode);
        // A fresh client signs in with the new password, and a second change from it must still
        // succeed with the new password as the old one.
        HttpClient again = app.NewClient("10.14.1.3");
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(again, "pd_pass", "Changed#456")).StatusCode);
        Assert.Contains("您的密码已经修改成功", await AppFixture.Text(await ChangePassword(again, "Changed#456", "Third$789")));
        Assert.Equal(WebCryptoHash.Sm3Hash("Third$789"), Scalar("SELECT password FROM org_user WHERE user_id = 'pd_pass'"));
    }

    [Theory]
    [InlineData("Start@123", "Ab1!xyz", "密码长度为8~20位")]
    [InlineData("Start@123", "Abcdefghij1!Abcdefghij", "密码长度为8~20位")]
    [InlineData("Start@123", "abcdefg1!", "密码必须包含至少1个大写和1个小写字母")]
    [InlineData("Start@123", "Abcdefgh!", "密码必须包含至少1个数字")]
    [InlineData("Start@123", "Abcdefgh1", "密码必须包含至少1个特殊字符")]
    [InlineData("Wrong@123", "Changed#456", "原密码错误")]
    public async Task Password_change_breaking_a_rule_is_refused(string oldPassword, string newPassword, string message)
    {
        // Every case reuses pd_rules, and SignedIn resets its password to Start@123 first, so the
        // cases do not depend on their order. The length cases are 7 characters ("Ab1!xyz") and 22
        // characters, just outside 8 to 20.
        HttpClient client = await SignedIn("pd_rules", "Start@123", "10.14.2.1");
        HttpResponseMessage refused = await ChangePassword(client, oldPassword, newPassword);
        string text = await AppFixture.Text(refused);
        Assert.Contains(message, text);
        Assert.DoesNotContain("您的密码已经修改成功", text);
        // A refused change must leave the stored hash unchanged.
        Assert.Equal(WebCryptoHash.Sm3Hash("Start@123"), Scalar("SELECT password FROM org_user WHERE user_id = 'pd_rules'"));
    }

    [Fact]
    public async Task Esign_config_post_saves_and_get_shows_it()
    {
        HttpClient client = await SignedIn("pd_esign", "Start@123", "10.14.3.1");
        // The page is expected to store the posted color; the tip size is only checked through the
        // page it renders afterwards.
        await Post(client, "/mobile/web/esign_config", new Dictionary<string, string> { ["strESignColor"] = "#3366ff", ["strESignTipSize"] = "24" });
        Assert.Equal("#3366ff", Scalar("SELECT esign_color FROM org_user WHERE user_id = 'pd_esign'"));
        string page = await client.GetStringAsync("/mobile/web/esign_config");
        Assert.Contains("name=\"strESignColor\" value=\"#3366ff\"", page);
        Assert.Contains("name=\"strESignTipSize\" value=\"24\"", page);

        // Delete returns to the defaults.
        await Post(client, "/mobile/web/esign_config", new Dictionary<string, string> { ["action"] = "delete" });
        Assert.Equal(DBNull.Value, Scalar("SELECT esign_color FROM org_user WHERE user_id = 'pd_esign'"));
        Assert.DoesNotContain("#3366ff", await client.GetStringAsync("/mobile/web/esign_config"));
    }

    [Fact]
    public async Task Notifications_read_one_and_read_all()
    {
        HttpClient client = await SignedIn("pd_read", "Start@123", "10.14.4.1");
        app.Sql("DELETE FROM org_notification WHERE to_user_id = 'pd_other'");
        // The server fills {0} from Item0 of the JSON parameter, so the list shows "Report Q3-plan
        // is ready".
        Notify("pd_read", "Report {0} is ready", "/account", "{\"Item0\":\"Q3-plan\"}");
        Notify("pd_read", "Second notice");
        Notify("pd_other", "Not for this user");
        string list = await AppFixture.Text(await client.GetAsync("/init/notifications"));
        Assert.Contains("Report Q3-plan is ready", list);
        Assert.Contains("Second notice", list);
        Assert.DoesNotContain("Not for this user", list);

        // The cast needs the column to come back as a 64-bit integer.
        long id = (long)Scalar("SELECT notification_id FROM org_notification WHERE to_user_id = 'pd_read' AND notification_url = '/account'");
        HttpResponseMessage readOne = await client.GetAsync("/init/notifications?handler=ReadOne&id=" + id);
        // ReadOne answers with a redirect to the notification's own URL, and remind_flag false
        // marks it as read, which removes it from the unread list.
        Assert.Equal("/account", readOne.Headers.Location.OriginalString);
        Assert.Equal(false, Scalar("SELECT remind_flag FROM org_notification WHERE notification_id = " + id));
        Assert.DoesNotContain("Q3-plan", await AppFixture.Text(await client.GetAsync("/init/notifications")));

        string readAll = await AppFixture.Text(await client.GetAsync("/init/notifications?handler=ReadAll"));
        Assert.DoesNotContain("Second notice", readAll);
        Assert.Equal(0L, Scalar("SELECT count(*) FROM org_notification WHERE to_user_id = 'pd_read' AND remind_flag"));
        // pd_other was cleared before seeding, so exactly its one row must stay unread, proving
        // ReadAll only touches the signed-in user.
        Assert.Equal(1L, Scalar("SELECT count(*) FROM org_notification WHERE to_user_id = 'pd_other' AND remind_flag"));
    }

    [Fact]
    public async Task Notification_history_pages_and_deletes_one_and_all()
    {
        HttpClient client = await SignedIn("pd_history", "Start@123", "10.14.5.1");
        // Twelve notices over two pages, with two delete links on page 2, means page 1 holds ten.
        for (int i = 1; i <= 12; i++)
        {
            Notify("pd_history", "Notice " + i.ToString("00"));
        }
        string first = await client.GetStringAsync("/init/notifications/history");
        Assert.Contains("<span id=\"total-items\">12</span> / <span id=\"total-pages\">2</span>", first);
        Assert.Contains("href=\"/init/notifications/history?pager=2\"", first);
        string second = await client.GetStringAsync("/init/notifications/history?pager=2");
        Assert.Equal(2, Regex.Matches(second, "handler=DelOne").Count);

        // The smallest id is the first notice inserted; deleting it with pager=2 should drop the
        // total from 12 to 11.
        long id = (long)Scalar("SELECT min(notification_id) FROM org_notification WHERE to_user_id = 'pd_history'");
        string deleted = await client.GetStringAsync($"/init/notifications/history?handler=DelOne&id={id}&pager=2");
        Assert.Contains("<span id=\"total-items\">11</span>", deleted);
        Assert.Equal(0L, Scalar("SELECT count(*) FROM org_notification WHERE notification_id = " + id));

        string all = await client.GetStringAsync("/init/notifications/history?handler=DelAll");
        Assert.Contains("<span id=\"total-items\">0</span>", all);
        Assert.Equal(0L, Scalar("SELECT count(*) FROM org_notification WHERE to_user_id = 'pd_history'"));
    }

    [Fact]
    public async Task Portal_notifications_widget_shows_an_unread_notification()
    {
        HttpClient client = await SignedIn("pd_widget", "Start@123", "10.14.6.1");
        // The named argument leaves url NULL, yet the widget still links to ReadOne with the
        // notification's id.
        Notify("pd_widget", "Meeting moved to {0}", parameter: "{\"Item0\":\"room 5\"}");
        long id = (long)Scalar("SELECT notification_id FROM org_notification WHERE to_user_id = 'pd_widget'");
        string widget = await AppFixture.Text(await client.GetAsync("/init/element?action=notifications"));
        Assert.Contains("Meeting moved to room 5", widget);
        Assert.Contains("/init/notifications?handler=ReadOne&id=" + id, widget);
    }

    /// <summary>
    /// Each widget lists the user's item of its kind (made as the area's tests make it; {id} is the user's number,
    /// {login} the sign-in name, {t} the title) with a link to the page that opens it.
    /// </summary>
    [Theory]
    [InlineData("flow", "/flow/list/get?id=", "WITH t AS (INSERT INTO org_flow_type (flow_name) VALUES ('{t}') RETURNING flow_id), r AS (INSERT INTO org_flow_run (run_name, flow_id) " +
        "SELECT '{t}', flow_id FROM t RETURNING run_id) INSERT INTO org_flow_run_prcs (run_id, prcs_id, user_id, op_flag, top_flag) SELECT run_id, 1, '{id}', '1', '1' FROM r RETURNING run_id")]
    [InlineData("announcement", "/office/ancmt/read?id=", "WITH a AS (INSERT INTO org_announcement (user_id, subject, begin_date, end_date) VALUES (1, '{t}', now(), now()) " +
        "RETURNING announcement_id) INSERT INTO org_announcement_to (announcement_id, to_user) SELECT announcement_id, '{id}' FROM a RETURNING announcement_id")]
    [InlineData("meeting", "/office/meeting/info?id=", "INSERT INTO org_meeting (title, user_id, is_published) VALUES ('{t}', '{id}', true) RETURNING meeting_id")]
    [InlineData("news", "/office/news/read?id=", "INSERT INTO org_news (user_id, subject, send_time) VALUES ('1', '{t}', now() + interval '1 year') RETURNING news_id")]
    [InlineData("email", "/office/email/read?id=", "WITH e AS (INSERT INTO org_email (uid, title) VALUES (1, '{t}') RETURNING id) INSERT INTO org_email_receipt (parent_id, to_userid) SELECT id, {id} FROM e RETURNING parent_id")]
    [InlineData("calendar", "/office/calendar/index?handler=SelectEvent&longEventId=", "INSERT INTO org_calendar (event_title, user_id, start_time) VALUES ('{t}', '{login}', now()) RETURNING event_id")]
    [InlineData("workreport", "/office/workreport/read?id=", "INSERT INTO org_work_report (from_user_id, to_user_id, report_title) VALUES (1, {id}, '{t}') RETURNING report_id")]
    [InlineData("plan", "/office/plan/content?id=", "INSERT INTO org_plan (name, creator) VALUES ('{t}', '{id}') RETURNING plan_id")]
    [InlineData("team", "/office/team/work?id=", "INSERT INTO org_team (id, subject, creator) VALUES ((SELECT coalesce(max(id), 0) + 1 FROM org_team), '{t}', {id}) RETURNING id")]
    public async Task Portal_widget_lists_the_users_item_with_its_link(string action, string url, string sql)
    {
        // An eight-character random suffix gives a new user and title on each run, so items left
        // by earlier runs cannot match. Each SQL row ends in RETURNING the item id, which the
        // inner Scalar reads. Calendar rows take the sign-in name, while the others take the
        // numeric id or a fixed sender.
        string login = "pw" + Guid.NewGuid().ToString("N")[..8], title = "Item " + login;
        HttpClient client = await SignedIn(login, "Start@123", "10.14.8.1");
        object itemId = Scalar(sql.Replace("{t}", title).Replace("{login}", login).Replace("{id}", Scalar($"SELECT id FROM org_user WHERE user_id = '{login}'").ToString()));
        string widget = await AppFixture.Text(await client.GetAsync("/init/element?action=" + action));
        // The widget must render an anchor whose href is the page URL followed by the item id, and
        // whose text is the title.
        Assert.Contains($"<a href=\"{url}{itemId}\">{title}</a>", widget);
    }

    [Fact]
    public async Task Portal_widgets_of_a_user_with_no_items_are_empty_lists()
    {
        string login = "pw" + Guid.NewGuid().ToString("N")[..8];
        HttpClient client = await SignedIn(login, "Start@123", "10.14.8.2");
        // The user is moved into a new department of its own. The loop checks seven of the nine
        // widget kinds from the theory above, not announcement or news.
        app.Sql($"INSERT INTO org_department (dept_no, parent_dept, dept_name) VALUES ('W', 1, '{login}'); UPDATE org_user SET dept_id = (SELECT dept_id FROM org_department WHERE dept_name = '{login}') WHERE user_id = '{login}'");
        foreach (string action in new[] { "flow", "meeting", "email", "calendar", "workreport", "plan", "team" })
        {
            // With no items, each widget must answer only an empty list tagged with its action as
            // the class, after trimming whitespace.
            Assert.Equal($"<ul class=\"{action}\"></ul>", (await client.GetStringAsync("/init/element?action=" + action)).Trim());
        }
    }

    [Fact]
    public async Task Check_date_answers_the_server_time()
    {
        HttpClient client = await SignedIn("pd_check", "Start@123", "10.14.7.1");
        // Post fetches the same handler URL first for the token, then posts an empty form.
        HttpResponseMessage response = await Post(client, "/init/check?handler=Date", new Dictionary<string, string>());
        DateTime serverTime = DateTime.ParseExact(await response.Content.ReadAsStringAsync(), "yyyy-MM-dd HH:mm:ss", null);
        // The reply is parsed with the current culture and compared with the local clock, so
        // server and test are expected to share a clock and time zone within one minute.
        Assert.InRange(serverTime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public async Task Check_email_answers_the_unread_mail_count()
    {
        HttpClient client = await SignedIn("pd_check_mail", "Start@123", "10.14.7.2");
        // The old receipts are removed, then one email gets three receipts for the user through
        // the unnest cross join, with read flags '0', '0' and '1'. So two unread receipts must
        // give "2".
        app.Sql("DELETE FROM org_email_receipt WHERE to_userid = (SELECT id FROM org_user WHERE user_id = 'pd_check_mail');" +
                "WITH e AS (INSERT INTO org_email (uid, title) VALUES (1, 'm') RETURNING id) INSERT INTO org_email_receipt (parent_id, to_userid, read_flag)" +
                " SELECT e.id, u.id, f FROM e, org_user u, unnest(ARRAY['0', '0', '1']) f WHERE u.user_id = 'pd_check_mail'");
        HttpResponseMessage response = await Post(client, "/init/check?handler=Email", new Dictionary<string, string>());
        Assert.Equal("2", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Notification_about_a_run_shows_its_workflow_name()
    {
        HttpClient client = await SignedIn("pd_flow_name", "Start@123", "10.14.7.3");
        string flowName = "Flow " + Guid.NewGuid().ToString("N")[..8];
        // The notification points at a run through workflow_id. Both pages must show the flow
        // type's name, not the run name 'run'.
        app.Sql($"WITH t AS (INSERT INTO org_flow_type (flow_name) VALUES ('{flowName}') RETURNING flow_id), r AS (INSERT INTO org_flow_run (run_name, flow_id) SELECT 'run', flow_id FROM t RETURNING run_id)" +
                " INSERT INTO org_notification (to_user_id, notification_type, notification_content, workflow_id) SELECT 'pd_flow_name', 'workflow', 'To do', run_id FROM r");
        Assert.Contains($"<td>{flowName}</td>", await AppFixture.Text(await client.GetAsync("/init/notifications")));
        Assert.Contains($"<td>{flowName}</td>", await AppFixture.Text(await client.GetAsync("/init/notifications/history")));
    }
}
