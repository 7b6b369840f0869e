/*
 * Drives the flow form pages end to end over HTTP and checks both the responses and the rows read
 * straight from PostgreSQL. A test gets a signed-in client from SignedIn, and posts go through
 * Send, which first fetches the page to scrape its antiforgery token. Rows are set up or inspected
 * with raw SQL through Scalar and app.Sql. Word documents are built in memory by Docx and read
 * back with Entry, which opens any returned zip and picks parts by their text.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Brasator.FlowCore.Office;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Form designer: new form and its properties, saving the design, Word export/import and print preview,
/// editor images, form attachments and the control dialogs, signed in as the administrator.
/// </summary>
[Collection("app")]
public class FlowFormTests
{
    /// <summary>
    /// Stored password hash for users inserted by the tests; SignedIn signs them in with
    /// AppFixture.AdminPassword and asserts a redirect, so this hash must be one the sign-in
    /// accepts for that password.
    /// </summary>
    private const string PasswordHash = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";
    private readonly AppFixture app;

    public FlowFormTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Returns a client that has already signed in; the redirect after sign-in is the success
    /// signal. The ip argument sets the client address used for that client.
    /// </summary>
    private async Task<HttpClient> SignedIn(string ip, string userId = AppFixture.AdminUser)
    {
        HttpClient client = app.NewClient(ip);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(client, userId, AppFixture.AdminPassword)).StatusCode);
        return client;
    }

    /// <summary>
    /// Removes any handler query parameter so the GET renders the page itself rather than a
    /// handler, then pulls the value of the hidden __RequestVerificationToken input out of the
    /// HTML.
    /// </summary>
    private static async Task<string> Token(HttpClient client, string url)
    {
        string page = await client.GetStringAsync(Regex.Replace(url, "[?&]handler=[^&]*", ""));
        return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }

    /// <summary>
    /// Adds the token after the caller's fields and posts everything url-encoded to the same url,
    /// handler included, so the token and the post share one page.
    /// </summary>
    private static async Task<HttpResponseMessage> Send(HttpClient client, string url, params (string Name, string Value)[] form)
    {
        List<KeyValuePair<string, string>> fields = form.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)).ToList();
        fields.Add(new("__RequestVerificationToken", await Token(client, url)));
        return await client.PostAsync(url, new FormUrlEncodedContent(fields));
    }

    /// <summary>
    /// Asserts 200 before parsing, so a redirect or error fails here with its status code instead
    /// of as a JSON parse error.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>
    /// Opens a new connection for each call and returns the first column of the first row.
    /// PostgreSQL count(*) comes back as a long, which is why callers compare with 0L or cast to
    /// long.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Appends the first 8 hex characters of a new Guid, e.g. "Form 3f9a0c1d", so names do not
    /// clash between runs on a shared database.
    /// </summary>
    private static string Unique(string prefix) => prefix + " " + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Inserts a form row directly, bypassing the pages, and returns its id. The model is placed
    /// inside a quoted SQL literal, so it must not contain a single quote; every model passed here
    /// is free of them.
    /// </summary>
    private int NewForm(string model = "") =>
        (int)Scalar($"INSERT INTO org_flow_form (form_name, form_language, form_model) VALUES ('{Unique("Form")}', 'zh-CN', '{model}') RETURNING form_id");

    /// <summary>
    /// The column argument is pasted into the SELECT, so it can be an expression such as a ||
    /// concatenation. Convert.ToString turns a NULL into an empty string.
    /// </summary>
    private string FormColumn(int formId, string column) => Convert.ToString(Scalar($"SELECT {column} FROM org_flow_form WHERE form_id = {formId}"));

    /// <summary>
    /// A minimal Word document (docx) whose body is the given WordprocessingML.
    /// </summary>
    private static byte[] Docx(string body)
    {
        using MemoryStream stream = new MemoryStream();
        // The archive leaves the stream open and is disposed before ToArray, because the zip
        // central directory is only written on disposal; reading the stream earlier would give an
        // incomplete archive.
        using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            // Writes one part as text; the writer is disposed at the end of each call so the entry
            // is closed before the next one is created.
            void Add(string name, string text)
            {
                using StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open());
                writer.Write(text);
            }
            // The content types part, the package relationship and the main document together form
            // the smallest package the code here builds; body is spliced into w:body unescaped, so
            // it must already be valid WordprocessingML.
            Add("[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
            Add("_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
            Add("word/document.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + body + "</w:body></w:document>");
        }
        return stream.ToArray();
    }

    /// <summary>
    /// A heading paragraph, a one-cell table and a section whose page width 16838 exceeds its
    /// height 11906, i.e. landscape, with 1134 margins on all four sides. The export and print
    /// tests look for the heading text in what comes back.
    /// </summary>
    private const string FormDocx = "<w:p><w:r><w:t>Leave request</w:t></w:r></w:p><w:tbl><w:tr><w:tc><w:p><w:r><w:t>Applicant</w:t></w:r></w:p></w:tc></w:tr></w:tbl>" +
        "<w:sectPr><w:pgSz w:w=\"16838\" w:h=\"11906\"/><w:pgMar w:top=\"1134\" w:right=\"1134\" w:bottom=\"1134\" w:left=\"1134\"/></w:sectPr>";

    /// <summary>
    /// Reads every entry as text, keeps those the predicate accepts and joins them with newlines;
    /// if none match the result is empty, so a following Contains fails.
    /// </summary>
    private static string Entry(byte[] zipBytes, Func<string, bool> which)
    {
        using ZipArchive zip = new ZipArchive(new MemoryStream(zipBytes));
        return string.Join("\n", zip.Entries.Select(entry => new StreamReader(entry.Open()).ReadToEnd()).Where(which));
    }

    [Fact]
    public async Task New_form_is_saved_with_its_settings_and_opens_in_the_designer()
    {
        HttpClient admin = await SignedIn("10.72.1.1");
        string name = Unique("Leave");
        HttpResponseMessage response = await Send(admin, "/flow/form/new", ("strFormName", name), ("isLandscapePrint", "false"),
            ("strTableBorderColor", "#336699"), ("strDocxPageSize", "A3"), ("strDocxMargins", "custom"), ("strDocxCustomMarginsTop", "1.5"),
            ("strDocxCustomMarginsBottom", "1.5"), ("strDocxCustomMarginsLeft", "2"), ("strDocxCustomMarginsRight", "2"), ("strDocxPageBreak", "true"),
            ("strPdfMargins", "normal"), ("strPdfPageSize", "A4"), ("strPdfDocumentProperty", "true"), ("strCulture", "en-US"), ("strFormRemark", "For leave"));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // The unique name is the only way to find the new row, since the response carries the id
        // only in its redirect.
        int formId = Convert.ToInt32(Scalar($"SELECT form_id FROM org_flow_form WHERE form_name = '{name}'"));
        Assert.Equal($"/flow/form/designer?form_id={formId}", response.Headers.Location.OriginalString);
        Assert.Equal("en-US|For leave", FormColumn(formId, "form_language || '|' || form_remark"));
        string setting = FormColumn(formId, "form_setting");
        // form_setting is checked by substring; the trailing "<" makes each value match exactly,
        // so "A3" would not pass as "A30".
        foreach (string part in new[] { "<LandscapePrint>false<", "<TableBorderColor>#336699<", "<DocxPageSize>A3<", "<DocxMargins>1.5,1.5,2,2<", "<DocxPageBreak>true<", "<PdfDocumentProperty>true<" })
        {
            Assert.Contains(part, setting);
        }
        // Following the redirect must render the designer with the new form's name.
        Assert.Contains(name, await admin.GetStringAsync(response.Headers.Location.OriginalString));
    }

    [Fact]
    public async Task Edit_page_shows_the_saved_properties_and_saves_new_ones()
    {
        HttpClient admin = await SignedIn("10.72.2.1");
        int formId = NewForm();
        string url = $"/flow/form/edit?form_id={formId}";
        string name = Unique("Renamed");
        // strOldFormLanguage is sent along with the new culture.
        string saved = await AppFixture.Text(await Send(admin, url, ("strFormName", name), ("isLandscapePrint", "true"), ("strPdfMargins", "custom"),
            ("strPdfCustomMarginsTop", "3"), ("strPdfCustomMarginsBottom", "3"), ("strPdfCustomMarginsLeft", "1"), ("strPdfCustomMarginsRight", "1"),
            ("strCulture", "zh-TW"), ("strOldFormLanguage", "zh-CN")));
        // The edit page answers with a form_saved marker rather than a redirect.
        Assert.Contains("form_saved", saved);
        Assert.Equal(name + "|zh-TW", FormColumn(formId, "form_name || '|' || form_language"));

        // A fresh GET must render every saved value back into its input, radio, select option and
        // checkbox.
        string page = await AppFixture.Text(await admin.GetAsync(url));
        Assert.Contains($"value=\"{name}\"", page);
        Assert.Contains("name=\"strPdfMargins\" value=\"custom\"", page);
        Assert.Contains("name=\"strPdfCustomMarginsTop\" value=\"3\"", page);
        Assert.Contains("<option value=\"zh-TW\" selected=\"selected\">", page);
        Assert.Contains("name=\"isLandscapePrint\" value=\"true\" checked=\"checked\"", page);
    }

    [Fact]
    public async Task Designer_saves_the_form_model_and_shows_it_again()
    {
        HttpClient admin = await SignedIn("10.72.3.1");
        int formId = NewForm();
        string url = $"/flow/form/designer?form_id={formId}";
        const string model = "<p>Applicant <input name=\"DATA_1\" title=\"Applicant\" /> Days <input name=\"DATA_2\" title=\"Days\" /></p>";
        string saved = await AppFixture.Text(await Send(admin, url, ("strFlowModel", model)));
        Assert.Contains("form_saved", saved);
        Assert.Equal(model, FormColumn(formId, "form_model"));

        string page = await AppFixture.Text(await admin.GetAsync(url));
        Assert.Contains(model, page);
        // The form_saved marker appears only in the answer to the post, not on a plain GET.
        Assert.DoesNotContain("form_saved", page);
    }

    [Fact]
    public async Task Word_export_gives_a_docx_with_the_form_grid_styled_and_import_reads_it_back()
    {
        HttpClient admin = await SignedIn("10.72.4.1");
        int formId = NewForm();
        string url = $"/flow/form/designer?form_id={formId}&handler=ExportWord";
        // ExportWord takes the form id, the document as base64 and a file name, and answers with
        // the docx file itself.
        HttpResponseMessage response = await Send(admin, url, ("Id", formId.ToString()), ("Data", Convert.ToBase64String(Docx(FormDocx))), ("FileName", "leave.docx"));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document", response.Content.Headers.ContentType.MediaType);
        Assert.EndsWith(".docx", response.Content.Headers.ContentDisposition.FileName.Trim('"'));
        byte[] docx = await response.Content.ReadAsByteArrayAsync();
        // Finds the main document part by its heading text; the export must have added table
        // borders and the expressform table caption.
        string document = Entry(docx, text => text.Contains("Leave request"));
        Assert.Contains("tblBorders", document);
        Assert.Contains("w:tblCaption w:val=\"expressform\"", document);

        // The multipart import needs the token as a form field, scraped from the same designer
        // url.
        MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent(await Token(admin, url)), "__RequestVerificationToken" } };
        form.Add(new ByteArrayContent(docx), "uploadFile", "leave.docx");
        JsonElement imported = await Json(await admin.PostAsync($"/flow/form/designer?form_id={formId}&handler=ImportWord", form));
        // Import returns the uploaded file base64-encoded under loaded; here it must match the
        // exported bytes exactly.
        Assert.Equal(docx, Convert.FromBase64String(imported.GetProperty("loaded").GetString()));
    }

    [Fact]
    public async Task Print_preview_gives_the_printable_page_size_and_the_read_only_form_as_docx()
    {
        HttpClient admin = await SignedIn("10.72.5.1");
        int formId = NewForm("<p>Applicant <input name=\"DATA_1\" value=\"Alice\" /> Reason <textarea name=\"DATA_2\">Rest</textarea></p>");
        string url = $"/flow/form/designer?form_id={formId}";
        // PrintToPdf returns the page size and, under pdfData, a zip whose document body still
        // holds the heading.
        JsonElement pdf = await Json(await Send(admin, url + "&handler=PrintToPdf", ("Id", formId.ToString()), ("Data", Convert.ToBase64String(Docx(FormDocx)))));
        // The test expects these rounded values for the landscape FormDocx page.
        Assert.Equal(720, Math.Round(pdf.GetProperty("pageWidth").GetDouble()));
        Assert.Equal(432, Math.Round(pdf.GetProperty("pageHeight").GetDouble()));
        Assert.Contains("Leave request", Entry(Convert.FromBase64String(pdf.GetProperty("pdfData").GetString()), text => text.Contains("<w:body")));

        // PrintToDocx is sent no document; it builds one from the stored model, and its pdfData is
        // again a zip.
        JsonElement docx = await Json(await Send(admin, url + "&handler=PrintToDocx", ("Id", formId.ToString())));
        string html = Entry(Convert.FromBase64String(docx.GetProperty("pdfData").GetString()), text => text.Contains("class=\"expressform\""));
        // Inputs and textareas are replaced by their values, so the model with Alice and Rest
        // becomes the plain paragraph "Applicant Alice Reason Rest".
        Assert.Contains("<p>Applicant Alice Reason Rest</p>", html);
    }

    [Fact]
    public async Task Editor_image_is_stored_recorded_and_served_under_files()
    {
        HttpClient admin = await SignedIn("10.72.6.1");
        string guid = Guid.NewGuid().ToString("N");
        byte[] image = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
        // uniqueId and txtGuid together name the stored file: form7 and the guid give
        // files/form7_{guid}.png, keeping the extension of the uploaded name.
        MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent("form7"), "uniqueId" }, { new StringContent(guid), "txtGuid" } };
        form.Add(new ByteArrayContent(image), "upload", "seal.png");
        JsonElement result = await Json(await admin.PostAsync("/flow/form/upload_image", form));
        Assert.Equal(1, result.GetProperty("uploaded").GetInt32());
        Assert.Equal($"/files/form7_{guid}.png", result.GetProperty("url").GetString());
        Assert.Equal(image, await admin.GetByteArrayAsync(result.GetProperty("url").GetString()));
        // The attachment row keeps the original file name, the content type and the length; the
        // array holds seven bytes, hence 7.
        Assert.Equal("seal.png|image/png|7", Convert.ToString(Scalar($"SELECT name || '|' || content_type || '|' || content_length FROM org_attachment WHERE file_path = 'files/form7_{guid}.png'")));
    }

    [Fact]
    public async Task Form_attachment_download_leads_to_the_file_and_unknown_ones_to_not_found()
    {
        HttpClient admin = await SignedIn("10.72.7.1");
        int formId = NewForm();
        // GenerateUniquePath returns a storage directory and, through the out parameter, the
        // attachment id the file is recorded under.
        string path = OfficeStorage.GenerateUniquePath(out string attachmentId);
        File.WriteAllText(Path.Combine(path, "form.js"), "var x = 1;");
        string fileGuid = Guid.NewGuid().ToString("N");
        // The row is looked up by file_guid for download; content_length 10 is the byte count of
        // "var x = 1;".
        app.Sql($"INSERT INTO org_attachment (attachment_id, file_guid, name, content_type, content_length, user_id) VALUES ('{attachmentId}', '{fileGuid}', 'form.js', 'text/javascript', 10, 'someone')");
        app.Sql($"UPDATE org_flow_form SET form_js_attachment_id = '{attachmentId}' WHERE form_id = {formId}");

        // The design download does not serve the file itself but redirects to the office
        // attachment download for the same guid.
        HttpResponseMessage response = await admin.GetAsync($"/flow/form/design/download?attach_id={fileGuid}");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal($"/office/attach/download?guid={fileGuid}", response.Headers.Location.OriginalString);
        Assert.Equal("var x = 1;", await admin.GetStringAsync(response.Headers.Location.OriginalString));

        // An unknown guid redirects to the error page with code 404.
        HttpResponseMessage unknown = await admin.GetAsync($"/flow/form/design/download?attach_id={Guid.NewGuid():N}");
        Assert.Equal("/mspx.error?code=404", unknown.Headers.Location.OriginalString);
    }

    [Theory]
    [InlineData("attachment", 1)]
    [InlineData("calc", 2)]
    [InlineData("checkbox", 3)]
    [InlineData("esign", 4)]
    [InlineData("image", 5)]
    [InlineData("listview", 6)]
    [InlineData("macro", 7)]
    [InlineData("orgselect", 8)]
    public async Task Control_dialogs_answer(string control, int ip)
    {
        HttpClient admin = await SignedIn("10.72.8." + ip);
        // Each control dialog page must answer 200 and contain the control_name input.
        HttpResponseMessage response = await admin.GetAsync($"/flow/form/controls/{control}");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("name=\"control_name\"", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Users_who_are_not_administrators_are_refused()
    {
        string userId = "g" + Guid.NewGuid().ToString("N")[..10];
        // role_id 0 makes a user who is signed in but not an administrator.
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, role_id, dept_id) VALUES ('{userId}', 'Name {userId}', '{PasswordHash}', 0, 1)");
        HttpClient user = await SignedIn("10.72.9.1", userId);
        int formId = NewForm("<p>kept</p>");
        // Every form page redirects a non-administrator to the 403 page on GET.
        foreach (string url in new[] { "/flow/form/new", $"/flow/form/edit?form_id={formId}", $"/flow/form/designer?form_id={formId}" })
        {
            HttpResponseMessage response = await user.GetAsync(url);
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/errors/error403", response.Headers.Location.OriginalString);
        }
        // the token comes from a page the user may open
        string token = await Token(user, "/flow/type/index");
        string name = Unique("Refused");
        // Both posts carry a valid token, so the refusal must come from the role check and not
        // from antiforgery.
        HttpResponseMessage created = await user.PostAsync("/flow/form/new", new FormUrlEncodedContent(new Dictionary<string, string> { ["strFormName"] = name, ["strCulture"] = "zh-CN", ["__RequestVerificationToken"] = token }));
        HttpResponseMessage designed = await user.PostAsync($"/flow/form/designer?form_id={formId}", new FormUrlEncodedContent(new Dictionary<string, string> { ["strFlowModel"] = "<p>changed</p>", ["__RequestVerificationToken"] = token }));
        // The null-conditional turns a response that is not a redirect into a failed comparison
        // instead of a NullReferenceException.
        Assert.All(new[] { created, designed }, response => Assert.Equal("/errors/error403", response.Headers.Location?.OriginalString));
        // Neither refused post may change data: no new form with that name, and the model keeps
        // its original content.
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_flow_form WHERE form_name = '{name}'"));
        Assert.Equal("<p>kept</p>", FormColumn(formId, "form_model"));
    }

    [Theory]
    [InlineData("", "zh-CN", "form_name_required")]
    [InlineData("Named", "xx-YY", "form_culture_invalid")]
    public async Task New_form_needs_a_name_and_a_listed_language(string name, string culture, string message)
    {
        HttpClient admin = await SignedIn("10.72.10." + culture.Length);
        // The total row count before and after shows that a rejected post inserts nothing.
        long before = (long)Scalar("SELECT count(*) FROM org_flow_form");
        string page = await AppFixture.Text(await Send(admin, "/flow/form/new", ("strFormName", name), ("strCulture", culture)));
        // The page shows the validation message key instead of redirecting.
        Assert.Contains(message, page);
        Assert.Equal(before, (long)Scalar("SELECT count(*) FROM org_flow_form"));
    }

    [Fact]
    public async Task Designer_handlers_refuse_missing_forms_ids_and_documents()
    {
        HttpClient admin = await SignedIn("10.72.11.1");
        // Unknown ids render a form_does_not_exist message on both the designer and the edit page.
        Assert.Contains("form_does_not_exist", await AppFixture.Text(await admin.GetAsync("/flow/form/designer?form_id=987654321")));
        Assert.Contains("form_does_not_exist", await AppFixture.Text(await admin.GetAsync("/flow/form/edit?form_id=987654321")));

        int formId = NewForm();
        string url = $"/flow/form/designer?form_id={formId}";
        // ExportWord without an Id answers JSON with updated false instead of a file.
        Assert.False((await Json(await Send(admin, url + "&handler=ExportWord", ("Data", Convert.ToBase64String(Docx(FormDocx)))))).GetProperty("updated").GetBoolean());
        // A Data payload that is not a usable docx is refused the same way.
        Assert.False((await Json(await Send(admin, url + "&handler=ExportWord", ("Id", formId.ToString()), ("Data", "bm90IGEgZG9jeA==")))).GetProperty("updated").GetBoolean());
        // no Word-to-PDF renderer: PDF export answers as not done
        Assert.False((await Json(await Send(admin, url + "&handler=ExportToPdf", ("Id", formId.ToString()), ("Data", Convert.ToBase64String(Docx(FormDocx)))))).GetProperty("updated").GetBoolean());

        MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent(await Token(admin, url)), "__RequestVerificationToken" } };
        form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("plain text")), "uploadFile", "form.docx");
        // On a failed import loaded is the boolean false rather than a base64 string, so
        // GetBoolean is used here.
        Assert.False((await Json(await admin.PostAsync(url + "&handler=ImportWord", form))).GetProperty("loaded").GetBoolean());
    }

    [Fact]
    public async Task Image_upload_without_a_file_is_refused()
    {
        HttpClient admin = await SignedIn("10.72.12.1");
        // Only the text fields are sent, with no upload part.
        MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent("form7"), "uniqueId" }, { new StringContent("x"), "txtGuid" } };
        JsonElement result = await Json(await admin.PostAsync("/flow/form/upload_image", form));
        Assert.Equal(0, result.GetProperty("uploaded").GetInt32());
        // The refusal is reported with uploaded 0 and an error message starting with "Error: ".
        Assert.StartsWith("Error: ", result.GetProperty("error").GetProperty("message").GetString());
    }
}
