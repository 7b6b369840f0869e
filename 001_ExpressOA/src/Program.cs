/*
 * Configures and starts the web host. Services are registered first: Razor Pages under
 * /ExpressOA/Pages, controllers, cookie authentication with a custom authorization result handler,
 * session, localization, EF Core contexts on the shared PostgreSQL connection string, two
 * configurable rate-limit policies and optional health checks. After Build, the service provider
 * is published to exBase for code that resolves services statically. The pipeline then runs
 * routing, rate limiting, authentication, authorization and session before pages and controllers
 * are mapped.
 */
using System.Threading.RateLimiting;
using Brasator.FlowCore;
using FlowCore;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.RateLimiting;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;

// 库的数据库配置（DbType、ConnectionStrings:Default）
DbConfig.Configure(configuration);
BaseData.StaticProperty.strRobots_Txt = configuration["RobotsTxt"];

// 页面写 robots.txt 时使用同步写入
builder.WebHost.ConfigureKestrel(options => options.AllowSynchronousIO = true);
// 下载等响应头中的中文文件名按 UTF-8 发送
builder.WebHost.ConfigureKestrel(options => options.ResponseHeaderEncodingSelector = _ => System.Text.Encoding.UTF8);

builder.Services.AddRazorPages(options => options.RootDirectory = "/ExpressOA/Pages");
builder.Services.AddControllers();

builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options =>
    {
        options.LoginPath = "/mobile/web/login";
        options.LogoutPath = "/mobile/web/logout";
        options.AccessDeniedPath = "/errors/error403";
    });
builder.Services.AddAuthorization();
// Replacing IAuthorizationMiddlewareResultHandler lets AppAuthorizeMiddleware decide how a failed
// authorization is answered, instead of the default challenge or forbid.
builder.Services.AddSingleton<IAuthorizationMiddlewareResultHandler, Brasator.FlowCore.AppAuthorizeMiddleware>();

builder.Services.AddSession();
builder.Services.AddHttpClient();
// 旧版页面经 ExpressOA.Code.Context 读取当前请求
builder.Services.AddHttpContextAccessor();
builder.Services.AddLocalization();
builder.Services.AddSingleton<ZalvaDex.CommonLocalizationService>();
builder.Services.AddSingleton<LoginManager>();
builder.Services.AddScoped<ExpressOA.Base.UserInfo>();
builder.Services.AddSingleton<Brasator.FlowCore.Developer.IApiKeyProvider, Brasator.FlowCore.Developer.ApiKeyProvider>();
// 归档目录与签名设置（flow/archiving）
builder.Services.Configure<ExpressOA.BsafOption>(configuration.GetSection("BsafOption"));
builder.Services.Configure<ExpressOA.DigitalSignOptions>(configuration.GetSection("DigitalSign"));
builder.Services.AddDbContext<ExpressOA.DbEntity.ExpOAContext>(options => options.UseNpgsql(DbConfig.ConnectionString));
// 表单设计器与运行中的表单从服务取出的表单记录
builder.Services.AddTransient<ExpressFlow.Data.MDFormRecord>();
// 运行中的表单：一个请求一份（GetForm 填入，页面再取出时为同一份）
builder.Services.AddScoped<ExpressFlow.Data.WFFormRecord>();

// 限流策略 "openEndpoints" 与 "webAPI"（固定窗口，设置见 RateLimiting）
builder.Services.AddRateLimiter(options =>
{
    options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
    foreach (string policyName in new[] { "openEndpoints", "webAPI" })
    {
        // A missing section falls back to a new FixedPolicyItem, whose Enable value then picks the
        // branch.
        FixedPolicyItem item = configuration.GetSection("RateLimiting:" + policyName).Get<FixedPolicyItem>() ?? new FixedPolicyItem();
        if (item.Enable)
        {
            // One shared window per policy for all callers. Example: PermitLimit 100,
            // WindowSeconds 60 and QueueLimit 10 admit 100 requests a minute, queue up to 10 more
            // oldest-first, and reject the rest with 429.
            options.AddFixedWindowLimiter(policyName, o =>
            {
                o.PermitLimit = item.PermitLimit;
                o.Window = TimeSpan.FromSeconds(item.WindowSeconds);
                o.QueueLimit = item.QueueLimit;
                o.QueueProcessingOrder = QueueProcessingOrder.OldestFirst;
            });
        }
        else
        {
            // Disabled policies are still registered, as no-limit, so endpoints that name them
            // keep resolving.
            options.AddPolicy(policyName, _ => RateLimitPartition.GetNoLimiter(string.Empty));
        }
    }
});

HealthChecksItem healthChecks = configuration.GetSection("HealthChecks").Get<HealthChecksItem>() ?? new HealthChecksItem();
builder.Services.AddHealthChecks();

// Cookie 保护密钥存入数据库表 DataProtectionKeys
builder.Services.AddDbContext<DataProtectionKeysContext>(options => options.UseNpgsql(DbConfig.ConnectionString));
// With keys in the database, several instances can read each other's cookies and keep them valid
// across restarts.
builder.Services.AddDataProtection().PersistKeysToDbContext<DataProtectionKeysContext>();

var app = builder.Build();
// Set right after Build so static helpers can resolve services before any request arrives.
ExpressOA.exBase.serviceProvider = app.Services;

if (!app.Environment.IsDevelopment())
{
    // Only outside development are unhandled exceptions re-executed at /errors; status-code pages
    // below go there in every environment, with error_code in the query.
    app.UseExceptionHandler("/errors");
}
app.UseStatusCodePagesWithReExecute("/errors", "?error_code={0}");
// wwwroot is served first; the upload folder follows under /files, and CreateDirectory makes sure
// it exists at startup.
app.UseStaticFiles();
// 系统上传的文件（表单编辑器中的图片）以 /files/ 提供
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Directory.CreateDirectory(ExpressOA.Code._Directory.SYS_FILE_UPLOAD).FullName),
    RequestPath = "/files"
});
app.UseRouting();
// Rate limiting comes after routing so endpoint policies are known, and authentication precedes
// authorization, which needs the user.
app.UseRateLimiter();
app.UseAuthentication();
app.UseAuthorization();
app.UseSession();

// Health checks are mapped only when enabled with a path; RequireHost further limits them to one
// host.
if (healthChecks.Enable && !string.IsNullOrEmpty(healthChecks.CheckPath))
{
    var endpoint = app.MapHealthChecks(healthChecks.CheckPath);
    if (!string.IsNullOrEmpty(healthChecks.RequireHost))
    {
        endpoint.RequireHost(healthChecks.RequireHost);
    }
}
app.MapRazorPages();
app.MapControllers();

app.Run();

public partial class Program
{
}
