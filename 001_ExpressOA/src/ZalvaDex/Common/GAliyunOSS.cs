using Amazon.S3.Model;
using Brasator.FlowCore;

namespace ZalvaDex.Common
{
    /// <summary>
    /// 对象存储：经 S3 兼容存储（设置 CloudStorage:S3Compatible:*）保存文章的文件
    /// </summary>
    public class GAliyunOSS
    {
        private readonly S3Compatible storage = new S3Compatible();

        /// <summary>
        /// One shared instance, so all callers use one S3Compatible.
        /// </summary>
        public static GAliyunOSS Instance { get; } = new GAliyunOSS();

        /// <summary>
        /// 对象是否存在
        /// </summary>
        public bool ExistObject(string key)
        {
            return storage.ExistsObject(key);
        }

        internal void PutObject(string key, string contentType, byte[] content)
        {
            using MemoryStream stream = new MemoryStream(content);
            // A null content type is stored as application/octet-stream.
            storage.UploadRequest(key, contentType ?? "application/octet-stream", stream);
        }

        internal byte[] GetObject(string key)
        {
            // A client is created and disposed per call, the async call is blocked on, and the
            // whole object is buffered in memory.
            using var client = storage.GetS3Client();
            using GetObjectResponse response = client.GetObjectAsync(storage.BucketName, key).GetAwaiter().GetResult();
            using MemoryStream stream = new MemoryStream();
            response.ResponseStream.CopyTo(stream);
            return stream.ToArray();
        }

        internal void DeleteObject(string key)
        {
            storage.DeleteObject(key);
        }
    }
}
