using System;

using SkiaSharp;

namespace Brasator.FlowCore
{
    /// <summary>
    /// Summary description for ImageHelper
    /// </summary>
    public class ImageHelper
    {
        /// <summary>
        /// Paths are taken as given; no directory is added to them here.
        /// </summary>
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

        /// <summary>
        /// The result comes back through the ref argument, not as a return value.
        /// </summary>
        public static void MakeBarCodeBase64(string strBarCode, ref string strPngBase64)
        {
        }

        public static SKImage MakeMobileWebQrCode(string strQrContent)
        {
            return null;
        }

        /// <summary>
        /// The size is passed as a string, so the caller formats it; the one-argument overload
        /// takes no size.
        /// </summary>
        public static  byte[] MakeQrCode(string strQrContent, string strQrCodeSize)
        {
            return null;
        }

        public static byte[] MakeQrCode(string strQrContent)
        {
            return null;
        }

        /// <summary>
        /// As with the barcode variant, the Base64 text is written to the ref argument.
        /// </summary>
        public static void MakeQrCodeBase64(string strQrContent, ref string strPngBase64)
        {
        }

        public static string IdGenerator()
        {
            return null;
        }
    }
}
