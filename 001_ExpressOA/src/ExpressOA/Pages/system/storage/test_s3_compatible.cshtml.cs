/*
 * Runs a round-trip check against the configured S3-compatible bucket. It uploads a small text
 * object under a random key in test/, confirms it exists and appears in a prefix listing, deletes
 * it, and confirms it is gone. isSuccess and strMessage carry the result to the view; any
 * exception is caught and its message is shown instead.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Brasator.FlowCore;

namespace ExpressOA.Pages.system.storage
{
    [Authorize]
    public class test_s3_compatibleModel : PageModel
    {
        public bool isSuccess = false;
        public string strMessage = "";

        /// <summary>
        /// 上传一个测试对象，查看、列出后删除，报告结果
        /// </summary>
        public void OnGet()
        {
            S3Compatible storage = new S3Compatible();
            if (!storage.IsEnable)
            {
                strMessage = "S3Compatible is not enabled";
                return;
            }
            // A new GUID on each run gives every test object its own key in the bucket.
            string strKey = "test/" + Guid.NewGuid().ToString("N") + ".txt";
            try
            {
                using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("ExpressOA storage test")))
                {
                    storage.UploadRequest(strKey, "text/plain", stream);
                }
                bool isUploaded = storage.ExistsObject(strKey) && storage.PrefixHaveObjects(strKey);
                storage.DeleteObject(strKey);
                // Both conditions must hold: visible after upload and no longer found after
                // DeleteObject.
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
