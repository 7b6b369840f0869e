/*
 * Tests the workflow configuration and archiving pages through the test host, each test signed in
 * as the administrator from its own forwarded address. Helpers seed rows straight into PostgreSQL
 * (flow types, runs, open forms, a proxy user), fetch pages, and post forms after scraping the
 * antiforgery token from a GET of the same URL. Assertions read values back from element ids,
 * input values and the database. PdfSharp builds and counts PDF pages, and ZXing decodes barcode
 * images after SkiaSharp adds a white margin. Every test in the "app" collection shares one app
 * and database, so the tests that change the print-service secret or start a second host put the
 * shared state back afterwards.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Npgsql;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SkiaSharp;
using ZXing;

namespace ExpressOA.Tests;

/// <summary>
/// Workflow configuration: open-form and delegation lists, PDF and print-service settings, print and PDF tests
/// through the print stand-in (stubs/print-stub.js, started by stubs/start.sh), barcode/QR images of a run and
/// archiving a run's body PDF, signed in as the administrator.
/// </summary>
[Collection("app")]
public class FlowConfigTests
{
    private readonly AppFixture app;

    public FlowConfigTests(AppFixture app) => this.app = app;

    /// <summary>
    /// A successful sign-in answers with a redirect. Asserting it here makes a failed sign-in fail
    /// at once rather than later, on some unexpected page.
    /// </summary>
    private async Task<HttpClient> SignedIn(string ip)
    {
        HttpClient client = app.NewClient(ip);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, AppFixture.AdminUser, AppFixture.AdminPassword)).StatusCode);
        return client;
    }

    private static async Task<string> Get(HttpClient client, string url)
    {
        HttpResponseMessage response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    private static async Task<string> Post(HttpClient client, string url, params (string Name, string Value)[] form)
    {
        // The antiforgery token is scraped from a GET of the same URL. If no hidden field matches,
        // an empty token is sent and the status assertion below is expected to fail.
        string page = await client.GetStringAsync(url);
        List<KeyValuePair<string, string>> fields = form.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)).ToList();
        // The pattern needs the attributes in exactly the order name, type, value.
        fields.Add(new("__RequestVerificationToken", Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value));
        HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    /// <summary>
    /// Opens a new connection for each call and returns the first column of the first row. The .NET
    /// type follows the column type: count(*) comes back as long (hence 0L in the tests), and a
    /// serial id comes back as int.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Adds the first 8 hex characters of a new GUID to the prefix, for example "Font" +
    /// "3f9a0c1e", so that values from different tests and repeated runs do not collide.
    /// </summary>
    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Returns the text of the element with this id, up to the next "&lt;". It returns "" when
    /// there is no such element or when the element starts with markup.
    /// </summary>
    private static string Element(string page, string id) => Regex.Match(page, "id=\"" + id + "\">([^<]*)<").Groups[1].Value;

    /// <summary>
    /// Reads an input's value only when its name attribute is directly followed by its value
    /// attribute.
    /// </summary>
    private static string InputValue(string page, string name) => Regex.Match(page, "name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;

    /// <summary>
    /// Reads the app's own PrintService configuration, so the tests post exactly the URL and keys
    /// the app was started with.
    /// </summary>
    private string Setting(string key) => app.Services.GetRequiredService<IConfiguration>()["PrintService:" + key];

    /// <summary>
    /// The archive folder is joined to relative paths by plain concatenation, so this value must
    /// already end with a path separator.
    /// </summary>
    private string ArchiveFolder => app.Services.GetRequiredService<IOptionsMonitor<BsafOption>>().CurrentValue.UserPdfPath;

    /// <summary>
    /// A fresh GUID in both flow_name and flow_no keeps every inserted flow type distinct.
    /// </summary>
    private int NewFlow() =>
        (int)Scalar($"INSERT INTO org_flow_type (flow_name, flow_no, sort_id, form_id, flow_type) VALUES ('{Unique("Flow ")}', '{Guid.NewGuid():N}', 0, 0, '1') RETURNING flow_id");

    /// <summary>
    /// run_id is read as long, so the column is expected to be bigint.
    /// </summary>
    private long NewRun() => (long)Scalar($"INSERT INTO org_flow_run (run_name, flow_id) VALUES ('Run', {NewFlow()}) RETURNING run_id");

    /// <summary>
    /// Builds a document of blank pages; the archiving test uses two pages so that it can check the
    /// page count of the archived file.
    /// </summary>
    private static byte[] Pdf(int pages)
    {
        using PdfDocument document = new PdfDocument();
        for (int i = 0; i < pages; i++)
            document.AddPage();
        using MemoryStream stream = new MemoryStream();
        document.Save(stream);
        return stream.ToArray();
    }

    private static int PageCount(byte[] pdf)
    {
        using PdfDocument document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import);
        return document.PageCount;
    }

    private static string Decode(byte[] png, BarcodeFormat format)
    {
        using SKBitmap image = SKBitmap.Decode(png);
        // a white border: the QR code is drawn without a quiet zone
        using SKBitmap padded = new SKBitmap(image.Width + 40, image.Height + 40, SKColorType.Gray8, SKAlphaType.Opaque);
        using (SKCanvas canvas = new SKCanvas(padded))
        {
            canvas.Clear(SKColors.White);
            canvas.DrawBitmap(image, 20, 20);
        }
        // The reader is limited to the expected format, and TryHarder spends more time searching
        // the image.
        BarcodeReaderGeneric reader = new BarcodeReaderGeneric { Options = { PossibleFormats = new[] { format }, TryHarder = true } };
        // Decode returns null when nothing is found, which then fails the caller's Equal.
        return reader.Decode(new RGBLuminanceSource(padded.Bytes, padded.Width, padded.Height, RGBLuminanceSource.BitmapFormat.Gray8))?.Text;
    }

    /// <summary>
    /// Takes the number that follows the total-count label on the status page. If the label is
    /// missing, the captured group is "" and int.Parse throws.
    /// </summary>
    private static int PrintedTotal(string status) => int.Parse(Regex.Match(status, "打印项目总数：(\\d+)").Groups[1].Value);

    [Theory]
    [InlineData("barcode", BarcodeFormat.CODE_128)]
    [InlineData("qrcode", BarcodeFormat.QR_CODE)]
    public async Task BarcodeAndQrCodeOfARunDecodeToItsNumber(string page, BarcodeFormat format)
    {
        HttpClient client = await SignedIn("10.73.1.1");
        long runId = NewRun();
        // The run id is passed in the query; the image must decode to exactly that id as text.
        HttpResponseMessage response = await client.GetAsync($"/flow/attach/{page}?id={runId}");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
        Assert.Equal(runId.ToString(), Decode(await response.Content.ReadAsByteArrayAsync(), format));

        // the run opened last stays the current document of the session
        response = await client.GetAsync($"/flow/attach/{page}");
        Assert.Equal(runId.ToString(), Decode(await response.Content.ReadAsByteArrayAsync(), format));
    }

    [Theory]
    [InlineData("pdf", "Pdf")]
    [InlineData("print_pdf", "PrintPdf")]
    public async Task PdfSettingsAreSavedAndShown(string page, string paraPrefix)
    {
        HttpClient client = await SignedIn("10.73.2.1");
        string font = Unique("Font");
        // Posts every PDF field once; only the font value is unique, so that the database row can
        // be checked.
        string saved = await Post(client, $"/flow/config/option/{page}",
            ("strPdfDocumentProperty", "1"), ("strPdfMargins", "72"), ("strPdfCustomMarginsTop", "10"), ("strPdfCustomMarginsBottom", "20"),
            ("strPdfCustomMarginsLeft", "30"), ("strPdfCustomMarginsRight", "40"), ("strPdfPageNumberTemplate", "第{0}页 共{1}页"),
            ("strPdfPageNumberPosition", "footer"), ("strPdfDocumentSecurity", "1"), ("strPdfFont", font));
        Assert.Equal("flow.option.pdf.saved", Element(saved, "message"));
        // The page decides the parameter names: "pdf" saves PdfFont and "print_pdf" saves
        // PrintPdfFont.
        Assert.Equal(font, Scalar($"SELECT para_value FROM org_sys_para WHERE para_name = '{paraPrefix}Font'"));

        string shown = await Get(client, $"/flow/config/option/{page}");
        Assert.Equal(font, InputValue(shown, "strPdfFont"));
        Assert.Equal("72", InputValue(shown, "strPdfMargins"));
        Assert.Equal("30", InputValue(shown, "strPdfCustomMarginsLeft"));
        Assert.Equal("第{0}页 共{1}页", InputValue(shown, "strPdfPageNumberTemplate"));
        // Element text the page is expected to show in margins-cm after the margin value of 72 has
        // been saved.
        Assert.Equal("03.", Element(shown, "margins-cm"));
    }

    [Fact]
    public async Task PrintServiceSettingsAreSavedAndShown()
    {
        HttpClient client = await SignedIn("10.73.3.1");
        // A trailing slash is added to the configured address, so the check shows that the URL is
        // stored exactly as posted.
        string url = Setting("ServiceURL") + "/";
        string saved = await Post(client, "/flow/config/option/print_service",
            ("strEnable", "1"), ("strServiceURL", url), ("strAccessKey", Setting("AccessKey")), ("strSecretKey", Setting("SecretKey")));
        Assert.Equal("flow.option.print_service.saved", Element(saved, "message"));
        Assert.Equal(url, Scalar("SELECT para_value FROM org_sys_para WHERE para_name = 'PrintServiceURL'"));

        string shown = await Get(client, "/flow/config/option/print_service");
        // strEnable=1 is expected to be shown as "on" in the enabled element.
        Assert.Equal("on", Element(shown, "enabled"));
        Assert.Equal(url, InputValue(shown, "strServiceURL"));
        Assert.Equal(Setting("AccessKey"), InputValue(shown, "strAccessKey"));
    }

    [Fact]
    public async Task PrintTestPrintsThePickupThroughTheStandInAndReturnsTheLabel()
    {
        HttpClient client = await SignedIn("10.73.4.1");
        // The print service keeps one total for all tests, so only the increase from this reading
        // is checked.
        int before = PrintedTotal(await Get(client, "/flow/config/option/print_status"));

        HttpResponseMessage response = await client.GetAsync("/flow/config/option/print_test");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("image/jpeg", response.Content.Headers.ContentType.MediaType);
        byte[] label = await response.Content.ReadAsByteArrayAsync();
        // 0xFF 0xD8 is the JPEG start-of-image marker.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, label[..2]);

        // the pick-up PDF and the two labels
        string status = await Get(client, "/flow/config/option/print_status");
        Assert.Equal(before + 3, PrintedTotal(status));
        // Both queue counters must be zero when the status is read after the test print.
        Assert.Contains("等待中：0，打印中：0", status);
    }

    [Fact]
    public async Task PdfTestReturnsTheSampleFormAsPdfFromTheStandIn()
    {
        // on Kestrel, which checks the response headers: the page names the file in Chinese
        WebApplicationFactory<Program> host = app.WithWebHostBuilder(_ => { });
        // A separate host started on Kestrel at port 0, so that the response goes through
        // Kestrel's header checks.
        host.UseKestrel(0);
        try
        {
            HttpClient client = host.CreateClient();
            await AppFixture.SignIn(client, AppFixture.AdminUser, AppFixture.AdminPassword);
            HttpResponseMessage response = await client.GetAsync("/flow/config/option/pdf_test");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
            byte[] pdf = await response.Content.ReadAsByteArrayAsync();
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            using PdfDocument document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import);
            Assert.Equal(1, document.PageCount);
            Assert.Equal("申请单", document.Info.Title);
        }
        finally
        {
            // After the second host is disposed, FlowCore.DbConfig and exBase.serviceProvider are
            // pointed back at the shared app's configuration and services. Later tests in the
            // collection then do not use the disposed host's state.
            host.Dispose();
            FlowCore.DbConfig.Configure(app.Services.GetRequiredService<IConfiguration>());
            ExpressOA.exBase.serviceProvider = app.Services;
        }
    }

    [Theory]
    [InlineData("collect", "collect", "item_name", "forms_random")]
    [InlineData("create", "create", "forms_title", "forms_random")]
    [InlineData("monitor", "monitor", "item_name", "monitor_value")]
    public async Task OpenFormListsShowTheirRowsAndFilterByKeyword(string page, string openType, string nameColumn, string otherColumn)
    {
        HttpClient client = await SignedIn("10.73.6.1");
        int flowId = NewFlow();
        string first = Unique("Alpha"), second = Unique("Beta");
        // Two rows on the same flow with different unique names: an unfiltered list shows both,
        // and filtering by the first must show only it, with a total of 1.
        foreach (string name in new[] { first, second })
            app.Sql($"INSERT INTO org_flow_open_form (open_type, flow_id, form_id, {nameColumn}, {otherColumn}, user_id) VALUES ('{openType}', {flowId}, 0, '{name}', 'code-{name}', '1')");

        string all = await Get(client, $"/flow/config/openforms/{page}");
        Assert.Contains(first, all);
        Assert.Contains(second, all);

        // The keyword is a letter prefix plus hex characters, so it needs no URL escaping.
        string found = await Get(client, $"/flow/config/openforms/{page}?keyword={first}");
        Assert.Contains(first, found);
        Assert.DoesNotContain(second, found);
        Assert.Equal("1", Element(found, "total"));
    }

    [Fact]
    public async Task EntrustListShowsTheRulesOfFlowRuleDao()
    {
        HttpClient client = await SignedIn("10.73.7.1");
        string login = Unique("proxy");
        // A proxy user with a unique login; its numeric id becomes the rule's to_id.
        int proxyId = (int)Scalar($"INSERT INTO org_user (user_id, user_name, dept_id) VALUES ('{login}', 'Proxy {login}', 1) RETURNING id");
        int flowId = NewFlow();
        // The rule goes in through FlowRuleDao itself. Its dates in 2031 give a year that the
        // listed row must contain.
        FlowRuleDao.Insert(new FlowRuleData { FlowId = flowId, UserId = "1", ToId = proxyId.ToString(), BeginDate = new DateTime(2031, 1, 2), EndDate = new DateTime(2031, 2, 3) });
        int ruleId = Convert.ToInt32(Scalar($"SELECT rule_id FROM org_flow_rule WHERE to_id = '{proxyId}'"));

        string list = await Get(client, "/flow/config/entrust/index");
        // Takes the rest of the table row that follows the cell holding the rule id; Singleline
        // lets ".*?" run across line breaks.
        string row = Regex.Match(list, "<td>" + ruleId + "</td>(.*?)</tr>", RegexOptions.Singleline).Groups[1].Value;
        Assert.Contains("Proxy " + login, row);
        Assert.Contains("2031", row);
        Assert.Contains((string)Scalar($"SELECT flow_name FROM org_flow_type WHERE flow_id = {flowId}"), row);

        string administrator = (string)Scalar("SELECT user_name FROM org_user WHERE id = 1");
        // The rule's user is "1", so a keyword made of the first two characters of user 1's name
        // must still find the row. The keyword is escaped because the name may contain characters
        // that are not URL-safe.
        Assert.Contains("Proxy " + login, await Get(client, "/flow/config/entrust/index?keyword=" + Uri.EscapeDataString(administrator[..2])));
        Assert.DoesNotContain("Proxy " + login, await Get(client, "/flow/config/entrust/index?keyword=" + Unique("nobody")));

        // Deletes the rule through FlowRuleDao again, which also checks that the list then drops
        // the row.
        FlowRuleDao.Delete(ruleId);
        Assert.DoesNotContain("Proxy " + login, await Get(client, "/flow/config/entrust/index"));
    }

    [Theory]
    [InlineData("create")]
    [InlineData("create_cloud")]
    public async Task ArchivingMergesTheRunsBodyIntoTheArchiveFolder(string page)
    {
        HttpClient client = await SignedIn("10.73.8.1");
        long runId = NewRun();
        // The body path is relative to the archive folder, and the org_flow_doing row stores it in
        // diff1.
        string body = "bodies/" + Guid.NewGuid().ToString("N") + ".pdf";
        Directory.CreateDirectory(ArchiveFolder + "bodies");
        File.WriteAllBytes(ArchiveFolder + body, Pdf(2));
        app.Sql($"INSERT INTO org_flow_doing (run_id, doc_name, diff1) VALUES ({runId}, 'Body', '{body}')");

        string result = await Get(client, $"/flow/archiving/{page}?id={runId}");
        string archived = Element(result, "message");
        // The archived file must sit in a folder named with today's yyyyMMdd date and carry a
        // 10-hex-character name, for example "20310102/0a1b2c3d4e.pdf".
        Assert.Matches("^" + DateTime.Now.ToString("yyyyMMdd") + "/[0-9a-f]{10}\\.pdf$", archived);
        // An empty back element means no error was reported.
        Assert.Equal("", Element(result, "back"));
        // Both pages of the body must be present in the archived file.
        Assert.Equal(2, PageCount(File.ReadAllBytes(ArchiveFolder + archived)));
        Assert.Contains($"/flow/attach/barcode?id={runId}", result);
    }

    [Fact]
    public async Task ArchivingRefusesARunWithoutBodyAndReportsAMissingBodyFile()
    {
        HttpClient client = await SignedIn("10.73.9.1");
        long runId = NewRun();
        string result = await Get(client, $"/flow/archiving/create?id={runId}");
        // With no body row, the refusal text appears in back and message stays empty; the error
        // page is expected to show the same text afterwards.
        Assert.Equal("只有工作流转交过正文之后才允许归档", Element(result, "back"));
        Assert.Equal("", Element(result, "message"));
        Assert.Equal("只有工作流转交过正文之后才允许归档", Element(await Get(client, "/flow/archiving/error"), "message"));

        // This body row points at a file that was never written, so create_cloud must report an
        // exception whose text starts with the expected prefix.
        app.Sql($"INSERT INTO org_flow_doing (run_id, diff1) VALUES ({runId}, 'bodies/{Guid.NewGuid():N}.pdf')");
        result = await Get(client, $"/flow/archiving/create_cloud?id={runId}");
        Assert.StartsWith("归档异常(", Element(result, "back"));
    }

    [Fact]
    public async Task BarcodeWithoutACurrentRunFails()
    {
        HttpClient client = await SignedIn("10.73.10.1");
        // Id 999999999 is assumed to match no run, and this new session has opened none.
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.GetAsync("/flow/attach/barcode?id=999999999")).StatusCode);
    }

    [Fact]
    public async Task DigitalSigningNeedsTheCertificateFile()
    {
        HttpClient client = await SignedIn("10.73.11.1");
        string page = await Get(client, "/flow/archiving/digital");
        // "11021" is the message code the page is expected to show when the certificate file is
        // absent; the name element stays empty.
        Assert.Equal("11021", Element(page, "message"));
        Assert.Equal("", Element(page, "name"));
    }

    [Theory]
    [InlineData("pdf", "strPdfMargins")]
    [InlineData("print_pdf", "strPdfCustomMarginsTop")]
    public async Task PdfSettingsRefuseMarginsThatAreNotNumbers(string page, string field)
    {
        HttpClient client = await SignedIn("10.73.12.1");
        string font = Unique("Font");
        // One invalid margin is sent next to a unique font. No row holding that font may exist
        // afterwards, which shows that nothing at all was saved, not even the valid field.
        string result = await Post(client, $"/flow/config/option/{page}", (field, "wide"), ("strPdfFont", font));
        Assert.Equal("flow.option.pdf.margin_invalid", Element(result, "message"));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_sys_para WHERE para_value = '{font}'"));
    }

    [Theory]
    [InlineData("")]
    [InlineData("ftp://127.0.0.1:4590")]
    [InlineData("not a url")]
    public async Task PrintServiceSettingsRefuseAnAddressThatIsNotHttp(string url)
    {
        HttpClient client = await SignedIn("10.73.13.1");
        string key = Unique("key");
        string result = await Post(client, "/flow/config/option/print_service", ("strEnable", "1"), ("strServiceURL", url), ("strAccessKey", key), ("strSecretKey", "x"));
        Assert.Equal("flow.option.print_service.url_invalid", Element(result, "message"));
        // The unique access key marks the posted settings: no parameter row may hold it.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_sys_para WHERE para_value = '{key}'"));
    }

    [Fact]
    public async Task ThePrintServiceRefusesRequestsSignedWithAnotherSecret()
    {
        HttpClient client = await SignedIn("10.73.14.1");
        // Saves a wrong secret key, so pdf_test signs its call with it and the print service
        // answers with an error message that the app passes on with status 500. The finally block
        // restores the configured keys for later tests.
        await Post(client, "/flow/config/option/print_service",
            ("strEnable", "1"), ("strServiceURL", Setting("ServiceURL")), ("strAccessKey", Setting("AccessKey")), ("strSecretKey", "another-secret"));
        try
        {
            HttpResponseMessage response = await client.GetAsync("/flow/config/option/pdf_test");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Signature does not match", await response.Content.ReadAsStringAsync());
        }
        finally
        {
            await Post(client, "/flow/config/option/print_service",
                ("strEnable", "1"), ("strServiceURL", Setting("ServiceURL")), ("strAccessKey", Setting("AccessKey")), ("strSecretKey", Setting("SecretKey")));
        }
    }

    [Theory]
    [InlineData("collect")]
    [InlineData("create")]
    [InlineData("monitor")]
    public async Task OpenFormKeywordWithAQuoteFindsNothingAndBreaksNoSql(string page)
    {
        HttpClient client = await SignedIn("10.73.15.1");
        // The keyword mixes a quote, a double quote and an SQL comment; the page must still answer
        // 200 (checked in Get) and report a total of 0.
        string result = await Get(client, $"/flow/config/openforms/{page}?keyword=" + Uri.EscapeDataString("O'Brien\" or 1=1 --"));
        Assert.Equal("0", Element(result, "total"));
    }
}
