/*
 * Splits one stored document into single-page PDFs packed in a ZIP, which is returned as Base64.
 * The action first calls OpenWebAPI with function id 7 for the document. It then builds a
 * FETCHSUB_REQ SOAP XML request carrying the module name, the document id and a Base64 security
 * token, and sends it through KODBODao.Select. The PDF comes back as Base64 inside the result's
 * document node. Each page is copied into its own PdfDocument and written as one ZIP entry named
 * after the stored file name from PAICDocument. Empty content or a caught PDF read failure returns
 * a failure result with a message instead of a file.
 */
using Com.Brasator.FlowCore;
using Com.Brasator.FlowCore.PDF;
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using System.Security.Cryptography;
using System.Xml;
using static Brasator.FlowCore.OpenWebAPI;

namespace Brasator.FlowCore.Controllers;

[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("webAPI")]
[ApiController]
[Route("webapi/v2/power/pdf_split")]
public class PowerPdfSplitController : ControllerBase
{
    //를 통해 오픈웹 호출
    [HttpPost]
    public async Task<PdfSplitResult> Post(PdfSplitSettings pdfSplitSettings)
    {
        DateTime dtStartTime = DateTime.Now;

        string? memberId = string.Empty;
        var memberIdCookie = HttpContext.Request.Cookies["userid"];
        if (memberIdCookie != null)
        {
            memberId = memberIdCookie.ToString();
        }

        OpenWebAPI openWebAPI = new OpenWebAPI(new object[] { dtStartTime });
        string f_id = "7";//파일 다운로드
        string documentDir = string.Empty;
        string fileNames = string.Empty;

        #region 문서PDF 다운로드

        OpenWebAPI.Parameter parameter_Obj0 = new OpenWebAPI.Parameter();

        parameter_Obj0.f_id = f_id;
        parameter_Obj0.originSysCode = _settings.HTK_SYSTEM_CODE;
        // The id is appended as given, so document_id 42 gives app_pp_document_id=42.
        parameter_Obj0.rest_params = "app_pp_document_id=" + pdfSplitSettings.document_id;//Base64로 인코딩된 문서 파일 Fetch 수행

        //파라미터 정보 로그 저장
        openWebAPI.Parameters.Add(parameter_Obj0);

        //파워플로어 메인 Controller 호출 및 결과값 리턴
        OpenWebAPI.Result responseMessageResult = await openWebAPI.ApiNetPost(memberId);

        #endregion

        #region PDF Merge

        string? memId = string.Empty;
        var memCookie = HttpContext.Request.Cookies["userid"];
        if (memCookie != null)
        {
            memId = memCookie.ToString();
        }

        XmlNode root = SoapXmlUtil.Init("FETCHSUB_REQ", SoapXmlUtil.PARAMETER_VERSION_20);
        XmlNode node_ModuleInfo = SoapXmlUtil.AddNode(SoapXmlUtil.NODE_TYPE_INFO_CALL_MODULE, root);
        SoapXmlUtil.AddAttribute(SoapXmlUtil.MODULE_TYPE_ATTRIBUTE, PAICCOMMON.MODULE_TYPE_PA, node_ModuleInfo);
        SoapXmlUtil.AddNode(new object[][] { new[] { SoapXmlUtil.NODE_NAME_ATTRIBUTE, PAICCOMMON.MODULE_NAME_ADMIN_INTEGRATION } }, node_ModuleInfo, ""); // 문서통합 모듈명

        XmlNode node_ConfigInfo = SoapXmlUtil.AddNode(SoapXmlUtil.NODE_TYPE_INFO_CONFIG_PARAMETER, root);
        SoapXmlUtil.AddNode(new object[][] { new[]{ SoapXmlUtil.NODE_NAME_ATTRIBUTE, PAICCOMMON.PARAMETER_BIZ_DOC_ID },
            new[] { SoapXmlUtil.NODE_VALUE_ATTRIBUTE, pdfSplitSettings.document_id } }, node_ConfigInfo, ""); // 문서ID

            XmlNode node_SecurityInfo = SoapXmlUtil.AddNode(SoapXmlUtil.NODE_TYPE_INFO_CALL_SECURITY, root);
            // The timestamp has millisecond precision. The same string goes into both the hash
            // input and the token, so both must be built from this one value.
            string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string hash = SHA1Util.EncodeCalcHash($"{PAICCOMMON.MODULE_NAME_ADMIN_INTEGRATION}|{timeStamp}"); // 해시코드
            // The token is the UTF-8 bytes of memId, module name, timestamp and hash joined by
            // pipes, then Base64-encoded. An absent userid cookie leaves the first field empty.
            byte[] bddata = System.Text.Encoding.UTF8.GetBytes($"{memId}|{PAICCOMMON.MODULE_NAME_ADMIN_INTEGRATION}|{timeStamp}|{hash}");
            string bd = Convert.ToBase64String(bddata);

            SoapXmlUtil.AddNode(new object[][] { new[] { SoapXmlUtil.NODE_KEY_ATTRIBUTE, bd } }, node_SecurityInfo, string.Format("<![CDATA[{0}]]>", "")); // 보안토큰키
        GMF.DAO.KODBODao kodbodao = new GMF.DAO.KODBODao();

        string strTokenKey = await kodbodao.Select(SoapXmlUtil.ToString(root));

        #region PDF Write & ZIP

        PAICDocument document = new PAICDocument();
        PAICDocument.DocMainInfo docMainInfo = document.DocMainInfoGet(pdfSplitSettings.document_id);
        XmlNode node_ResultInfo = SoapXmlUtil.GetNode(SoapXmlUtil.NODE_TYPE_INFO_RESULT, SoapXmlUtil.ToXmlNode(strTokenKey));
        XmlNode node_DocumentInfo = SoapXmlUtil.GetNode(SoapXmlUtil.NODE_TYPE_INFO_DOCUMENT, node_ResultInfo);
        // A missing document node is turned into an empty Base64 string, which decodes to zero
        // bytes and so takes the failure branch below.
        byte[]? binary = Convert.FromBase64String(node_DocumentInfo == null ? "" : SoapXmlUtil.GetValue(SoapXmlUtil.NODE_BIZ_DOC_CONTENT, node_DocumentInfo));
        if (binary.Length == 0)
        {
            // The failure message is read from the error parameter of the result node.
            return new PdfSplitResult { file = null, message = SoapXmlUtil.GetValue(SoapXmlUtil.PARAMETER_ERROR_MSG, node_ResultInfo), result = false };
        }

        // 每页写成一个 PDF（文件名_页号.pdf），打包为 ZIP
        MemoryStream msZipFile = new MemoryStream();
        try
        {
            // leaveOpen is true so msZipFile survives the archive's disposal. The archive writes
            // its central directory when disposed, which is why the stream is read only after this
            // using block ends.
            using (System.IO.Compression.ZipArchive zip = new System.IO.Compression.ZipArchive(msZipFile, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                PeterO.Documents.PdfDocument pdfMom = PeterO.Documents.PdfDocument.Load(new MemoryStream(binary));
                // A PDF with zero pages yields a ZIP with no entries, and that is still reported
                // as success.
                for (int i = 0; i < pdfMom.PageCount; i++)
                {
                    PeterO.Documents.PdfDocument pdfSon = new PeterO.Documents.PdfDocument();
                    pdfSon.InsertPages(-1, pdfMom, new[] { i });
                    MemoryStream msPageFile = new MemoryStream();
                    // Page i is saved alone. Its entry name is the stored file name without
                    // extension plus i+1, so report.pdf with three pages gives report_1.pdf
                    // through report_3.pdf.
                    pdfSon.Save(msPageFile, new PeterO.Documents.PdfWriteOptions { StrictPdf = true, UseObjectStreams = false });
                    using Stream entry = zip.CreateEntry(Path.GetFileNameWithoutExtension(docMainInfo.FileName) + "_" + (i + 1) + ".pdf").Open();
                    entry.Write(msPageFile.ToArray());
                }
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is PdfSharp.Pdf.IO.PdfReaderException)
        {
            // Only InvalidOperationException and PdfSharp's PdfReaderException are caught here;
            // any other exception from loading or writing propagates out of the action.
            return new PdfSplitResult { file = null, message = ex.Message, result = false };
        }
        // binary is reused to hold the finished ZIP bytes.
        binary = msZipFile.ToArray();

        #endregion

        #endregion

        return new  PdfSplitResult{
            file = Convert.ToBase64String(binary),
            message = "정상 분할 되었습니다.",
            result = true
        };
    }
}
