/*
 * Reads the stream from its current position to the end into memory, then returns those bytes
 * unchanged when SkiaSharp's SKCodec recognizes an image format; SKCodec.Create gives null
 * otherwise.
 */
using SkiaSharp;

namespace ExpressOA.Code.Misc
{
    /// <summary>
    /// 文件格式检查
    /// </summary>
    public static class FileFormat
    {
        /// <summary>
        /// 读出图片内容；不是可识别的图片时返回 null
        /// </summary>
        public static byte[] GetRightImage(Stream stream)
        {
            using MemoryStream memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            byte[] bytes = memoryStream.ToArray();
            using SKCodec codec = SKCodec.Create(new MemoryStream(bytes));
            return codec == null ? null : bytes;
        }
    }
}
