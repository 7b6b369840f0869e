/*
 * These tests drive the print and HTML conversion routes end to end against the host in
 * AppFixture. Each test seeds its own data with raw SQL: a new user, two one-field forms, and a
 * started run holding two field values. v2 routes are called through a client whose handler
 * appends an HMAC-SHA512 signature to every query, and v1 routes with a per-user key stored as a
 * SHA-256 hash. A successful result is checked by fetching the file from its presigned link with a
 * fresh unsigned client and inspecting the bytes as a PDF or a zipped .docx.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using ExpressOA.Code;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// The web API's print and conversion routes (flow/print/pdf|docx, power/convert_*) through the print stand-in
/// (stubs/print-stub.js), signed with the open API key (OpenWebAPI); the files come back through the presigned links.
/// The form HTML route /api/rd/flow/ConvertToHtml for signed-in users.
/// </summary>
[Collection("app")]
public class ApiPrintTests
{
    /// <summary>
    /// The pair that Signed hashes with; the constructor writes the same pair into configuration so
    /// the server verifies against it.
    /// </summary>
    private const string ApiKey = "api-test-key";
    private const string ApiSecret = "api-test-secret";

    private readonly AppFixture app;

    private record Run(long RunId, string Login, int UserId, int FormId, int FormId2);

    public ApiPrintTests(AppFixture app)
    {
        this.app = app;
        // Written on every construction, before any signed call, into the configuration of the
        // fixture shared by the "app" collection.
        IConfiguration config = app.Services.GetRequiredService<IConfiguration>();
        config["OpenWebAPI:V2ApiKey"] = ApiKey;
        config["OpenWebAPI:V2ApiSecret"] = ApiSecret;
    }

    /// <summary>
    /// Opens a fresh connection per call and returns the first column of the first row; a database
    /// NULL is turned into null so callers can test with == null.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        object value = command.ExecuteScalar();
        return value == DBNull.Value ? null : value;
    }

    private (string Login, int Id) NewUser()
    {
        // "p" plus the first 10 hex characters of a GUID, so an 11-character login unique per
        // call.
        string login = "p" + Guid.NewGuid().ToString("N")[..10];
        // The stored password is the Sm3Hash of "Start@123", the same password SignIn uses later.
        // RETURNING id yields the numeric id, while the login text is what attachment rows record
        // in user_id.
        return (login, (int)Scalar($"INSERT INTO org_user (user_id, user_name, password, role_id, dept_id) VALUES ('{login}', 'Name {login}', '{Belsalia.FlowCore.WebCryptoHash.Sm3Hash("Start@123")}', 0, 1) RETURNING id"));
    }

    /// <summary>
    /// A free flow with two forms, started by a new user, with DATA_1 = "Alice Print" and DATA_2 = "4321".
    /// </summary>
    private Run NewRun()
    {
        // Touches the fixture's service provider before the static FlowTypeService and
        // WorkflowCore calls below, which go through no fixture client.
        _ = app.Services;
        (string login, int id) = NewUser();
        // Each form has one distinct field, so a test can tell which form was rendered by which
        // value appears.
        int formId = (int)Scalar("INSERT INTO org_flow_form (form_name, form_model) VALUES ('Request', '<p>Applicant <input name=\"DATA_1\" title=\"Applicant\" /></p>') RETURNING form_id");
        int formId2 = (int)Scalar("INSERT INTO org_flow_form (form_name, form_model) VALUES ('Budget', '<p>Amount <input name=\"DATA_2\" title=\"Amount\" /></p>') RETURNING form_id");
        // NEW_USER lists only the new user's id, the user who then starts the run.
        int flowId = FlowTypeService.InsertFlowType(new ExpressOA.Model.FlowType
        {
            FLOW_NAME = "Print " + Guid.NewGuid().ToString("N")[..8], FLOW_NO = Guid.NewGuid().ToString("N"), FLOW_TYPE = 2, FORM_ID = formId, FORM_ID2 = formId2,
            AUTO_NAME = "{F}-{N}", AUTO_LEN = 3, NEW_USER = FlowTypeService.WrapIds(id.ToString())
        });
        // StartWork fills runId through ref; ConfirmStartWork must come after it and uses that id.
        long runId = 0;
        WorkflowCore.StartWork("", flowId, null, id.ToString(), "127.0.0.1", ref runId);
        WorkflowCore.ConfirmStartWork(runId, 0, id.ToString());
        // Values are written straight into run data after the start, keyed by item_id names that
        // match the forms' input names.
        app.Sql($"INSERT INTO org_flow_run_data (run_id, item_id, item_data) VALUES ({runId}, 'DATA_1', 'Alice Print'), ({runId}, 'DATA_2', '4321')");
        return new Run(runId, login, id, formId, formId2);
    }

    /// <summary>
    /// A client signed for the v2 API: ApiKey, Expires and Signature in the query string.
    /// </summary>
    private HttpClient Signed(string ip, string key = ApiKey, string secret = ApiSecret)
    {
        // Expiry one minute ahead, in Unix seconds.
        string expires = DateTimeOffset.Now.AddSeconds(60).ToUnixTimeSeconds().ToString();
        using HMACSHA512 hmac = new HMACSHA512(Encoding.ASCII.GetBytes(secret));
        // HMAC-SHA512 over exactly "ApiKey=…&Expires=…" with the secret; Convert.ToHexString gives
        // uppercase hex, 128 characters for the 64-byte hash.
        string signature = Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes($"ApiKey={key}&Expires={expires}")));
        HttpClient client = app.CreateDefaultClient(new SignedQuery($"ApiKey={key}&Expires={expires}&Signature={signature}"));
        // Sets the caller address the server sees for this client.
        client.DefaultRequestHeaders.Add("X-Forwarded-For", ip);
        return client;
    }

    /// <summary>
    /// Appends the fixed signed query to every outgoing request of the client it is attached to.
    /// </summary>
    private class SignedQuery(string query) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            UriBuilder uri = new UriBuilder(request.RequestUri);
            // UriBuilder.Query reads back with its leading "?", which is trimmed. For example,
            // "?workflowId=5" becomes "workflowId=5&ApiKey=…", and a POST with no query gets the
            // signed part alone.
            uri.Query = string.IsNullOrEmpty(uri.Query) ? query : uri.Query.TrimStart('?') + "&" + query;
            request.RequestUri = uri.Uri;
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// The file behind a result's presigned download link, fetched without signing in.
    /// </summary>
    private async Task<byte[]> Download(JsonElement result, string ip)
    {
        // "01" marks success; checking it first makes a failed call show up as a code mismatch
        // rather than a missing link.
        Assert.Equal("01", result.GetProperty("returnCode").GetString());
        // A new client with no signature and no sign-in, so the link alone must grant access.
        HttpResponseMessage response = await app.NewClient(ip).GetAsync(result.GetProperty("preSignedDownloadUrl").GetString());
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>
    /// Reads the first five bytes, so a file shorter than five bytes throws instead of returning
    /// false.
    /// </summary>
    private static bool IsPdf(byte[] file) => Encoding.ASCII.GetString(file, 0, 5) == "%PDF-";

    /// <summary>
    /// \b stops "/Type /Pages" from counting: after "Page" comes "s", a word character, so only
    /// leaf page objects match.
    /// </summary>
    private static int PdfPages(byte[] file) => Regex.Matches(Encoding.Latin1.GetString(file), @"/Type\s*/Page\b").Count;

    /// <summary>
    /// The HTML of all chunks (the parts other than XML) of a .docx, after checking it is a zip with word/document.xml.
    /// </summary>
    private static string DocxHtml(byte[] file)
    {
        using ZipArchive zip = new ZipArchive(new MemoryStream(file));
        // Any .docx must contain word/document.xml.
        Assert.NotNull(zip.GetEntry("word/document.xml"));
        // Skips every .xml and .rels entry, [Content_Types].xml included, and joins the text of
        // the rest in entry order.
        return string.Concat(zip.Entries.Where(e => !e.FullName.EndsWith(".xml") && !e.FullName.EndsWith(".rels")).Select(e => new StreamReader(e.Open()).ReadToEnd()));
    }

    [Fact]
    public async Task PrintingARunAsPdfStoresThePdfForTheUser()
    {
        Run run = NewRun();
        // formId=1 selects the first form; culture picks the output language.
        JsonElement result = await Signed("10.93.1.1").GetFromJsonAsync<JsonElement>($"/webapi/v2/flow/print/pdf?workflowId={run.RunId}&formId=1&userId={run.UserId}&culture=en-US");

        Assert.True(IsPdf(await Download(result, "10.93.1.2")));
        Assert.True(result.GetProperty("isExist").GetBoolean());
        Assert.EndsWith(".pdf", result.GetProperty("returnFileName").GetString());
        // The attachment row must be typed workflow_print and owned by the user's login, not the
        // numeric id.
        Assert.Equal($"workflow_print:{run.Login}", Scalar($"SELECT attach_type || ':' || user_id FROM org_attachment WHERE attachment_id = '{result.GetProperty("returnAttachId").GetString()}'"));
    }

    [Fact]
    public async Task PrintingARunAsDocxPutsAllFormsWithTheirValuesInOneFile()
    {
        Run run = NewRun();
        // formId=0 prints every form, so both seeded values must appear.
        JsonElement result = await Signed("10.93.2.1").GetFromJsonAsync<JsonElement>($"/webapi/v2/flow/print/docx?workflowId={run.RunId}&formId=0&userId={run.UserId}&culture=en-US");

        string html = DocxHtml(await Download(result, "10.93.2.2"));
        Assert.Contains("value=\"Alice Print\"", html);
        Assert.Contains("value=\"4321\"", html);
        Assert.EndsWith(".docx", result.GetProperty("returnFileName").GetString());
    }

    [Fact]
    public async Task WithThePrintServiceOffTheDocxIsMadeLocallyAndPdfIsRefused()
    {
        Run run = NewRun();
        // Saves the current setting for the finally block; it is null when no row exists.
        object enable = Scalar("SELECT para_value FROM org_sys_para WHERE para_name = 'PrintServiceEnable'");
        // Delete then insert leaves exactly one row set to '0', whether or not one existed.
        app.Sql("DELETE FROM org_sys_para WHERE para_name = 'PrintServiceEnable'; INSERT INTO org_sys_para (para_name, para_value) VALUES ('PrintServiceEnable', '0')");
        try
        {
            // formId=2 is the second form alone, so only DATA_2's value may appear.
            JsonElement docx = await Signed("10.93.10.1").GetFromJsonAsync<JsonElement>($"/webapi/v2/flow/print/docx?workflowId={run.RunId}&formId=2&userId={run.UserId}");
            string html = DocxHtml(await Download(docx, "10.93.10.2"));
            Assert.Contains("value=\"4321\"", html);
            Assert.DoesNotContain("Alice Print", html);

            JsonElement pdf = await Signed("10.93.10.3").GetFromJsonAsync<JsonElement>($"/webapi/v2/flow/print/pdf?workflowId={run.RunId}&formId=2&userId={run.UserId}");
            // "02" is the failure code; the PDF route reports the refusal in the body rather than
            // building the file.
            Assert.Equal("02", pdf.GetProperty("returnCode").GetString());
            Assert.Equal("The print service is not enabled.", pdf.GetProperty("errorMessage").GetString());
        }
        finally
        {
            // Restores the earlier state: the row is re-inserted only if it existed before.
            app.Sql("DELETE FROM org_sys_para WHERE para_name = 'PrintServiceEnable'" + (enable == null ? "" : $"; INSERT INTO org_sys_para (para_name, para_value) VALUES ('PrintServiceEnable', '{enable}')"));
        }
    }

    [Fact]
    public async Task ConvertingHtmlToPdfReturnsAPdf()
    {
        HttpResponseMessage response = await Signed("10.93.3.1").PostAsJsonAsync("/webapi/v2/power/convert_html_pdf",
            new { FileName = "letter.pdf", PageSize = "A4", Landscape = false, HtmlBody = "<h1>Letter</h1>" });
        JsonElement result = await response.Content.ReadFromJsonAsync<JsonElement>();

        byte[] pdf = await Download(result, "10.93.3.2");
        Assert.True(IsPdf(pdf));
        // A short HTML body fits on a single page.
        Assert.Equal(1, PdfPages(pdf));
        Assert.Equal("letter.pdf", result.GetProperty("returnFileName").GetString());
    }

    [Fact]
    public async Task ConvertingHtmlToDocxReturnsAWordFileWithTheHtml()
    {
        HttpResponseMessage response = await Signed("10.93.4.1").PostAsJsonAsync("/webapi/v2/power/convert_html_docx",
            new { FileName = "memo.docx", HtmlSource = "<p>Memo for the board</p>" });
        JsonElement result = await response.Content.ReadFromJsonAsync<JsonElement>();

        Assert.Contains("Memo for the board", DocxHtml(await Download(result, "10.93.4.2")));
        Assert.Equal("memo.docx", result.GetProperty("returnFileName").GetString());
    }

    [Fact]
    public async Task ConvertingSeveralHtmlPagesGivesOnePdfWithAPagePerHtml()
    {
        // Three HTML entries must become three pages in one PDF.
        HttpResponseMessage response = await Signed("10.93.5.1").PostAsJsonAsync("/webapi/v2/power/convert_multi_html_pdf", new
        {
            FileName = "bundle.pdf",
            MultiHtmlToPdfList = new[] { new { HtmlBody = "<p>One</p>", Landscape = false }, new { HtmlBody = "<p>Two</p>", Landscape = false }, new { HtmlBody = "<p>Three</p>", Landscape = false } }
        });
        JsonElement result = await response.Content.ReadFromJsonAsync<JsonElement>();

        byte[] pdf = await Download(result, "10.93.5.2");
        Assert.True(IsPdf(pdf));
        Assert.Equal(3, PdfPages(pdf));
    }

    [Fact]
    public async Task TheFormHtmlRouteShowsTheRunToItsUserOnly()
    {
        Run run = NewRun();
        HttpClient client = app.NewClient("10.93.6.1");
        // Signs in with the password NewUser stored for this login.
        await AppFixture.SignIn(client, run.Login, "Start@123");

        // Path segments are run, 0, user id and form id; FormId2 limits the HTML to the second
        // form.
        string html = await client.GetStringAsync($"/api/rd/flow/ConvertToHtml/{run.RunId}/0/{run.UserId}/{run.FormId2}?isApi=1");
        Assert.Contains("value=\"4321\"", html);
        Assert.DoesNotContain("Alice Print", html);
        // The same session asking for another user id is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync($"/api/rd/flow/ConvertToHtml/{run.RunId}/0/{run.UserId + 1}/0")).StatusCode);
        // A client that never signed in is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient("10.93.6.2").GetAsync($"/api/rd/flow/ConvertToHtml/{run.RunId}/0/{run.UserId}/0")).StatusCode);
    }

    [Fact]
    public async Task PrintingThroughV1WithTheUsersKeyStoresTheFileForTheUser()
    {
        Run run = NewRun();
        string key = "k" + Guid.NewGuid().ToString("N");
        // Only the lowercase hex SHA-256 of the key is stored; the plain key travels in the query.
        app.Sql($"INSERT INTO org_api_key (api_key_hash, user_id) VALUES ('{Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))).ToLowerInvariant()}', {run.UserId})");
        // No userId is given, so the key's owner is the user printed for.
        JsonElement result = await app.NewClient("10.93.11.1").GetFromJsonAsync<JsonElement>($"/webapi/v1/flow/print/pdf?apiKey={key}&workflowId={run.RunId}&formId=1&culture=en-US");
        Assert.Equal("01", result.GetProperty("returnCode").GetString());

        HttpClient client = app.NewClient("10.93.11.2");
        await AppFixture.SignIn(client, run.Login, "Start@123");
        // The row must belong to this login; its file_guid is what the download route takes.
        string guid = Convert.ToString(Scalar($"SELECT file_guid FROM org_attachment WHERE attachment_id = '{result.GetProperty("returnAttachId").GetString()}' AND user_id = '{run.Login}'"));
        // The signed-in owner can fetch the stored PDF through the office download route.
        Assert.True(IsPdf(await client.GetByteArrayAsync($"/webapi/v2/office/download?guid={guid}")));

        // Passing the owner's own userId explicitly is accepted too.
        JsonElement docx = await app.NewClient("10.93.11.3").GetFromJsonAsync<JsonElement>($"/webapi/v1/flow/print/docx?apiKey={key}&workflowId={run.RunId}&formId=2&userId={run.UserId}");
        Assert.Equal("01", docx.GetProperty("returnCode").GetString());
    }

    [Theory]
    [InlineData("pdf")]
    [InlineData("docx")]
    public async Task V1CallsWithAWrongKeyOrAnotherUsersKeyAreRefused(string kind)
    {
        Run run = NewRun();
        (_, int other) = NewUser();
        string key = "k" + Guid.NewGuid().ToString("N");
        // The key is registered to a different user than the run's starter.
        app.Sql($"INSERT INTO org_api_key (api_key_hash, user_id) VALUES ('{Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))).ToLowerInvariant()}', {other})");

        // An unknown key gives 401; another user's key naming this userId gives 403.
        HttpResponseMessage wrongKey = await app.NewClient("10.93.12.1").GetAsync($"/webapi/v1/flow/print/{kind}?apiKey=wrong&workflowId={run.RunId}&formId=0&userId={run.UserId}");
        Assert.Equal(HttpStatusCode.Unauthorized, wrongKey.StatusCode);
        HttpResponseMessage othersKey = await app.NewClient("10.93.12.2").GetAsync($"/webapi/v1/flow/print/{kind}?apiKey={key}&workflowId={run.RunId}&formId=0&userId={run.UserId}");
        Assert.Equal(HttpStatusCode.Forbidden, othersKey.StatusCode);
        // Without userId the key's owner is used; that user cannot view the run, so the body
        // carries "02" instead of an HTTP error.
        JsonElement notViewable = await app.NewClient("10.93.12.3").GetFromJsonAsync<JsonElement>($"/webapi/v1/flow/print/{kind}?apiKey={key}&workflowId={run.RunId}&formId=0");
        Assert.Equal("02", notViewable.GetProperty("returnCode").GetString());
    }

    [Theory]
    [InlineData("/webapi/v2/flow/print/pdf?workflowId=1&formId=0&userId=1")]
    [InlineData("/webapi/v2/flow/print/docx?workflowId=1&formId=0&userId=1")]
    [InlineData("/webapi/v2/power/convert_html_pdf")]
    [InlineData("/webapi/v2/power/convert_html_docx")]
    [InlineData("/webapi/v2/power/convert_multi_html_pdf")]
    public async Task CallsWithoutAValidSignatureAreRefused(string url)
    {
        // Three clients are tried: unsigned, signed with a wrong secret, and signed with a wrong
        // key.
        foreach (HttpClient client in new[] { app.NewClient("10.93.7.1"), Signed("10.93.7.2", secret: "wrong-secret"), Signed("10.93.7.3", key: "wrong-key") })
        {
            // The body carries both HtmlBody and HtmlSource, so one payload suits all three power
            // routes.
            HttpResponseMessage response = url.Contains("/power/") ? await client.PostAsJsonAsync(url, new { HtmlBody = "<p>x</p>", HtmlSource = "<p>x</p>" }) : await client.GetAsync(url);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // Refusals still return a JSON body with returnCode "02".
            Assert.Equal("02", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("returnCode").GetString());
        }
    }

    [Theory]
    [InlineData("pdf")]
    [InlineData("docx")]
    public async Task AUserWhoMayNotViewTheRunGetsNoPrint(string kind)
    {
        Run run = NewRun();
        (_, int stranger) = NewUser();
        JsonElement result = await Signed("10.93.8.1").GetFromJsonAsync<JsonElement>($"/webapi/v2/flow/print/{kind}?workflowId={run.RunId}&formId=0&userId={stranger}");

        Assert.Equal("02", result.GetProperty("returnCode").GetString());
        // isExist stays true because the run exists even though the user may not view it, and no
        // link is given.
        Assert.True(result.GetProperty("isExist").GetBoolean());
        Assert.Equal(JsonValueKind.Null, result.GetProperty("preSignedDownloadUrl").ValueKind);
        // workflowId=0 matches no run, so isExist is false.
        JsonElement missing = await Signed("10.93.8.2").GetFromJsonAsync<JsonElement>($"/webapi/v2/flow/print/{kind}?workflowId=0&formId=0&userId={run.UserId}");
        Assert.False(missing.GetProperty("isExist").GetBoolean());
    }

    [Fact]
    public async Task APresignedLinkWithAnAlteredSignatureIsRefused()
    {
        HttpResponseMessage response = await Signed("10.93.9.1").PostAsJsonAsync("/webapi/v2/power/convert_html_pdf", new { FileName = "x.pdf", HtmlBody = "<p>x</p>" });
        JsonElement result = await response.Content.ReadFromJsonAsync<JsonElement>();
        string link = result.GetProperty("preSignedDownloadUrl").GetString();
        // Replaces the first character after "signature=" with "A", or with "B" if it already was
        // "A", so the signature always differs by one character.
        string altered = Regex.Replace(link, "signature=(.)", m => "signature=" + (m.Groups[1].Value == "A" ? "B" : "A"));

        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient("10.93.9.2").GetAsync(altered)).StatusCode);
        // The unaltered preview link from the same result is still accepted.
        Assert.Equal(HttpStatusCode.OK, (await app.NewClient("10.93.9.3").GetAsync(result.GetProperty("preSignedPreviewUrl").GetString())).StatusCode);
    }
}
