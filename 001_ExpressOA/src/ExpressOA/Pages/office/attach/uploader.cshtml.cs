/*
 * Receives multipart uploads into a temporary folder per id, and lets the client remove single
 * files from it again; both handlers answer with JSON. The request and multipart limits are
 * 2147483648 bytes, which is 2 GiB. Each saved file is also recorded against the temp id, and any
 * exception during the POST becomes an error result carrying the escaped message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Text.Encodings.Web;

namespace ExpressOA.Pages.office.attach
{
    [RequestSizeLimit(2147483648L)]
    [ValidateAntiForgeryToken]
    [Authorize]
    [RequestFormLimits(MultipartBodyLengthLimit = 2147483648L)]
    public partial class uploaderModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public string strTempId { get; set; }

        private string strText;

        public ActionResult OnPost(IList<IFormFile> uploadFiles)
        {
            HtmlEscaper htmlEscaper = new();
            CommonBuilder commonBuilder = new(this._HostConfig);
            try
            {
                string strTempFilePath = UploadPaths.GetTempFilePath() + Path.GetFileName(strTempId);
                Directory.CreateDirectory(strTempFilePath);
                foreach (IFormFile file in uploadFiles)
                {
                    // CreateNew throws when a file of that name already exists, which ends the
                    // loop in the catch. Files saved before that point stay on disk and stay
                    // recorded.
                    FileStream stream = new(strTempFilePath + "/" + Path.GetFileName(file.FileName), FileMode.CreateNew);
                    file.CopyTo(stream);
                    stream.Dispose();
                    commonBuilder.UploadTempFileToDbAsync(strTempId, file.FileName).GetAwaiter().GetResult();
                }
                return new JsonResult(new
                {
                    Result = GetSuccessResult(),
                    Message = EncoderOptions.UrlEncode(htmlEscaper.Escape((uploadFiles.Count > 0) ? $"{uploadFiles.Count} files uploaded." : GetNoFilesMessage()))
                });
            }
            catch (Exception ex)
            {
                return new JsonResult(new
                {
                    Result = GetErrorResult(),
                    Message = EncoderOptions.UrlEncode(htmlEscaper.Escape(ex.Message))
                });
            }
        }

        public ActionResult OnGetRemove()
        {
            string tempDir = UploadPaths.GetTempFilePath() + Path.GetFileName(strTempId);
            string strGetFileName = Request.Query.ContainsKey("name") ? Request.Query["name"].ToString() : "";
            // Path.GetFileName keeps only the last segment of the name. With no name, the combined
            // path is the folder itself, which File.Exists rejects, so nothing is deleted and the
            // removed result is still returned.
            string strFilePath = Path.Combine(tempDir, Path.GetFileName(strGetFileName));

            if (System.IO.File.Exists(strFilePath))
            {
                System.IO.File.Delete(strFilePath);
            }

            return new JsonResult(new
            {
                Result = GetRemovedResult(),
            });
        }
    }
}
