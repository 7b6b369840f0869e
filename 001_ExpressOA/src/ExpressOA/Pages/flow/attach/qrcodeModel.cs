/*
 * Renders flow_attach.strBarCodeString, the same shared value the barcode page uses, as a 90×90 QR
 * code with no margin. The image is encoded as PNG through SkiaSharp and returned as an image/png
 * file.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using ZXing;
using ZXing.QrCode;

namespace ExpressOA.Pages.flow.attach
{
    [Authorize]
    public class qrcodeModel : PageModel
    {
        public FileResult OnGet()
        {


            BarcodeWriter<SkiaSharp.SKBitmap> writer = new BarcodeWriter<SkiaSharp.SKBitmap>
            {
                Renderer = new SkiaBarcodeRenderer(),
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions
                {
                    Height = 90,
                    Width = 90,
                    Margin = 0
                }
            };

            Log.Debug("QR_CODE completed!");

            // The bitmap and stream are disposed on leaving the using blocks; the bytes returned
            // were copied out by ToArray first.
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
