/*
 * Draws a captcha string onto a 120×40 white PNG, with six randomly colored noise lines and each
 * character drawn in a random color and at a random height. The result comes back as bytes, a
 * Base64 string or a stream. BuildImage does the drawing. GenerateImageAsByteArray encodes that
 * image to PNG and disposes it, and the other two public methods wrap those bytes.
 */
using System.IO;

using SkiaSharp;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 验证码图形生成器
    /// </summary>
    public class CaptchaGenerator
    {
        // Captcha Code Image Settings
        SKColor[] textColors = {SKColors.LightGray, SKColors.Red, SKColors.DarkBlue, SKColors.Green,
                  SKColors.Orange, SKColors.Brown, SKColors.DarkCyan, SKColors.Purple};
        private int imageWidth = 120;
        private int imageHeight = 40;
        private int fontSize = 14;

        public string GenerateBase64Png(string captchaCode)
        {
            return Convert.ToBase64String(GenerateImageAsByteArray(captchaCode));
        }

        public byte[] GenerateImageAsByteArray(string captchaCode)
        {
            using SKImage image = BuildImage(captchaCode);
            using SKData data = image.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }

        public Stream GenerateImageAsStream(string captchaCode)
        {
            return new MemoryStream(GenerateImageAsByteArray(captchaCode));
        }

        protected SKImage BuildImage(string captchaCode)
        {
            Random random = new Random();
            using SKSurface surface = SKSurface.Create(new SKImageInfo(imageWidth, imageHeight));
            SKCanvas canvas = surface.Canvas;
            canvas.Clear(SKColors.White);

            // 干扰线
            using (SKPaint linePaint = new SKPaint { IsAntialias = true, StrokeWidth = 1 })
            {
                for (int i = 0; i < 6; i++)
                {
                    // Noise lines may use any of the eight colors, including LightGray at index 0.
                    linePaint.Color = textColors[random.Next(textColors.Length)];
                    canvas.DrawLine(random.Next(imageWidth), random.Next(imageHeight), random.Next(imageWidth), random.Next(imageHeight), linePaint);
                }
            }

            // 字符逐个绘制，颜色与上下位置随机
            using SKFont font = new SKFont(SKTypeface.Default, fontSize * 2);
            using SKPaint textPaint = new SKPaint { IsAntialias = true };
            // Each character gets an equal slot: a four-character code gives 120 / 4 = 30 px. For
            // an empty code, Math.Max substitutes 1 so the division never hits zero, and only the
            // noise lines are drawn.
            float charWidth = (float)imageWidth / Math.Max(captchaCode.Length, 1);
            for (int i = 0; i < captchaCode.Length; i++)
            {
                // 1 + Next(7) yields indices 1 to 7, so text is never drawn in LightGray.
                textPaint.Color = textColors[1 + random.Next(textColors.Length - 1)];
                // x is the slot start plus 4 px (4, 34, 64, 94 for four characters). The baseline
                // is 32 minus 0 to 5, so it falls between 27 and 32 px, with the font at size 28.
                canvas.DrawText(captchaCode[i].ToString(), charWidth * i + 4, imageHeight - 8 - random.Next(6), font, textPaint);
            }
            return surface.Snapshot();
        }

    }
}
