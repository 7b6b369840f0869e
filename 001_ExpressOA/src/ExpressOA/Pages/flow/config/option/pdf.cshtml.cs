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
            // 已保存的设置（系统参数 Pdf*）
            strPdfDocumentProperty = Brasator.FlowCore.Data.SysParaDao.GetPara("PdfDocumentProperty") ?? "";
            strPdfMargins = Brasator.FlowCore.Data.SysParaDao.GetPara("PdfMargins") ?? "";
            strPdfCustomMarginsTop = Brasator.FlowCore.Data.SysParaDao.GetPara("PdfCustomMarginsTop") ?? "";
            strPdfCustomMarginsBottom = Brasator.FlowCore.Data.SysParaDao.GetPara("PdfCustomMarginsBottom") ?? "";
            strPdfCustomMarginsLeft = Brasator.FlowCore.Data.SysParaDao.GetPara("PdfCustomMarginsLeft") ?? "";
            strPdfCustomMarginsRight = Brasator.FlowCore.Data.SysParaDao.GetPara("PdfCustomMarginsRight") ?? "";
            strPdfPageNumberTemplate = Brasator.FlowCore.Data.SysParaDao.GetPara("PdfPageNumberTemplate") ?? "";
            strPdfPageNumberPosition = Brasator.FlowCore.Data.SysParaDao.GetPara("PdfPageNumberPosition") ?? "";
            strPdfDocumentSecurity = Brasator.FlowCore.Data.SysParaDao.GetPara("PdfDocumentSecurity") ?? "";
            strPdfFont = Brasator.FlowCore.Data.SysParaDao.GetPara("PdfFont") ?? "";
        }

        public void OnPost()
        {
            // 边距为点数（FormatCentimeter 换算为厘米），须为数字或留空
            foreach (string strMargin in new[] { strPdfMargins, strPdfCustomMarginsTop, strPdfCustomMarginsBottom, strPdfCustomMarginsLeft, strPdfCustomMarginsRight })
            {
                if (!string.IsNullOrWhiteSpace(strMargin) && !decimal.TryParse(strMargin, out _))
                {
                    strMessage = _stringLocalizer["flow.option.pdf.margin_invalid"];
                    return;
                }
            }
            Brasator.FlowCore.Data.SysParaDao.SetPara("PdfDocumentProperty", strPdfDocumentProperty ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PdfMargins", strPdfMargins?.Trim() ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PdfCustomMarginsTop", strPdfCustomMarginsTop?.Trim() ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PdfCustomMarginsBottom", strPdfCustomMarginsBottom?.Trim() ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PdfCustomMarginsLeft", strPdfCustomMarginsLeft?.Trim() ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PdfCustomMarginsRight", strPdfCustomMarginsRight?.Trim() ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PdfPageNumberTemplate", strPdfPageNumberTemplate ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PdfPageNumberPosition", strPdfPageNumberPosition ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PdfDocumentSecurity", strPdfDocumentSecurity ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PdfFont", strPdfFont ?? "");
            strMessage = _stringLocalizer["flow.option.pdf.saved"];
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
