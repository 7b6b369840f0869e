using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Starts the app once on the test database (ConnectionStrings__Default, as .ci/run sets it).
/// The retry limit is lowered to three failures so the lock is reached quickly.
/// </summary>
public class AppFixture : WebApplicationFactory<Program>
{
    public const string AdminUser = "admin";
    public const string AdminPassword = "Admin@123";

    public string ConnectionString =>
        Services.GetRequiredService<IConfiguration>().GetConnectionString("Default");

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        // the app writes its files under the working directory (started in its folder, as the README says, the
        // content root): the test host serves that directory's wwwroot
        builder.UseWebRoot(Directory.CreateDirectory("wwwroot").FullName);
        builder.UseSetting("LoginManager:ImageCaptcha", "false");
        builder.UseSetting("LoginManager:LoginRetryLimit:Times", "3");
        builder.ConfigureServices(services => services.Configure<TestServerOptions>(o => o.AllowSynchronousIO = true));
    }

    /// <summary>
    /// A client that keeps cookies and does not follow redirects; each one comes from its own address.
    /// </summary>
    public HttpClient NewClient(string ip)
    {
        HttpClient client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });
        client.DefaultRequestHeaders.Add("X-Forwarded-For", ip);
        return client;
    }

    /// <summary>
    /// Posts the sign-in form with its anti-forgery token, as a browser would.
    /// </summary>
    public static async Task<HttpResponseMessage> SignIn(HttpClient client, string userId, string password)
    {
        string form = await client.GetStringAsync("/mobile/web/login");
        string token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await client.PostAsync("/mobile/web/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["strUserId"] = userId,
            ["strPassword"] = password,
            ["__RequestVerificationToken"] = token
        }));
    }

    public static async Task<string> Text(HttpResponseMessage response) =>
        WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());

    public void Sql(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
