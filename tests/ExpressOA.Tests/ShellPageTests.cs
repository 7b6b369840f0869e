/*
 * Sends plain GET requests to the shared test app for pages outside the sign-in flow and checks
 * the status, media type and body of each answer. Each test asks for a client with its own
 * address.
 */
using System.Net;

namespace ExpressOA.Tests;

[Collection("app")]
public class ShellPageTests
{
    private readonly AppFixture app;

    public ShellPageTests(AppFixture app) => this.app = app;

    [Fact]
    public async Task Robots_txt_answers_the_configured_text()
    {
        HttpResponseMessage response = await app.NewClient("10.0.1.1").GetAsync("/robots.txt");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("text/plain", response.Content.Headers.ContentType.MediaType);
        // Trim lets the body end with a line break and still match the two expected lines.
        Assert.Equal("User-agent: *\nDisallow: /", (await response.Content.ReadAsStringAsync()).Trim());
    }

    [Fact]
    public async Task Unknown_page_shows_the_error_page_with_its_code()
    {
        HttpResponseMessage response = await app.NewClient("10.0.1.2").GetAsync("/no/such/page");
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        string text = await response.Content.ReadAsStringAsync();
        Assert.Contains("<h1>404</h1>", text);
        Assert.Contains("Not Found", text);
    }

    [Fact]
    public async Task Captcha_is_a_png_image()
    {
        HttpResponseMessage response = await app.NewClient("10.0.1.3").GetAsync("/io/captcha");
        Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
        byte[] png = await response.Content.ReadAsByteArrayAsync();
        // Checks the leading bytes of the body as well as the header, so a body that is only
        // labelled image/png would fail.
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
    }
}
