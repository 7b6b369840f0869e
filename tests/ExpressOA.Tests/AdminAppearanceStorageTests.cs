/*
 * Integration tests drive the app over HTTP through the shared fixture and check the effects in
 * PostgreSQL, in files under wwwroot, in rendered pages and in JSON answers from page handlers.
 * Most tests sign in through SignedIn, fetch an antiforgery token from the page's form before each
 * post, and seed or read rows with Scalar and app.Sql. The collection shares one app and one
 * database, so tests that change shared rows or files clear them first or restore them in finally
 * blocks.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Login-page look, layout and desktop components, storage pages against the S3/Azure stand-ins,
/// and the SMS connector against the SMS stand-in (stubs/start.sh must be running).
/// </summary>
[Collection("app")]
public class AdminAppearanceStorageTests
{
    /// <summary>
    /// Stored as the password of the users these tests insert. Those users then sign in with
    /// AdminPassword and a redirect is expected, so this value has to match how that password is
    /// stored.
    /// </summary>
    private const string PasswordHash = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";
    private readonly AppFixture app;

    public AdminAppearanceStorageTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Makes a fresh client for the given forwarded address and asserts that sign-in answered with
    /// a redirect before handing the client out.
    /// </summary>
    private async Task<HttpClient> SignedIn(string ip, string userId = AppFixture.AdminUser)
    {
        HttpClient client = app.NewClient(ip);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, userId, AppFixture.AdminPassword)).StatusCode);
        return client;
    }

    private static async Task<string> Token(HttpClient client, string url)
    {
        string page = await client.GetStringAsync(url);
        // Scrapes the hidden antiforgery input from the page HTML. When the page has none, the
        // failed match yields an empty string rather than an error.
        return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }

    private static async Task<HttpResponseMessage> Post(HttpClient client, string url, Dictionary<string, string> form)
    {
        // The token is fetched from the page without its query, so
        // "/system/appearance?handler=DeleteWallpaper" reads "/system/appearance". The caller's
        // dictionary is changed in place to carry the token.
        form["__RequestVerificationToken"] = await Token(client, url.Split('?')[0]);
        return await client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// Parses the whole body, so an answer that is not JSON fails the test here.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    /// <summary>
    /// Opens its own connection per call and returns the first column of the first row, or null
    /// when there is none. The tests also run INSERT, UPDATE and DELETE through it and ignore the
    /// result.
    /// </summary>
    private object Scalar(string sql, params (string, object)[] parameters)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        foreach ((string name, object value) in parameters)
            command.Parameters.AddWithValue(name, value);
        return command.ExecuteScalar();
    }

    private static string WallpaperDir()
    {
        // The path is relative to the working directory. It is created first so that
        // Directory.GetFiles does not throw when no wallpaper was ever saved.
        string dir = Path.Combine("wwwroot", "upload", "login");
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public async Task Login_page_look_is_saved_and_shown()
    {
        HttpClient client = await SignedIn("10.13.0.1");
        // Old wallpapers are removed so the existence check below can pass only for this save.
        foreach (string file in Directory.GetFiles(WallpaperDir())) File.Delete(file);
        MultipartFormDataContent form = new MultipartFormDataContent
        {
            { new StringContent("Welcome title"), "strLoginTitle" },
            { new StringContent("Top bar"), "strLoginTop" },
            { new StringContent("<b>Hello staff</b>"), "strLoginHello" },
            { new StringContent("Footer"), "strLoginBottom" },
            { new StringContent("Office"), "strTitle" },
            { new StringContent("Office tab"), "strBrowserTitle" },
            { new StringContent("/logo.png"), "strLogoImg" },
            { new StringContent(await Token(client, "/system/appearance")), "__RequestVerificationToken" }
        };
        // A few bytes sent as image/png under a .png name, which the save is expected to accept as
        // an image.
        ByteArrayContent image = new ByteArrayContent(new byte[] { 0x89, 0x50, 0x4E, 0x47 });
        image.Headers.ContentType = new MediaTypeHeaderValue("image/png");
        form.Add(image, "fileLoginWallpaper", "wall.png");
        HttpResponseMessage saved = await client.PostAsync("/system/appearance", form);
        Assert.Contains("SaveSuccess", await AppFixture.Text(saved));

        Assert.Equal("Welcome title", Scalar("SELECT para_value FROM org_sys_para WHERE para_name = 'AppearanceLoginTitle'"));
        Assert.True(File.Exists(Path.Combine(WallpaperDir(), "wall.png")));
        string page = await client.GetStringAsync("/system/appearance");
        Assert.Contains("value=\"Welcome title\"", page);
        Assert.Contains("<div id=\"login-hello\"><b>Hello staff</b></div>", page);
        Assert.Contains("<img alt=\"wallpaper\" src=\"/upload/login/wall.png\" />", page);
        Assert.Contains("value=\"Office tab\"", page);
        // the app starts in its folder, so the wallpaper saved under wwwroot is served at that address
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, await client.GetByteArrayAsync("/upload/login/wall.png"));
    }

    [Fact]
    public async Task Sign_in_page_shows_the_login_look_and_leaves_out_empty_settings()
    {
        // A random suffix makes the title unique, so the assertion cannot match a title left
        // behind by another test.
        string title = "Sign in " + Guid.NewGuid().ToString("N")[..8];
        // Upserts five settings in one statement. The empty bottom text checks that an empty
        // setting is left out of the page.
        app.Sql($"INSERT INTO org_sys_para (para_name, para_value) VALUES ('AppearanceLoginTitle', '{title}'), ('AppearanceLoginTop', 'Top & news')," +
            " ('AppearanceLoginWelcome', '<b>Hi</b>'), ('AppearanceLoginBottom', ''), ('AppearanceLoginWallpaper', '/upload/login/w.png')" +
            " ON CONFLICT (para_name) DO UPDATE SET para_value = EXCLUDED.para_value");
        string page = await app.NewClient("10.13.0.10").GetStringAsync("/mobile/web/login");
        Assert.Contains($"<h1 id=\"login-title\">{title}</h1>", page);
        // The top text is HTML-encoded, with "&" becoming "&amp;", while the welcome text checked
        // next keeps its bold tag.
        Assert.Contains("<div id=\"login-top\">Top &amp; news</div>", page);
        Assert.Contains("<div id=\"login-hello\"><b>Hi</b></div>", page);
        Assert.Contains("<img id=\"login-wallpaper\" alt=\"wallpaper\" src=\"/upload/login/w.png\" />", page);
        Assert.DoesNotContain("login-bottom", page);
    }

    [Fact]
    public async Task Wallpaper_that_is_no_image_is_refused()
    {
        HttpClient client = await SignedIn("10.13.0.2");
        // Three bytes under an .html name make an upload that is not an image.
        MultipartFormDataContent form = new MultipartFormDataContent
        {
            { new StringContent("Refused title"), "strLoginTitle" },
            { new StringContent(await Token(client, "/system/appearance")), "__RequestVerificationToken" },
            { new ByteArrayContent(new byte[] { 60, 98, 62 }), "fileLoginWallpaper", "page.html" }
        };
        string page = await AppFixture.Text(await client.PostAsync("/system/appearance", form));
        Assert.Contains("WallpaperTypeError", page);
        // A refused upload also saves none of the text fields. NotEqual also passes when no title
        // row exists, since Scalar then returns null.
        Assert.NotEqual("Refused title", Scalar("SELECT para_value FROM org_sys_para WHERE para_name = 'AppearanceLoginTitle'"));
        Assert.False(File.Exists(Path.Combine(WallpaperDir(), "page.html")));
    }

    [Theory]
    [InlineData(null, false, "DeleteWallpaperNodataError")]
    [InlineData("wall.html", false, "WallpaperDeleteError")]
    [InlineData("wall.jpg", true, "DeleteWallpaperSuccess")]
    public async Task Deleting_the_wallpaper(string file, bool result, string message)
    {
        HttpClient client = await SignedIn("10.13.0.3");
        foreach (string old in Directory.GetFiles(WallpaperDir())) File.Delete(old);
        // The null case sets up nothing, so there is no wallpaper to delete. The other cases write
        // a file and point the setting at it.
        if (file != null)
        {
            File.WriteAllText(Path.Combine(WallpaperDir(), file), "x");
            app.Sql($"INSERT INTO org_sys_para (para_name, para_value) VALUES ('AppearanceLoginWallpaper', '/upload/login/{file}')" +
                " ON CONFLICT (para_name) DO UPDATE SET para_value = EXCLUDED.para_value");
        }

        JsonElement answer = await Json(await Post(client, "/system/appearance?handler=DeleteWallpaper", new Dictionary<string, string>()));
        Assert.Equal(result, answer.GetProperty("result").GetBoolean());
        Assert.Equal(message, answer.GetProperty("message").GetString());
        // Files remain only when one was written and deletion was refused. For "wall.html" both
        // sides are true; for "wall.jpg" and for no file, both are false.
        Assert.Equal(file != null && !result, Directory.GetFiles(WallpaperDir()).Length > 0);
        if (file != null)
            Assert.Equal(result, !(await app.NewClient("10.13.0.5").GetStringAsync("/mobile/web/login")).Contains("login-wallpaper"));
    }

    [Fact]
    public async Task Home_layout_options_are_saved_and_shown()
    {
        HttpClient client = await SignedIn("10.13.0.4");
        // The bar in strHomeLayout splits the two columns, so "notifications,flow|email,plan" puts
        // the part before it on the left and the part after it on the right.
        HttpResponseMessage saved = await Post(client, "/system/appearance/other", new Dictionary<string, string>
        {
            ["strHomeLayout"] = "notifications,flow|email,plan",
            ["strMenuWidth"] = "220",
            ["strOnlineNumber"] = "0",
            ["strDeptListWidth"] = "180",
            ["strHeight"] = "600",
            ["strWidth"] = "800"
        });
        Assert.Contains("SaveSuccess", await AppFixture.Text(saved));
        // Each option is stored in org_sys_para under its own name; the menu width is checked
        // here.
        Assert.Equal("220", Scalar("SELECT para_value FROM org_sys_para WHERE para_name = 'AppearanceMenuWidth'"));

        string page = await client.GetStringAsync("/system/appearance/other");
        Assert.Contains("<div id=\"home-left\">notifications,flow</div>", page);
        Assert.Contains("<div id=\"home-right\">email,plan</div>", page);
        Assert.Contains("value=\"800\"", page);
        Assert.Contains("name=\"strOnlineNumber\" value=\"0\"", page);
    }

    [Fact]
    public async Task Desktop_component_is_added_updated_listed_and_deleted()
    {
        HttpClient client = await SignedIn("10.13.0.5");
        // A random id from 700000 to 799999 keeps this component apart from rows that other tests
        // or earlier runs left behind.
        int id = 700000 + Random.Shared.Next(100000);
        // Each call builds the same form with only the name changed, so Update reaches the row
        // that Add created through the shared id.
        Dictionary<string, string> Component(string name) => new()
        {
            ["intControlId"] = id.ToString(),
            ["strControlName"] = name,
            ["IsDisplay"] = "true",
            ["strControlNo"] = "c" + id,
            ["strControlPos"] = "left",
            ["strByFuncCode"] = "news",
            ["strByUserId"] = "1,2",
            ["strControlHtmlCode"] = "<p>\"quoted\" 文字</p>"
        };
        JsonElement added = await Json(await Post(client, "/system/appearance/home?handler=Add", Component("Weather")));
        Assert.True(added.GetProperty("result").GetBoolean());
        Assert.Equal("AddNewDesktopCompomentSuccess", added.GetProperty("message").GetString());
        // The HTML is stored JSON-encoded, Chinese text left as it is.
        string stored = (string)Scalar("SELECT control_html_code FROM org_home_control WHERE control_id = @id", ("id", id));
        Assert.Equal("<p>\"quoted\" 文字</p>", JsonSerializer.Deserialize<string>(stored));
        Assert.Contains("文字", stored);

        JsonElement updated = await Json(await Post(client, "/system/appearance/home?handler=Update", Component("Weather today")));
        Assert.Equal("ModifyComponentSuccess", updated.GetProperty("message").GetString());

        JsonElement list = await Json(await client.GetAsync("/system/appearance/home?handler=Select"));
        // Single fails the test when the id is missing or listed twice. The list's property names
        // come back in lower case.
        JsonElement row = list.GetProperty("data").EnumerateArray().Single(r => r.GetProperty("intcontrolid").GetInt32() == id);
        Assert.Equal("Weather today", row.GetProperty("strcontrolname").GetString());
        Assert.Equal("1,2", row.GetProperty("strbyuserid").GetString());

        JsonElement deleted = await Json(await client.GetAsync("/system/appearance/home?handler=Delete&intControlId=" + id));
        Assert.Equal("DeleteSuccess", deleted.GetProperty("message").GetString());
        // Deletion is soft: the row stays with is_delete set to 1, and the next Select leaves it
        // out.
        Assert.Equal(1, Scalar("SELECT is_delete FROM org_home_control WHERE control_id = @id", ("id", id)));
        list = await Json(await client.GetAsync("/system/appearance/home?handler=Select"));
        Assert.DoesNotContain(list.GetProperty("data").EnumerateArray(), r => r.GetProperty("intcontrolid").GetInt32() == id);
    }

    [Fact]
    public async Task Built_in_components_are_listed_and_one_is_updated_alone()
    {
        HttpClient client = await SignedIn("10.13.0.6");
        JsonElement list = await Json(await client.GetAsync("/system/appearance/home?handler=BuiltInSelect"));
        Assert.Equal(10, list.GetProperty("count").GetInt32());
        // The first row is kept before the change so the finally block can write back its name,
        // display flag, number and position.
        JsonElement row = list.GetProperty("data")[0];
        int id = row.GetProperty("intcontrolid").GetInt32();
        try
        {
            JsonElement updated = await Json(await Post(client, "/system/appearance/home?handler=BuiltInUpdate", new Dictionary<string, string>
            {
                ["intControlId"] = id.ToString(),
                ["strBuiltInControlName"] = "Hidden",
                ["BuiltInIsDisplay"] = "false",
                ["strBuiltInControlNo"] = "b1",
                ["strBuiltInControlPos"] = "right"
            }));
            Assert.True(updated.GetProperty("result").GetBoolean());
            // string_agg joins every matching id with commas, so the check passes only if this one
            // row, and no other, is hidden with that name and position.
            Assert.Equal(id.ToString(), Scalar("SELECT string_agg(control_id::text, ',') FROM org_home_control WHERE NOT is_display AND control_name = 'Hidden' AND control_pos = 'right'"));
        }
        finally
        {
            // Restores the captured values and clears by_func_code and by_user_id. The is_built_in
            // condition keeps this statement from touching a custom row.
            Scalar("UPDATE org_home_control SET control_name = @name, is_display = @display, control_no = @no, control_pos = @pos, by_func_code = NULL, by_user_id = NULL WHERE control_id = @id AND is_built_in = 1",
                ("name", row.GetProperty("strcontrolname").GetString()), ("display", row.GetProperty("isdisplay").GetBoolean()),
                ("no", row.GetProperty("strcontrolno").GetString()), ("pos", row.GetProperty("strcontrolpos").GetString()), ("id", id));
        }
    }

    [Fact]
    public async Task No_more_than_ten_custom_components()
    {
        HttpClient client = await SignedIn("10.13.0.7");
        // Counts live custom components: those not built in and not deleted.
        int existing = Convert.ToInt32(Scalar("SELECT count(*) FROM org_home_control WHERE is_built_in = 0 AND is_delete = 0"));
        try
        {
            // Fillers bring the count up to exactly ten, using ids from 600000 plus the existing
            // count. With 7 existing, ids 600007 to 600009 are added; with ten or more, none are.
            for (int i = existing; i < 10; i++)
                Scalar("INSERT INTO org_home_control (control_id, control_name, is_built_in) VALUES (@id, 'filler', 0)", ("id", 600000 + i));
            JsonElement refused = await Json(await Post(client, "/system/appearance/home?handler=Add", new Dictionary<string, string>
            {
                ["intControlId"] = "600099",
                ["strControlName"] = "Eleventh"
            }));
            Assert.False(refused.GetProperty("result").GetBoolean());
            Assert.Equal("NewDesktopHomepageCount", refused.GetProperty("message").GetString());
            // The refusal must not have inserted the eleventh row.
            Assert.Equal(0L, Scalar("SELECT count(*) FROM org_home_control WHERE control_id = 600099"));
        }
        finally
        {
            // Removes the fillers and any eleventh row, covering the whole id range the test can
            // create.
            Scalar("DELETE FROM org_home_control WHERE control_id BETWEEN 600000 AND 600099");
        }
    }

    [Fact]
    public async Task Database_page_shows_the_postgresql_server()
    {
        HttpClient client = await SignedIn("10.13.0.8");
        string page = await client.GetStringAsync("/system/storage/database");
        Assert.Contains("<dt>Type</dt><dd>PostgreSQL</dd>", page);
        // Version and size vary between servers, so only their form is matched.
        Assert.Matches("<dt>Version</dt><dd>PostgreSQL \\d+", page);
        Assert.Matches("<dt>Size</dt><dd>\\d+ (bytes|kB|MB)</dd>", page);
    }

    [Fact]
    public async Task Cloud_page_shows_the_storage_settings()
    {
        HttpClient client = await SignedIn("10.13.0.9");
        string page = await client.GetStringAsync("/system/storage/cloud");
        Assert.Contains("Cloud storage: on", page);
        Assert.Contains("<dt>Container</dt><dd>expressoa</dd>", page);
        Assert.Contains("<dt>Provider</dt><dd>s3rver</dd>", page);
        Assert.Contains("<dt>Service URL</dt><dd>http://127.0.0.1:4568</dd>", page);
        Assert.Contains("<dt>Bucket</dt><dd>expressoa-compatible</dd>", page);
        Assert.Contains("href=\"/system/storage/test_s3_compatible\"", page);
    }

    [Theory]
    [InlineData("/system/storage/test_amazon_s3", "bucket expressoa-s3")]
    [InlineData("/system/storage/test_s3_compatible", "bucket expressoa-compatible")]
    [InlineData("/system/storage/test_azure_blob", "container expressoa")]
    public async Task Storage_test_uploads_lists_and_deletes_an_object(string url, string where)
    {
        HttpClient client = await SignedIn("10.13.1.1");
        // Each storage test page uploads, lists and deletes an object, then reports success along
        // with the bucket or container it used.
        string page = await AppFixture.Text(await client.GetAsync(url));
        Assert.Contains("class=\"success\">OK: uploaded, listed and deleted test/", page);
        Assert.Contains(where, page);
    }

    /// <summary>
    /// phonePath and idPath point into the receipt the handler returns, whose shape differs by
    /// sender. codePath points to the code in the record the SMS service logs.
    /// </summary>
    [Theory]
    [InlineData("5Connect", "data.phone_number", "data.call_id", "verification_code")]
    [InlineData("TencentCloud", "Response.SendStatusSet[0].PhoneNumber", "Response.SendStatusSet[0].SerialNo", "template_param[0]")]
    public async Task Test_sms_reaches_the_sms_service_and_its_answer_is_shown(string sender, string phonePath, string idPath, string codePath)
    {
        // The send needs a user with a mobile number. ON CONFLICT DO NOTHING lets reruns reuse the
        // row.
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, dept_id, mobile) VALUES ('smsuser', 'SMS User', '{PasswordHash}', 1, '13800138000') ON CONFLICT (user_id) DO NOTHING");
        // The sender is a setting: this case runs on a second host with it set; the library's
        // configuration is given back to the shared host afterwards.
        WebApplicationFactory<Program> host = app.WithWebHostBuilder(b => b.UseSetting("SmsConfig:SmsSender", sender));
        try
        {
            HttpClient client = host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });
            // This client comes from the second host, so the forwarded address header is added
            // directly.
            client.DefaultRequestHeaders.Add("X-Forwarded-For", "10.13.2.1");
            Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, "smsuser", AppFixture.AdminPassword)).StatusCode);
            JsonElement answer = await Json(await Post(client, "/system/connector?handler=SendSms", new Dictionary<string, string>()));
            Assert.True(answer.GetProperty("result").GetBoolean());
            JObject receipt = JObject.Parse(answer.GetProperty("message").GetString());
            // The stored number 13800138000 comes back in the receipt with the country prefix, as
            // +8613800138000.
            Assert.Equal("+8613800138000", (string)receipt.SelectToken(phonePath));

            using HttpClient stub = new HttpClient();
            // Reads the SMS service's log of sent messages and picks the single record whose
            // call_id equals the receipt's id; Single fails on none or several.
            JArray sent = JArray.Parse(await stub.GetStringAsync("http://127.0.0.1:4580/sent"));
            JToken record = sent.Single(r => (string)r["call_id"] == (string)receipt.SelectToken(idPath));
            Assert.Equal(sender, (string)record["sender"]);
            Assert.Matches("^\\d{6}$", (string)record.SelectToken(codePath));
        }
        finally
        {
            host.Dispose();
            // These statics are set again from the shared host so that later tests in the
            // collection do not run against the disposed second host.
            FlowCore.DbConfig.Configure(app.Services.GetRequiredService<IConfiguration>());
            ExpressOA.exBase.serviceProvider = app.Services;
        }
    }

    [Fact]
    public async Task Test_sms_needs_a_mobile_number()
    {
        // This user has no mobile number, and the send handler is expected to refuse with a
        // message.
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, dept_id) VALUES ('nomobile', 'No Mobile', '{PasswordHash}', 1) ON CONFLICT (user_id) DO NOTHING");
        HttpClient client = await SignedIn("10.13.2.2", "nomobile");
        JsonElement answer = await Json(await Post(client, "/system/connector?handler=SendSms", new Dictionary<string, string>()));
        Assert.False(answer.GetProperty("result").GetBoolean());
        Assert.Equal("No mobile number", answer.GetProperty("message").GetString());
    }
}
