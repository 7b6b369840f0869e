/*
 * Wraps two cloud object stores, local attachment storage, short-lived tokens and the attachment
 * and form tables for the workflow module. AzureBlob and S3Compatible read their settings from
 * DbConfig.Configuration each time a setting is needed and build a new SDK client per operation,
 * so configuration changes take effect on the next call. Display reads a workflow attachment's
 * rows through FlowFilesDao, grants the user access through WorkflowFileAccessId, and renders
 * download links with sizes from FormatSize. The two token classes keep one-time tokens in process
 * memory, and the DAO classes run parameterized SQL through Data.SqlHelper against
 * DbConfig.ConnectionString.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Runtime;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Data.Common;
using Npgsql;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using System.Runtime.Caching;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using Amazon.S3;
using Amazon.S3.Model;
using Azure.Storage.Blobs;
using System.Runtime.CompilerServices;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SkiaSharp;
using Microsoft.AspNetCore.StaticFiles;
using FlowCore;

namespace Brasator.FlowCore {
    /// <summary>
    /// Reaches an Azure Blob Storage container named in configuration; every operation that goes
    /// through GetBlobContainerClient first makes sure the container exists.
    /// </summary>
    public class AzureBlob {

        private Brasator.FlowCore.CloudStorageConfig config;

        /// <summary>
        /// 设置 CloudStorage:AzureBlob:*
        /// </summary>
        private static string Setting(string name) {
            // Builds the key under the CloudStorage:AzureBlob section, so Setting("Enable") reads
            // "CloudStorage:AzureBlob:Enable"; when no configuration is loaded the
            // null-conditional yields null for every setting.
            return DbConfig.Configuration?["CloudStorage:AzureBlob:" + name];
        }


        public bool IsEnable {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Opt-in: only "true" in any letter case enables the store, and a missing or null
                // setting leaves it disabled.
                return string.Equals(Setting("Enable"), "true", StringComparison.OrdinalIgnoreCase);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public Azure.Storage.Blobs.BlobServiceClient GetBlobServiceClient() {
            // The connection string is read again on every call, so each caller gets a fresh
            // client built from the current configuration.
            return new Azure.Storage.Blobs.BlobServiceClient(GetConnectionString());
        }


        /// <summary>
        /// 容器不存在时先建立
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Azure.Storage.Blobs.BlobContainerClient GetBlobContainerClient() {
            Azure.Storage.Blobs.BlobContainerClient container = GetBlobServiceClient().GetBlobContainerClient(BlobContainerName);
            // CreateIfNotExists runs on every call, which costs one extra request each time, but
            // later blob operations never fail because the container is missing.
            container.CreateIfNotExists();
            return container;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public Azure.Storage.Blobs.BlobContainerClient GetBlobContainerClient(Azure.Storage.Blobs.BlobClientOptions blobOptions) {
            // Same as the parameterless overload, except that the given client options (retries,
            // transport and so on) are applied to the service client it builds.
            Azure.Storage.Blobs.BlobContainerClient container = new Azure.Storage.Blobs.BlobServiceClient(GetConnectionString(), blobOptions).GetBlobContainerClient(BlobContainerName);
            container.CreateIfNotExists();
            return container;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public Azure.Storage.Blobs.BlobClient GetBlobClient(string blobName) {
            return GetBlobContainerClient().GetBlobClient(blobName);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetConnectionString() {
            return Setting("ConnectionString");
        }


        public string BlobContainerName {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return Setting("BlobContainerName");
            }
        }


        public bool UsingPresignedURL {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return !string.Equals(Setting("UsingPresignedURL"), "false", StringComparison.OrdinalIgnoreCase);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateFlowFilesUniqueKeyPrefix(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateFlowComponentsFilesUniqueKeyPrefix(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateFlowImagesUniqueKeyPrefix(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateFlowOpenFormsUniqueKeyPrefix(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateOfficeUniqueKeyPrefix(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetUniqueKeyFileName(string keyPath, string fileName) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PrefixHaveObjects(string strPrefix) {
            // Returns at the first blob the listing yields, so enumeration stops right there; an
            // empty result means no blob name starts with the prefix.
            foreach (Azure.Storage.Blobs.Models.BlobItem item in GetBlobContainerClient().GetBlobs(prefix: strPrefix)) {
                return true;
            }
            return false;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExistsObject(string fullKey) {
            // Exists returns a Response<bool>, and Value holds the answer; because the container
            // is created on the way, a fresh container gives false instead of an error.
            return GetBlobClient(fullKey).Exists().Value;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPreSignedDownload(string fullKey) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPreSignedPreview(string fullKey) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetContentTypeByFileName(string fileName) {
            return default;
        }
    }

    /// <summary>
    /// Talks to an S3-compatible object store through the AWS SDK, using an endpoint, bucket and
    /// keys from the CloudStorage:S3Compatible section; every operation opens its own client and
    /// disposes it at the end.
    /// </summary>
    public class S3Compatible {

        private CloudStorageConfig config;

        /// <summary>
        /// 设置 CloudStorage:S3Compatible:*；布尔设置缺省为 true
        /// </summary>
        private static string Setting(string name) {
            return DbConfig.Configuration?["CloudStorage:S3Compatible:" + name];
        }

        private static bool IsTrue(string name) {
            // Opt-out reading: anything other than "false" in any letter case counts as true, so a
            // missing setting is true; with no DisablePayloadSigning entry, for example, payload
            // signing is turned off.
            return !string.Equals(Setting(name), "false", StringComparison.OrdinalIgnoreCase);
        }


        public bool IsEnable {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Unlike the IsTrue flags, Enable is opt-in and needs exactly "true" in any letter
                // case.
                return string.Equals(Setting("Enable"), "true", StringComparison.OrdinalIgnoreCase);
            }
        }


        /// <summary>
        /// 服务商名称
        /// </summary>
        public string ProviderName {
            get {
                return Setting("ProviderName");
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public AmazonS3Client GetS3Client() {
            // The endpoint comes from ServiceURL, and the region is fixed; ForcePathStyle puts the
            // bucket name in the URL path instead of the host name, which servers without
            // per-bucket DNS names require.
            AmazonS3Config s3Config = new AmazonS3Config { RegionEndpoint = Amazon.RegionEndpoint.USEast1, ForcePathStyle = true, ServiceURL = ServiceURL };
            // DisableDefaultChecksumValidation defaults to true, so unless the setting is "false"
            // the SDK computes and checks checksums only when an operation requires them.
            if (DisableDefaultChecksumValidation) {
                s3Config.RequestChecksumCalculation = Amazon.Runtime.RequestChecksumCalculation.WHEN_REQUIRED;
                s3Config.ResponseChecksumValidation = Amazon.Runtime.ResponseChecksumValidation.WHEN_REQUIRED;
            }
            // Both keys are re-read from configuration on each call, and the caller owns the
            // returned client and must dispose it.
            return new AmazonS3Client(new Amazon.Runtime.BasicAWSCredentials(GetAccessKey(), GetSecretKey()), s3Config);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetAccessKey() {
            return Setting("AccessKey");
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetSecretKey() {
            return Setting("SecretKey");
        }


        public bool UseSignatureVersion4 {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return IsTrue("UseSignatureVersion4");
            }
        }


        public string ServiceURL {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return Setting("ServiceURL");
            }
        }


        public string BucketName {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return Setting("BucketName");
            }
        }


        public bool ListObjectV2Enable {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Chooses between the V2 and V1 listing APIs in ListObjects; with no setting, V2
                // is used.
                return IsTrue("ListObjectV2Enable");
            }
        }


        public bool CopyObjectEnable {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return true;
            }
        }


        public bool DisableDefaultChecksumValidation {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return IsTrue("DisableDefaultChecksumValidation");
            }
        }


        public bool DisablePayloadSigning {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return IsTrue("DisablePayloadSigning");
            }
        }


        public bool UsingPresignedURL {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return IsTrue("UsingPresignedURL");
            }
        }


        public ServerSideEncryptionMethod ServerSideEncryptionMethod {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // An empty or missing setting gives null, so no server-side encryption header is
                // sent; otherwise FindValue maps the configured text to the SDK's constant.
                return string.IsNullOrEmpty(Setting("ServerSideEncryptionMethod")) ? null : ServerSideEncryptionMethod.FindValue(Setting("ServerSideEncryptionMethod"));
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateFlowFilesUniqueKeyPrefix(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateFlowComponentsFilesUniqueKeyPrefix(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateFlowImagesUniqueKeyPrefix(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateFlowOpenFormsUniqueKeyPrefix(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateOfficeUniqueKeyPrefix(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetUniqueKeyFileName(string keyPath, string fileName) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UploadRequest(string fullKey, string contentType, Stream inputStream) {
            // Chunked transfer encoding is off, and the checksum and payload-signing flags come
            // from settings; the caller's stream is read as the object body.
            PutObjectRequest request = new PutObjectRequest { BucketName = BucketName, Key = fullKey, ContentType = contentType, InputStream = inputStream, UseChunkEncoding = false,
                DisableDefaultChecksumValidation = DisableDefaultChecksumValidation, DisablePayloadSigning = DisablePayloadSigning, ServerSideEncryptionMethod = ServerSideEncryptionMethod };
            using (AmazonS3Client client = GetS3Client()) {
                // Blocking with GetAwaiter().GetResult makes the upload synchronous, and any
                // failure surfaces as the original exception instead of an AggregateException.
                client.PutObjectAsync(request).GetAwaiter().GetResult();
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<S3Object> ListObjects(string prefix) {
            List<S3Object> result;
            using (AmazonS3Client client = GetS3Client()) {
                // Sends one list request with no continuation, so the result is at most the first
                // page the server returns (by default up to 1000 keys for S3).
                result = ListObjectV2Enable
                    ? client.ListObjectsV2Async(new ListObjectsV2Request { BucketName = BucketName, Prefix = prefix }).GetAwaiter().GetResult().S3Objects
                    : client.ListObjectsAsync(new ListObjectsRequest { BucketName = BucketName, Prefix = prefix }).GetAwaiter().GetResult().S3Objects;
            }
            // Replaces a missing object list with an empty one, so callers such as
            // PrefixHaveObjects can use Count without a null check.
            return result ?? new List<S3Object>();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PrefixHaveObjects(string prefix) {
            // Lists the whole first page only to test whether it has any entries; true means at
            // least one key starts with the prefix.
            return ListObjects(prefix).Count > 0;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExistsObject(string fullKey) {
            using (AmazonS3Client client = GetS3Client()) {
                try {
                    // A metadata (HEAD) request checks for the key without downloading the body.
                    client.GetObjectMetadataAsync(BucketName, fullKey).GetAwaiter().GetResult();
                    return true;
                }
                catch (AmazonS3Exception e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound) {
                    // Only a 404 means "absent"; any other error, such as access denied, still
                    // propagates to the caller.
                    return false;
                }
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyObject(string sourceKey, string destinationKey) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteObject(string fullKey) {
            using (AmazonS3Client client = GetS3Client()) {
                client.DeleteObjectAsync(BucketName, fullKey).GetAwaiter().GetResult();
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPreSignedDownload(string fullKey) {
            // 下载地址 24 小时内有效；服务地址为 http 时地址也用 http
            using (AmazonS3Client client = GetS3Client()) {
                return client.GetPreSignedURL(new GetPreSignedUrlRequest { BucketName = BucketName, Key = fullKey, Verb = HttpVerb.GET, Expires = DateTime.UtcNow.AddHours(24),
                    Protocol = (ServiceURL ?? "").StartsWith("http:", StringComparison.OrdinalIgnoreCase) ? Protocol.HTTP : Protocol.HTTPS });
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPreSignedPreview(string fullKey) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetContentTypeByFileName(string fileName) {
            // The MIME type comes from the file extension, so "report.pdf" gives
            // "application/pdf", while an unknown extension or a null name gives
            // "application/octet-stream".
            return new FileExtensionContentTypeProvider().TryGetContentType(fileName ?? "", out string contentType) ? contentType : "application/octet-stream";
        }
    }

    /// <summary>
    /// Static helpers for cleaning file names, plus a list of file extensions that are refused.
    /// </summary>
    public class FileNameFilter {

        /// <summary>
        /// Pipe-separated extensions with their leading dot, set once by the static constructor.
        /// </summary>
        public static string FileDenyExt;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FilterSpecialChars(string fileName) {
            // 文件名中不能用的字符与路径分隔符换成下划线
            char[] chars = (fileName ?? string.Empty).ToCharArray();
            // Checks each character against the platform's invalid set, an explicit list of
            // separator and wildcard characters, and control characters; the explicit list matters
            // because on non-Windows systems the platform set holds little beyond '/' and '\0'.
            for (int i = 0; i < chars.Length; i++) {
                if (Array.IndexOf(Path.GetInvalidFileNameChars(), chars[i]) >= 0 || "/\\:*?\"<>|".IndexOf(chars[i]) >= 0 || char.IsControl(chars[i])) {
                    // Replaces one character with one, so the length stays the same: "a/b:c?.txt"
                    // becomes "a_b_c_.txt", and null becomes an empty string.
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        static FileNameFilter() {
            // Runs once before the class is first used, so FileDenyExt already holds its value
            // when other code reads it.
            FileDenyExt = ".htm|.html|.asp|.aspx|.ascx|.ashx|.asmx|.cdx|.cer|.config|.com|.dll|.exe|.msi|.bat|.vbs|.reg|.cgi|.sh|.js|.php|.php3|.php4|.php5|.jsp|.jspx|.vbhtm|.vbhtml|.cshtml|.cfm|.cfc";
        }
    }

    /// <summary>
    /// Keeps, for each user, a list in the process-wide MemoryCache of the attachment ids and file
    /// guids that user may open; the lists live only in this process and are lost on restart.
    /// </summary>
    public class WorkflowFileAccessId {

        /// <summary>
        /// One lock guards the read-modify-write of every user's list, because List&lt;string&gt;
        /// is not safe for concurrent changes.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// 缓存键（每个用户一项，滑动过期 12 小时）
        /// </summary>
        private static string Key(string userId) => "WorkflowFileAccessId:" + userId;

        /// <summary>
        /// The as-cast gives null both when the user has no entry and when the entry under that key
        /// has another type.
        /// </summary>
        private static WorkflowFileAccessData Get(string userId) => MemoryCache.Default.Get(Key(userId)) as WorkflowFileAccessData;

        /// <summary>
        /// 允许用户打开该附件编码（或文件编号）下的文件（页面显示附件时调用）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Add(string userId, string attachmentId) {
            // Calls with an empty or null user id or attachment id are ignored, so no entry is
            // created under an empty user key.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(attachmentId))
                return;
            lock (locker) {
                // The first grant for a user creates the list, and a repeated id is not added
                // twice.
                WorkflowFileAccessData data = Get(userId) ?? new WorkflowFileAccessData { AttachmentIds = new List<string>() };
                if (!data.AttachmentIds.Contains(attachmentId))
                    data.AttachmentIds.Add(attachmentId);
                // Writing the entry back with Set installs a fresh 12-hour sliding policy, so each
                // grant keeps the whole list alive.
                MemoryCache.Default.Set(Key(userId), data, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromHours(12) });
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Contains(string userId, string attachmentId) {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(attachmentId))
                return false;
            lock (locker) {
                WorkflowFileAccessData data = Get(userId);
                // A user with no entry, for example after expiry or ClearAll, is denied.
                return data != null && data.AttachmentIds.Contains(attachmentId);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Remove(string userId, string attachmentId) {
            lock (locker) {
                // Does nothing when the user has no entry; the removal changes the cached list in
                // place and does not reset its expiry policy.
                Get(userId)?.AttachmentIds.Remove(attachmentId);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearAll(string userId) {
            // Drops the user's whole list in one cache call; MemoryCache.Remove is thread-safe on
            // its own, so the lock is not taken here.
            MemoryCache.Default.Remove(Key(userId));
        }


        /// <summary>
        /// Data contract for the cached list, so the type can be serialized with a fixed contract
        /// name and namespace.
        /// </summary>
        [Serializable]
        [DataContract(Name = "WorkflowFileAccessData", Namespace = "http://www.office-suite.example")]
        [KnownType(typeof(WorkflowFileAccessData))]
        internal class WorkflowFileAccessData {

            /// <summary>
            /// The serialized member name is set by the attribute, so renaming the field does not
            /// change the serialized form, but changing the attribute text does.
            /// </summary>
            [DataMember(Name = "Fdo8wDHUp6")]
            public List<string> AttachmentIds;
        }
    }

    /// <summary>
    /// Resolves local folders for workflow files, creates unique attachment ids and paths, and
    /// renders attachment lists as HTML.
    /// </summary>
    public class WorkflowStorage {

        public enum FileType {

            Workflow,

            Images,

            ComponentImage,

            ComponentAttachment,

            ComponentJS,

            OpenForms,

            DigitalArchiving,

            Temp,
        }


        /// <summary>
        /// 流程附件目录：设置 Storage:FlowFilesPath，缺省为工作目录下的 flow_files；每个文件在以其 file_guid 命名的子目录中
        /// </summary>
        public static string FlowFilesPath {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // A blank setting falls back to "flow_files" under the current directory;
                // GetFullPath also resolves a relative setting such as "data/files" against the
                // current directory.
                string path = DbConfig.Configuration?["Storage:FlowFilesPath"];
                return Path.GetFullPath(string.IsNullOrWhiteSpace(path) ? Path.Combine(Directory.GetCurrentDirectory(), "flow_files") : path);
            }
        }


        public static string FlowImagesPath {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return default;
            }
        }


        public static string FlowComponentsPath {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return default;
            }
        }


        public static string FlowOpenFormsPath {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return default;
            }
        }


        public static string FlowArchivesPath {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return default;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetUniqueFileName(string fullPath) {
            // Splits the path once, so every candidate is built from the original name: "a.txt"
            // becomes "a(1).txt", then "a(2).txt", and never "a(1)(2).txt".
            string dir = Path.GetDirectoryName(fullPath), name = Path.GetFileNameWithoutExtension(fullPath), ext = Path.GetExtension(fullPath);
            // Loops until it finds a name that does not exist, so an unused path comes back
            // unchanged.
            for (int i = 1; File.Exists(fullPath); i++)
                fullPath = Path.Combine(dir, name + "(" + i + ")" + ext);
            return fullPath;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DisplayOpenForms(string userId, string attachmentId, string currentCulture) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Display(string userId, string attachmentId, string currentCulture) {
            // 附件编码下的文件（下载链接），该用户随之可以打开这些文件
            DataTable dtb = FlowFilesDao.SelectByAttachmentId(attachmentId);
            // With no live rows the result is empty and no access is granted.
            if (dtb.Rows.Count == 0)
                return string.Empty;
            // Grants the attachment id and then each file guid, so later
            // WorkflowFileAccessId.Contains checks pass for this user under either id.
            WorkflowFileAccessId.Add(userId, attachmentId);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (DataRow dr in dtb.Rows) {
                string guid = Convert.ToString(dr["file_guid"]);
                WorkflowFileAccessId.Add(userId, guid);
                // The file name is HTML-encoded before it goes into the link, and the byte count
                // from content_length is shown through FormatSize, for example "(1.5 KB)".
                sb.Append("<div class=\"attachment\"><a href=\"/webapi/v2/flowfile/download?guid=" + guid + "\">" + System.Net.WebUtility.HtmlEncode(Convert.ToString(dr["name"]))
                    + "</a> (" + FormatSize(Convert.ToInt64(dr["content_length"])) + ")</div>");
            }
            return sb.ToString();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DisplayImagePreview(string userId, string attachmentId, string currentCulture) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSavedPath(string attachmentId) {
            // GetFileName keeps only the last path segment, so "../x" maps to FlowFilesPath/x; a
            // null or empty id gives FlowFilesPath itself.
            return Path.Combine(FlowFilesPath, Path.GetFileName(attachmentId ?? ""));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFlowComponentsSavedPath(string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFlowOpenFormsSavePath(string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GenerateUniquePath(ref string attachmentId) {
            // 没有附件编码时生成一个新的（目录与附件表中都没有）
            if (string.IsNullOrEmpty(attachmentId)) {
                // Only runs when the caller gives no id; a given id is kept as it is and only
                // mapped to its folder.
                do {
                    // A 14-digit local timestamp is followed by a six-digit random number from
                    // 100000 to 999998 (Next excludes its upper bound), giving a 20-digit id.
                    attachmentId = DateTime.Now.ToString("yyyyMMddHHmmss") + Random.Shared.Next(100000, 999999);
                } while (Directory.Exists(GetSavedPath(attachmentId)) || FlowFilesDao.ExistsAttachmentId(attachmentId));
            }
            // Because attachmentId is passed by ref, the caller also receives a newly generated
            // id.
            return GetSavedPath(attachmentId);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GenerateFlowComponentsUniquePath(ref string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFlowImagesUniquePath(out string attachmentId) {
            attachmentId = default;
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFlowComponentsUniquePath(out string attachmentId) {
            attachmentId = default;
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFlowOpenFormsUniquePath(out string attachmentId) {
            attachmentId = default;
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GenerateUniqueTempPath() {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GenerateUniqueTempPath(ref string attachId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetWebApiUniquePath(ref string attachId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MoveFolder(string sourcePath, string destPath) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyFolder(string sourcePath, string destPath) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatSize(long size) {
            // Divides by 1024 until the value drops below 1024 or reaches TB: 1536 gives "1.5 KB",
            // 1048576 gives "1 MB", 500 gives "500 B", and a negative size stays in bytes.
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            for (; value >= 1024 && unit < units.Length - 1; unit++)
                value /= 1024;
            // Bytes are shown with no decimals and larger units with up to two; the invariant
            // culture keeps "." as the decimal separator.
            return value.ToString(unit == 0 ? "0" : "0.##", System.Globalization.CultureInfo.InvariantCulture) + " " + units[unit];
        }
    }

    /// <summary>
    /// One-time tokens, kept in process memory, that let a user sign a workflow run from a phone;
    /// Create issues a token, Validate reads it back, and Done uses it up and stores the signature.
    /// </summary>
    public class ESignatureToken {

        /// <summary>
        /// 令牌有效时间（秒）
        /// </summary>
        private const int ValidSeconds = 300;

        /// <summary>
        /// 未用的令牌：用户编号（org_user.id）、流程编号与失效时间（UTC）
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Tuple<string, long, DateTime>> tokens = new System.Collections.Concurrent.ConcurrentDictionary<string, Tuple<string, long, DateTime>>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Base64To(string to) {
            return default;
        }


        /// <summary>
        /// 手机电子签章的令牌：该用户（org_user.id）为该流程签章，5 分钟内有效。strTokenRandom 接收令牌
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Create(string strUserId, long runId, ref string strTokenRandom) {
            // 32 random bytes become 64 uppercase hex characters.
            strTokenRandom = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
            // Stores the user, the run and a UTC expiry 300 seconds ahead under the token; the
            // indexer would replace an entry that already uses the same key.
            tokens[strTokenRandom] = Tuple.Create(strUserId, runId, DateTime.UtcNow.AddSeconds(ValidSeconds));
        }


        /// <summary>
        /// strUserId, runId and strValidTimeTo are passed by ref, so results come back through
        /// these arguments and not through a return value. Callers must supply assignable
        /// variables.
        /// 无效或过期的令牌给出空用户编号、流程编号 0 与空的有效期；有效期为本地时间 yyyy-MM-dd HH:mm:ss
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Validate(string strTokenRandom, ref string strUserId, ref long runId, ref string strValidTimeTo) {
            // The outputs are cleared first, so an unknown or expired token never leaves the
            // caller's old values in place.
            strUserId = null;
            runId = 0;
            strValidTimeTo = string.Empty;
            // Validate does not remove the token, so it can be checked again and again until Done
            // consumes it or it expires; a token is valid only while its expiry is strictly after
            // the current time.
            if (strTokenRandom != null && tokens.TryGetValue(strTokenRandom, out Tuple<string, long, DateTime> token) && token.Item3 > DateTime.UtcNow) {
                strUserId = token.Item1;
                runId = token.Item2;
                // The UTC expiry is shown in server local time in invariant format, for example "…
                // 14:05:00".
                strValidTimeTo = token.Item3.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
        }


        /// <summary>
        /// 令牌用过即失效。令牌有效且有签章数据（手写签章图片，data URL 或 Base64）时，签章记入该流程：
        /// org_flow_sign 一行（签章类型 mobile，步骤为该用户在流程中最后的步骤）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Done(string strTokenRandom, string strItemData) {
            // TryRemove runs before the expiry and data checks, so the token is used up even when
            // it has expired or no signature data came with it; each token gets one attempt.
            if (strTokenRandom == null || !tokens.TryRemove(strTokenRandom, out Tuple<string, long, DateTime> token) || token.Item3 <= DateTime.UtcNow || string.IsNullOrEmpty(strItemData)) {
                return;
            }
            int intComma = strItemData.IndexOf(',');
            byte[] image;
            try {
                // For "data:image/png;base64,AAAA…" only the text after the first comma is
                // decoded; text without the "data:" prefix is decoded whole after trimming.
                image = Convert.FromBase64String((strItemData.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && intComma > 0 ? strItemData.Substring(intComma + 1) : strItemData).Trim());
            }
            catch (FormatException) {
                // Data that is not valid Base64 is dropped silently, and the token is already gone
                // by this point.
                return;
            }
            // The step id is the highest prcs_id this user has in the run; if the user has no step
            // rows in that run, the subquery gives NULL.
            Data.SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_flow_sign (run_id, prcs_id, user_id, sign_type, sign_data) VALUES (@run_id,"
                + " (SELECT max(prcs_id) FROM org_flow_run_prcs WHERE run_id = @run_id AND user_id = @user_id), @user_id, 'mobile', @sign_data)",
                new SqlParameter("@run_id", token.Item2), new SqlParameter("@user_id", token.Item1), new SqlParameter("@sign_data", image));
        }
    }

    /// <summary>
    /// One-time mobile sign-in tokens, shaped like ESignatureToken but without a signature step;
    /// Done only discards the token.
    /// </summary>
    public class MobileWebSignInToken {

        /// <summary>
        /// 令牌有效时间（秒）
        /// </summary>
        private const int ValidSeconds = 300;

        /// <summary>
        /// 未用的令牌：用户编号、流程编号与失效时间
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Tuple<string, long, DateTime>> tokens = new System.Collections.Concurrent.ConcurrentDictionary<string, Tuple<string, long, DateTime>>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Enable() {
            return true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Create(string strUserId, long runId, ref string strTokenRandom) {
            // 32 random bytes become 64 hex characters, and the entry expires 300 seconds after
            // creation (UTC).
            strTokenRandom = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
            tokens[strTokenRandom] = Tuple.Create(strUserId, runId, DateTime.UtcNow.AddSeconds(ValidSeconds));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Validate(string strTokenRandom, ref string strUserId, ref long runId) {
            // 无效或过期的令牌给出空用户编号
            strUserId = null;
            // Both outputs are reset first, so an invalid or expired token gives a null user and
            // run 0.
            runId = 0;
            if (strTokenRandom != null && tokens.TryGetValue(strTokenRandom, out Tuple<string, long, DateTime> token) && token.Item3 > DateTime.UtcNow) {
                strUserId = token.Item1;
                // Like ESignatureToken.Validate, this leaves the token in place; only Done removes
                // it.
                runId = token.Item2;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Done(string strTokenRandom) {
            if (strTokenRandom != null) {
                // Removes the token whether or not it has expired; an unknown token is ignored.
                tokens.TryRemove(strTokenRandom, out _);
            }
        }
    }

    /// <summary>
    /// Reads and inserts rows of org_attachment for workflow files; the select methods see only
    /// workflow and workflow_comment rows that are not marked deleted.
    /// </summary>
    public class FlowFilesDao {

        /// <summary>
        /// 流程的文件：工作的公共附件（workflow）与会签意见的附件（workflow_comment），都在附件表中
        /// </summary>
        private const string FlowFiles = "SELECT * FROM org_attachment WHERE attach_type IN ('workflow', 'workflow_comment') AND delete_flag = false";

        private static DataTable Query(string sql, params SqlParameter[] parameters) {
            // Returns only the first result table of the dataset.
            return Brasator.FlowCore.Data.SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ExistsAttachmentId(string attachmentId) {
            // Counts rows of every attach type, deleted ones included, so an id used anywhere in
            // the table counts as taken; a null id is sent as an empty string.
            return Convert.ToInt64(Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT count(*) FROM org_attachment WHERE attachment_id = @attachment_id", new SqlParameter("@attachment_id", attachmentId ?? ""))) > 0;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByAttachmentId(string attachmentId) {
            // Adds the attachment filter to the shared live-rows query and orders the rows by id.
            return Query(FlowFiles + " AND attachment_id = @attachment_id ORDER BY id", new SqlParameter("@attachment_id", attachmentId ?? ""));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectComponentJS(string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectComponentImage(string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectComponentAttachment(string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectImages(string attachmentId) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectComponentJSByFileGuid(string fileGuid) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByFileGuid(string fileGuid) {
            // Uses the same live-rows filter, so a deleted file's guid returns an empty table.
            return Query(FlowFiles + " AND file_guid = @file_guid", new SqlParameter("@file_guid", fileGuid ?? ""));
        }


        /// <summary>
        /// 插入文件行：文件在 WorkflowStorage.GetSavedPath(FileGuid) 目录中（FileGuid 为空时生成，回写到 data）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Insert(FlowFilesData data) {
            // A missing guid is replaced by a new one in "N" form (32 hex characters, no hyphens),
            // and it is written back to data so the caller can find the file's folder.
            data.FileGuid = string.IsNullOrEmpty(data.FileGuid) ? Guid.NewGuid().ToString("N") : data.FileGuid;
            // file_path is the guid plus the last segment of Name, so Name "docs/a.pdf" gives
            // "<guid>/a.pdf"; attach_type defaults to "workflow", optional text columns get
            // DBNull, and an unset AddTime becomes the local time now.
            Brasator.FlowCore.Data.SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name, file_path, content_type, content_length, user_id, user_name, dept_name, add_time, add_ip, delete_flag)"
                + " VALUES (@attachment_id, @file_guid, @attach_type, @name, @file_path, @content_type, @content_length, @user_id, @user_name, @dept_name, @add_time, @add_ip, @delete_flag)",
                new SqlParameter("@attachment_id", data.AttachmentId), new SqlParameter("@file_guid", data.FileGuid), new SqlParameter("@attach_type", data.AttachType ?? "workflow"),
                new SqlParameter("@name", data.Name), new SqlParameter("@file_path", data.FileGuid + "/" + Path.GetFileName(data.Name ?? "")),
                new SqlParameter("@content_type", (object)data.ContentType ?? DBNull.Value), new SqlParameter("@content_length", data.ContentLength),
                new SqlParameter("@user_id", (object)data.UserId ?? DBNull.Value), new SqlParameter("@user_name", (object)data.UserName ?? DBNull.Value),
                new SqlParameter("@dept_name", (object)data.DeptName ?? DBNull.Value),
                new SqlParameter("@add_time", SqlDbType.DateTime2) { Value = data.AddTime == default ? DateTime.Now : data.AddTime },
                new SqlParameter("@add_ip", (object)data.AddIp ?? DBNull.Value), new SqlParameter("@delete_flag", data.DeleteFlag));
        }
    }

    /// <summary>
    /// Reads and writes workflow form definitions in org_flow_form and maps rows to FlowFormData.
    /// </summary>
    public class FlowFormDao {

        private static DataTable Query(string sql, params SqlParameter[] parameters) {
            return Data.SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        /// <summary>
        /// 表单行转为表单数据；没有该表单时为 null
        /// </summary>
        private static FlowFormData ToData(DataTable table) {
            // Only the first row is used; an empty table means no such form.
            if (table.Rows.Count == 0) {
                return null;
            }
            DataRow row = table.Rows[0];
            // ToString turns NULL columns into empty strings, not null, while a NULL form_id would
            // make Convert.ToInt32 throw.
            return new FlowFormData {
                FormId = Convert.ToInt32(row["form_id"]), FormName = row["form_name"].ToString(), FormLanguage = row["form_language"].ToString(),
                FormModel = row["form_model"].ToString(), FormSetting = row["form_setting"].ToString(), FormJsAttachmentId = row["form_js_attachment_id"].ToString(),
                FormScript = row["form_script"].ToString(), FormCssHtml = row["form_css_html"].ToString(), FormCssDocx = row["form_css_docx"].ToString(),
                FormCssPdf = row["form_css_pdf"].ToString(), FormHeaderPdf = row["form_header_pdf"].ToString(), FormFooterPdf = row["form_footer_pdf"].ToString(),
                FormRemark = row["form_remark"].ToString()
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetFormModelByFlowId(int flowId, ref FlowFormData flowFormData, ref FlowFormData flowFormData2, ref FlowFormData flowFormData3) {
            // 流程的表单 1-3；流程未设该表单时为 null
            DataSet forms = SelectAllByFlowId(flowId);
            // Tables 0, 1 and 2 match form_id, form_id2 and form_id3 in the order
            // SelectAllByFlowId adds them, so that order must stay the same.
            flowFormData = ToData(forms.Tables[0]);
            flowFormData2 = ToData(forms.Tables[1]);
            flowFormData3 = ToData(forms.Tables[2]);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetFormModelByFormId(int formId, ref FlowFormData flowFormData) {
            // Null when no form has this id.
            flowFormData = ToData(SelectByFormId(formId));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAll() {
            // Returns only the columns a list view needs, sorted by name and then by id.
            return Query("SELECT form_id, form_name, form_label, lib_name, form_language, form_remark FROM org_flow_form ORDER BY form_name, form_id");
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllByFlowSort(int flowSort) {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllNotUsed() {
            return default;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByFormId(int formId) {
            // Returns zero rows or one, because the form is looked up by its single id.
            return Query("SELECT * FROM org_flow_form WHERE form_id = @form_id", new SqlParameter("@form_id", formId));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataSet SelectAllByFlowId(int flowId) {
            // 三个表：流程的表单 1、2、3（未设时为空表）
            DataSet forms = new DataSet();
            // Only these three fixed column names are joined into the SQL, and the flow id is
            // passed as a parameter.
            foreach (string column in new[] { "form_id", "form_id2", "form_id3" }) {
                // An unknown flow or an empty form column gives an empty table, which ToData turns
                // into null.
                DataTable form = Query("SELECT f.* FROM org_flow_form f JOIN org_flow_type t ON t.flow_id = @flow_id AND f.form_id = t." + column,
                    new SqlParameter("@flow_id", flowId)).Copy();
                // Each table needs its own name, because a DataSet refuses two tables with the
                // same name.
                form.TableName = column;
                forms.Tables.Add(form);
            }
            return forms;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataSet SelectAllByRunId(long runId) {
            return default;
        }


        /// <summary>
        /// 值为 null 时写入 NULL
        /// </summary>
        private static SqlParameter Param(string name, string value) {
            // Turns a null string into DBNull, since a plain null parameter value would not be
            // sent as SQL NULL.
            return new SqlParameter(name, (object)value ?? DBNull.Value);
        }


        /// <summary>
        /// 新增表单（名称、语言、设置、备注、模型）；新表单的编号写回 data.FormId
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Insert(FlowFormData data) {
            // The scalar result is the new form's generated id; a null model is stored as an empty
            // string.
            data.FormId = Convert.ToInt32(Data.SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_flow_form (form_name, form_language, form_setting, form_remark, form_model) VALUES (@form_name, @form_language, @form_setting, @form_remark, @form_model) RETURNING form_id",
                Param("@form_name", data.FormName), Param("@form_language", data.FormLanguage), Param("@form_setting", data.FormSetting),
                Param("@form_remark", data.FormRemark), Param("@form_model", data.FormModel ?? "")));
        }


        /// <summary>
        /// 修改表单名称及其属性（语言、设置、备注）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateName(FlowFormData data) {
            // Changes only the name, language, setting and remark; form_model is left as it is and
            // saved by UpdateModel.
            Data.SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "UPDATE org_flow_form SET form_name = @form_name, form_language = @form_language, form_setting = @form_setting, form_remark = @form_remark WHERE form_id = @form_id",
                Param("@form_name", data.FormName), Param("@form_language", data.FormLanguage), Param("@form_setting", data.FormSetting),
                Param("@form_remark", data.FormRemark), new SqlParameter("@form_id", data.FormId));
        }


        /// <summary>
        /// 保存设计器中的表单模型（HTML）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateModel(FlowFormData data) {
            // Writes only form_model for the given id; a null model is saved as an empty string.
            Data.SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "UPDATE org_flow_form SET form_model = @form_model WHERE form_id = @form_id",
                Param("@form_model", data.FormModel ?? ""), new SqlParameter("@form_id", data.FormId));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateFormJsAttachmentId(FlowFormData data) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateVanillaJS(FlowFormData data) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateCssHtml(FlowFormData data) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateCssDocx(FlowFormData data) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateCssPdf(FlowFormData data) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateHeaderPdf(FlowFormData data) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateFooterPdf(FlowFormData data) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Seal(int formId) {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Delete(int formId) {
            return true;
        }
    }
}
