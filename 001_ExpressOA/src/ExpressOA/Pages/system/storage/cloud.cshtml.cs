/*
 * Reads the Azure Blob, S3-compatible and Amazon S3 settings on each GET and turns them into
 * fields the Razor view renders. Booleans become the string "checked" or an empty string so they
 * can go straight into checkbox markup. Azure is read on its own. For S3 only one provider is
 * shown, and the S3-compatible configuration wins whenever both are enabled. The chosen provider
 * also sets strS3TestURL, the page that runs the upload/delete test for that provider, and
 * isCloudStorage is set last so it covers both sections.
 */
using Amazon.Runtime.Internal.Transform;
using Amazon.S3.Model;
using Microsoft.AspNetCore.Authorization;
using Brasator.FlowCore;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.storage
{
    [Authorize]
    public class cloudModel : PageModel
    {
        private readonly IStringLocalizer<cloudModel> _stringLocalizer;

        public cloudModel(IStringLocalizer<cloudModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        // azure 相关
        public bool isCloudStorage = false;

        public bool isAzureBlobEnable = false;
        public string strAzureBlobEnable = string.Empty;
        public string strAzureUsingPresignedURL = "checked";
        public string strAzureBlobContainerName = string.Empty;

        public bool isS3Enable = false;
        public string strS3ProviderName = string.Empty;
        public string strS3Enable = string.Empty;
        public string strUseSignatureVersion4 = "checked";
        public string strServiceURL = string.Empty;
        public string strS3UsingPresignedURL = "checked";
        public string strS3BucketName = string.Empty;
        /// <summary>
        /// Stays null when neither S3 provider is enabled, so a test link exists only when a
        /// provider was chosen.
        /// </summary>
        public string strS3TestURL;

        public void OnGet()
        {
            AzureBlob azureBlob = new AzureBlob();
            isAzureBlobEnable = azureBlob.IsEnable;
            strAzureBlobEnable = isAzureBlobEnable ? "checked" : "";
            strAzureUsingPresignedURL = azureBlob.UsingPresignedURL ? "checked" : "";
            strAzureBlobContainerName = azureBlob.BlobContainerName;

            // S3 兼容存储优先，其次 Amazon S3
            S3Compatible s3Compatible = new S3Compatible();
            AmazonS3 amazonS3 = new AmazonS3();
            if (s3Compatible.IsEnable)
            {
                isS3Enable = true;
                strS3ProviderName = s3Compatible.ProviderName;
                strUseSignatureVersion4 = s3Compatible.UseSignatureVersion4 ? "checked" : "";
                strServiceURL = s3Compatible.ServiceURL;
                strS3UsingPresignedURL = s3Compatible.UsingPresignedURL ? "checked" : "";
                strS3BucketName = s3Compatible.BucketName;
                strS3TestURL = "/system/storage/test_s3_compatible";
            }
            else if (amazonS3.IsEnable)
            {
                isS3Enable = true;
                strS3ProviderName = "Amazon S3";
                strS3UsingPresignedURL = amazonS3.UsingPresignedURL ? "checked" : "";
                strS3BucketName = amazonS3.BucketName;
                strS3TestURL = "/system/storage/test_amazon_s3";
            }
            // Derived after both branches, so it stays empty when neither S3 provider is enabled.
            strS3Enable = isS3Enable ? "checked" : "";
            isCloudStorage = isAzureBlobEnable || isS3Enable;
        }
    }
}
