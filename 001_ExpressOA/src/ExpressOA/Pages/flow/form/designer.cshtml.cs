/*
 * Backs the form designer page and its Word export, import and print handlers. GET and POST both
 * build a form record through WFFlowDesigner and pass its design record to InitFormData. POST
 * first rotates a stored authorization key when KEY matches, then switches the title for forms
 * that allow anonymous submission. The Word handlers take Id, Data, Format and FileName from
 * _Values and open the document through AppFormReadOnly. They register SaveImage to name embedded
 * images, rewrite every body element, and return the result as a file or as Base64 JSON.
 * FormatCulture maps a requested culture against the form's own language.
 */
using ExpressOA.Pages.users;
using ExpressBase.Common;
using ExpressOA;
using ExpressFlow.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using System.Net.Http;
using System.Text;

namespace ExpressOA.Pages.flow.form
{
    [Authorize]
    [ValidateAntiForgeryToken]
    [RequestFormLimits(MultipartBodyLengthLimit = 31457280)]
    [RequestSizeLimit(31457280)]
    public partial class designerModel : PageModel
    {
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Supplies the localized anonymous_submit title and the loading text used by the print
        /// handlers.
        /// </summary>
        private readonly IStringLocalizer<designerModel> _stringLocalizer;

        /// <summary>
        /// Bound from the form_id query value on GET as well as POST; when absent it stays 0, and
        /// that 0 is passed as is to the designer calls.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "form_id", SupportsGet = true)]
        public int intFormId { get; set; } = 0;

        public string strFormName;

        public string strFormModel;

        public string strFormSaved;

        public string strEditorBasePath;

        public string strEditorSource;

        public string strEditorFontNames;

        public bool isWithESignature = false;

        public bool isBusinessOrEnterpriseEdition;

        public bool isPowerUltimate;

        public bool isExportToPdfSupported;

        public string strExporttopdfHandler;

        public string strMessage;

        public string strPrintPreload;

        [Microsoft.AspNetCore.Mvc.BindProperty]
        public string strFlowModel { get; set; }

        public designerModel(IHttpClientFactory httpClientFactory, IStringLocalizer<designerModel> stringLocalizer)
        {
            this._httpClientFactory = httpClientFactory;
            this._stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Builds the design model for intFormId and fills the page fields from its design record;
        /// PDF export is reported as unsupported here.
        /// </summary>
        public void OnGet()
        {
            WFFormRecord wfFormRecord = this.WFFlowDesigner.DoGenerateWFDesignModel(this.intFormId);
            this.InitFormData(wfFormRecord.FormDesignRecord);
            this.isExportToPdfSupported = false;
        }

        /// <summary>
        /// The key check runs before the form model is built, so any key rotation and session
        /// clearing have already happened when InitFormData runs.
        /// </summary>
        public void OnPost()
        {
            if (this.KEY == AppConst.KEY_AUTH_CODE)
            {
                ExpressOA.Pages.users.DBKeyValue dbKeyValue = this.HttpContext.GetDBKeyValueFromKey(AppConst.KEY_AUTH_EXPIRED);
                // The stored expiry is read as a Unix time. The key is rotated only while that
                // time is not yet past, and a missing record skips rotation entirely.
                if (dbKeyValue != null && AppUtils.ConvertUnixTimeToDateTime(PDataTimeHelper.CheckDBAutoDateTime(dbKeyValue.KeyValue)[0]) >= DateTime.Now)
                {
                    // Replaces the stored value with KEY_NEW and persists it, then clears the
                    // session and empties both key properties, so neither code is left on the page
                    // model.
                    dbKeyValue.KeyValue = this.KEY_NEW;
                    this._mdDb.Update(dbKeyValue);
                    this.Session.Clear();
                    this.KEY = string.Empty;
                    this.KEY_NEW = string.Empty;
                }
            }

            // Unlike OnGet, this generates the form model rather than the design model.
            WFFormRecord wfFormRecord = this.WFFlowDesigner.DoGenerateWFFormModel(this.intFormId);
            this.InitFormData(wfFormRecord.FormDesignRecord);
            MDFormRecord formRecord = (HttpContext.RequestServices.GetService(typeof(MDFormRecord)) as MDFormRecord)!;
            // Single fills formRecord for intFormId, and the && reads option only when a row was
            // found. ToUpper makes the flag match case-insensitive, so anonymousSubmit in the
            // options also matches.
            if (this._mdDb.Single(formRecord, p => p.WhereId(this.intFormId))
                && formRecord.option.ToUpper().IndexOf("ANONYMOUSSUBMIT") > -1)
            {
                this.strFormName = this._stringLocalizer["anonymous_submit"];
            }
        }

        /// <summary>
        /// Returns the posted Word document as a .docx download after its body has been rewritten.
        /// A non-integer Id or unreadable Data yields JSON with updated = false instead of a file.
        /// </summary>
        public ActionResult OnPostExportWord()
        {
            if (!int.TryParse(_Values["Id"], out int intFormId)) return new JsonResult(new { updated = false });

            WFFormRecord wfFormRecord = this.WFFlowDesigner.DoGenerateWFDesignModel(intFormId);

            //Initialize DocIO Reader with Word document stream
            using (WordprocessingDocument wordDocument = AppFormReadOnly.OpenWordDocument(_Values["Data"]))
            {
                if (wordDocument == null) return new JsonResult(new { updated = false });
                //Subscribe for saving embedded images and metafiles
                AppFormReadOnly.ImageNodeVisited(wordDocument, this.SaveImage);
                //Saving attachment photos and styles of the form
                foreach (OpenXmlElement bodyItem in wordDocument.MainDocumentPart.Document.Body.ChildElements)
                {
                    // Each top-level body element is rewritten in place before the document is
                    // cloned, so the download carries the rewritten elements.
                    AppFormReadOnly.SaveToWordFormat(bodyItem, AppConst.EXPRESSFORM_HTML_TAG);
                }

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Clone writes a copy of the package into memoryStream; disposing that copy at
                    // once saves it into the stream before ToArray reads the bytes.
                    wordDocument.Clone(memoryStream).Dispose();
                    //Download the Word document in the browser.
                    FileStreamResult fileStreamResult = new FileStreamResult(new MemoryStream(memoryStream.ToArray()), "application/vnd.openxmlformats-officedocument.wordprocessingml.document");
                    // The bytes are copied into a fresh MemoryStream because memoryStream is
                    // disposed by its using block before ASP.NET Core writes the FileStreamResult.
                    // A new GUID gives each download a random name.
                    fileStreamResult.FileDownloadName = $"{Guid.NewGuid()}.docx";
                    return fileStreamResult;
                }
            }
        }

