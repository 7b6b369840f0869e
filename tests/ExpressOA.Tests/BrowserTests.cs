/*
 * Drives a real headless browser against the in-process app to check that the regulation edit page
 * uploads chosen files and removes one. Relay starts a loopback Kestrel server that forwards every
 * browser request to the test host's client, so the browser can reach an app that has no network
 * socket of its own. The nested Chromium class launches the browser, attaches to its one page over
 * the DevTools web socket, and offers Send, Eval, Until and Open on top of that socket. Send
 * numbers each command and reads until the reply with that number arrives, so its calls must be
 * awaited one at a time. The test seeds a post row, signs in through the login form, sets files on
 * the input through DevTools, and checks the downloads and the removal.
 */
using System.Diagnostics;
using System.Net;
using System.Net.WebSockets;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Primitives;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Pages driven in headless chromium (the one .ci/run installs) over its DevTools protocol.
/// </summary>
[Collection("app")]
public class BrowserTests
{
    /// <summary>
    /// Shared fixture of the "app" collection; it supplies the test host, its client factory and
    /// the database connection string.
    /// </summary>
    private readonly AppFixture app;

    public BrowserTests(AppFixture app) => this.app = app;

    /// <summary>
    /// A relay on a 127.0.0.1 port that hands each browser request, as it came, to the in-process app (from the given address).
    /// </summary>
    private async Task<WebApplication> Relay(string ip)
    {
        // Redirects and cookies are left to the browser: 302 responses and Set-Cookie headers pass
        // through the relay unchanged, so the browser's own cookie jar carries the session.
        HttpClient client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = false });
        // Every relayed request carries the given address as its forwarded client address, so the
        // app sees all of this browser's traffic as coming from that one address.
        client.DefaultRequestHeaders.Add("X-Forwarded-For", ip);
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the operating system pick a free loopback port; the caller reads the bound
        // address back from relay.Urls.
        builder.WebHost.UseKestrel(options => options.Listen(IPAddress.Loopback, 0));
        WebApplication relay = builder.Build();
        relay.Run(async context =>
        {
            // GetEncodedPathAndQuery keeps the path and query escaped as the browser sent them. A
            // file name such as "two %41.txt" therefore reaches the app with its percent signs
            // still encoded, not decoded a second time.
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.GetEncodedPathAndQuery());
            // A body is forwarded only when Content-Length is positive, so the page's GET requests
            // go out with no content at all.
            if (context.Request.ContentLength > 0)
                request.Content = new StreamContent(context.Request.Body);
            // HttpRequestMessage refuses content headers such as Content-Type on the request
            // itself. Those headers are retried on the content instead, and they are dropped when
            // the request has no content.
            foreach (KeyValuePair<string, StringValues> header in context.Request.Headers)
                if (!request.Headers.TryAddWithoutValidation(header.Key, (IEnumerable<string>)header.Value))
                    request.Content?.Headers.TryAddWithoutValidation(header.Key, (IEnumerable<string>)header.Value);
            using HttpResponseMessage response = await client.SendAsync(request);
            // The status and headers are copied before any body bytes are written, because Kestrel
            // sends the response headers as soon as the body starts.
            context.Response.StatusCode = (int)response.StatusCode;
            // Kestrel chooses the framing of its own response, so the upstream Transfer-Encoding
            // header is not copied.
            foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers).Where(h => h.Key != "Transfer-Encoding"))
                context.Response.Headers[header.Key] = header.Value.ToArray();
            await response.Content.CopyToAsync(context.Response.Body);
        });
        // StartAsync returns once Kestrel is listening, so relay.Urls already holds the bound
        // address when the test reads it.
        await relay.StartAsync();
        return relay;
    }

    [Fact]
    public async Task Regulation_edit_page_uploads_the_chosen_files_and_removes_one()
    {
        long id;
        // The post row is inserted directly with type 3, and its id is kept for the edit and read
        // URLs used below.
        using (NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString))
        {
            connection.Open();
            id = Convert.ToInt64(new NpgsqlCommand("INSERT INTO org_cms_post (type_id, post_title, post_content, user_id) VALUES (3, 'Browser rule', 'Rule', '1') RETURNING post_id",
                connection).ExecuteScalar());
        }
        // The temporary folder holds both upload files and, under "profile", the browser's user
        // data; the finally block deletes all of it.
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "one.txt"), "first file");
        // This name contains a space and a literal "%41", and the content contains "+", "/" and
        // "=". A name or body that got decoded or form-encoded one time too many would then no
        // longer match the expected values.
        File.WriteAllText(Path.Combine(folder, "two %41.txt"), "second +/= file");

        // await using stops and disposes the relay after the try/finally block has finished.
        await using WebApplication relay = await Relay("10.53.1.1");
        string address = relay.Urls.First();
        try
        {
            using Chromium browser = await Chromium.Start(folder);
            await browser.Open(address + "/mobile/web/login");
            // Signs in the way a user would: fill the two fields of the mobile login form and
            // submit it.
            await browser.Eval($"document.querySelector('[name=strUserId]').value = '{AppFixture.AdminUser}'; document.querySelector('[name=strPassword]').value = '{AppFixture.AdminPassword}';"
                + " document.querySelector('form').submit()");
            // Checking readyState alone would pass at once, because the login page is still fully
            // loaded right after submit; the path check waits for the navigation away from it.
            await browser.Until("!location.pathname.endsWith('/login') && document.readyState == 'complete'");
            await browser.Open(address + $"/office/mgmt/cms/regulation/edit?id={id}");

            // DOM.setFileInputFiles needs a node id. The document root is fetched first so that
            // #filAttach can be looked up under it.
            JsonElement root = await browser.Send("DOM.getDocument");
            JsonElement input = await browser.Send("DOM.querySelector", new { nodeId = root.GetProperty("root").GetProperty("nodeId").GetInt32(), selector = "#filAttach" });
            // Both files are set on the input in one call, as a single pick by a user would be.
            // The wait below expects the page to turn them into two data-fileguid rows.
            await browser.Send("DOM.setFileInputFiles", new { nodeId = input.GetProperty("nodeId").GetInt32(), files = new[] { Path.Combine(folder, "one.txt"), Path.Combine(folder, "two %41.txt") } });
            await browser.Until("document.querySelectorAll('#strAttach tr[data-fileguid]').length == 2");
            // For each name, the script fetches the read page, parses it, picks the link whose
            // href ends in "/" plus the URL-encoded name, fetches that link and joins the two
            // texts with "|". Promise.all keeps the input order, so the result reads "first
            // file|second +/= file" whichever download finishes first.
            Assert.Equal("first file|second +/= file", await browser.Eval("Promise.all(['one.txt', 'two %41.txt'].map(name => fetch('/office/mgmt/cms/regulation/read?id=" + id + "')"
                + ".then(r => r.text()).then(t => fetch(new DOMParser().parseFromString(t, 'text/html').querySelector('a[href$=\"/' + encodeURIComponent(name) + '\"]').href))"
                + ".then(r => r.text()))).then(texts => texts.join('|'))"));

            // Clicks the button in the first attachment row; the assertion below expects this to
            // remove one.txt and leave "two %41.txt".
            await browser.Eval("document.querySelector('#strAttach tr[data-fileguid] button').click()");
            // readyState is part of the condition because the removal may reload the page; the row
            // count alone could be read from the old page.
            await browser.Until("document.readyState == 'complete' && document.querySelectorAll('#strAttach tr[data-fileguid]').length == 1");
            Assert.Equal("two %41.txt", await browser.Eval("document.querySelector('#strAttach tr[data-fileguid] td').textContent"));
        }
        finally
        {
            // The Chromium using declaration ends inside the try block, so the browser process has
            // already been killed when its profile folder is deleted here.
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// A headless chromium with one page, driven through the page's DevTools web socket.
    /// </summary>
    private sealed class Chromium : IDisposable
    {
        /// <summary>
        /// The browser process; Dispose kills it together with its child processes.
        /// </summary>
        private readonly Process process;
        private readonly ClientWebSocket socket = new ClientWebSocket();
        /// <summary>
        /// Id of the last command sent. Ids start at 1 and rise by one on each Send, so every reply
        /// can be matched to its command.
        /// </summary>
        private int lastId;

        private Chromium(Process process) => this.process = process;

        public static async Task<Chromium> Start(string folder)
        {
            // With --remote-debugging-port=0 the browser picks its own port and prints the
            // endpoint on stderr. The user-data-dir inside the temporary folder gives each run a
            // fresh profile that is deleted with the folder, and about:blank supplies the single
            // page target.
            ProcessStartInfo start = new ProcessStartInfo("chromium", $"--headless --no-sandbox --disable-gpu --remote-debugging-port=0 --user-data-dir={Path.Combine(folder, "profile")} about:blank")
            { RedirectStandardError = true };
            Chromium browser = new Chromium(Process.Start(start));
            string line;
            // Skips stderr lines until the "DevTools listening on " line. If stderr closes first,
            // line is null and building the Uri below fails.
            while ((line = await browser.process.StandardError.ReadLineAsync()) != null && !line.StartsWith("DevTools listening on "))
            {
            }
            // The rest of that line is the browser-level web socket URL. Only its host and port
            // are used, to ask the HTTP /json endpoint for the list of targets.
            Uri devtools = new Uri(line["DevTools listening on ".Length..]);
            using HttpClient client = new HttpClient();
            // /json lists the open targets; the first one of type "page" is the about:blank tab,
            // and its webSocketDebuggerUrl drives that tab.
            JsonElement page = JsonDocument.Parse(await client.GetStringAsync($"http://{devtools.Authority}/json")).RootElement.EnumerateArray().First(t => t.GetProperty("type").GetString() == "page");
            await browser.socket.ConnectAsync(new Uri(page.GetProperty("webSocketDebuggerUrl").GetString()), CancellationToken.None);
            return browser;
        }

        /// <summary>
        /// Sends one DevTools command and returns its "result" object. A reply that carries an
        /// error instead throws InvalidOperationException with the whole reply as the message.
        /// </summary>
        public async Task<JsonElement> Send(string method, object parameters = null)
        {
            int id = ++lastId;
            // DevTools messages have the shape {id, method, params}. @params serialises as
            // "params", and an empty object stands in when a command needs no parameters.
            await socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(new { id, method, @params = parameters ?? new { } }), WebSocketMessageType.Text, true, CancellationToken.None);
            // The 64 KiB buffer is reused for every frame; a larger message arrives in several
            // frames and is gathered in the memory stream until EndOfMessage.
            byte[] buffer = new byte[65536];
            while (true)
            {
                using MemoryStream message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);
                JsonElement reply = JsonDocument.Parse(message.ToArray()).RootElement;
                // Events (which have no id) and replies to other ids are read and discarded, so
                // nothing may depend on DevTools events.
                if (reply.TryGetProperty("id", out JsonElement replyId) && replyId.GetInt32() == id)
                    return reply.TryGetProperty("result", out JsonElement value) ? value : throw new InvalidOperationException(reply.ToString());
            }
        }

        /// <summary>
        /// The value of a script expression (a promise is awaited); a thrown error fails the test.
        /// </summary>
        public async Task<string> Eval(string expression)
        {
            // awaitPromise makes a fetch chain resolve before the value comes back, and
            // returnByValue returns the value as JSON rather than as a remote object reference.
            JsonElement result = await Send("Runtime.evaluate", new { expression, awaitPromise = true, returnByValue = true });
            // Runtime.evaluate reports a script error as exceptionDetails inside a successful
            // reply, not as a protocol error. The assertion turns that report into a test failure
            // that shows the details.
            Assert.False(result.TryGetProperty("exceptionDetails", out JsonElement error), error.ToString());
            // JsonElement.ToString returns a string's raw text and a number's JSON text. An
            // undefined result has no "value" property, so Eval returns null for it.
            return result.GetProperty("result").TryGetProperty("value", out JsonElement value) ? value.ToString() : null;
        }

        /// <summary>
        /// Waits (up to 15 s) until the expression is true on the page.
        /// </summary>
        public async Task Until(string condition)
        {
            // 150 tries with a 100 ms pause between them gives the roughly 15 s limit, plus the
            // time each evaluation itself takes.
            for (int i = 0; i < 150; i++)
            {
                // The default JsonElement has ValueKind Undefined, so a Send that threw falls
                // through to the pause and the next try.
                JsonElement result = default;
                try
                {
                    result = await Send("Runtime.evaluate", new { expression = condition, returnByValue = true });
                }
                catch (InvalidOperationException)
                {
                    // the page is being replaced (reload, navigation): asked again below
                }
                // Only the JSON literal true ends the wait; truthy values such as 1 or a non-empty
                // string do not.
                if (result.ValueKind == JsonValueKind.Object && result.GetProperty("result").TryGetProperty("value", out JsonElement value) && value.ValueKind == JsonValueKind.True)
                    return;
                await Task.Delay(100);
            }
            Assert.Fail("Not reached on the page: " + condition);
        }

        public async Task Open(string url)
        {
            // Page.navigate replies before the new page has loaded. Until then waits for the exact
            // href and a complete document; the URL is serialised as JSON so that it forms a
            // quoted, escaped script string.
            await Send("Page.navigate", new { url });
            await Until($"location.href == {JsonSerializer.Serialize(url)} && document.readyState == 'complete'");
        }

        public void Dispose()
        {
            // The socket is closed first, then the whole process tree is killed. WaitForExit makes
            // sure the profile files are released before the test deletes the folder.
            socket.Dispose();
            process.Kill(true);
            process.WaitForExit();
        }
    }
}
