/*
 * Shows and handles the page for creating a workflow form definition, which holds a name, print
 * and DOCX/PDF export settings, a language and a remark. GET checks the UserLib cookie through
 * Validation.Proving, fills in the defaults and builds the dropdown lists. POST repeats the check,
 * rebuilds the lists and validates the name and language. It then stores the export settings as
 * the string from FormSetting.ToXml on a FlowFormData, inserts that record and redirects to the
 * designer with the form id. Both handlers must call InitList, because the lists and edition flags
 * are not kept between requests.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using ExpressOA.Business;
using Brasator.FlowCore;
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.Extensions.Caching.Distributed;

namespace ExpressOA.Pages.flow.form
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;
        /// <summary>
        /// The injected localizer supplies the validation messages and the centimetre label text.
        /// </summary>
        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Required: an empty or whitespace-only value stops OnPost with a message, and the saved
        /// name is trimmed.
        /// </summary>
        [BindProperty]
        public string strFormName { get; set; } = null!;

        /// <summary>
        /// Defaults to true and is copied as-is into FormSetting.LandscapePrint.
        /// </summary>
        [BindProperty]
        public bool isLandscapePrint { get; set; } = true;

        [BindProperty]
        public string strTableBorderColor { get; set; } = null!;

        [BindProperty]
        public string strTableBorderListViewColor { get; set; } = null!;

        [BindProperty]
        public string strDocxPageSize { get; set; } = null!;
        /// <summary>
        /// InitList overwrites this list in both handlers, so any posted value for it is replaced;
        /// only strDocxPageSize carries the user's choice.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listDocxPageSize { get; set; } = null!;

        /// <summary>
        /// Margin mode, "normal" by default. It is passed to FormSetting.JoinMargins together with
        /// the four custom values that follow.
        /// </summary>
        [BindProperty]
        public string strDocxMargins { get; set; } = null!;
        [BindProperty]
        public string strDocxCustomMarginsTop { get; set; } = null!;
        [BindProperty]
        public string strDocxCustomMarginsBottom { get; set; } = null!;
        [BindProperty]
        public string strDocxCustomMarginsLeft { get; set; } = null!;
        [BindProperty]
        public string strDocxCustomMarginsRight { get; set; } = null!;

        /// <summary>
        /// Unlike strPdfDocumentProperty, this is bound directly as a bool and copied into
        /// DocxPageBreak.
        /// </summary>
        [BindProperty]
        public bool strDocxPageBreak { get; set; } = true;
        [BindProperty]
        public string strPdfMargins { get; set; } = null!;
        [BindProperty]
        public string strPdfCustomMarginsTop { get; set; } = null!;
        [BindProperty]
        public string strPdfCustomMarginsBottom { get; set; } = null!;
        [BindProperty]
        public string strPdfCustomMarginsLeft { get; set; } = null!;
        [BindProperty]
        public string strPdfCustomMarginsRight { get; set; } = null!;
        [BindProperty]
        public string strPdfPageNumberTemplate { get; set; } = null!;
        [BindProperty]
        public string strPdfPageNumberPosition { get; set; } = null!;
        /// <summary>
        /// Posted as text and read as a flag: only "true", "True", "1" or "on" give true, and any
        /// other value, null included, gives false.
        /// </summary>
        [BindProperty]
        public string strPdfDocumentProperty { get; set; } = null!;
        [BindProperty]
        public string strPdfPageSize { get; set; } = null!;
        [BindProperty]
        public List<SelectListItem> listPdfPageSize { get; set; } = null!;

        /// <summary>
        /// Must be one of the entries in arrCulture, otherwise OnPost stops with
        /// form_culture_invalid.
        /// </summary>
        [BindProperty]
        public string strCulture { get; set; } = null!;
        [BindProperty]
        public List<SelectListItem> listCulture { get; set; } = null!;
        [BindProperty]
        public string strFormRemark { get; set; } = null!;

        /// <summary>
        /// These flags are not bound. InitList sets them on every request for the page to read.
        /// </summary>
        public bool isBusinessOrEnterpriseEdition;
        public bool isPowerUltimate;
        public bool isExportToPdfSupported;
        /// <summary>
        /// Stays null unless an OnPost check fails, in which case it holds the localized error text
        /// and nothing is saved.
        /// </summary>
        public string strMessage = null!;

        /// <summary>
        /// 表单可用的语言
        /// </summary>
        private static readonly string[] arrCulture = { AppConst.ZH_CN, "zh-TW", AppConst.EN_US };

        public void OnGet()
        {
            // When the check on the UserLib cookie fails, the handler stops before any defaults or
            // lists are set.
            if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
            {
                return;
            }
            strTableBorderColor = strTableBorderListViewColor = "#000000";
            strDocxPageSize = strPdfPageSize = "A4";
            strDocxMargins = strPdfMargins = "normal";
            // All eight custom margins start at the configured centimetre value, formatted with
            // the invariant culture so the decimal separator is a period on any server culture.
            strDocxCustomMarginsTop = strDocxCustomMarginsBottom = strDocxCustomMarginsLeft = strDocxCustomMarginsRight
                = strPdfCustomMarginsTop = strPdfCustomMarginsBottom = strPdfCustomMarginsLeft = strPdfCustomMarginsRight
                = _Configures.FormCentimeter.ToString(CultureInfo.InvariantCulture);
            strCulture = AppConst.ZH_CN;
            InitList();
        }

        /// <summary>
        /// 新建表单（名称、打印与导出设置、语言、备注），然后转到表单设计器
        /// </summary>
        public void OnPost()
        {
            if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
            {
                return;
            }
            // Runs before validation so that a page shown again with an error message still has
            // its dropdowns and flags. Their selected items follow the values the user just
            // posted.
            InitList();
            if (string.IsNullOrWhiteSpace(strFormName))
            {
                strMessage = _stringLocalizer["form_name_required"];
                return;
            }
            if (!arrCulture.Contains(strCulture))
            {
                strMessage = _stringLocalizer["form_culture_invalid"];
                return;
            }
            // FormModel starts empty, and a null remark is stored as "". Each margin pair is the
            // mode plus its top, bottom, left and right values joined by FormSetting.JoinMargins.
            FlowFormData flowFormData = new FlowFormData
            {
                FormName = strFormName.Trim(),
                FormLanguage = strCulture,
                FormRemark = strFormRemark ?? "",
                FormModel = "",
                FormSetting = new FormSetting
                {
                    LandscapePrint = isLandscapePrint,
                    TableBorderColor = strTableBorderColor,
                    TableBorderListViewColor = strTableBorderListViewColor,
                    DocxPageSize = strDocxPageSize,
                    DocxMargins = FormSetting.JoinMargins(strDocxMargins, strDocxCustomMarginsTop, strDocxCustomMarginsBottom, strDocxCustomMarginsLeft, strDocxCustomMarginsRight),
                    DocxPageBreak = strDocxPageBreak,
                    PdfDocumentProperty = strPdfDocumentProperty is "true" or "True" or "1" or "on",
                    PdfPageSize = strPdfPageSize,
                    PdfMargins = FormSetting.JoinMargins(strPdfMargins, strPdfCustomMarginsTop, strPdfCustomMarginsBottom, strPdfCustomMarginsLeft, strPdfCustomMarginsRight),
                    PdfPageNumberTemplate = strPdfPageNumberTemplate,
                    PdfPageNumberPosition = strPdfPageNumberPosition
                }.ToXml()
            };
            FlowFormDao.Insert(flowFormData);
            // The designer URL is built from FormId as it stands on flowFormData after Insert
            // returns.
            Response.Redirect("/flow/form/designer?form_id=" + flowFormData.FormId);
        }

        /// <summary>
        /// 纸张大小与语言的选项
        /// </summary>
        private void InitList()
        {
            // An item is marked selected when it equals the bound value. For example, with "A4"
            // from OnGet the A4 entry is selected, and when the value is null nothing is selected.
            listDocxPageSize = FormSetting.PageSizes.Select(size => new SelectListItem(size, size, size == strDocxPageSize)).ToList();
            listPdfPageSize = FormSetting.PageSizes.Select(size => new SelectListItem(size, size, size == strPdfPageSize)).ToList();
            // Each culture code becomes a CultureInfo: the option value is culture.Name, and the
            // label comes from FormatNativeName with its English and native names.
            listCulture = arrCulture.Select(culture => new CultureInfo(culture))
                .Select(culture => new SelectListItem(FormatNativeName(culture.EnglishName, culture.NativeName), culture.Name, culture.Name == strCulture)).ToList();
            // Recomputed on every request, POST included, so the page can show or hide
            // edition-dependent options.
            isBusinessOrEnterpriseEdition = ExpressOA.Utility.IsBusinessOrEnterpriseEdition();
            isPowerUltimate = ExpressOA.Utility.IsPowerUltimate();
            isExportToPdfSupported = ExpressOA.Utility.IsExportToPdfSupported();
        }

        /// <summary>
        /// Builds the centimetre label by replacing the literal "{0}" in the localized text, so
        /// other braces are left as they are. Convert.ToString uses the current culture here, while
        /// OnGet uses the invariant culture, so the decimal separators can differ.
        /// </summary>
        public string FormatCentimeter()
        {
            string strValue;

            strValue = _stringLocalizer["Centimeter"].Value;
            strValue = strValue.Replace("{0}", Convert.ToString(_Configures.FormCentimeter));

            return strValue;
        }

        /// <summary>
        /// Combines a language's English and native names into one label for the language dropdown.
        /// </summary>
        public string FormatNativeName(string name, string nativeName)
        {
            string strResult;

            // Uses an ordinal comparison. Equal names appear once, and different names are joined
            // with a hyphen as "name-nativeName".
            if (name == nativeName)
            {
                strResult = name;
            }
            else
            {
                strResult = $"{name}-{nativeName}";
            }

            return strResult;
        }
    }
}
