using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using ExpressOA.Code;
using ExpressOA.Base;
using Brasator.Print;
using Brasator.Common;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.flow.config.option
{
    /// <summary>
    /// Page model for the print-service PDF settings. Its fields and margin formatting mirror the
    /// PDF options page.
    /// </summary>
    [Authorize]
    public class print_pdfModel : PageModel
    {
        private readonly IStringLocalizer<print_pdfModel> _stringLocalizer;

        public print_pdfModel(IStringLocalizer<print_pdfModel> stringLocalizer)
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
        /// <summary>
        /// This default is the text the page shows while no preload setting has been chosen.
        /// </summary>
        public string strPrintPreload = "无";

        public void OnGet()
        {
        }

        public void OnPost()
        {
        }

        /// <summary>
        /// Points to centimetres, rounded to two digits plus a trailing period: 72 points gives
        /// "03.", and a null value gives "00.". Non-numeric text throws FormatException.
        /// </summary>
        public string FormatCentimeter() {
            return (Convert.ToDecimal(2.54) / 72 * Convert.ToDecimal(strPdfMargins)).ToString("00") + ".";
        }
    }
}
