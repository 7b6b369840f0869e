/*
 * Turns the current workflow run's body document into an archived, signed PDF when the page is
 * requested. The run must have its archive flag set, procedure and run data are loaded, and the
 * barcode step may stop the process. The newest diff1 file for the run is merged into a new PDF
 * under the strMkTypeFullDate folder, together with a local contract file when renewal is off. The
 * merged output is then digitally signed. All inputs come from shared flow state rather than the
 * request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;

namespace ExpressOA.Pages.flow.archiving
{

    [ValidateAntiForgeryToken]
    [Authorize]
    public class create_cloudModel : PageModel
    {
        private long zii = 0;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; } = 0;

        public string strMessage = "";

        public void OnGet()
        {

            string strArchiveError = "";

            // The query-bound id is replaced by flow_form's run id before anything else runs.
            longRunId = flow_form.longRunId;

            // 候选中草拟归档 pdf，之后可以处理读取原件 pdf；还可以将归档这些项分出来。
            if (flow_doing.varRunGzttAllowArchive != "1") {
                flow_method.BackToProcedure("只有工作流转交过正文之后才允许归档");
                return;
            }

            flow_method.SelectFrmProcedure(flow_form.longRunId);
            flow_method.SelectFrmRun(flow_form.longRunId);


            bool blGoarchive = true;
            // When SelectBarCode sets the flag to false, nothing is archived and strMessage stays
            // empty.
            flow_method.SelectBarCode(ref blGoarchive);
            if (!blGoarchive)
                return;


            // 创建 PDF 文件
            zii = 1;

            try{
                SimDataRow Row = new(["diff1"]);

                // The descending doc_id order with limit 1 selects the latest document row; diff1
                // is then treated as relative to UserPdfPath.
                string strDbSql = "select diff1 from " + FieldInfo.strTablePrefix + "_doing where run_id=" + flow_form.longRunId + " order by doc_id desc limit 1";

                Row = DbHelperSQL.GetDataRow(strDbSql);
                string pdfUtil = Row["diff1"].ToString() ?? "";

                Log.Debug(longRunId + ": diff1=" + pdfUtil);

                // 暂时不考虑新版直接用 FreeSpire.Pdf 后返回 PdfStream 给前端的方式来避免本地生成接受文件，等批量修改文档转化为 PDF
                string clientPath = exBase.serviceProvider!.GetRequiredService<IOptionsMonitor<BsafOption>>().CurrentValue.UserPdfPath!.ToString();
                if (!Directory.Exists(clientPath + flow_form.strMkTypeFullDate)) {
                    Directory.CreateDirectory(clientPath + flow_form.strMkTypeFullDate);
                }
                // The ten hex characters come from a GUID with dashes removed, e.g.
                // "<strMkTypeFullDate>/a1b2c3d4e5.pdf"; this relative path is what the view
                // receives.
                flow_attach.strAttachNewPath = flow_form.strMkTypeFullDate + "/" + Guid.NewGuid().ToString().Replace("-", "")[..10] + ".pdf";

                strMessage = flow_attach.strAttachNewPath;

                // The body file is always the first merge input; the contract file is appended
                // only when Renew is false.
                List<string> list = [clientPath + pdfUtil];

                { // refresh digital
                    var digitalSignOptions = exBase.serviceProvider!.GetRequiredService<IOptionsMonitor<DigitalSignOptions>>();
                    if (digitalSignOptions.CurrentValue.Renew)
                        digital.DigitalSignRelease();
                    else
                        list.Add(AppDomain.CurrentDomain.BaseDirectory + digitalSignOptions.CurrentValue.LocalContractFile);
                }

                // Same folder as clientPath plus the new relative path, so the output lands in the
                // folder ensured above.
                pdfUtil = exBase.serviceProvider!.GetRequiredService<IOptionsMonitor<BsafOption>>().CurrentValue.UserPdfPath + flow_attach.strAttachNewPath;
                Log.Debug("正文归档： " + pdfUtil);
                SimPDF.MergePDFFilesNew(list, pdfUtil);

                // A single-entry list means Renew was on, and the unsigned merge is kept; signing
                // errors are only logged.
                if (list.Count > 1) {

                    // 这里若文件权限受限会报错：ExpressOA.Pages.flow.archiving.create_cloudModel.DigitalSignPdf(String pdfFullPath, String& strArchiveError)
                    DigitalSignPdf(pdfUtil, ref strArchiveError);

                    if (!string.IsNullOrEmpty(strArchiveError))
                        Log.Error("归档异常：" + strArchiveError);
                }
            } catch(Exception e){
                // Any exception before signing sends the user back to the procedure with the error
                // message in brackets.
                flow_method.BackToProcedure("归档异常(" + e.Message + ")");
                return;
            }

        }

        /// <summary>
        /// Signs pdfFullPath with Files/Sign.pfx under the app base directory; strArchiveError
        /// receives the signer's error or the exception message.
        /// </summary>
        private void DigitalSignPdf(string pdfFullPath, ref string strArchiveError) {
            try{
                PdfDigitalSignature.PdfDigitalSign(
                    pfx_path: AppDomain.CurrentDomain.BaseDirectory + "Files/Sign.pfx",
                    pdfFullPath: pdfFullPath,
                    reason: "归档原因：已通过RongOA电子审批系统签批",
                    location: "库房",
                    strErr: out strArchiveError
                );
            } catch(Exception e){
                strArchiveError = e.Message;
            }
        }
    }
}
