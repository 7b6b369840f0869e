using Brasator.FlowCore;
using Microsoft.AspNetCore.Hosting;

namespace ExpressOA.Base
{
    /// <summary>
    /// 系统设置（附件大小、附件目录、存储方式；系统参数表 org_sys_para，没有时为缺省值）
    /// </summary>
    public static class Sys
    {
        /// <summary>
        /// 存储方式：本地磁盘
        /// </summary>
        public const string LOCAL_STORAGE = "local";

        /// <summary>
        /// 存储方式：Amazon S3（设置 CloudStorage:AmazonS3）
        /// </summary>
        public const string AWSS3_STORAGE = "awss3";

        /// <summary>
        /// 存储方式：Azure Blob（设置 CloudStorage:AzureBlob）
        /// </summary>
        public const string AZURE_STORAGE = "azure";

        /// <summary>
        /// 系统设置：ATTACH_MAX_SIZE 一个附件的最大字节数（缺省 20M），ATTACH_DIR 网站下的附件目录（缺省 attach）
        /// </summary>
        public static SysData GetSys()
        {
            IWebHostEnvironment webHostEnvironment = ExpressOA.Code.Context.HttpContext?.RequestServices.GetService<IWebHostEnvironment>();
            return new SysData
            {
                fattachmaxsize = long.TryParse(CoreBusiness.GetSiteSetting("ATTACH_MAX_SIZE", ""), out long lngSize) && lngSize > 0 ? lngSize : 20L * 1024 * 1024,
                fattachdir = CoreBusiness.GetSiteSetting("ATTACH_DIR", "attach").Trim('/', '\\'),
                WebRootPath = webHostEnvironment?.WebRootPath ?? Path.Combine(Brasator.FlowCore.Office.OfficeStorage.OfficeFilesPath, "wwwroot"),
                ActiveAWSS3Storage = new SysData.AWSS3Storage { Bucketname = new AmazonS3().BucketName },
                ActiveAzureStorage = new SysData.AzureStorage { Containername = new AzureBlob().BlobContainerName ?? "" }
            };
        }

        /// <summary>
        /// 附件的存储方式（系统参数 ATTACH_STORAGE：local、awss3 或 azure；缺省为本地磁盘）
        /// </summary>
        public static string GetStorage()
        {
            string strStorage = CoreBusiness.GetSiteSetting("ATTACH_STORAGE", LOCAL_STORAGE);
            return strStorage == AWSS3_STORAGE || strStorage == AZURE_STORAGE ? strStorage : LOCAL_STORAGE;
        }

        /// <summary>
        /// 系统设置
        /// </summary>
        public class SysData
        {
            /// <summary>
            /// 一个附件的最大字节数
            /// </summary>
            public long fattachmaxsize { get; set; }

            /// <summary>
            /// 网站下的附件目录
            /// </summary>
            public string fattachdir { get; set; }

            /// <summary>
            /// 网站根目录（没有 wwwroot 时为附件存储目录下的 wwwroot）
            /// </summary>
            public string WebRootPath { get; set; }

            public AWSS3Storage ActiveAWSS3Storage { get; set; }

            public AzureStorage ActiveAzureStorage { get; set; }

            /// <summary>
            /// 使用中的 Amazon S3 存储桶
            /// </summary>
            public class AWSS3Storage
            {
                public string Bucketname { get; set; }
            }

            /// <summary>
            /// 使用中的 Azure Blob 容器
            /// </summary>
            public class AzureStorage
            {
                public string Containername { get; set; }
            }
        }
    }
}
