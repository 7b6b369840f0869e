using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.form
{

  /// <summary>
  /// Sign-in is required for every handler, and the anti-forgery check runs only on unsafe methods
  /// such as POST, so OnGet needs no token.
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
    /// SupportsGet lets form_id bind from the query or route on GET; the other bound properties are
    /// filled only on POST.
    /// </summary>
    [BindProperty(Name = "form_id", SupportsGet = true)]
    public int intFormId { get; set; }

    [BindProperty]
    public string strFormName { get; set; }

    /// <summary>
    /// An unchecked checkbox posts nothing, so this binds as false rather than failing.
    /// </summary>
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

    /// <summary>
    /// Despite the str prefix this is a bool, and it becomes false when the box is left unchecked.
    /// </summary>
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

    [BindProperty]
    public string strPdfDocumentProperty { get; set; }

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

    public void OnGet()
    {}

    public void OnPost()
    {}


    /// <summary>
    /// Plain public fields are never model-bound, so posted values cannot set these flags or the
    /// message.
    /// </summary>
    public bool isBusinessOrEnterpriseEdition;
    public bool isPowerUltimate;
    public bool isExportToPdfSupported;
    public string strMessage;

    public string FormatCentimeter()
    {
      return default(string);
    }

    public string FormatNativeName(string name, string nativeName) 
    {
      return default(string);
    }
  }
}
