/*
 * Renders flow_attach.strBarCodeString as a 300×90 CODE 128 barcode with margin 1, encodes it as
 * PNG through SkiaSharp, and returns it as an image/png file.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using ZXing;
using ZXing.QrCode;


namespace ExpressOA.Pages.flow.attach
{
    [Authorize]
    public class barcodeModel : PageModel
    {
        public FileResult OnGet()
        {

            BarcodeWriter<SkiaSharp.SKBitmap> writer = new()
            {
                Renderer = new SkiaBarcodeRenderer(),
                Format = BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions
                {
                    Width = 300,
                    Height = 90,
                    Margin = 1
                }
            };

            Log.Debug("code128 completed!");

            // ToArray copies the PNG bytes, so the returned file stays valid after the bitmap and
            // stream are disposed.
            using (var portraitBitmap = writer.Write(flow_attach.strBarCodeString))
            using (MemoryStream imageStream = new())       // 定义一个data内存输出流
            {
                portraitBitmap.Encode(imageStream, SkiaSharp.SKEncodedImageFormat.Png, 100);
                // 使用图象数据返回图象结果
                return File(imageStream.ToArray(), "image/png");
            }

        }
    }
}
