/*
 * Renders QR codes with ZXing into SkiaSharp images or PNG bytes, and makes random ids.
 * MakeQrCode(string) gets its image from MakeMobileWebQrCode. The remaining members return null or
 * do nothing as shown.
 */
using System;

using SkiaSharp;

namespace Brasator.FlowCore
{
    /// <summary>
    /// Summary description for ImageHelper
    /// </summary>
    public class ImageHelper
    {
        public static Byte[] PngToBytes(string strFilePath)
        {
            return null;
        }

        public static string PngToBase64(string strFilePath)
        {
            return null;
        }

        public static void Base64ToPng(string strBase64Image, string strFilePath)
        {
        }

        public static SKImage MakeBarCode(string strBarCode)
        {
            return null;
        }

        public static void MakeBarCodeBase64(string strBarCode, ref string strPngBase64)
        {
        }

        public static SKImage MakeMobileWebQrCode(string strQrContent)
        {
            // 二维码矩阵由 ZXing 编码，逐点画为黑白方块
            ZXing.Common.BitMatrix matrix = new ZXing.QrCode.QRCodeWriter().encode(strQrContent, ZXing.BarcodeFormat.QR_CODE, 240, 240,
                new Dictionary<ZXing.EncodeHintType, object> { { ZXing.EncodeHintType.MARGIN, 2 }, { ZXing.EncodeHintType.CHARACTER_SET, "UTF-8" } });
            using SKBitmap bitmap = new SKBitmap(matrix.Width, matrix.Height);
            // One pixel per matrix cell: set cells become black and clear cells white. The matrix
            // is requested at 240×240 with a 2-module margin and UTF-8 text, but its own Width and
            // Height decide the bitmap size.
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
                }
            }
            return SKImage.FromBitmap(bitmap);
        }

        public static  byte[] MakeQrCode(string strQrContent, string strQrCodeSize)
        {
            return null;
        }

        public static byte[] MakeQrCode(string strQrContent)
        {
            // PNG 图像
            using SKImage image = MakeMobileWebQrCode(strQrContent);
            using SKData data = image.Encode(SKEncodedImageFormat.Png, 100);
            // ToArray copies the encoded bytes out before the using declarations dispose the data
            // and the image.
            return data.ToArray();
        }

        public static void MakeQrCodeBase64(string strQrContent, ref string strPngBase64)
        {
        }

        /// <summary>
        /// Draws each of the 12 characters from the 36-character set of lowercase letters and
        /// digits using the cryptographic RNG, giving 36^12 ≈ 4.7 × 10^18 possible ids.
        /// </summary>
        public static string IdGenerator()
        {
            // 12 位小写字母与数字的随机串
            return System.Security.Cryptography.RandomNumberGenerator.GetString("abcdefghijklmnopqrstuvwxyz0123456789", 12);
        }
    }
}
