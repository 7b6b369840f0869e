using Amazon.S3;
using Amazon.S3.Model;

namespace ZalvaDex.Code
{
    /// <summary>
    /// 对象存储（S3 接口；设置 CloudStorage:AmazonS3）的上传与删除；上传不用分块编码（兼容的存储服务不都支持）
    /// </summary>
    public class OSS
    {
        /// <summary>
        /// 上传到 bucket 的 key：fileName 为本次请求上传的文件名时传该文件，为本地目录时传其下全部文件（key 为前缀），为本地文件时传该文件
        /// </summary>
        public void OssUploadDir(AmazonS3Client client, string bucket, string key, string fileName)
        {
            key = key.Replace('\\', '/').TrimStart('/');
            HttpRequest request = new HttpContextAccessor().HttpContext?.Request;
            IFormFile postedFile = request != null && request.HasFormContentType ? request.Form.Files.FirstOrDefault(f => f.FileName == fileName) : null;
            if (postedFile != null)
            {
                using Stream stream = postedFile.OpenReadStream();
                client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, InputStream = stream, ContentType = postedFile.ContentType, UseChunkEncoding = false }).GetAwaiter().GetResult();
            }
            else if (Directory.Exists(fileName))
            {
                foreach (string path in Directory.GetFiles(fileName, "*", SearchOption.AllDirectories))
                {
                    string fileKey = key.TrimEnd('/') + "/" + Path.GetRelativePath(fileName, path).Replace('\\', '/');
                    client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = fileKey, FilePath = path, UseChunkEncoding = false }).GetAwaiter().GetResult();
                }
            }
            else if (File.Exists(fileName))
            {
                client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, FilePath = fileName, UseChunkEncoding = false }).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// 删除 bucket 中的 key
        /// </summary>
        public void OSSDelete(AmazonS3Client client, string bucket, string key)
        {
            client.DeleteObjectAsync(bucket, key.Replace('\\', '/').TrimStart('/')).GetAwaiter().GetResult();
        }
    }
}
