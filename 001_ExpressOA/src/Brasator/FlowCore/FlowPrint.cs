/*
 * Turns a workflow run's forms into a PDF or Word file and stores it as an attachment.
 * PrintResultAsync checks the v2 request, resolves the user and calls PrintRunAsync. PrintRunAsync
 * checks that the run exists and that the user may view it, gets the form HTML, and either builds
 * Word locally when the print service is off or picks the single-form or multi-form service call.
 * ConvertAsync creates the service client, runs that call and saves the returned file. Expected
 * failures come back as error text with an empty attachment id: service disabled, no run, no form,
 * and network, timeout or JSON errors.
 */
using Brasator.FlowCore.Office;
using Brasator.PrintService.Models;
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 打印与转换接口（webapi flow/print、power/convert_*）的共同工作：按打印服务设置（Brasator.Print.PrintServiceInfo）
    /// 调用打印服务 PrintService，取回生成的文件存为附件
    /// </summary>
    public static class FlowPrint
    {
        /// <summary>
        /// 调用打印服务（call），结果文件存为附件 fileName（扩展名 extension），user 为用户的一行（OpenWebAPI.GetUsers 或 FlowApi.GetUser，可为 null）；
        /// 返回附件编号（失败时为空串）、文件名与失败原因
        /// </summary>
        public static async Task<(string, string, string)> ConvertAsync(HttpContext context, string culture, Func<global::Brasator.FlowCore.PrintService, Task<PrintServiceResult>> call,
            string fileName, string extension, DataRow user, string attachType)
        {
            // Checked before anything else, so with the service disabled no client is created and
            // the returned file name is empty too.
            if (Brasator.Print.PrintServiceInfo.Enable != "1")
            {
                return ("", "", "The print service is not enabled.");
            }
            // The sanitised name is used both for the saved attachment and for the returned tuple.
            string name = FileName(fileName, extension);
            // A new client is built on every call from the request's IHttpClientFactory;
            // GetRequiredService throws if the factory is not registered.
            global::Brasator.FlowCore.PrintService service = new Brasator.PrintService.PrintServiceClient(context.RequestServices.GetRequiredService<IHttpClientFactory>()).Service;
            // An empty culture leaves the service's default culture in place.
            if (!string.IsNullOrEmpty(culture))
                service.CurrentCulture = culture;
            PrintServiceResult result;
            try
            {
                // The caller's lambda chooses the endpoint. Only the three exception types below
                // are caught; any other exception propagates.
                result = await call(service);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is System.Text.Json.JsonException)
            {
                // The file name is still returned so the caller can report which file was meant.
                return ("", name, "The print service did not answer: " + ex.Message);
            }
            (string attachmentId, string error) = await OpenWebAPI.SavePrintResultAsync(result, name, user, attachType, context);
            // The id and error text come straight from OpenWebAPI.SavePrintResultAsync.
            return (attachmentId, name, error);
        }

        /// <summary>
        /// 打印工作 runId 的表单（formId：表单编号或序号 1-3，0 为全部表单合为一个文件）为 PDF 或 docx；
        /// user 为打印的用户（FlowApi.GetUser 的一行，须可查看该工作）。返回附件编号（失败时为空串）、文件名、失败原因与工作是否存在
        /// </summary>
        public static async Task<(string, string, string, bool)> PrintRunAsync(HttpContext context, long runId, int formId, DataRow user, string culture, bool isDocx, bool pdfConformancePdf_A1A)
        {
            // Only the first row for runId is used; null means the run does not exist.
            DataRow drRun = FlowRunDao.SelectByRunId(runId).AsEnumerable().FirstOrDefault();
            if (drRun == null || user == null || !WorkflowCore.IsView(runId, Convert.ToString(user["id"])))
            {
                // The fourth item is true only when the run row was found, which separates a
                // missing run from a viewer who was refused.
                return ("", "", "The work does not exist or the user may not view it.", drRun != null);
            }
            // Each pair's key serves as a per-form file name and its value as the HTML sent to the
            // service.
            List<KeyValuePair<string, string>> forms = Controllers.FlowConvertToHtmlController.Html(runId, 0, formId);
            // An empty list is reported as a missing form while the run is still marked as
            // existing.
            if (forms.Count == 0)
            {
                return ("", "", "The work has no such form.", true);
            }
            // run_name is put unsanitised into the service request's FileName, while ConvertAsync
            // sanitises it separately for the attachment. One form uses the one-form endpoints;
            // several forms use the multi-form ones.
            string runName = Convert.ToString(drRun["run_name"]);
            // Only Word has a local fallback. A PDF request with the service off goes on to
            // ConvertAsync, which returns the not-enabled error.
            if (isDocx && Brasator.Print.PrintServiceInfo.Enable != "1")
            {
                // 未启用打印服务时，Word 文件在本地由 DocxExport 生成（HTML 以 altChunk 放入）
                string tempPath = OfficeStorage.GenerateUniqueTempPath(), docxName = FileName(runName, ".docx");
                try
                {
                    new DocxExport(culture).CreateSingleFormDocx(runId, Convert.ToString(user["id"]), formId, tempPath, docxName);
                    // The generated file is read back from the temp folder and saved with attach
                    // type workflow_print.
                    return (await OpenWebAPI.SaveAttachmentAsync(await File.ReadAllBytesAsync(Path.Combine(tempPath, docxName)), docxName, user, "workflow_print", context), docxName, "", true);
                }
                finally
                {
                    // The finally block removes the temp folder and its file even when generation
                    // or saving throws.
                    Directory.Delete(tempPath, true);
                }
            }
            (string attachmentId, string fileName, string error) = isDocx
                ? await ConvertAsync(context, culture, service => forms.Count == 1
                    ? service.PrintOneFormDocxAsync(new HtmlToDocxModel { FileName = runName + ".docx", Landscape = false, HtmlSource = forms[0].Value })
                    : service.PrintMultiFormsDocxAsync(new MultiHtmlToDocxModel
                    {
                        FileName = runName + ".docx",
                        MultiHtmlToDocxList = forms.Select(form => new HtmlToDocxModel { FileName = form.Key, Landscape = false, HtmlSource = form.Value }).ToList()
                    }), runName, ".docx", user, "workflow_print")
                : await ConvertAsync(context, culture, service => forms.Count == 1
                    ? service.PrintOneFormPdfAsync(PdfPage(runName, forms[0].Value, pdfConformancePdf_A1A))
                    : service.PrintMultiFormsPdfAsync(new MultiHtmlToPdfModel
                    {
                        FileName = runName + ".pdf", InformationTitle = runName, PdfConformancePdf_A1A = pdfConformancePdf_A1A,
                        MultiHtmlToPdfList = forms.Select(form => PdfPage(form.Key, form.Value, pdfConformancePdf_A1A)).ToList()
                    }), runName, ".pdf", user, "workflow_print");
            // The run exists at this point, so the flag is true whatever the conversion returned.
            return (attachmentId, fileName, error, true);
        }

        /// <summary>
        /// v2 接口（OpenWebAPI 验证密钥与签名，未通过时回 401）：用户 userId（org_user.id，可查看该工作）打印工作 workflowId 的表单 formId（编号或序号 1-3，0 为全部），
        /// 文件存为附件，回限时的下载与预览地址
        /// </summary>
        public static async Task<Developer.FlowPrintResult> PrintResultAsync(HttpContext context, long workflowId, int formId, string userId, string culture, bool isDocx, bool pdfConformancePdf_A1A)
        {
            // Timing starts before validation, so even a 401 reply reports elapsed milliseconds.
            DateTime dtStartTime = DateTime.Now;
            string error = "";
            OpenWebAPI openWebAPI = new OpenWebAPI();
            // Key and signature checks run before any database or print work; the error text is
            // filled in by reference.
            if (!openWebAPI.ValidateRequest(context, ref error))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                // "02" marks failure here and below, and "01" marks success.
                return new Developer.FlowPrintResult { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            (string attachId, string fileName, string printError, bool isExist) = await PrintRunAsync(context, workflowId, formId, Developer.FlowApi.GetUser(userId), culture, isDocx, pdfConformancePdf_A1A);
            // Success depends only on a non-empty attachment id. PreSignedDownload and
            // PreSignedPreview are called in both cases.
            return new Developer.FlowPrintResult
            {
                ReturnCode = attachId != "" ? "01" : "02", IsExist = isExist, ReturnAttachId = attachId, ReturnFileName = fileName, ErrorMessage = printError,
                PreSignedDownloadUrl = openWebAPI.PreSignedDownload(attachId, fileName), PreSignedPreviewUrl = openWebAPI.PreSignedPreview(attachId, fileName),
                TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString()
            };
        }

        /// <summary>
        /// 文件名：去掉路径、扩展名与不可用的字符，加上扩展名 extension（空时为 print）
        /// </summary>
        private static string FileName(string fileName, string extension)
        {
            // Backslashes become slashes first so Windows-style paths lose their folders too. For
            // example, "..\reports\Q1 plan.html" with ".pdf" becomes "Q1 plan" and then "Q1
            // plan.pdf". Splitting on invalid characters and concatenating the pieces removes
            // them.
            string name = string.Concat(Path.GetFileNameWithoutExtension(Path.GetFileName((fileName ?? "").Replace('\\', '/'))).Split(Path.GetInvalidFileNameChars())).Trim();
            // A name left empty, whether from null input or only invalid characters, falls back to
            // "print".
            return (name == "" ? "print" : name) + extension;
        }

        private static HtmlToPdfModel PdfPage(string title, string html, bool pdfConformancePdf_A1A)
        {
            // Every page is A4 portrait, and the same conformance flag is applied to each page and
            // to the multi-form request.
            return new HtmlToPdfModel { FileName = title + ".pdf", InformationTitle = title, PageSize = "A4", Landscape = false, HtmlBody = html, PdfConformancePdf_A1A = pdfConformancePdf_A1A };
        }
    }
}
