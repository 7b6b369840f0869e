/*
 * Runs a round-trip check against the configured Azure Blob container. It uploads a small text
 * blob under a random key in test/ through a blob client, confirms it exists and appears under its
 * prefix, deletes it, and confirms it is gone. The result goes into isSuccess and strMessage; any
 * exception is caught and its message is reported.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Brasator.FlowCore;

namespace ExpressOA.Pages.system.storage
{
    [Authorize]
    public class test_azure_blobModel : PageModel
    {
        public bool isSuccess = false;
        public string strMessage = "";

        /// <summary>
        /// 上传一个测试对象，查看、列出后删除，报告结果
        /// </summary>
        public void OnGet()
        {
            AzureBlob storage = new AzureBlob();
            if (!storage.IsEnable)
            {
                strMessage = "Azure Blob is not enabled";
                return;
            }
            string strKey = "test/" + Guid.NewGuid().ToString("N") + ".txt";
            try
            {
                using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("ExpressOA storage test")))
                {
                    // The true argument allows overwriting an existing blob of the same name.
                    storage.GetBlobClient(strKey).Upload(stream, true);
                }
                bool isUploaded = storage.ExistsObject(strKey) && storage.PrefixHaveObjects(strKey);
                // DeleteIfExists does not fail when the blob is already absent, so the existence
                // check that follows decides the outcome.
                storage.GetBlobClient(strKey).DeleteIfExists();
                isSuccess = isUploaded && !storage.ExistsObject(strKey);
                strMessage = (isSuccess ? "OK: uploaded, listed and deleted " : "Failed: upload or delete not seen for ") + strKey + " in container " + storage.BlobContainerName;
            }
            catch (Exception e)
            {
                strMessage = "Failed: " + e.Message;
            }
        }
    }
}
