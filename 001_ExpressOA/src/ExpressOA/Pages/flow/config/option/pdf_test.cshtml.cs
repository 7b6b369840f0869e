using System;
using System.IO;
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
    /// Renders a fixed sample approval form as a PDF so staff can check the converter output
    /// without a real application.
    /// </summary>
    [Authorize]
    public class pdf_testModel : PageModel
    {
        public string strMessage;

        public ActionResult OnGet()
        {
            // The converter is built per request with the WebKit engine, so no options carry over
            // between test renders.
            HTMLConverter objHTMLConverter = new HTMLConverter(HTMLConverter.HtmlRenderingEngine.WebKit);
            objHTMLConverter.Options.PdfDocumentOptions.ShowHeader = true;
            //设置文档属性
            objHTMLConverter.Options.PdfDocumentInformation.Title = "申请单";
            objHTMLConverter.Options.PdfDocumentInformation.Author = "申请人";
            objHTMLConverter.Options.PdfDocumentInformation.Subject = "Generating PDF using AspNetCore 2.1";
            objHTMLConverter.Options.PdfDocumentInformation.Keywords = "htmltopdf htmltopdfcsharp c#htmltopdf htmltopdfconverter htmltopdfasp.net";
            //设置页边距
            objHTMLConverter.Options.PdfDocumentOptions.LeftMargin = 0;
            objHTMLConverter.Options.PdfDocumentOptions.RightMargin = 0;
            objHTMLConverter.Options.PdfDocumentOptions.TopMargin = 0;
            objHTMLConverter.Options.PdfDocumentOptions.BottomMargin = 0;

            // The markup is self-contained except for the logo, which uses a root-relative src.
            // Whether it appears depends on how the converter resolves that path, because no base
            // URL is passed.
            var htmls = @"<!DOCTYPE html><html class='expand'><head><meta charset='utf-8'><meta http-equiv='content-language' content='utf-8'><meta http-equiv='x-ua-compatible' content='IE=11' /><title></title><style>*{margin: 0;padding: 0;box-sizing: border-box;font-family: '微软雅黑';}#form{width: 794px;}</style></head> <body><div id='form'><table style='width: 100%;border-collapse: collapse;' border='0' cellspacing='0' cellpadding='5'><tr height='40'><td><table style='width: 100%;'><tr height='40'><td width='35%'><img style='width: 140px' src='/images/logo.png' alt='' /></td><td align='center' width='40%' style='color:#000;font-size: 26px;font-weight: bold;'>申请单</td><td width='10%'>编号：</td><td width='15%'></td></tr></table></td></tr>"
            + "<tr height='50'><td align='center' style='color:#000;font-size: 26px;font-weight: bold;'>流程申请单</td></tr>"
            + "<tr><td align='center'><table style='width: 100%;border:1px solid #3f3f3f;border-collapse: collapse;' border='0' cellspacing='0' cellpadding='8'>"
            + "<tr height='50'><td align='center' colspan='6' style='border:1px solid #3f3f3f;color:#252525;font-size: 16px;'></td></tr>"
            + "<tr height='50'><td align='center' colspan='6' style='border:1px solid #3f3f3f;color:#252525;font-size: 16px;'>出国（境）审批表</td></tr>"
            + "<tr height='50'><td align='center' height='50' width='150px' style='border:1px solid #3f3f3f;'>姓名</td><td align='center' width='150px' style='border:1px solid #3f3f3f;font-size: 14px'></td>"
            + "<td align='center' style='border:1px solid #3f3f3f;'>性别</td><td align='center' style='border:1px solid #3f3f3f;font-size: 14px;'></td><td align='center' style='border:1px solid #3f3f3f;'>出生日期</td><td align='center' style='border:1px solid #3f3f3f;font-size: 14px;'></td></tr>"
            + "</table></td></tr>"
            + "<tr height='50'><td align='center' out width='100%!important'><table style='width: 100%;border:1px solid #3f3f3f;border-collapse: collapse;' border='0' cellspacing='0' cellpadding='8'>"
            + "<tr height='50'><td align='center' width='150px;' style='border:1px solid #3f3f3f;'>现所在单位及职务</td><td style='border:1px solid #3f3f3f;font-size: 14px'></td>"
            + "<td align='center' width='110px;' style='border:1px solid #3f3f3f;'>职/衔等级</td><td colspan='2' style='border:1px solid #3f3f3f;font-size: 14px'></td></tr>"
            + "<tr height='50'><td bgcolor='#F2F2F2' align='center' height='50' width='150px;' style='border:1px solid #3f3f3f;'>申请事由</td><td style='border:1px solid #3f3f3f;font-size: 14px' colspan='4'></td></tr>"
            + "<tr height='50'><td bgcolor='#F2F2F2' align='center' height='50' width='150px' style='border:1px solid #3f3f3f;'>拟前往单位</td><td style='border:1px solid #3f3f3f;'></td>"
            + "<td align='center' width='110px;' style='border:1px solid #3f3f3f;'>前往国家或地区</td><td colspan='2' style='border:1px solid #3f3f3f;'></td></tr>"
            + "<tr height='50'><td align='center' height='50' width='150px;' style='border:1px solid #3f3f3f;'>出发时间</td><td style='border:1px solid #3f3f3f;font-size: 14px'></td>"
            + "<td align='center' width='110px;' style='border:1px solid #3f3f3f;'>现去台湾次数</td><td  width='70px;' style='border:1px solid #3f3f3f;color:red'></td><td colspan='2' style='border:1px solid #3f3f3f;text-align: left;'>（填写本表前往前一年内）</td></tr>"
            +"</table></td></tr></table></div></body></html>";



            // The converter returns the whole document as a byte array, so the full PDF is held in
            // memory.
            var pdf = objHTMLConverter.ConvertHtmlString(htmls);
            var memoryStream = new MemoryStream();
            memoryStream.Write(pdf, 0, pdf.Length);
            // fileDownloadName also sets a Content-Disposition for the file result. The inline
            // header added below lets the browser open the file in place.
            var fileContentResult = File(
               fileContents: memoryStream.ToArray(),
               contentType: System.Net.Mime.MediaTypeNames.Application.Pdf,
               fileDownloadName: "申请单.pdf"
               );

            Response.Headers.Add("Content-Disposition", new[] { $"inline; filename=申请单.pdf" });
            // nosniff makes the browser use the declared application/pdf type instead of guessing
            // from the bytes.
            Response.Headers.Add("X-Content-Type-Options", new[] { "nosniff" });
            return fileContentResult;
        }
    }
}
