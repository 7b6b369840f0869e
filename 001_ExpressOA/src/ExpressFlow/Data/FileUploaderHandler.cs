/*
 * Stores form files as objects in an S3-compatible bucket and reads, deletes and gives download
 * addresses for them, with the file name as the object key. Storage access goes through the
 * Storage property, so these calls throw InvalidOperationException while the storage is disabled.
 * SaveAttachment probes for a free key before it uploads, and the key it returns is the name that
 * ReadAttachment, GetFileDownloadUrl and DeleteAttachment take later. S3 calls block on the
 * asynchronous client.
 */
using Amazon.S3.Model;
using Brasator.FlowCore;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单文件的存储：S3 兼容的对象存储（设置 CloudStorage:S3Compatible:*），文件名即对象键
    /// </summary>
    public class FileUploaderHandler
    {
        private readonly S3Compatible storage = new S3Compatible();

        private S3Compatible Storage
        {
            get
            {
                // The check runs on every access, so a disabled store fails before any S3 request
                // is made.
                if (!this.storage.IsEnable)
                {
                    throw new InvalidOperationException("S3-compatible storage is not enabled (CloudStorage:S3Compatible:Enable).");
                }
                return this.storage;
            }
        }

        /// <summary>
        /// 存入文件；已有同名文件时在名称后加 (1)、(2)……。返回存入的文件名（对象键）
        /// </summary>
        public string SaveAttachment(Stream stream, string path, int locationId, CancellationToken cancellationToken)
        {
            // A null path becomes an empty key, and leading slashes are removed, so
            // "/flow/7/a.png" is stored as "flow/7/a.png".
            string strKey = (path ?? "").TrimStart('/');
            // Splits the key around its extension: "flow/7/a.png" gives stem "flow/7/a" and
            // ".png"; a key with no extension keeps the whole key as stem.
            string strExtension = Path.GetExtension(strKey), strStem = strKey[..^strExtension.Length];
            // Each pass costs one existence request; if "a.png" and "a(1).png" exist, i reaches 2
            // and the key becomes "a(2).png".
            for (int i = 1; this.Storage.ExistsObject(strKey); i++)
            {
                strKey = $"{strStem}({i}){strExtension}";
            }
            // Cancellation is checked once here, after the name search, and the token is also
            // passed to the upload.
            cancellationToken.ThrowIfCancellationRequested();
            // 不用分块（aws-chunked）上传：存储收到的就是文件本身
            PutObjectRequest request = new PutObjectRequest { BucketName = this.Storage.BucketName, Key = strKey, ContentType = this.Storage.GetContentTypeByFileName(strKey),
                InputStream = stream, UseChunkEncoding = false, DisablePayloadSigning = this.Storage.DisablePayloadSigning, ServerSideEncryptionMethod = this.Storage.ServerSideEncryptionMethod };
            using (Amazon.S3.AmazonS3Client client = this.Storage.GetS3Client())
            {
                client.PutObjectAsync(request, cancellationToken).GetAwaiter().GetResult();
            }
            // The returned key may differ from path when a suffix was added, so callers must keep
            // this value rather than the name they passed.
            return strKey;
        }

        /// <summary>
        /// 文件的下载地址（预签名，24 小时内有效）
        /// </summary>
        public string GetFileDownloadUrl(string fileName)
        {
            return this.Storage.GetPreSignedDownload(fileName);
        }

        /// <summary>
        /// 删除文件（没有该文件也算删除）；没有文件名时返回 false
        /// </summary>
        public bool DeleteAttachment(string fileName, int locationId, CancellationToken cancellationToken)
        {
            // An empty name returns false before Storage is touched, so this case does not throw
            // even when storage is disabled.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            cancellationToken.ThrowIfCancellationRequested();
            this.Storage.DeleteObject(fileName);
            return true;
        }

        /// <summary>
        /// 读出文件的内容
        /// </summary>
        public byte[] ReadAttachment(string fileName)
        {
            using Amazon.S3.AmazonS3Client client = this.Storage.GetS3Client();
            using GetObjectResponse response = client.GetObjectAsync(this.Storage.BucketName, fileName).GetAwaiter().GetResult();
            using MemoryStream memoryStream = new MemoryStream();
            // The whole object is buffered in memory before the array is returned.
            response.ResponseStream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }
    }
}
