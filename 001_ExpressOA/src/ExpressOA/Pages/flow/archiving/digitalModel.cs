/*
 * Applies a digital signature to the current run's document with the certificate in
 * Files/Sign.pfx. GET stops with a localized message when that file is missing, then sets default
 * signer name and subject text. When the certificate check returns false, it replaces those
 * defaults with values read from the certificate and calls DigitalSignRelease. It then branches on
 * the run type: word5 builds a hand-sign stamp from blob slot "9" and inserts it into slot "8"
 * before uploading, and other types sign a contract PDF and replace slot "8" with a new PDF path.
 * Exceptions end up in strFindError for the view rather than propagating.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System.Xml;

namespace ExpressOA.Pages.flow.archiving
{
    [Authorize]
    public class digitalModel : PageModel
    {
        private readonly IStringLocalizer<digitalModel> _stringLocalizer;

        public digitalModel(IStringLocalizer<digitalModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public string strEnable = "";
        public string strName = "";
        public string strCertificateInfo = "";
        public string strFindError = "";
        public string strMessage = "";

        /// <summary>
        /// Results reach the view through the public string fields: strMessage for success or a
        /// missing certificate, strFindError for failures.
        /// </summary>
        public void OnGet()
        {
            try
            {
                string strContractInfo;

                Word5 objWordHandSign = new();

                Word5 objWordBoard = new();

                string strInFilePath = AppDomain.CurrentDomain.BaseDirectory + "Files/Sign.pfx";

                // Without Sign.pfx the handler stops before any signing, with only strMessage set.
                if (!System.IO.File.Exists(strInFilePath))
                {
                    strMessage = _stringLocalizer["11021"];
                    return;
                }

                // These defaults stay in effect unless the certificate check below fails, in which
                // case DigitalSignInfoParsing overwrites both.
                strName = "demo_signer";

                strCertificateInfo = "C=CN, E=X, ST=北京, L=北京, OU=无线认证中心, O=示例科技, CN=李明, title=话务客服中心经理, 证件类别=身份证, 证件号码=000000000000000000";

                // 调用接口方法，判断签名是否合法    
                zi objCertCheck = new();
                // Only a false result triggers the parse-and-release step; a true result keeps the
                // defaults.
                bool blCertValid = objCertCheck.ZhengshuJinguoYanzheng(strInFilePath);

                if (!blCertValid)
                {

                    Log.Debug("指定的证书已经过期");

                    DigitalSignInfoParsing(
                        cer_file: strInFilePath
                    );

                    PdfDigitalSignature.DigitalSignRelease(
                        strCertInfo: strCertificateInfo,
                        strTempPath: exBase.serviceProvider!.GetRequiredService<IOptionsMonitor<BsafOption>>().CurrentValue.UserPdfPath!.ToString()
                    );
                }

                // Any strMkType other than "word5" takes the PDF contract-signing path.
                if (flow_form.strMkType == "word5")
                {

                    PdfDigitalSignature.DigitalSignRelease(
                        strCertInfo: strCertificateInfo,
                        strTempPath: SimDiySet.CommonTempPath()
                    );

                    // Upload id 19 and WordInit are set before the first blob call on the board
                    // object.
                    objWordBoard.UploadInfoId = 19;

                    objWordBoard.WordInit();

                    objWordBoard.DbFileBlobSelect("8");

                    objWordBoard.TempFilePath = flow_attach.strAttachTempPath;

                    objWordBoard.DbFileBlobDownload("8");

                    objWordBoard.Questions();
                    // The hand-sign object works on slot "9" and shares the board's temp path from
                    // flow_attach.
                    objWordHandSign.DbFileBlobSelect("9");

                    objWordHandSign.TempFilePath = flow_attach.strAttachTempPath;

                    objWordHandSign.DbFileBlobDownload("9");

                    objWordHandSign.LanguageChoice(1033);

                    objWordHandSign.SignPersonName = "李明";

                    objWordHandSign.Questions();

                    // Either branch ends by passing the stamp built from content.png to
                    // InsertExcel; the else branch first calls ToolsServlet and PutWord.
                    if (objWordHandSign.WordSelectIsInput())
                    {
                        objWordBoard.InsertExcel(flow_method.RefreshHandSignToStamp(
                            objwordhandsign: objWordHandSign,
                            picname: AppDomain.CurrentDomain.BaseDirectory + "Files/content.png"
                        ));
                    }
                    else
                    {

                        objWordHandSign.IsInputContentDigital = true;

                        strContractInfo = objWordHandSign.ToolsServlet();

                        // A zero SignCertificateLength stops the handler with the object's
                        // ErrorReason and skips the upload to slot "8".
                        if (objWordHandSign.SignCertificateLength == 0)
                        {
                            strFindError = objWordHandSign.ErrorReason;
                            return;
                        }

                        objWordHandSign.PutWord(strContractInfo);

                        objWordBoard.InsertExcel(flow_method.RefreshHandSignToStamp(
                            objwordhandsign: objWordHandSign,
                            picname: AppDomain.CurrentDomain.BaseDirectory + "Files/content.png"
                        ));
                    }

                    // The new attach path is the board's temp file, recorded before the upload.
                    flow_attach.strAttachNewPath = objWordBoard.TempFilePath;

                    objWordBoard.DbFileBlobUpload("8");

                    strMessage = _stringLocalizer["11022"];
                }
                else
                {

                    PdfDigitalSignature.DigitalSignRelease(
                        strCertInfo: strCertificateInfo,
                        strTempPath: SimDiySet.UserPdfPath()
                    );

                    // Signs at x=10, y=582 and writes to flow_attach's temp path.
                    PdfDigitalSignature.ContractSign(
                        strInFilePath: strInFilePath,
                        strName: strName,
                        intX: 10,
                        intY: 582,
                        strContractInfo: "签批正文，标题：",
                        strTempPath: flow_attach.strAttachTempPath,
                        strFilever: "MidetiaAppV5.4.1.2"
                    );

                    // New name: date folder plus the first 10 hex digits of a dashless GUID, e.g.
                    // ".../9c0d41ab2f.pdf".
                    flow_attach.strAttachNewPath = flow_form.strMkTypeFullDate + "/" + Guid.NewGuid().ToString().Replace("-", "")[..10] + ".pdf";

                    objWordBoard.TempFilePath = flow_attach.strAttachTempPath;

                    objWordBoard.DbFileBlobDownload("8");

                    // The first element assigns strAttachOldName inline, so the last element
                    // already holds the rectified attachment name.
                    objWordBoard.DbFileBlobReplace([
                        flow_attach.strAttachOldName = PdfDigitalSignature.FileNameRectify(PdfDigitalSignature.AttachName),
                        flow_attach.strAttachNewPath,
                        flow_attach.strAttachTempPath,
                        "8",
                        "attach_doc",
                        flow_attach.strAttachOldName
                    ]);
                    strMessage = _stringLocalizer["11025"];
                }
            }
            catch (Exception e)
            {
                // e.ToString() keeps the exception type and stack trace, not only the message.
                strFindError = e.ToString();
            }
        }

        /// <summary>
        /// 读取证书文件的签名人（CN）与主题
        /// </summary>
        private void DigitalSignInfoParsing(string cer_file)
        {
            // The using declaration disposes the certificate when the method returns; strName gets
            // the CN-style simple name and strCertificateInfo the full subject.
            using var objCertificate = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadPkcs12FromFile(cer_file, "");
            strName = objCertificate.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false);
            strCertificateInfo = objCertificate.Subject;
        }

        /// <summary>
        /// Maps an XML certificate description to a localized label.
        /// </summary>
        public string LocalizerCertificate(string strCertificate)
        {
            XmlElement objXmlElement = null;
            XmlDocument objXmlCer = new();
            objXmlCer.XmlResolver = null;

            // LoadXml throws XmlException on text that is not well-formed XML, and nothing here
            // catches it.
            objXmlCer.LoadXml(strCertificate);

            // The XPath is relative to the document node, so it matches only a root element named
            // CN; with root CN the OU lookup is null and 11024 is returned, while any other root
            // gives 11023.
            objXmlElement = (XmlElement)objXmlCer.SelectSingleNode("CN");

            if (objXmlElement != null)
            {

                objXmlElement = (XmlElement)objXmlCer.SelectSingleNode("OU");

                if (objXmlElement != null)
                {

                    return _stringLocalizer["11023"];
                }
                else
                {
                    return _stringLocalizer["11024"];
                }
            }
            else
            {

                return _stringLocalizer["11023"];
            }
        }

    }
}
