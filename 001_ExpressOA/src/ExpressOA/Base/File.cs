/*
 * Builds unique storage file names and moves attachment streams to and from Amazon S3 buckets and
 * Azure Blob containers. Each S3 method makes and disposes its own client from new
 * AmazonS3().GetS3Client() and blocks on the async call before that client is disposed. Each Azure
 * method goes through AzureBlobClient, which makes sure the container exists before it returns a
 * client for the named blob. No state is kept between calls.
 */
using Amazon.S3.Model;
using Brasator.FlowCore;

namespace ExpressOA.Base
{
    /// <summary>
    /// 附件文件：新文件名，对象存储（Amazon S3、Azure Blob，设置 CloudStorage:*）的上传、取回与删除
    /// </summary>
    public class File
    {
        /// <summary>
        /// 不重复的新文件名（保留扩展名）
        /// </summary>
        public static string NewFileName(string fileName)
        {
            // Path.GetFileName drops any directory part, so only the extension of the given name
            // survives; for example "docs/a.pdf" becomes a timestamp, eight hex characters and
            // ".pdf".
            return Global.NewFullPath(Path.GetFileName(fileName));
        }

        /// <summary>
        /// 上传到 Amazon S3 存储桶
        /// </summary>
        public static void AmazonS3Upload(string bucketName, string key, Stream stream)
        {
            using Amazon.S3.AmazonS3Client client = new AmazonS3().GetS3Client();
            // GetAwaiter().GetResult() waits for the upload to finish, so the using-scoped client
            // is not disposed while the request is still running.
            client.PutObjectAsync(new PutObjectRequest { BucketName = bucketName, Key = key, InputStream = stream }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 从 Amazon S3 存储桶取回到本地文件
        /// </summary>
        public static void AmazonS3Download(string bucketName, string key, string filePath)
        {
            using Amazon.S3.AmazonS3Client client = new AmazonS3().GetS3Client();
            using GetObjectResponse response = client.GetObjectAsync(bucketName, key).GetAwaiter().GetResult();
            using FileStream stream = new FileStream(filePath, FileMode.CreateNew);
            // FileMode.CreateNew throws an IOException when filePath already exists, so a download
            // never overwrites a local file.
            response.ResponseStream.CopyTo(stream);
        }

        /// <summary>
        /// 删除 Amazon S3 存储桶中的对象
        /// </summary>
        public void DeleteS3Object(string bucketName, string key)
        {
            using Amazon.S3.AmazonS3Client client = new AmazonS3().GetS3Client();
            // Unlike the other members, this one is an instance method, so callers need a File
            // object to delete from S3.
            client.DeleteObjectAsync(bucketName, key).GetAwaiter().GetResult();
        }

        private static Azure.Storage.Blobs.BlobClient AzureBlobClient(string containerName, string blobName)
        {
            Azure.Storage.Blobs.BlobContainerClient container = new AzureBlob().GetBlobServiceClient().GetBlobContainerClient(containerName);
            // This runs for upload, download and delete alike, so even a delete or a download can
            // create an empty container.
            container.CreateIfNotExists();
            return container.GetBlobClient(blobName);
        }

        /// <summary>
        /// 上传到 Azure Blob 容器（同名时覆盖）
        /// </summary>
        public static void AzureStorageUpload(string containerName, string blobName, Stream stream)
        {
            // Passing true replaces a blob of the same name instead of failing.
            AzureBlobClient(containerName, blobName).Upload(stream, true);
        }

        /// <summary>
        /// 从 Azure Blob 容器取回到本地文件
        /// </summary>
        public static void AzureStorageDownload(string containerName, string blobName, string filePath)
        {
            AzureBlobClient(containerName, blobName).DownloadTo(filePath);
        }

        /// <summary>
        /// 删除 Azure Blob 容器中的文件
        /// </summary>
        public static void AzureStorageDelete(string containerName, string blobName)
        {
            // A blob that is not there is not treated as an error.
            AzureBlobClient(containerName, blobName).DeleteIfExists();
        }
    }
}
