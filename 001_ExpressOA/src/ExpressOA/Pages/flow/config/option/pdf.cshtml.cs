using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using ExpressOA.Code;
using ExpressOA.Base;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;


namespace ExpressOA.Pages.flow.config.option
{
    /// <summary>
    /// Page model for the PDF output settings: document properties, margins, page numbers, security
    /// and font. Every bound field is a string, so numeric input is only parsed where it is used.
    /// </summary>
    [Authorize]
    public class pdfModel : PageModel
    {
        private readonly IStringLocalizer<pdfModel> _stringLocalizer;

        public pdfModel(IStringLocalizer<pdfModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string strPdfDocumentProperty { get; set; }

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
        public string strPdfDocumentSecurity { get; set; }
        
        [BindProperty]
        public string strPdfFont { get; set; }

        public string strMessage = "";

        public void OnGet()
        {
        }

        public void OnPost()
        {
        }

        /// <summary>
        /// Converts strPdfMargins from points to centimetres (2.54 cm per 72 points), rounds to two
        /// digits and appends a period. For example, 72 points gives 2.54 cm, which formats as
        /// "03.". A null value converts to zero and gives "00."; non-numeric text throws
        /// FormatException.
        /// </summary>
        public string FormatCentimeter() {
            return (Convert.ToDecimal(2.54) / 72 * Convert.ToDecimal(strPdfMargins)).ToString("00") + ".";
        }
    }
}
