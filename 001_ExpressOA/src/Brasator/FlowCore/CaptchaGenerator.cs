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
        /// <summary>
        /// Image size is in pixels and fixed per instance; there are no setters, so every captcha
        /// shares one size.
        /// </summary>
        private int imageWidth = 120;
        private int imageHeight = 40;
        private int fontSize = 14;

        public string GenerateBase64Png(string captchaCode)
        {
            return null;
        }

        /// <summary>
        /// Byte array, stream and Base64 outputs are different encodings of the image built from
        /// the same captcha code.
        /// </summary>
        public byte[] GenerateImageAsByteArray(string captchaCode)
        {
            return null;
        }

        public Stream GenerateImageAsStream(string captchaCode)
        {
            return null;
        }

        protected SKImage BuildImage(string captchaCode)
        {
            return null;
        }

    }
}
