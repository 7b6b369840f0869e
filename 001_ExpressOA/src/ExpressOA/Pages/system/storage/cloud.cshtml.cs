using Amazon.Runtime.Internal.Transform;
using Amazon.S3.Model;
using Microsoft.AspNetCore.Authorization;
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
        public string strS3TestURL;

        public void OnGet()
        {
        }
    }
}
