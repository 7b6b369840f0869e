/*
 * Saves values posted by the user handling a workflow run's current step. The checks run in order:
 * authorization, then that the run exists, then that Receive returns a WorkflowRunInfo with IsOp
 * true. The first check that fails sets ErrorMessage and stops. Text fields go straight to
 * FlowRunDataDao. Image and file fields are downloaded with FlowApi.SaveFilesAsync, and the
 * returned numbers become the field value. Public attachments are saved under the run's attachment
 * id.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using Brasator.FlowCore;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers
{
    [Route("webapi/v2/flow/run_data/post")]
    [ApiController]
    [EnableRateLimiting("webAPI")]
    public class FlowRunDataPostController : ControllerBase
    {
        [HttpPost]
        public async Task<FlowRunDataPostResult> Post(FlowRunDataPost dataPost)
        {
            // 当前步骤的经办人填写可编辑的字段（ItemDataList）；图片与文件字段的值为下载存入的流程附件编号（逗号分隔），
            // AttachmentDownloadURLs 存为工作的公共附件（同 flow/list/get 的保存）
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            // Starts as a failure with IsExist true. Only a missing run clears IsExist, and only
            // the last branch can report Success.
            FlowRunDataPostResult result = new FlowRunDataPostResult { ReturnCode = FlowApi.Failure, WorkflowId = dataPost.WorkflowId, IsExist = true };
            string userId = (dataPost.UserId ?? "").Trim();
            if (!FlowApi.Authorize(HttpContext, userId, out string error))
                result.ErrorMessage = error;
            else if (FlowApi.GetRun(dataPost.WorkflowId) == null)
            {
                result.IsExist = false;
                result.ErrorMessage = "The workflow does not exist.";
            }
            else if (FlowApi.Receive(dataPost.WorkflowId, userId) is not WorkflowRunInfo info || !info.IsOp)
                result.ErrorMessage = "The user is not handling this workflow.";
            else
            {
                result.IsHavePostPermission = true;
                List<string> editable = ExpressOA.Code.FlowFormItems.Section(info.PrcsItem, 0).ToList();
                // && binds before ||, so a non-null id is editable when the step lists it, or
                // always when FlowType is 2 and the list is empty. For example, FlowType 2 with
                // nothing listed opens every field, while another type with nothing listed opens
                // none.
                bool IsEditable(string itemId) => itemId != null && (info.FlowType == 2 && editable.Count == 0 || editable.Contains(itemId));
                List<string> refused = new List<string>();
                // Refused text items are named in the error. Image and file items that fail the
                // same test are dropped by the Where filters and not reported.
                foreach (FlowItemData item in dataPost.ItemDataList ?? new List<FlowItemData>())
                {
                    if (IsEditable(item.ItemId))
                        FlowRunDataDao.InsertOrUpdate(dataPost.WorkflowId, item.ItemId, item.ItemData ?? "");
                    else
                        refused.Add(item.ItemId);
                }
                string attachmentId = ExpressOA.Data.FlowData.AttachmentId(dataPost.WorkflowId);
                List<string> imageErrors = new List<string>(), fileErrors = new List<string>();
                foreach (FlowItemImageData image in (dataPost.ItemImageDataList ?? new List<FlowItemImageData>()).Where(i => IsEditable(i.ItemId)))
                {
                    (List<string> guids, string downloadError) = await FlowApi.SaveFilesAsync(HttpContext, new[] { image.ImageDownloadURL }, attachmentId + "_" + image.ItemId, "workflow", userId);
                    // Each image sends one URL, so only the first returned number is stored. Field
                    // files share the prefix attachmentId_ItemId, e.g. attachment A and field 5
                    // give A_5.
                    if (guids.Count > 0)
                        FlowRunDataDao.InsertOrUpdate(dataPost.WorkflowId, image.ItemId, guids[0]);
                    if (!string.IsNullOrEmpty(downloadError))
                        imageErrors.Add(downloadError);
                }
                foreach (FlowItemFileData file in (dataPost.ItemFileDataList ?? new List<FlowItemFileData>()).Where(i => IsEditable(i.ItemId)))
                {
                    (List<string> guids, string downloadError) = await FlowApi.SaveFilesAsync(HttpContext, file.FileDownloadURLs, attachmentId + "_" + file.ItemId, "workflow", userId);
                    // Numbers are comma-joined, e.g. "g1,g2". If every download fails,
                    // InsertOrUpdate is not called and the field keeps its stored value.
                    if (guids.Count > 0)
                        FlowRunDataDao.InsertOrUpdate(dataPost.WorkflowId, file.ItemId, string.Join(",", guids));
                    if (!string.IsNullOrEmpty(downloadError))
                        fileErrors.Add(downloadError);
                }
                (List<string> files, result.DownloadError) = await FlowApi.SaveFilesAsync(HttpContext, dataPost.AttachmentDownloadURLs, attachmentId, "workflow", userId);
                // The run's attachment id is recorded only when at least one public attachment was
                // saved.
                if (files.Count > 0)
                {
                    FlowRunDao.UpdateAttachmentId(dataPost.WorkflowId, attachmentId);
                    result.AttachmentId = attachmentId;
                }
                result.DownloadImageError = string.Join("; ", imageErrors);
                result.DownloadFileError = string.Join("; ", fileErrors);
                // Download errors are reported without changing ReturnCode. Any refused text item
                // makes the call a failure, even though the editable values were already saved.
                result.ErrorMessage = refused.Count > 0 ? "Not editable in this step: " + string.Join(",", refused) : "";
                result.ReturnCode = refused.Count > 0 ? FlowApi.Failure : FlowApi.Success;
            }
            result.TotalMilliseconds = FlowApi.Milliseconds(watch);
            return result;
        }
    }
}
