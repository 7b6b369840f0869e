/*
 * Runs a round-trip check against the configured Amazon S3 bucket. It uploads a small text object
 * under a random key in test/, confirms the object exists and shows up in a prefix listing,
 * deletes it, and confirms it is gone. The outcome goes into isSuccess and strMessage for the
 * view; any exception is caught and its message is reported instead.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Brasator.FlowCore;

namespace ExpressOA.Pages.system.storage
{
    [Authorize]
    public class test_amazon_s3Model : PageModel
    {
        public bool isSuccess = false;
        public string strMessage = "";

        /// <summary>
        /// 上传一个测试对象，查看、列出后删除，报告结果
        /// </summary>
        public void OnGet()
        {
            AmazonS3 storage = new AmazonS3();
            if (!storage.IsEnable)
            {
                strMessage = "AmazonS3 is not enabled";
                return;
            }
            // A new GUID on each run gives every test object its own key.
            string strKey = "test/" + Guid.NewGuid().ToString("N") + ".txt";
            try
            {
                using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("ExpressOA storage test")))
                {
                    storage.UploadRequest(strKey, "text/plain", stream);
                }
                bool isUploaded = storage.ExistsObject(strKey) && storage.PrefixHaveObjects(strKey);
                storage.DeleteObject(strKey);
                // Success needs both checks: the object was visible after upload and is absent
                // after the delete.
                isSuccess = isUploaded && !storage.ExistsObject(strKey);
                strMessage = (isSuccess ? "OK: uploaded, listed and deleted " : "Failed: upload or delete not seen for ") + strKey + " in bucket " + storage.BucketName;
            }
            catch (Exception e)
            {
                strMessage = "Failed: " + e.Message;
            }
        }
    }
}
