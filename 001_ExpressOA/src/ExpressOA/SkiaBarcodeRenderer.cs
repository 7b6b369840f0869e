/*
 * Draws a ZXing bit matrix as a SkiaSharp bitmap for BarcodeWriter<SKBitmap>, using one pixel per
 * matrix cell.
 */
using SkiaSharp;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace ExpressOA
{
    /// <summary>
    /// ZXing 条码矩阵画为 SkiaSharp 位图（黑白方块），供 BarcodeWriter&lt;SKBitmap&gt; 使用
    /// </summary>
    public class SkiaBarcodeRenderer : IBarcodeRenderer<SKBitmap>
    {
        public SKBitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        /// <summary>
        /// options is not read, so size and margin come only from the matrix the writer has already
        /// built: a 25x25 matrix gives a 25x25-pixel bitmap. The caller owns the returned bitmap
        /// and must dispose it.
        /// </summary>
        public SKBitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            SKBitmap bitmap = new SKBitmap(matrix.Width, matrix.Height);
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    // Set bits become black pixels; all other pixels are white.
                    bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
                }
            }
            return bitmap;
        }
    }
}
