/*
 * Backs a page for viewing and editing a workflow form's name, language, remark and print and
 * export settings. GET loads the form record, unpacks its XML settings and splits each stored
 * margin string into a margin choice plus four custom values. POST reloads the record, checks the
 * name and culture, packs the bound fields back into XML and saves them. Both handlers first pass
 * Validation.Proving, then call InitList so the dropdowns and edition flags are filled for
 * rendering, and report the outcome through strMessage.
 */
using System.Collections.Generic;
using System.Globalization;
using Brasator.FlowCore;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.form
{

  /// <summary>
  /// Every request needs an authenticated user, and each POST must carry a valid antiforgery token.
  /// </summary>
  [Authorize] [ValidateAntiForgeryToken]
  public class editModel : PageModel
  {
    private readonly IStringLocalizer<editModel> _stringLocalizer;

    public editModel(IStringLocalizer<editModel> stringLocalizer)
    {
      _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// Bound under the name form_id on both GET and POST, so both handlers work on the same record.
    /// </summary>
    [BindProperty(Name = "form_id", SupportsGet = true)]
    public int intFormId { get; set; }

    [BindProperty]
    public string strFormName { get; set; }

    [BindProperty]
    public bool isLandscapePrint { get; set; }

    [BindProperty]
    public string strTableBorderColor { get; set; }

    [BindProperty]
    public string strTableBorderListViewColor { get; set; }

    [BindProperty]
    public string strDocxPageSize { get; set; }

    [BindProperty]
    public List<SelectListItem> listDocxPageSize { get; set; }

    [BindProperty]
    public string strDocxMargins { get; set; }

    [BindProperty]
    public string strDocxCustomMarginsTop { get; set; }

    [BindProperty]
    public string strDocxCustomMarginsBottom { get; set; }

    [BindProperty]
    public string strDocxCustomMarginsLeft { get; set; }

    [BindProperty]
    public string strDocxCustomMarginsRight { get; set; }

    [BindProperty]
    public bool strDocxPageBreak { get; set; }

    [BindProperty]
    public string strPdfMargins { get; set; }

    [BindProperty]
    public string strPdfCustomMarginsTop { get; set; }

    [BindProperty]
    public string strPdfCustomMarginsBottom { get; set; }

    [BindProperty]
    public string strPdfCustomMarginsLeft { get; set; }

    [BindProperty]
    public string strPdfCustomMarginsRight { get; set; }

    [BindProperty]
    public string strPdfPageNumberTemplate { get; set; }

    [BindProperty]
    public string strPdfPageNumberPosition { get; set; }

    /// <summary>
    /// Kept as text: OnGet writes "true" or "false", and OnPost treats "true", "True", "1" or "on"
    /// as true and anything else, null included, as false.
    /// </summary>
    [BindProperty]
    public string strPdfDocumentProperty { get; set; }

    /// <summary>
    /// Holds the language the form had before editing; OnGet loads it and OnPost moves it to the
    /// saved culture.
    /// </summary>
    [BindProperty]
    public string strOldFormLanguage { get; set; }

    [BindProperty]
    public string strPdfPageSize { get; set; }

    [BindProperty]
    public List<SelectListItem> listPdfPageSize { get; set; }

    [BindProperty]
    public string strCulture { get; set; }

    [BindProperty]
    public List<SelectListItem> listCulture { get; set; }

    [BindProperty]
    public string strFormRemark { get; set; }

    /// <summary>
    /// 表单可用的语言
    /// </summary>
    private static readonly string[] arrCulture = { AppConst.ZH_CN, "zh-TW", AppConst.EN_US };

    /// <summary>
    /// 显示表单的名称、打印与导出设置、语言与备注
    /// </summary>
    public void OnGet()
    {
      // The UserLib cookie, or an empty string when it is absent, is checked; on false the handler
      // stops before touching any form data.
      if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
      {
        return;
      }
      FlowFormData flowFormData = null;
      // The DAO fills flowFormData through the ref argument; it stays null when no form matches
      // the id.
      FlowFormDao.GetFormModelByFormId(intFormId, ref flowFormData);
      if (flowFormData == null)
      {
        strMessage = _stringLocalizer["form_does_not_exist"];
        // Option lists are still built so the page can render, with nothing selected.
        InitList();
        return;
      }
      FormSetting formSetting = FormSetting.FromXml(flowFormData.FormSetting);
      // Five elements are read from each array: index 0 is the margin choice and 1 to 4 are top,
      // bottom, left and right, the same order JoinMargins receives in OnPost.
      string[] arrDocxMargins = FormSetting.SplitMargins(formSetting.DocxMargins), arrPdfMargins = FormSetting.SplitMargins(formSetting.PdfMargins);
      strFormName = flowFormData.FormName;
      isLandscapePrint = formSetting.LandscapePrint;
      strTableBorderColor = formSetting.TableBorderColor;
      strTableBorderListViewColor = formSetting.TableBorderListViewColor;
      strDocxPageSize = formSetting.DocxPageSize;
      (strDocxMargins, strDocxCustomMarginsTop, strDocxCustomMarginsBottom, strDocxCustomMarginsLeft, strDocxCustomMarginsRight)
        = (arrDocxMargins[0], arrDocxMargins[1], arrDocxMargins[2], arrDocxMargins[3], arrDocxMargins[4]);
      strDocxPageBreak = formSetting.DocxPageBreak;
      strPdfDocumentProperty = formSetting.PdfDocumentProperty ? "true" : "false";
      strPdfPageSize = formSetting.PdfPageSize;
      (strPdfMargins, strPdfCustomMarginsTop, strPdfCustomMarginsBottom, strPdfCustomMarginsLeft, strPdfCustomMarginsRight)
        = (arrPdfMargins[0], arrPdfMargins[1], arrPdfMargins[2], arrPdfMargins[3], arrPdfMargins[4]);
      strPdfPageNumberTemplate = formSetting.PdfPageNumberTemplate;
      strPdfPageNumberPosition = formSetting.PdfPageNumberPosition;
      // Both start at the stored language, so the dropdown shows it and the old value is kept for
      // comparison.
      strCulture = strOldFormLanguage = flowFormData.FormLanguage;
      strFormRemark = flowFormData.FormRemark;
      InitList();
    }

    /// <summary>
    /// 保存表单的名称、打印与导出设置、语言与备注
    /// </summary>
    public void OnPost()
    {
      if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
      {
        return;
      }
      // Runs before validation so every early return still renders the lists, selected by the
      // posted values.
      InitList();
      FlowFormData flowFormData = null;
      FlowFormDao.GetFormModelByFormId(intFormId, ref flowFormData);
      if (flowFormData == null)
      {
        strMessage = _stringLocalizer["form_does_not_exist"];
        return;
      }
      // Whitespace-only names are rejected; accepted names are trimmed before saving.
      if (string.IsNullOrWhiteSpace(strFormName))
      {
        strMessage = _stringLocalizer["form_name_required"];
        return;
      }
      // Exact string match against the three allowed codes, so a code differing only in letter
      // case is rejected.
      if (!arrCulture.Contains(strCulture))
      {
        strMessage = _stringLocalizer["form_culture_invalid"];
        return;
      }
      flowFormData.FormName = strFormName.Trim();
      flowFormData.FormLanguage = strCulture;
      // A missing remark is stored as an empty string rather than null.
      flowFormData.FormRemark = strFormRemark ?? "";
      // A fresh FormSetting is serialized, so the XML is rebuilt rather than merged; properties
      // not assigned here keep their default values.
      flowFormData.FormSetting = new FormSetting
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
      }.ToXml();
      FlowFormDao.UpdateName(flowFormData);
      // Keeps the re-rendered page treating the just-saved culture as the current language.
      strOldFormLanguage = strCulture;
      strMessage = _stringLocalizer["form_saved"];
    }

    /// <summary>
    /// 纸张大小与语言的选项
    /// </summary>
    private void InitList()
    {
      // Text and value are both the size name; the item equal to the bound value is marked
      // selected.
      listDocxPageSize = FormSetting.PageSizes.Select(size => new SelectListItem(size, size, size == strDocxPageSize)).ToList();
      listPdfPageSize = FormSetting.PageSizes.Select(size => new SelectListItem(size, size, size == strPdfPageSize)).ToList();
      // Each code becomes a CultureInfo; the value is culture.Name and the text comes from
      // FormatNativeName.
      listCulture = arrCulture.Select(culture => new CultureInfo(culture))
        .Select(culture => new SelectListItem(FormatNativeName(culture.EnglishName, culture.NativeName), culture.Name, culture.Name == strCulture)).ToList();
      // Edition flags are refreshed on every call and read by the view.
      isBusinessOrEnterpriseEdition = ExpressOA.Utility.IsBusinessOrEnterpriseEdition();
      isPowerUltimate = ExpressOA.Utility.IsPowerUltimate();
      isExportToPdfSupported = ExpressOA.Utility.IsExportToPdfSupported();
    }


    public bool isBusinessOrEnterpriseEdition;
    public bool isPowerUltimate;
    public bool isExportToPdfSupported;
    public string strMessage;

    public string FormatCentimeter()
    {
      // Replaces the literal "{0}" in the localized text; for example "{0} cm" with FormCentimeter
      // 1 gives "1 cm".
      return _stringLocalizer["Centimeter"].Value.Replace("{0}", Convert.ToString(_Configures.FormCentimeter));
    }

    public string FormatNativeName(string name, string nativeName) 
    {
      // Equal names appear once, as in "English (United States)"; otherwise both names are joined
      // with a hyphen.
      return name == nativeName ? name : $"{name}-{nativeName}";
    }
  }
}
