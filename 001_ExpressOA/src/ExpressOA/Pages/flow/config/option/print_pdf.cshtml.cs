using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using ExpressOA.Code;
using ExpressOA.Base;
using Brasator.Print;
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
            // 已保存的设置（系统参数 PrintPdf*）
            strPdfDocumentProperty = Brasator.FlowCore.Data.SysParaDao.GetPara("PrintPdfDocumentProperty") ?? "";
            strPdfMargins = Brasator.FlowCore.Data.SysParaDao.GetPara("PrintPdfMargins") ?? "";
            strPdfCustomMarginsTop = Brasator.FlowCore.Data.SysParaDao.GetPara("PrintPdfCustomMarginsTop") ?? "";
            strPdfCustomMarginsBottom = Brasator.FlowCore.Data.SysParaDao.GetPara("PrintPdfCustomMarginsBottom") ?? "";
            strPdfCustomMarginsLeft = Brasator.FlowCore.Data.SysParaDao.GetPara("PrintPdfCustomMarginsLeft") ?? "";
            strPdfCustomMarginsRight = Brasator.FlowCore.Data.SysParaDao.GetPara("PrintPdfCustomMarginsRight") ?? "";
            strPdfPageNumberTemplate = Brasator.FlowCore.Data.SysParaDao.GetPara("PrintPdfPageNumberTemplate") ?? "";
            strPdfPageNumberPosition = Brasator.FlowCore.Data.SysParaDao.GetPara("PrintPdfPageNumberPosition") ?? "";
            strPdfDocumentSecurity = Brasator.FlowCore.Data.SysParaDao.GetPara("PrintPdfDocumentSecurity") ?? "";
            strPdfFont = Brasator.FlowCore.Data.SysParaDao.GetPara("PrintPdfFont") ?? "";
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
            Brasator.FlowCore.Data.SysParaDao.SetPara("PrintPdfDocumentProperty", strPdfDocumentProperty ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PrintPdfMargins", strPdfMargins?.Trim() ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PrintPdfCustomMarginsTop", strPdfCustomMarginsTop?.Trim() ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PrintPdfCustomMarginsBottom", strPdfCustomMarginsBottom?.Trim() ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PrintPdfCustomMarginsLeft", strPdfCustomMarginsLeft?.Trim() ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PrintPdfCustomMarginsRight", strPdfCustomMarginsRight?.Trim() ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PrintPdfPageNumberTemplate", strPdfPageNumberTemplate ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PrintPdfPageNumberPosition", strPdfPageNumberPosition ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PrintPdfDocumentSecurity", strPdfDocumentSecurity ?? "");
            Brasator.FlowCore.Data.SysParaDao.SetPara("PrintPdfFont", strPdfFont ?? "");
            strMessage = _stringLocalizer["flow.option.pdf.saved"];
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
