/*
 * Merges several PDFs into one and returns it as Base64. The action reads the caller id from the
 * userid cookie and asks OpenWebAPI, with function id 5, for the requested documents as Base64
 * PDFs. It then appends any Base64 PDFs sent in input_files, loads each one into a single PeterO
 * PdfDocument and saves the result to memory. If the combined list is empty, it returns a failure
 * result before any PDF work.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using static Brasator.FlowCore.OpenWebAPI;

namespace Brasator.FlowCore.Controllers
{
    [Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("webAPI")]
    [ApiController]
    [Route("webapi/v2/power/pdf_merge")]
    public class PowerPdfMergeController : ControllerBase
    {

        //를 통해 오픈웹 호출
        [HttpPost]
        public async Task<PdfMergeResult> Post(PdfMergeSettings pdfMergeSettings)
        {
            DateTime dtStartTime = DateTime.Now;

            string? memberId = string.Empty;
            // A missing userid cookie leaves memberId empty, and ApiNetPost is still called with
            // that empty id.
            var memberIdCookie = HttpContext.Request.Cookies["userid"];
            if (memberIdCookie != null)
            {
                memberId = memberIdCookie.ToString();
            }

            OpenWebAPI openWebAPI = new OpenWebAPI(new object[] { dtStartTime });
            string f_id = "5";//파일 다운로드
            string documentDir = string.Empty;
            string fileNames = string.Empty;

            #region 문서PDF 다운로드(두개이상 정부문서)

            OpenWebAPI.Parameter parameter_Obj0 = new OpenWebAPI.Parameter();
            parameter_Obj0.f_id = f_id;
            parameter_Obj0.originSysCode = _settings.HTK_SYSTEM_CODE;
            // document_ids are joined with commas, so ids 10 and 11 give document_ids=10,11&PDF=Y
            // once the next line runs; an empty list gives document_ids=&PDF=Y.
            parameter_Obj0.rest_params = "document_ids=" + string.Join(",", pdfMergeSettings.document_ids);//Base64로 인코딩된 문서 파일 Fetch 수행
            parameter_Obj0.rest_params += "&PDF=Y";

            //파라미터 정보 로그 저장
            openWebAPI.Parameters.Add(parameter_Obj0);

            //파워플로어 메인 Controller 호출 및 결과값 리턴
            OpenWebAPI.Result responseMessageResult = await openWebAPI.ApiNetPost(memberId);

            #endregion

            // Uploaded files are added after the fetched documents, and a null input_files adds
            // nothing. The emptiness check below therefore sees both sources together, so a
            // request with only input_files still merges.
            responseMessageResult.documents.AddRange(pdfMergeSettings.input_files ?? new List<string>());
            if (!responseMessageResult.documents.Any())
            {
                return new PdfMergeResult { message = "병합할 파일이 없습니다.", result = false };
            }

            #region PDF Merge

            // The name carries the local time to the second, so two merges within the same second
            // get the same file_name.
            string sOutputPdfFile = "merge_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

            var pdfMom = new PeterO.Documents.PdfDocument();

            foreach (var sInputPdfFile in responseMessageResult.documents)
            {
                // Convert.FromBase64String throws FormatException on text that is not Base64, and
                // nothing in this action catches it.
                MemoryStream msInputPdfFile = new MemoryStream(Convert.FromBase64String(sInputPdfFile));
                PeterO.Documents.PdfDocument pdfSon = PeterO.Documents.PdfDocument.Load(msInputPdfFile);
                pdfMom.InsertPages(-1, pdfSon, null);
                msInputPdfFile.Dispose();
            }
            MemoryStream msOutputPdfFile = new MemoryStream();
            PeterO.Documents.PdfWriteOptions writeOptions = new PeterO.Documents.PdfWriteOptions();
            // These write options match the ones the split controller uses when it saves each
            // page.
            writeOptions.StrictPdf = true;
            writeOptions.UseObjectStreams = false;
            pdfMom.Save(msOutputPdfFile, writeOptions); //Wait for completion

            await Task.Delay(20);//20ms 딜레이 후 Byte[] 변수에 대입 시도
            Byte[] outputPdfBuffer = msOutputPdfFile.ToArray();
            string docContent = Convert.ToBase64String(outputPdfBuffer);
            msOutputPdfFile.Dispose();


            #endregion

            return new PdfMergeResult
            {
                document_content = docContent,
                file_name = sOutputPdfFile,
                message = "정상 병합 되었습니다.",
                result = true
            };
        }
    }
}