        /// <summary>
        /// Echoes an uploaded Word file back as Base64 in the loaded field once AppFormReadOnly can
        /// open it, and sets loaded to false if it cannot. The document is opened only as a check
        /// and is disposed right away.
        /// </summary>
        public ActionResult OnPostImportWord(Microsoft.AspNetCore.Http.IFormFile uploadFile)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                uploadFile.CopyTo(ms);
                string body = Convert.ToBase64String(ms.ToArray());
                ms.Position = 0;
                // Load the document
                using (WordprocessingDocument wordDocument = AppFormReadOnly.OpenWordDocument(body))
                {
                    if (wordDocument == null) return new JsonResult(new { loaded = false });
                }
                
                return new JsonResult(new { loaded = body });
            }
        }

        /// <summary>
        /// Image-visit callback registered by the Word handlers; it sets each visited image's Uri
        /// from the posted Format and FileName values.
        /// </summary>
        private void SaveImage(object sender, ImageNodeVisitedEventArgs args)
        {
            String filename;
            if (_Values.TryGetValue("Format", out string? format))
            {
                // Only the exact strings .jpeg and .jpg select the JPG name. Any other Format,
                // such as .JPG or .gif, falls back to PNG.
                filename = (format == ".jpeg" || format == ".jpg") ? AppConst.DEFAULT_JPG_FORMAT : AppConst.DEFAULT_PNG_FORMAT;
            }
            else
            {
                filename = AppConst.DEFAULT_PNG_FORMAT;
            }
            if (_Values.TryGetValue("FileName", out string? document))
            {
                // Keeps the text before the first dot of FileName. For example, FileName
                // report.v2.docx with Format .jpg gives report followed by DEFAULT_JPG_FORMAT.
                filename = document.Split(new char[] { '.' })[0] + filename;
            }
            args.Uri = filename;
        }

        public ActionResult OnPostExportToPdf()
        {
            if (!int.TryParse(_Values["Id"], out int intFormId)) return new JsonResult(new { updated = false });

            WFFormRecord wfFormRecord = this.WFFlowDesigner.DoGenerateWFDesignModel(intFormId);

            //Initialize DocIO Reader with Word document stream
            using (WordprocessingDocument wordDocument = AppFormReadOnly.OpenWordDocument(_Values["Data"]))
            {
                if (wordDocument == null) return new JsonResult(new { updated = false });
                //Subscribe for saving embedded images and metafiles
                AppFormReadOnly.ImageNodeVisited(wordDocument, this.SaveImage);

                //Saving attachment photos and styles of the form
                foreach (OpenXmlElement bodyItem in wordDocument.MainDocumentPart.Document.Body.ChildElements)
                {
                    AppFormReadOnly.SaveToWordFormat(bodyItem, AppConst.EXPRESSFORM_HTML_TAG);
                }

                // Convert the Word document to PDF: no Word-to-PDF renderer is at hand (OnGet shows isExportToPdfSupported = false)
                return new JsonResult(new { updated = false });
            }
        }

        /// <summary>
        /// Prepares the posted document for printing. After the same body rewrite as the export
        /// handler, it returns the document as Base64 in pdfData, with the localized preload text
        /// and a printable width and height.
        /// </summary>
        public ActionResult OnPostPrintToPdf()
        {
            if (!int.TryParse(_Values["Id"], out int intFormId)) return new JsonResult(new { updated = false });

            WFFormRecord wfFormRecord = this.WFFlowDesigner.DoGenerateWFDesignModel(intFormId);
            string strPreloadData = this._stringLocalizer["loading_data_from_the_current_designer"] + "...";
            string strContentTag;

            //Initialize DocIO Reader with Word document Word stream
            using (WordprocessingDocument wordDocument = AppFormReadOnly.OpenWordDocument(_Values["Data"]))
            {
                if (wordDocument == null) return new JsonResult(new { updated = false });
                //Subscribe for saving embedded images and metafiles
                AppFormReadOnly.ImageNodeVisited(wordDocument, this.SaveImage);

                //Saving attachment photos and styles of the form
                foreach (OpenXmlElement bodyItem in wordDocument.MainDocumentPart.Document.Body.ChildElements)
                {
                    AppFormReadOnly.SaveToWordFormat(bodyItem, AppConst.EXPRESSFORM_HTML_TAG);
                }

                WPageSetup pageSetting = AppFormReadOnly.PageSetup(wordDocument);
                // The printable area is page size minus both margins, rounded down to a multiple
                // of 72. For width 612 with 72 left and right margins, 612 - 72 - 72 = 468 and 468
                // % 72 = 36, so printWidth = 432. Height 792 with 72 top and bottom margins gives
                // 648, already a multiple, so printHeight = 648.
                float printWidth = pageSetting.PageSize.Width - pageSetting.Margins.Left - pageSetting.Margins.Right - (pageSetting.PageSize.Width - pageSetting.Margins.Left - pageSetting.Margins.Right) % 72;
                float printHeight = pageSetting.PageSize.Height - pageSetting.Margins.Top - pageSetting.Margins.Bottom - (pageSetting.PageSize.Height - pageSetting.Margins.Top - pageSetting.Margins.Bottom) % 72;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    wordDocument.Clone(memoryStream).Dispose();
                    // The buffer is read after the clone is disposed and before memoryStream
                    // leaves its using block; strContentTag is the only value carried out of it.
                    strContentTag = Convert.ToBase64String(memoryStream.ToArray());
                }

                return new JsonResult(new { pdfData = strContentTag, preload = strPreloadData, pageWidth = printWidth, pageHeight = printHeight });
            }
        }


        /// <summary>
        /// Renders the stored form into a Word document, rather than using posted document data,
        /// and returns it as Base64 in pdfData with the preload text. Only Id is read from _Values.
        /// </summary>
        public ActionResult OnPostPrintToDocx()
        {
            if (!int.TryParse(_Values["Id"], out int intFormId)) return new JsonResult(new { updated = false });

            WFFormRecord wfFormRecord = this.WFFlowDesigner.DoGenerateWFDesignModel(intFormId);
            // Passes a new record that shares the design, flow, level, item data and approvals of
            // the generated one. It gets its own culture record with five fields copied across.
            string strPreloadData = this._stringLocalizer["loading_data_from_the_current_designer"] + "...",
            strContentTag = AppFormReadOnly.RenderFormGridDataToWordFormat(
                new WFFormRecord
                {
                    FormDesignRecord = wfFormRecord.FormDesignRecord,
                    FlowRecord = wfFormRecord.FlowRecord,
                    Level = wfFormRecord.Level,
                    ExtendedItemData = wfFormRecord.ExtendedItemData,
                    ApproveInfoList = wfFormRecord.ApproveInfoList,
                    FormCultureRecord = new MDFormCultureRecord
                    {
                        option = wfFormRecord.FormCultureRecord.option,
                        language = wfFormRecord.FormCultureRecord.language,
                        notice = wfFormRecord.FormCultureRecord.notice,
                        uni_name = wfFormRecord.FormCultureRecord.uni_name,
                        display_name = wfFormRecord.FormCultureRecord.display_name
                    }
                });

            // Load the rendered form into a Word document
            using (WordprocessingDocument wordDocument = AppFormReadOnly.HtmlToWordDocument(strContentTag))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Same clone-and-dispose step as the export handler; the rendered string is then
                // replaced by the Base64 of the Word package.
                wordDocument.Clone(memoryStream).Dispose();

                strContentTag = Convert.ToBase64String(memoryStream.ToArray());

                return new JsonResult(new { pdfData = strContentTag, preload = strPreloadData });
            }
        }
        /// <summary>
        /// Swaps the requested culture for the short code when it is the opposite of the form's
        /// language. A ZH_CN form with EN_US returns EN, and an EN_US form with ZH_CN returns ZH.
        /// Every other pair, including matching ones, returns strCulture unchanged.
        /// </summary>
        public string FormatCulture(string strCulture)
        {
            if(this.WorkFormData.FormCultureRecord.language == AppConst.ZH_CN &&  strCulture == AppConst.EN_US) return AppConst.EN;
            if (this.WorkFormData.FormCultureRecord.language == AppConst.EN_US && strCulture == AppConst.ZH_CN) return AppConst.ZH;

            return strCulture;
        }

        /// <summary>
        /// Returns the location and file name of the form position
        /// </summary>
        /// <returns>URL address</returns>
        private string TagFormCulture(string formLanguage)
        {
            // Delegates to AppUtils with the current user and langHref.
            return AppUtils.TagFormCulture(this.curUser, this.langHref, formLanguage);
        }
    }
}
