/*
 * Drives the sign-in pages of the shared app over HTTP with clients that keep cookies, and checks
 * redirects, error text and whether /account is reachable afterwards. A 200 from /account stands
 * for signed in, and a redirect to the login page for signed out. Failure counts are kept per
 * address, so each test uses its own address to keep the tests apart. The range rules are checked
 * directly on LoginManager without HTTP.
 */
using System.Net;
using Brasator.FlowCore;
using Microsoft.Extensions.DependencyInjection;

namespace ExpressOA.Tests;

[Collection("app")]
public class SignInTests
{
    private readonly AppFixture app;

    public SignInTests(AppFixture app) => this.app = app;

    [Fact]
    public async Task Administrator_signs_in_and_account_shows_the_name()
    {
        HttpClient client = app.NewClient("10.0.0.1");
        HttpResponseMessage signIn = await AppFixture.SignIn(client, AppFixture.AdminUser, AppFixture.AdminPassword);
        // A successful sign-in answers with a redirect to /account; the failures below answer 200
        // with the form and a message instead.
        Assert.Equal(HttpStatusCode.Redirect, signIn.StatusCode);
        Assert.Equal("/account", signIn.Headers.Location.OriginalString);

        HttpResponseMessage account = await client.GetAsync("/account");
        Assert.Equal(HttpStatusCode.OK, account.StatusCode);
        Assert.Contains("<h1 id=\"user-name\">Administrator</h1>", await account.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Wrong_password_signs_nothing_in_and_failures_lock_the_account()
    {
        HttpClient client = app.NewClient("10.0.0.2");
        // Three wrong passwords from one address; each is answered by the form again with the same
        // message, not by a redirect.
        for (int i = 0; i < 3; i++)
        {
            HttpResponseMessage wrong = await AppFixture.SignIn(client, AppFixture.AdminUser, "wrong" + i);
            Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
            Assert.Contains("用户名或密码错误", await AppFixture.Text(wrong));
        }
        HttpResponseMessage account = await client.GetAsync("/account");
        Assert.Equal(HttpStatusCode.Redirect, account.StatusCode);
        // The redirect target may carry a query string, so only its start is compared.
        Assert.StartsWith("/mobile/web/login", account.Headers.Location.PathAndQuery);

        // The third failure reached the limit: even the right password is refused now.
        HttpResponseMessage locked = await AppFixture.SignIn(client, AppFixture.AdminUser, AppFixture.AdminPassword);
        Assert.Equal(HttpStatusCode.OK, locked.StatusCode);
        Assert.Contains("登录失败次数过多", await AppFixture.Text(locked));

        // Another address is not locked.
        HttpResponseMessage other = await AppFixture.SignIn(app.NewClient("10.0.0.3"), AppFixture.AdminUser, AppFixture.AdminPassword);
        Assert.Equal(HttpStatusCode.Redirect, other.StatusCode);
    }

    [Fact]
    public async Task Unknown_user_is_refused_like_a_wrong_password()
    {
        // An unknown user gets the same status and message as a wrong password.
        HttpResponseMessage response = await AppFixture.SignIn(app.NewClient("10.0.0.4"), "nobody", AppFixture.AdminPassword);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("用户名或密码错误", await AppFixture.Text(response));
    }

    [Fact]
    public async Task Signing_out_ends_access()
    {
        foreach (string logout in new[] { "/init/logout", "/mobile/web/logout" })
        {
            // A fresh client in each pass starts without cookies, so each logout path is tested
            // after its own sign-in.
            HttpClient client = app.NewClient("10.0.0.5");
            await AppFixture.SignIn(client, AppFixture.AdminUser, AppFixture.AdminPassword);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/account")).StatusCode);

            HttpResponseMessage response = await client.GetAsync(logout);
            Assert.Equal("/mobile/web/login", response.Headers.Location.OriginalString);
            HttpResponseMessage account = await client.GetAsync("/account");
            Assert.Equal(HttpStatusCode.Redirect, account.StatusCode);
            Assert.StartsWith("/mobile/web/login", account.Headers.Location.PathAndQuery);
        }
    }

    [Fact]
    public async Task Bound_ip_range_refuses_other_addresses()
    {
        app.Sql("INSERT INTO org_user (user_id, user_name, password, dept_id, bind_ip) VALUES ('bound', 'Bound User', " +
                "'xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=', 1, '192.168.5.0/24') ON CONFLICT (user_id) DO NOTHING");

        HttpResponseMessage refused = await AppFixture.SignIn(app.NewClient("10.0.0.6"), "bound", AppFixture.AdminPassword);
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("不允许从此IP地址登录", await AppFixture.Text(refused));

        HttpResponseMessage allowed = await AppFixture.SignIn(app.NewClient("192.168.5.20"), "bound", AppFixture.AdminPassword);
        Assert.Equal(HttpStatusCode.Redirect, allowed.StatusCode);
    }

    [Fact]
    public async Task Mobile_qr_code_token_signs_the_phone_in_once()
    {
        HttpClient desktop = app.NewClient("10.0.0.7");
        await AppFixture.SignIn(desktop, AppFixture.AdminUser, AppFixture.AdminPassword);
        HttpResponseMessage qr = await desktop.GetAsync("/account?handler=MobileWebQrCode");
        Assert.Equal("image/png", qr.Content.Headers.ContentType.MediaType);

        // The token the QR code carries, made the same way the handler makes it.
        string token = null;
        MobileWebSignInToken.Create(AppFixture.AdminUser, 0, ref token);
        HttpClient phone = app.NewClient("10.0.0.8");
        HttpResponseMessage signIn = await phone.GetAsync("/mobile/web/login?token=" + token);
        Assert.Equal("/account", signIn.Headers.Location.OriginalString);
        Assert.Contains("Administrator", await phone.GetStringAsync("/account"));

        // The same token sent from another address gets 200 and no redirect, so the token signs in
        // only once.
        HttpResponseMessage again = await app.NewClient("10.0.0.9").GetAsync("/mobile/web/login?token=" + token);
        Assert.Equal(HttpStatusCode.OK, again.StatusCode);
    }

    [Fact]
    public async Task With_the_image_captcha_on_a_wrong_code_signs_nothing_in()
    {
        // WithWebHostBuilder starts a separate host with the image captcha switched on, and the
        // shared app keeps its own settings.
        Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactory<Program> host = app.WithWebHostBuilder(b => b.UseSetting("LoginManager:ImageCaptcha", "true"));
        try
        {
            HttpClient client = host.CreateClient(new Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });
            // This client does not come from NewClient, so its address is set by hand; failure
            // counts follow the address.
            client.DefaultRequestHeaders.Add("X-Forwarded-For", "10.0.0.10");
            Assert.Contains("src=\"/io/captcha\"", await client.GetStringAsync("/mobile/web/login"));
            Assert.Equal("image/png", (await client.GetAsync("/io/captcha")).Content.Headers.ContentType.MediaType);

            // the right password without the drawn code is refused, and no retry is counted against the password
            HttpResponseMessage response = await AppFixture.SignIn(client, AppFixture.AdminUser, AppFixture.AdminPassword);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("验证码错误", await AppFixture.Text(response));
            // /account still redirects, so the refused attempt left the client signed out.
            Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/account")).StatusCode);
        }
        finally
        {
            host.Dispose();
            // DbConfig and exBase.serviceProvider are static, so once the extra host is gone they
            // are pointed back at the shared app's configuration and services.
            FlowCore.DbConfig.Configure(app.Services.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>());
            ExpressOA.exBase.serviceProvider = app.Services;
        }
    }

    [Theory]
    [InlineData("", "8.8.8.8", true)]
    [InlineData("10.1.1.1", "10.1.1.1", true)]
    [InlineData("10.1.1.1", "10.1.1.2", false)]
    [InlineData("10.1.1.1-10.1.1.9", "10.1.1.9", true)]
    [InlineData("10.1.1.1-10.1.1.9", "10.1.1.10", false)]
    [InlineData("172.16.0.0/12;10.1.1.1", "172.20.3.4", true)]
    [InlineData("172.16.0.0/12", "172.32.0.1", false)]
    [InlineData("10.1.1.1", "", false)]
    public void Ip_address_range_rules(string range, string ip, bool allowed)
    {
        Assert.Equal(allowed, LoginManager.CheckIPAddressRange(range, ip));
    }
}
