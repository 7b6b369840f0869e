/*
 * Reads the OpenWebAPI configuration section to gate the v1 and v2 interfaces and to validate
 * signed v2 requests. It issues and checks time-limited signed attachment URLs. It moves files
 * into the attachment store, whether they come from the print service, raw bytes or downloaded
 * URLs: each time it generates a unique directory and attachment id, writes the files, then
 * inserts one OfficeFiles row per file. It also builds a USERINFO_RES XML reply for a single
 * sign-on user. ApiNetPost serves documents for the Parameters a caller has queued on the
 * instance.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Security.Cryptography;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System.Text;
using System.Xml;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Office;
using Com.Brasator.FlowCore.PDF;


namespace Brasator.FlowCore
{
    /// <summary>
    /// 开放接口：v1/v2 的开关、密钥、签名与 IP 范围（设置节 OpenWebAPI），用户信息与文档取出。
    /// v2 调用方在请求头（或查询参数）带 ApiKey、Expires（Unix 秒）、可选 CurrentCulture 与 Signature：
    /// Signature = HMAC-SHA512(V2ApiSecret, 按名排序的 "ApiKey=…&amp;CurrentCulture=…&amp;Expires=…") 的大写十六进制，
    /// 与打印服务 PrintService 的签名相同
    /// </summary>
    public class OpenWebAPI
    {
        private IConfiguration configuration;

        public OpenWebAPI()
        {
            // The section may be null when DbConfig.Configuration is null; every getter reads
            // through ?. so that case falls back to the defaults (both versions enabled, not
            // force-closed, empty keys).
            this.configuration = global::FlowCore.DbConfig.Configuration?.GetSection("OpenWebAPI");
        }

        /// <summary>
        /// 记日志用的调用信息：{ 开始时间 } 或 { 用户帐号, "", "", 时间, 开始时间 }
        /// </summary>
        public OpenWebAPI(object[] args) : this()
        {
            // Only the five-element form supplies an account. For example, { "u01", "", "", t, s }
            // gives MemberId "u01", while { s } gives "".
            this.MemberId = args.Length > 1 ? Convert.ToString(args[0]) : "";
            // Takes the last DateTime in the array, so in the five-element form the start time
            // wins over the time before it; default(DateTime) if none is present.
            this.StartTime = args.OfType<DateTime>().LastOrDefault();
        }

        public string MemberId { get; }

        public DateTime StartTime { get; }

        /// <summary>
        /// 接口参数：f_id 为功能（5 取多个 PDF 文档，7 取一个文档），originSysCode 为调用系统代码，
        /// rest_params 为 "名=值&amp;名=值" 形式的参数
        /// </summary>
        public class Parameter
        {
            public string f_id { get; set; }

            public string originSysCode { get; set; }

            public string rest_params { get; set; }
        }

        /// <summary>
        /// 接口结果：documents 为取出的文档内容（Base64）
        /// </summary>
        public class Result
        {
            public bool result { get; set; }

            public string message { get; set; }

            /// <summary>
            /// Pre-initialized so ApiNetPost can Add without a null check.
            /// </summary>
            public List<string> documents { get; set; } = new List<string>();
        }

        /// <summary>
        /// 接口设置：HTK_SYSTEM_CODE 为本系统的代码（设置 OpenWebAPI:HTK_SYSTEM_CODE）
        /// </summary>
        public class Settings
        {
            public string HTK_SYSTEM_CODE { get; set; }
        }

        public static Settings _settings
        {
            get
            {
                // Builds a new instance and rereads the setting on every access; a missing key or
                // configuration yields the empty string.
                return new Settings { HTK_SYSTEM_CODE = global::FlowCore.DbConfig.Configuration?["OpenWebAPI:HTK_SYSTEM_CODE"] ?? "" };
            }
        }

        /// <summary>
        /// Callers fill this get-only list before calling ApiNetPost, which walks it in order.
        /// </summary>
        public List<Parameter> Parameters { get; } = new List<Parameter>();

        private bool GetSwitch(string name, bool defaultValue)
        {
            // bool.TryParse accepts "true"/"false" in any case; anything else, including a missing
            // key, returns defaultValue (e.g. "yes" gives the default).
            return bool.TryParse(configuration?[name], out bool value) ? value : defaultValue;
        }

        /// <summary>
        /// v1 接口开启（设置 V1Enable，缺省开启）；ForceClose 为真时不论开启与否都关闭
        /// </summary>
        public Boolean V1Enable
        {
            get
            {
                return GetSwitch("V1Enable", true);
            }
        }

        public Boolean V1ForceClose
        {
            get
            {
                return GetSwitch("V1ForceClose", false);
            }
        }

        public string V1ApiKey
        {
            get
            {
                // An unset key reads as the empty string, never null.
                return configuration?["V1ApiKey"] ?? "";
            }
        }

        /// <summary>
        /// 请求是否来自本机（回环地址）
        /// </summary>
        public bool IsLocalAccess(Microsoft.AspNetCore.Http.HttpContext context)
        {
            return System.Net.IPAddress.TryParse(new LoginManager().GetRealConnectIp(context), out System.Net.IPAddress ip) && System.Net.IPAddress.IsLoopback(ip);
        }

        public Boolean V2Enable
        {
            get
            {
                return GetSwitch("V2Enable", true);
            }
        }

        public Boolean V2ForceClose
        {
            get
            {
                return GetSwitch("V2ForceClose", false);
            }
        }

        /// <summary>
        /// v2 接口密钥与签名密钥；为空时 v2 接口拒绝一切调用
        /// </summary>
        public string V2ApiKey
        {
            get
            {
                return configuration?["V2ApiKey"] ?? "";
            }
        }

        public string V2ApiSecret
        {
            get
            {
                return configuration?["V2ApiSecret"] ?? "";
            }
        }

        /// <summary>
        /// 签名的最长有效时间（秒，设置 ApiValidSeconds，缺省 300）：Expires 不得超过现在加上此值
        /// </summary>
        public int ApiValidSeconds
        {
            get
            {
                // Zero, negative or non-numeric values fall back to 300; for example "60" gives
                // 60, while "0" gives 300.
                return int.TryParse(configuration?["ApiValidSeconds"], out int seconds) && seconds > 0 ? seconds : 300;
            }
        }

        /// <summary>
        /// 允许调用接口的 IP 范围（格式同登录的 IP 范围；空为不限）
        /// </summary>
        public string AllowIPAddressRange
        {
            get
            {
                return configuration?["AllowIPAddressRange"] ?? "";
            }
        }

        public Boolean CheckIPAddressRange(string realConnectIp)
        {
            // The range syntax and the result for an empty range are decided by
            // LoginManager.CheckIPAddressRange.
            return LoginManager.CheckIPAddressRange(AllowIPAddressRange, realConnectIp);
        }

        /// <summary>
        /// 验证 v2 调用：接口开启、来源 IP 在范围内（本机不限）、ApiKey 正确、Expires 未过期且不过远、Signature 正确；
        /// 不通过时 error 为原因
        /// </summary>
        public bool ValidateRequest(HttpContext context, ref string error)
        {
            // Checks run in a fixed order (switches, IP, key, expiry, signature), and the first
            // failure sets error and returns.
            if (!V2Enable || V2ForceClose)
            {
                error = "API v2 is closed.";
                return false;
            }
            // Loopback callers skip the range check entirely.
            if (!IsLocalAccess(context) && !CheckIPAddressRange(new LoginManager().GetRealConnectIp(context)))
            {
                error = "The IP address is not allowed.";
                return false;
            }
            // A header, even an empty one, takes precedence over the query string. When neither is
            // present, StringValues.ToString yields "", so later comparisons never see null.
            string Field(string name) => context.Request.Headers.TryGetValue(name, out StringValues header) ? header.ToString() : context.Request.Query[name].ToString();
            string apiKey = Field("ApiKey"), expires = Field("Expires"), signature = Field("Signature"), culture = Field("CurrentCulture");
            // An empty configured key or secret rejects every call. FixedTimeEquals returns false
            // on any length mismatch, and otherwise compares all bytes.
            if (string.IsNullOrEmpty(V2ApiKey) || string.IsNullOrEmpty(V2ApiSecret)
                || !CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(apiKey), Encoding.UTF8.GetBytes(V2ApiKey)))
            {
                error = "The ApiKey is wrong.";
                return false;
            }
            long now = DateTimeToUnixTimestamp(DateTimeOffset.Now);
            // Accepts only now ≤ Expires ≤ now + ApiValidSeconds. With now = 1000 and 300 seconds,
            // 1000 to 1300 pass, while 999, 1301 or "abc" fail.
            if (!long.TryParse(expires, out long expireTime) || expireTime < now || expireTime > now + ApiValidSeconds)
            {
                error = "The request has expired.";
                return false;
            }
            // The ordinal comparer fixes the order ApiKey, CurrentCulture, Expires, which is the
            // order the caller must sign in.
            SortedDictionary<string, string> requestParams = new SortedDictionary<string, string>(StringComparer.Ordinal) { { "ApiKey", apiKey }, { "Expires", expires } };
            // CurrentCulture joins the signed string only when sent, e.g.
            // "ApiKey=k&CurrentCulture=ja-JP&Expires=1300", or "ApiKey=k&Expires=1300" without it.
            if (!string.IsNullOrEmpty(culture))
                requestParams.Add("CurrentCulture", culture);
            // Values are joined raw, without URL encoding, so the caller must sign the same
            // unescaped text.
            string rawData = string.Join("&", requestParams.Select(p => p.Key + "=" + p.Value));
            // HmacSha512 yields uppercase hex, and the received signature is uppercased before
            // comparing, so lowercase hex from the caller also matches.
            if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(HmacSha512(V2ApiSecret, rawData)), Encoding.ASCII.GetBytes(signature.ToUpperInvariant())))
            {
                error = "The Signature is wrong.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 附件 attachId 中名为 fileName 的文件的限时下载地址（/webapi/v2/office/download，expireMinutes 分钟内有效，
        /// 以 V2ApiSecret 签名）；没有该文件或未设签名密钥时为 null
        /// </summary>
        public string PreSignedDownload(string attachId, string fileName, int expireMinutes = 30)
        {
            return PreSigned("/webapi/v2/office/download", attachId, fileName, expireMinutes);
        }

        public string PreSignedPreview(string attachId, string fileName, int expireMinutes = 30)
        {
            return PreSigned("/webapi/v2/office/preview", attachId, fileName, expireMinutes);
        }

        private string PreSigned(string path, string attachId, string fileName, int expireMinutes)
        {
            // A null attachId is looked up as "". The file name must equal the stored name exactly
            // (case-sensitive), and the first matching row wins.
            DataRow dr = OfficeFilesDao.SelectByAttachmentId(attachId ?? "").AsEnumerable().FirstOrDefault(row => Convert.ToString(row["name"]) == fileName);
            if (dr == null || string.IsNullOrEmpty(V2ApiSecret))
                return null;
            // Expires is an absolute Unix second; with expireMinutes 30 at now = 1000 it becomes
            // 2800.
            string guid = Convert.ToString(dr["file_guid"]), expires = DateTimeToUnixTimestamp(DateTimeOffset.Now.AddMinutes(expireMinutes)).ToString();
            // The signed text "expires=…&guid=…" must stay identical to the one CheckPreSigned
            // rebuilds, or every issued link fails validation.
            return path + "?guid=" + guid + "&expires=" + expires + "&signature=" + HmacSha512(V2ApiSecret, "expires=" + expires + "&guid=" + guid);
        }

        /// <summary>
        /// 限时地址（PreSignedDownload/PreSignedPreview）的验证：未过期且签名正确
        /// </summary>
        public bool CheckPreSigned(string guid, string expires, string signature)
        {
            // Only the lower bound on expiry is checked, since the server chose Expires when
            // signing. A null signature is treated as "".
            return !string.IsNullOrEmpty(V2ApiSecret) && !string.IsNullOrEmpty(guid) && long.TryParse(expires, out long expireTime)
                && expireTime >= DateTimeToUnixTimestamp(DateTimeOffset.Now)
                && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(HmacSha512(V2ApiSecret, "expires=" + expires + "&guid=" + guid)), Encoding.ASCII.GetBytes((signature ?? "").ToUpperInvariant()));
        }

        /// <summary>
        /// 取回打印服务的结果文件，存为新附件编号下的附件 fileName（附件类型 attachType，上传人 user 为带 user_id（帐号）、user_name、dept_name 的一行，可为 null），
        /// 返回附件编号（失败时为空串）与失败的原因
        /// </summary>
        public static async Task<(string, string)> SavePrintResultAsync(Brasator.PrintService.Models.PrintServiceResult result, string fileName, DataRow user, string attachType, HttpContext context)
        {
            byte[] content;
            try
            {
                // Only the three listed exception types become a ("", message) result; any other
                // exception propagates to the caller.
                content = await new Brasator.PrintService.PrintServiceClient(context.RequestServices.GetRequiredService<IHttpClientFactory>()).Download(result);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is HttpRequestException || ex is TaskCanceledException)
            {
                return ("", ex.Message);
            }
            // On success the error part is always "".
            return (await SaveAttachmentAsync(content, fileName, user, attachType, context), "");
        }

        /// <summary>
        /// 文件内容 content 存为新附件编号下的附件 fileName（附件类型 attachType，上传人 user 为带 user_id（帐号）、user_name、dept_name 的一行，可为 null），返回附件编号
        /// </summary>
        public static async Task<string> SaveAttachmentAsync(byte[] content, string fileName, DataRow user, string attachType, HttpContext context)
        {
            // Creates a fresh directory and returns its new attachment id through the out
            // parameter; the file and the row both use that id.
            string path = OfficeStorage.GenerateUniquePath(out string attachmentId);
            // Path.GetFileName keeps only the last segment of fileName, so the file is written
            // directly inside the generated directory.
            await File.WriteAllBytesAsync(Path.Combine(path, Path.GetFileName(fileName)), content);
            // The content type is inferred from the extension; an unknown extension falls back to
            // application/octet-stream.
            if (!new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(fileName, out string contentType))
                contentType = "application/octet-stream";
            // The row is inserted only after the write succeeds. A null user stores empty user,
            // name and department fields.
            OfficeFilesDao.Insert(new OfficeFilesData
            {
                AttachmentId = attachmentId, AttachType = attachType, Name = Path.GetFileName(fileName), ContentType = contentType, ContentLength = content.Length,
                UserId = user == null ? "" : Convert.ToString(user["user_id"]), UserName = user == null ? "" : Convert.ToString(user["user_name"]),
                DeptName = user == null ? "" : Convert.ToString(user["dept_name"]), AddIp = new LoginManager().GetRealConnectIp(context)
            });
            return attachmentId;
        }
        /// <summary>
        /// Unix 秒数与时间互换（与打印服务的 Expires 相同，以秒计）
        /// </summary>
        public DateTimeOffset UnixTimeStampToDateTime(long unixTimeStamp)
        {
            // Interprets the value as seconds, matching the Expires values used by ValidateRequest
            // and CheckPreSigned.
            return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp);
        }
        public long DateTimeToUnixTimestamp(DateTimeOffset dateTime)
        {
            return dateTime.ToUnixTimeSeconds();
        }
        public string CombineUri(string baseUri, string relativeUri)
        {
            return new Belsalia.FlowCore.ConnectSmsAPI().CombineUri(baseUri, relativeUri);
        }
        /// <summary>
        /// HMAC 的大写十六进制（密钥与内容按 ASCII）
        /// </summary>
        public string HmacSha256(string secretKey, string rawData)
        {
            using HMACSHA256 hmac = new HMACSHA256(Encoding.ASCII.GetBytes(secretKey));
            // Convert.ToHexString produces uppercase hex. Encoding.ASCII turns any non-ASCII
            // character of the key or data into '?' before hashing.
            return Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes(rawData)));
        }
        public string HmacSha512(string secretKey, string rawData)
        {
            // 短信接口的 HMAC-SHA512 结果前带 "\x"
            return new Belsalia.FlowCore.ConnectSmsAPI().HmacSha512(secretKey, rawData).Substring(2);
        }
        /// <summary>
        /// SHA-512 的 Base64
        /// </summary>
        public string Sha512Hash(string rawData)
        {
            return new Belsalia.FlowCore.ConnectSmsAPI().Sha512Hash(rawData);
        }

        /// <summary>
        /// 单点登录会话信息（GMFSecurity.Civil_DecryptSSO 的结果）中的用户在本程序的信息：
        /// USERINFO 下 USER_ID、DEPT_ID、LANG_CD、DUTY_CD，CONFIG_PARAMETER 下每项一个 COLUMN（key/value）；
        /// 会话信息中没有本程序的在职用户时为空串
        /// </summary>
        public string getUserInfo(string ssoXml)
        {
            XmlNode sso = SoapXmlUtil.Init(ssoXml);
            // Takes the first COLUMN under CONFIG_PARAMETER whose key attribute is USER_ID. A
            // missing key or value attribute yields null instead of throwing.
            string userId = SoapXmlUtil.GetNodes(SoapXmlUtil.NODE_TYPE_INFO_CONFIG_PARAMETER + "/" + SoapXmlUtil.NODE_COLUMN_TYPE_INFO, sso)
                .FirstOrDefault(node => node.Attributes[SoapXmlUtil.NODE_KEY_ATTRIBUTE]?.Value == "USER_ID")?.Attributes[SoapXmlUtil.NODE_VALUE_ATTRIBUTE]?.Value;
            if (string.IsNullOrEmpty(userId))
                return "";
            DataTable dtbUser = UserDao.SelectByUserId(userId);
            // An unknown account or a row whose disabled flag is true both return "".
            if (dtbUser.Rows.Count == 0 || Convert.ToBoolean(dtbUser.Rows[0]["disabled"]))
                return "";
            DataRow user = dtbUser.Rows[0];
            DataTable dtbDept = DepartmentDao.SelectByDeptId(Convert.ToInt32(user["dept_id"]));
            string culture = Convert.ToString(user["culture"]);
            XmlNode root = SoapXmlUtil.Init("USERINFO_RES", SoapXmlUtil.PARAMETER_VERSION_20);
            XmlNode userInfo = SoapXmlUtil.AddNode("USERINFO", root);
            SoapXmlUtil.AddNode("USER_ID", userInfo).InnerText = userId;
            SoapXmlUtil.AddNode("DEPT_ID", userInfo).InnerText = Convert.ToString(user["dept_id"]);
            SoapXmlUtil.AddNode("LANG_CD", userInfo).InnerText = culture;
            SoapXmlUtil.AddNode("DUTY_CD", userInfo).InnerText = Convert.ToString(user["position"]);
            XmlNode parameters = SoapXmlUtil.AddNode(SoapXmlUtil.NODE_TYPE_INFO_CONFIG_PARAMETER, root);
            // dept_name becomes "" when the department row is missing.
            Dictionary<string, string> columns = new Dictionary<string, string>
            {
                ["user_id"] = userId, ["user_no"] = Convert.ToString(user["user_no"]), ["user_name"] = Convert.ToString(user["user_name"]),
                ["dept_id"] = Convert.ToString(user["dept_id"]), ["dept_name"] = dtbDept.Rows.Count > 0 ? Convert.ToString(dtbDept.Rows[0]["dept_name"]) : "",
                ["role_id"] = Convert.ToString(user["role_id"]), ["position"] = Convert.ToString(user["position"]),
                ["email"] = Convert.ToString(user["email"]), ["culture"] = culture
            };
            // Each pair becomes one COLUMN node carrying the key and value attributes, the same
            // shape that was read from the SSO input.
            foreach (KeyValuePair<string, string> column in columns)
            {
                XmlNode node = SoapXmlUtil.AddNode(SoapXmlUtil.NODE_COLUMN_TYPE_INFO, parameters);
                SoapXmlUtil.AddAttribute(SoapXmlUtil.NODE_KEY_ATTRIBUTE, column.Key, node);
                SoapXmlUtil.AddAttribute(SoapXmlUtil.NODE_VALUE_ATTRIBUTE, column.Value, node);
            }
            return SoapXmlUtil.ToString(root);
        }

        /// <summary>
        /// 执行 Parameters 中的各项（本系统代码的调用）：f_id 5 取 rest_params 中 document_ids（逗号分隔，PDF=Y 时只取 PDF）
        /// 的各文档，f_id 7 取 app_pp_document_id 的文档；memberId 为调用用户帐号，只能取得向他显示过的文档
        /// </summary>
        public Task<Result> ApiNetPost(string memberId)
        {
            // Starts as success; any failing item sets result to false and overwrites message, so
            // message holds the last failure while documents keeps every success.
            Result result = new Result { result = true, message = "" };
            PAICDocument document = new PAICDocument();
            foreach (Parameter parameter in Parameters)
            {
                // ParseQueryString decodes URL-encoded values, and a null rest_params is parsed as
                // empty.
                var restParams = System.Web.HttpUtility.ParseQueryString(parameter.rest_params ?? "");
                // For f_id "5", "document_ids=a, b,,c" gives [a, b, c]. For "7" the list has one
                // entry, which is null if the key is absent; any other f_id gives null.
                List<string> docIds = parameter.f_id == "5" ? (restParams["document_ids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()
                    : parameter.f_id == "7" ? new List<string> { restParams["app_pp_document_id"] } : null;
                // Unknown functions and a system code other than HTK_SYSTEM_CODE skip the entry
                // without stopping the loop.
                if (docIds == null || parameter.originSysCode != _settings.HTK_SYSTEM_CODE)
                {
                    result.result = false;
                    result.message = "Unknown function or system code.";
                    continue;
                }
                foreach (string docId in docIds)
                {
                    // GetContent applies the memberId access rule and reports why through error.
                    byte[] content = document.GetContent(memberId, docId, out string error);
                    // Short-circuit evaluation means DocMainInfoGet runs only when content exists
                    // and PDF=Y was requested.
                    if (content != null && (restParams["PDF"] != "Y" || document.DocMainInfoGet(docId).ContentType == "application/pdf"))
                    {
                        result.documents.Add(Convert.ToBase64String(content));
                    }
                    else
                    {
                        result.result = false;
                        // An empty error from GetContent is reported as "Not a PDF document."
                        result.message = string.IsNullOrEmpty(error) ? "Not a PDF document." : error;
                    }
                }
            }
            // All work above is synchronous; the result is only wrapped in a completed Task.
            return Task.FromResult(result);
        }

        /// <summary>
        /// 接口中的用户帐号（org_user.user_id，以逗号、分号或空白分隔）对应的在职用户：id, user_id, user_name, dept_id, dept_name
        /// </summary>
        public static DataTable GetUsers(string userIds)
        {
            // Splits on comma, semicolon, space, tab, CR and LF and drops empty entries; for
            // example "a; b\nc" is sent as the single parameter "a,b,c".
            string[] ids = (userIds ?? "").Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT u.id, u.user_id, u.user_name, u.dept_id, d.dept_name FROM org_user u LEFT JOIN org_department d ON d.dept_id = u.dept_id" +
                " WHERE u.user_id = ANY (string_to_array(@user_ids, ',')) AND u.user_status = 0 ORDER BY u.id",
                new Microsoft.Data.SqlClient.SqlParameter("@user_ids", string.Join(",", ids))).Tables[0];
        }

        /// <summary>
        /// 把 urls 各地址（http/https）的文件下载到目录 directory，返回下载的文件全路径；下载失败的地址与原因记入 error（以 "; " 分隔）
        /// </summary>
        public static async Task<(List<string>, string)> DownloadFilesAsync(IEnumerable<string> urls, string directory, HttpContext context)
        {
            List<string> errors = new List<string>(), files = new List<string>();
            // One client from the factory serves every URL in the loop.
            HttpClient httpClient = context.RequestServices.GetRequiredService<IHttpClientFactory>().CreateClient();
            // A null urls sequence produces no downloads and no errors.
            foreach (string url in urls ?? Enumerable.Empty<string>())
            {
                try
                {
                    // Relative or non-http(s) addresses raise ArgumentException, which the catch
                    // below records like a failed download.
                    if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                        throw new ArgumentException("not an http(s) address");
                    using HttpResponseMessage response = await httpClient.GetAsync(uri);
                    // A non-2xx status throws HttpRequestException and is recorded the same way.
                    response.EnsureSuccessStatusCode();
                    string name = Path.GetFileName(response.Content.Headers.ContentDisposition?.FileNameStar ?? response.Content.Headers.ContentDisposition?.FileName?.Trim('"') ?? uri.LocalPath);
                    Directory.CreateDirectory(directory);
                    // A blank name becomes "file". The path returned by GetUniqueFileName is the
                    // one both written and listed.
                    string filePath = OfficeStorage.GetUniqueFileName(Path.Combine(directory, string.IsNullOrWhiteSpace(name) ? "file" : name));
                    // The whole body is buffered in memory before writing.
                    await File.WriteAllBytesAsync(filePath, await response.Content.ReadAsByteArrayAsync());
                    files.Add(filePath);
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is ArgumentException)
                {
                    // Only the three caught types are recorded, as "url: message". Others, such as
                    // a file write failure, propagate out of the method.
                    errors.Add(url + ": " + ex.Message);
                }
            }
            return (files, string.Join("; ", errors));
        }

        /// <summary>
        /// 把 urls 各地址的文件下载为一个新附件编号下的附件（附件类型 attachType，上传人帐号 userId），
        /// 返回附件编号（没有下载成功的文件时为空串）与下载失败的原因
        /// </summary>
        public static async Task<(string, string)> DownloadAttachmentsAsync(IEnumerable<string> urls, string userId, string attachType, HttpContext context)
        {
            // urls is enumerated here and again inside DownloadFilesAsync.
            if (urls == null || !urls.Any())
                return ("", "");
            // The directory and id are created before downloading, so files land directly under
            // the new attachment.
            string path = OfficeStorage.GenerateUniquePath(out string attachmentId);
            (List<string> files, string error) = await DownloadFilesAsync(urls, path, context);
            if (files.Count == 0)
            {
                // When nothing was downloaded, the directory is removed recursively so no empty
                // attachment folder remains.
                Directory.Delete(path, true);
                return ("", error);
            }
            // The user is looked up once for all files. An unknown account still stores userId,
            // with empty name and department.
            DataTable dtbUser = UserDao.SelectByUserId(userId);
            DataTable dtbDept = dtbUser.Rows.Count > 0 ? DepartmentDao.SelectByDeptId(Convert.ToInt32(dtbUser.Rows[0]["dept_id"])) : new DataTable();
            foreach (string filePath in files)
            {
                if (!new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(filePath, out string contentType))
                    contentType = "application/octet-stream";
                OfficeFilesDao.Insert(new OfficeFilesData
                {
                    AttachmentId = attachmentId, AttachType = attachType, Name = Path.GetFileName(filePath), ContentType = contentType, ContentLength = new FileInfo(filePath).Length,
                    UserId = userId, UserName = dtbUser.Rows.Count > 0 ? Convert.ToString(dtbUser.Rows[0]["user_name"]) : "",
                    DeptName = dtbDept.Rows.Count > 0 ? Convert.ToString(dtbDept.Rows[0]["dept_name"]) : "", AddIp = new LoginManager().GetRealConnectIp(context)
                });
            }
            // Partial success returns the id together with the errors for the URLs that failed.
            return (attachmentId, error);
        }

        public string HomeJs
        {
            get
            {
                return null;
            }
        }

        public string FlowGetJs
        {
            get
            {
                return null;
            }
        }

        public string FlowGetMobileJs
        {
            get
            {
                return null;
            }
        }
    }
}
