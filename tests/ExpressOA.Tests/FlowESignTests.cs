/*
 * Tests the workflow e-signature, image upload and form-settings pages, plus the phone signature
 * token, each as a freshly created user. NewUser inserts a user with a fixed password hash, and
 * NewRun builds the form, sort, flow type and run rows with that user on step 1. Posts scrape the
 * antiforgery token from a GET of the same URL first; signature posts also send an X-Serial-Number
 * header. Results are checked in org_flow_sign, org_flow_run_data, org_attachment and org_log,
 * with SHA-256 and SM3 hashes computed here and compared with what the app stored, and in files
 * downloaded from the storage URLs the app returns.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Workflow runtime e-signature, upload and settings pages: a user's e-signature settings, signatures posted
/// onto a run's step and shown, signature files and their hashes, images uploaded into a form item, the open-form
/// settings, and the phone e-signature token.
/// </summary>
[Collection("app")]
public class FlowESignTests
{
    /// <summary>
    /// Every test user gets this stored hash and signs in with AdminPassword, so the hash must
    /// match that password.
    /// </summary>
    private const string PasswordHash = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";
    /// <summary>
    /// DATA_1 is a plain input, DATA_4 an image item and DATA_5 a signature item; the tests post to
    /// these item ids.
    /// </summary>
    private const string FormModel = "<p><input name=\"DATA_1\" title=\"Applicant\" /><input name=\"DATA_4\" data-type=\"image\" title=\"Photo\" />"
        + "<img name=\"DATA_5\" data-type=\"signature\" title=\"Signature\" /></p>";
    /// <summary>
    /// A phone user agent, used to ask for the phone view of a signature file.
    /// </summary>
    private const string MobileAgent = "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0 like Mac OS X) Mobile/15E148";
    private readonly AppFixture app;

    public FlowESignTests(AppFixture app) => this.app = app;

    private record TestUser(string Login, long Id);

    private TestUser NewUser()
    {
        // "es" plus 10 hex characters gives each test its own login.
        string login = "es" + Guid.NewGuid().ToString("N")[..10];
        long id = Convert.ToInt64(Scalar($"INSERT INTO org_user (user_id, user_name, password, dept_id, position) VALUES ('{login}', 'Name {login}', '{PasswordHash}', 1, 'Clerk') RETURNING id"));
        return new TestUser(login, id);
    }

    private async Task<HttpClient> SignedIn(string ip, TestUser user)
    {
        HttpClient client = app.NewClient(ip);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, user.Login, AppFixture.AdminPassword)).StatusCode);
        return client;
    }

    /// <summary>
    /// Parameters are added without names, so the SQL refers to them by position as $1, $2 and so
    /// on. DBNull becomes null, and ExecuteScalar already returns null when there is no row, so
    /// Assert.Null covers both cases.
    /// </summary>
    private object Scalar(string sql, params object[] args)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        foreach (object arg in args)
        {
            command.Parameters.Add(new NpgsqlParameter { Value = arg });
        }
        object value = command.ExecuteScalar();
        return value == DBNull.Value ? null : value;
    }

    /// <summary>
    /// Convert.ToString turns null into "", so a missing row reads as an empty string.
    /// </summary>
    private string Text(string sql) => Convert.ToString(Scalar(sql));

    private string ItemData(long runId, string item) => Text($"SELECT item_data FROM org_flow_run_data WHERE run_id = {runId} AND item_id = '{item}'");

    /// <summary>
    /// Joins every item_id=item_data pair of the run, sorted by item_id with ";" between them, for
    /// example "DATA_1=Alice". Tests compare this snapshot before and after an action.
    /// </summary>
    private string AllItemData(long runId) =>
        Text($"SELECT string_agg(item_id || '=' || item_data, ';' ORDER BY item_id) FROM org_flow_run_data WHERE run_id = {runId}");

    /// <summary>
    /// The data goes in as parameter $1 because it may be JSON with quotes in it.
    /// </summary>
    private void SetItemData(long runId, string item, string data) =>
        Scalar($"INSERT INTO org_flow_run_data (run_id, item_id, item_data) VALUES ({runId}, '{item}', $1)", data);

    /// <summary>
    /// A flow type whose form has an image item DATA_4 and a signature item DATA_5, and a run of it begun by
    /// the user, who handles its step 1.
    /// </summary>
    private (int FlowId, long RunId) NewRun(TestUser user)
    {
        // FormModel is placed inside a quoted SQL literal; it holds no single quote.
        int formId = (int)Scalar($"INSERT INTO org_flow_form (form_name, form_model) VALUES ('Form {Guid.NewGuid():N}', '{FormModel}') RETURNING form_id");
        int sortId = (int)Scalar("INSERT INTO org_flow_sort (sort_name) VALUES ('Sort') RETURNING sort_id");
        int flowId = (int)Scalar($"INSERT INTO org_flow_type (flow_name, flow_no, sort_id, form_id, flow_type) VALUES ('Flow {Guid.NewGuid():N}', '{Guid.NewGuid():N}', {sortId}, {formId}, '1') RETURNING flow_id");
        long runId = (long)Scalar($"INSERT INTO org_flow_run (run_name, flow_id, begin_user) VALUES ('Run', {flowId}, '{user.Id}') RETURNING run_id");
        // A step-1 row for the user; this makes the user a handler of the run.
        app.Sql($"INSERT INTO org_flow_run_prcs (run_id, prcs_id, user_id) VALUES ({runId}, 1, '{user.Id}')");
        return (flowId, runId);
    }

    /// <summary>
    /// The same fixed image bytes with one marker byte appended. Each call site passes its own
    /// marker, so every image has distinct bytes and hashes.
    /// </summary>
    private static byte[] Png(byte marker) =>
        Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==").Append(marker).ToArray();

    /// <summary>
    /// Lower-case hex, the form in which the app's stored hashes are compared.
    /// </summary>
    private static string Sha256(byte[] data) => Convert.ToHexStringLower(SHA256.HashData(data));

    /// <summary>
    /// SM3 through BouncyCastle: the data is fed in one block and the digest, sized by
    /// GetDigestSize, is written out and hex-encoded.
    /// </summary>
    private static string Sm3(byte[] data)
    {
        Org.BouncyCastle.Crypto.Digests.SM3Digest sm3 = new Org.BouncyCastle.Crypto.Digests.SM3Digest();
        byte[] hash = new byte[sm3.GetDigestSize()];
        sm3.BlockUpdate(data, 0, data.Length);
        sm3.DoFinal(hash, 0);
        return Convert.ToHexStringLower(hash);
    }

    private static async Task<string> Token(HttpClient client, string url)
    {
        string page = await client.GetStringAsync(url);
        return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }

    private static async Task<HttpResponseMessage> Send(HttpClient client, string url, params (string Name, string Value)[] form)
    {
        List<KeyValuePair<string, string>> fields = form.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)).ToList();
        // The token comes from a GET of the same URL the form is posted to.
        fields.Add(new("__RequestVerificationToken", await Token(client, url)));
        return await client.PostAsync(url, new FormUrlEncodedContent(fields));
    }

    /// <summary>
    /// Posts a signature as the signature pad does: the image as a data URL, the serial number in its header.
    /// </summary>
    private static async Task<HttpResponseMessage> PostSignature(HttpClient client, long runId, string item, string data, string serial = "SN-1")
    {
        // The run and item go in the query string, and the image goes in the form body as
        // esign_data.
        string url = $"/flow/list/esign/post?id={runId}&item_id={item}";
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["esign_data"] = data,
                ["esign_addition"] = "desk",
                ["__RequestVerificationToken"] = await Token(client, url)
            })
        };
        // A null serial leaves the header out, which the invalid-post test uses.
        if (serial != null)
        {
            request.Headers.Add("X-Serial-Number", serial);
        }
        return await client.SendAsync(request);
    }

    private static async Task<HttpResponseMessage> Upload(HttpClient client, long runId, string item, byte[] data, string fileName = "photo.png")
    {
        string url = $"/flow/list/upload/image?id={runId}&item_id={item}";
        MultipartFormDataContent content = new MultipartFormDataContent();
        ByteArrayContent file = new ByteArrayContent(data);
        file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
        // The file goes in the multipart field "uploadFiles", and the antiforgery token is added
        // as another part of the same body.
        content.Add(file, "uploadFiles", fileName);
        content.Add(new StringContent(await Token(client, url)), "__RequestVerificationToken");
        return await client.PostAsync(url, content);
    }

    private static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        // Checks for status 200 before parsing, so an error page fails here with its status rather
        // than as a JSON error.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    private static async Task<byte[]> Download(string url)
    {
        using HttpClient client = new HttpClient();
        return await client.GetByteArrayAsync(url);
    }

    [Fact]
    public async Task ESign_config_saves_the_users_colour_and_tip_size()
    {
        TestUser user = NewUser();
        HttpClient client = await SignedIn("10.83.1.1", user);

        // The colour is posted in lower case; the assertion below expects it stored as "#FF0000".
        HttpResponseMessage saved = await Send(client, "/flow/list/settings/esign_config", ("strESignColor", "#ff0000"), ("strESignTipSize", "5"));

        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        Assert.Contains("id=\"jsAlertOkCtr\">current_data_update_is_complete</div>", await AppFixture.Text(saved));
        Assert.Equal("#FF0000", Text($"SELECT esign_color FROM org_user WHERE id = {user.Id}"));
        Assert.Equal("5", Text($"SELECT esign_tip_size FROM org_user WHERE id = {user.Id}"));
    }

    [Fact]
    public async Task Signature_pad_shows_the_users_colour_and_tip_size()
    {
        TestUser user = NewUser();
        app.Sql($"UPDATE org_user SET esign_color = '#000000', esign_tip_size = '7' WHERE id = {user.Id}");
        HttpClient client = await SignedIn("10.83.2.1", user);

        string page = await AppFixture.Text(await client.GetAsync("/flow/list/esign/signature?sign_id=1"));

        Assert.Contains("<span id=\"jsESignColor\">#000000</span>", page);
        Assert.Contains("<span id=\"jsESignTipSize\">7</span>", page);
        // The colour #000000 is expected to be rendered as background-color black.
        Assert.Contains("style=\"height:100%; background-color:black;\"", page);
    }

    [Fact]
    public async Task Signature_posted_onto_a_run_step_is_recorded_and_shown()
    {
        TestUser user = NewUser();
        app.Sql($"UPDATE org_user SET esign_tip_size = '6' WHERE id = {user.Id}");
        (int flowId, long runId) = NewRun(user);
        HttpClient client = await SignedIn("10.83.3.1", user);
        byte[] image = Png(1);
        string dataUrl = "data:image/png;base64," + Convert.ToBase64String(image);

        HttpResponseMessage posted = await PostSignature(client, runId, "DATA_5", dataUrl, "SN-42");

        Assert.Equal(HttpStatusCode.OK, posted.StatusCode);
        string answer = await posted.Content.ReadAsStringAsync();
        Assert.Contains("<div id=\"jsESignCompleted\">", answer);
        Assert.Contains($"src=\"{dataUrl}\"", answer);
        int signId = Convert.ToInt32(Scalar($"SELECT sign_id FROM org_flow_sign WHERE run_id = {runId}"));
        // Fields in order: step 1, user id, sign type, item, the header's serial number, both
        // hashes of the image bytes, the posted esign_addition, user_type, remark and reflected
        // "t".
        Assert.Equal($"1|{user.Id}|esign|DATA_5|SN-42|{Sha256(image)}|{Sm3(image)}|desk|sponsor|sponsor: DATA_5|t",
            Text($"SELECT concat_ws('|', prcs_id, user_id, sign_type, item_id, serial_number, sha_hash, sm3_hash, addition, user_type, remark, reflected) FROM org_flow_sign WHERE sign_id = {signId}"));
        // The stored sign_data must be the image bytes themselves, decoded from the data URL.
        Assert.Equal(image, (byte[])Scalar($"SELECT sign_data FROM org_flow_sign WHERE sign_id = {signId}"));

        // The run's form data has the sign time, the signature and its stored image, which downloads as posted.
        string signTime = ItemData(runId, "DATA_5");
        Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", signTime);
        Assert.Equal(signId.ToString(), ItemData(runId, "DATA_5_SignId"));
        string url = ItemData(runId, "DATA_5_Url");
        // The storage address is expected to contain the sign id as a path segment.
        Assert.StartsWith($"http://127.0.0.1:4568/expressoa-compatible/esign/{signId}/", url);
        Assert.Equal(image, await Download(url));

        // The image is an attachment of the run, and the signing is in the system log with its hashes.
        Assert.Equal($"sign_titlesign_esign.png|image/png|{image.Length}|{user.Id}|Name {user.Login}",
            Text($"SELECT concat_ws('|', name, content_type, content_length, user_id, user_name) FROM org_attachment WHERE attachment_id = 'run{runId}' AND attach_type = 'workflow'"));
        Assert.Equal($"run{runId}", Text($"SELECT attachment_id FROM org_flow_run WHERE run_id = {runId}"));
        string log = Text($"SELECT remark FROM org_log WHERE user_id = '{user.Login}' AND log_type = 'ESignature'");
        Assert.Contains("\"operation_type\":\"save_sign\"", log);
        Assert.Contains($"\"operation_id\":\"{runId}_DATA_5\"", log);
        // The hashes sit inside a JSON string nested in the remark, so their quotes appear
        // escaped.
        Assert.Contains($"\\\"sha_hash\\\":\\\"{Sha256(image)}\\\"", log);
        Assert.Contains($"\\\"sm3_hash\\\":\\\"{Sm3(image)}\\\"", log);

        // The item's signature is shown with its time, the signer and the image.
        string shown = await client.GetStringAsync($"/flow/list/esign/get?id={runId}&item_id=DATA_5");
        Assert.Contains("<div id=\"jsImageSignInfo\" class=\"item-user-sign\" style=\"font-size:10px\">", shown);
        Assert.Contains($"src=\"{dataUrl}\"", shown);
        Assert.Contains($"sponsor：Name {user.Login}（Clerk）", shown);
        // The shown time is the stored sign time reformatted to minutes.
        Assert.Contains("Time：" + DateTime.Parse(signTime).ToString("yyyy-MM-dd HH:mm"), shown);
    }

    [Fact]
    public async Task Signing_an_item_again_keeps_the_earlier_signature_and_shows_the_new_one()
    {
        TestUser user = NewUser();
        (_, long runId) = NewRun(user);
        HttpClient client = await SignedIn("10.83.4.1", user);
        string first = "data:image/png;base64," + Convert.ToBase64String(Png(1)), second = "data:image/png;base64," + Convert.ToBase64String(Png(2));

        Assert.Contains(first, await (await PostSignature(client, runId, "DATA_5", first, "SN-1")).Content.ReadAsStringAsync());
        Assert.Contains(second, await (await PostSignature(client, runId, "DATA_5", second, "SN-2")).Content.ReadAsStringAsync());

        // Rows ordered by sign_id: both signatures are kept, and only the later one is reflected,
        // which gives "SN-1:false,SN-2:true".
        Assert.Equal("SN-1:false,SN-2:true", Text($"SELECT string_agg(serial_number || ':' || reflected, ',' ORDER BY sign_id) FROM org_flow_sign WHERE run_id = {runId}"));
        string shown = await client.GetStringAsync($"/flow/list/esign/get?id={runId}&item_id=DATA_5");
        Assert.Contains(second, shown);
        Assert.DoesNotContain(first, shown);
    }

    [Fact]
    public async Task Signature_file_is_returned_and_viewing_it_on_a_phone_records_its_hashes()
    {
        TestUser user = NewUser();
        (_, long runId) = NewRun(user);
        byte[] image = Png(3);
        // The signature row is inserted directly; decode(..., 'base64') stores the raw image
        // bytes.
        int signId = Convert.ToInt32(Scalar($"INSERT INTO org_flow_sign (run_id, prcs_id, user_id, sign_type, sign_data) VALUES ({runId}, 1, '{user.Id}', 'esign', decode('{Convert.ToBase64String(image)}', 'base64')) RETURNING sign_id"));
        app.Sql($"UPDATE org_user SET esign_tip_size = '8' WHERE id = {user.Id}");
        HttpClient client = await SignedIn("10.83.5.1", user);

        // Without a phone user agent the page returns the raw file with the image/png type.
        HttpResponseMessage file = await client.GetAsync($"/flow/list/esign/file?id={signId}&run_id={runId}");
        Assert.Equal(HttpStatusCode.OK, file.StatusCode);
        Assert.Equal("image/png", file.Content.Headers.ContentType.MediaType);
        Assert.Equal(image, await file.Content.ReadAsByteArrayAsync());

        // With a phone user agent and both hashes in the query, the page answers with HTML that
        // embeds the image and writes a view_sign log entry.
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"/flow/list/esign/file?id={signId}&run_id={runId}&sha_hash={Sha256(image)}&sm3_hash={Sm3(image)}");
        request.Headers.UserAgent.ParseAdd(MobileAgent);
        string view = await (await client.SendAsync(request)).Content.ReadAsStringAsync();
        Assert.Contains($"src=\"data:image/png;base64,{Convert.ToBase64String(image)}\"", view);

        string log = Text($"SELECT remark FROM org_log WHERE user_id = '{user.Login}' AND log_type = 'ESignature'");
        Assert.Contains("\"operation_type\":\"view_sign\"", log);
        Assert.Contains($"\"operation_id\":\"{signId}\"", log);
        // The logged address is the one this client signed in from.
        Assert.Contains("\"operation_ip\":\"10.83.5.1\"", log);
        Assert.Contains($"\\\"sha_hash\\\":\\\"{Sha256(image)}\\\",\\\"sm3_hash\\\":\\\"{Sm3(image)}\\\"", log);
    }

    [Fact]
    public async Task Image_uploaded_into_a_form_item_is_stored_with_its_hashes()
    {
        TestUser user = NewUser();
        (int flowId, long runId) = NewRun(user);
        HttpClient client = await SignedIn("10.83.6.1", user);
        byte[] image = Png(4);

        JsonElement result = await Json(await Upload(client, runId, "DATA_4", image));

        Assert.True(result.GetProperty("status").GetBoolean());
        string id = result.GetProperty("id").GetString(), key = result.GetProperty("uniqueName").GetString();
        // The key must be flow/{flowId}/{runId}/, then the fixed encoded name segment, an optional
        // "(n)" counter and .png.
        Assert.Matches($@"^flow/{flowId}/{runId}/cGhvdG8ucG5n(\(\d+\))?\.png$", key);
        Assert.Equal(Sha256(image), result.GetProperty("shaHash").GetString());
        // "sM3Hash" is the property name exactly as the JSON answer spells it.
        Assert.Equal(Sm3(image), result.GetProperty("sM3Hash").GetString());
        Assert.Equal(image, await Download(result.GetProperty("downloadUrl").GetString()));
        Assert.Equal($"photo.png|{key}|image/png|{image.Length}|{user.Login}|Name {user.Login}|{Sha256(image)}|{Sm3(image)}",
            Text($"SELECT concat_ws('|', name, file_path, content_type, content_length, user_id, user_name, sha_hash, sm3_hash) FROM org_attachment WHERE file_guid = '{id}' AND attach_type = 'flow_image'"));
    }

    [Fact]
    public async Task Removing_an_items_images_deletes_the_files_their_records_and_the_form_data()
    {
        TestUser user = NewUser();
        (_, long runId) = NewRun(user);
        HttpClient client = await SignedIn("10.83.7.1", user);
        JsonElement uploaded = await Json(await Upload(client, runId, "DATA_4", Png(5)));
        string id = uploaded.GetProperty("id").GetString(), key = uploaded.GetProperty("uniqueName").GetString(), url = uploaded.GetProperty("downloadUrl").GetString();
        SetItemData(runId, "DATA_1", "Alice");
        // Item data lists attachment ids and file keys as JSON {"arr": "..."} values, each value
        // ending with a comma.
        SetItemData(runId, "DATA_4_AttachId", JsonSerializer.Serialize(new { arr = id + "," }));
        SetItemData(runId, "DATA_4_FileName", JsonSerializer.Serialize(new { arr = key + "," }));

        // RemoveAll is a GET handler of the upload page.
        JsonElement removed = await Json(await client.GetAsync($"/flow/list/upload/image?handler=RemoveAll&id={runId}&item_id=DATA_4"));

        Assert.True(removed.GetProperty("status").GetBoolean());
        // Only DATA_1 may remain; every DATA_4 entry must be gone.
        Assert.Equal("DATA_1=Alice", AllItemData(runId));
        Assert.Null(Scalar($"SELECT 1 FROM org_attachment WHERE file_guid = '{id}'"));
        using HttpClient storage = new HttpClient();
        // After removal, the stored file itself answers 404 from storage.
        Assert.Equal(HttpStatusCode.NotFound, (await storage.GetAsync(url)).StatusCode);
    }

    [Fact]
    public async Task Open_form_settings_page_records_the_site_address()
    {
        // activated_url is cleared first, so that its value after the visit shows what the page
        // wrote.
        app.Sql("UPDATE org_sys_para SET para_value = '' WHERE para_name = 'activated_url'");
        HttpClient client = await SignedIn("10.83.8.1", NewUser());

        HttpResponseMessage page = await client.GetAsync("/flow/list/settings/openform");

        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.Contains("<h1>Open forms</h1>", await AppFixture.Text(page));
        // "localhost" is the host name under which the test host serves the request.
        Assert.Equal("localhost", Text("SELECT para_value FROM org_sys_para WHERE para_name = 'activated_url'"));
    }

    [Fact]
    public void Phone_signature_token_lands_its_signature_on_the_run_once()
    {
        TestUser user = NewUser();
        (_, long runId) = NewRun(user);
        string token = null, userId = null, validTo = null;
        long tokenRunId = 0;

        // The token API returns its outputs through ref parameters.
        ESignatureToken.Create(user.Id.ToString(), runId, ref token);
        ESignatureToken.Validate(token, ref userId, ref tokenRunId, ref validTo);
        Assert.Equal((user.Id.ToString(), runId), (userId, tokenRunId));
        Assert.True(DateTime.Parse(validTo) > DateTime.Now);

        // The first Done stores a signature and uses up the token; the second Done must add
        // nothing. Afterwards Validate returns null, 0 and "".
        ESignatureToken.Done(token, "iVBORw0KGgo=");
        ESignatureToken.Done(token, "second");
        ESignatureToken.Validate(token, ref userId, ref tokenRunId, ref validTo);

        Assert.Null(userId);
        Assert.Equal(0L, tokenRunId);
        Assert.Equal("", validTo);
        // Exactly one mobile signature on step 1, whose bytes read back as the base64 posted by
        // the first Done.
        Assert.Equal($"1|{user.Id}|mobile|iVBORw0KGgo=", Text($"SELECT string_agg(concat_ws('|', prcs_id, user_id, sign_type, encode(sign_data, 'base64')), ',') FROM org_flow_sign WHERE run_id = {runId}"));
    }

    [Theory]
    [InlineData("post", "10.83.9.1")]
    [InlineData("get", "10.83.9.2")]
    [InlineData("file", "10.83.9.3")]
    [InlineData("upload", "10.83.9.4")]
    [InlineData("remove", "10.83.9.5")]
    public async Task Users_who_are_not_on_a_run_can_neither_sign_upload_nor_see_it(string page, string ip)
    {
        TestUser owner = NewUser(), other = NewUser();
        (_, long runId) = NewRun(owner);
        byte[] image = Png(6);
        // An existing signature and item data that the outsider's request must leave untouched.
        int signId = Convert.ToInt32(Scalar($"INSERT INTO org_flow_sign (run_id, prcs_id, user_id, sign_type, sign_data, item_id) VALUES ({runId}, 1, '{owner.Id}', 'esign', decode('{Convert.ToBase64String(image)}', 'base64'), 'DATA_5') RETURNING sign_id"));
        SetItemData(runId, "DATA_4_AttachId", "{\"arr\":\"x,\"}");
        SetItemData(runId, "DATA_4_FileName", "{\"arr\":\"y,\"}");
        // Snapshot of the run's item data, compared again after the request.
        string before = AllItemData(runId);
        HttpClient client = await SignedIn(ip, other);

        switch (page)
        {
            case "post":
                HttpResponseMessage posted = await PostSignature(client, runId, "DATA_5", "data:image/png;base64," + Convert.ToBase64String(Png(7)));
                Assert.DoesNotContain("jsESignCompleted", await posted.Content.ReadAsStringAsync());
                break;
            case "get":
                Assert.DoesNotContain(Convert.ToBase64String(image), await client.GetStringAsync($"/flow/list/esign/get?id={runId}&item_id=DATA_5"));
                break;
            case "file":
                Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync($"/flow/list/esign/file?id={signId}&run_id={runId}")).StatusCode);
                break;
            case "upload":
                Assert.False((await Json(await Upload(client, runId, "DATA_4", Png(8)))).GetProperty("status").GetBoolean());
                Assert.Null(Scalar($"SELECT 1 FROM org_attachment WHERE user_id = '{other.Login}'"));
                break;
            case "remove":
                Assert.False((await Json(await client.GetAsync($"/flow/list/upload/image?handler=RemoveAll&id={runId}&item_id=DATA_4"))).GetProperty("status").GetBoolean());
                break;
        }

        // Whatever the page, the run must still have exactly one signature and unchanged item
        // data, and no e-signature log entry from the outsider.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_flow_sign WHERE run_id = {runId}"));
        Assert.Equal(before, AllItemData(runId));
        Assert.Null(Scalar($"SELECT 1 FROM org_log WHERE user_id = '{other.Login}' AND log_type = 'ESignature'"));
    }

    [Theory]
    [InlineData("missing", HttpStatusCode.Forbidden, "")]
    [InlineData("not base64 !", HttpStatusCode.Forbidden, "")]
    [InlineData("", HttpStatusCode.OK, "<div id=\"jsNoneContent\"></div>")]
    [InlineData("no serial", HttpStatusCode.OK, "<h1>E-signature</h1>")]
    public async Task A_signature_post_without_an_image_or_serial_number_records_nothing(string data, HttpStatusCode status, string answer)
    {
        TestUser user = NewUser();
        (_, long runId) = NewRun(user);
        // The last octet comes from the data length, so each case has its own address: "" gives
        // .1, "missing" .8, "no serial" .10 and "not base64 !" .13.
        HttpClient client = await SignedIn("10.83.10." + (data.Length + 1), user);
        string url = $"/flow/list/esign/post?id={runId}&item_id=DATA_5";

        // "missing" posts only the token; "no serial" posts bare base64 with no data-URL prefix
        // and no header; the other cases post through PostSignature with serial SN-1.
        HttpResponseMessage response = data switch
        {
            "missing" => await client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string> { ["__RequestVerificationToken"] = await Token(client, url) })),
            "no serial" => await PostSignature(client, runId, "DATA_5", Convert.ToBase64String(Png(9)), serial: null),
            _ => await PostSignature(client, runId, "DATA_5", data)
        };

        Assert.Equal(status, response.StatusCode);
        Assert.Contains(answer, await response.Content.ReadAsStringAsync());
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_sign WHERE run_id = {runId}"));
    }

    [Theory]
    [InlineData("red", "5")]
    [InlineData("#00ff00", "0")]
    [InlineData("#00ff00", "big")]
    public async Task ESign_config_keeps_the_settings_when_a_value_is_not_valid(string color, string tipSize)
    {
        TestUser user = NewUser();
        app.Sql($"UPDATE org_user SET esign_color = '#123456', esign_tip_size = '3' WHERE id = {user.Id}");
        // The last octet is the sum of the lengths: "red"+"5" gives .4, "#00ff00"+"0" gives .8 and
        // "#00ff00"+"big" gives .10.
        HttpClient client = await SignedIn("10.83.11." + (color.Length + tipSize.Length), user);

        await Send(client, "/flow/list/settings/esign_config", ("strESignColor", color), ("strESignTipSize", tipSize));

        // Both stored values must still be the ones set before the post.
        Assert.Equal("#123456|3", Text($"SELECT esign_color || '|' || esign_tip_size FROM org_user WHERE id = {user.Id}"));
    }

    [Theory]
    [InlineData("/flow/list/esign/signature?sign_id=1")]
    [InlineData("/flow/list/esign/get?id=1&item_id=DATA_5")]
    [InlineData("/flow/list/esign/file?id=1&run_id=1")]
    [InlineData("/flow/list/settings/esign_config")]
    [InlineData("/flow/list/settings/openform")]
    [InlineData("/flow/list/upload/image?handler=RemoveAll&id=1&item_id=DATA_4")]
    public async Task Pages_send_visitors_who_are_not_signed_in_to_the_sign_in_page(string url)
    {
        // A fresh client that never signed in; StartsWith allows the login URL to carry a query
        // string.
        HttpResponseMessage response = await app.NewClient("10.83.12.1").GetAsync(url);

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.StartsWith("/mobile/web/login", response.Headers.Location.PathAndQuery);
    }
}
