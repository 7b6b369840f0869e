/*
 * Produces a PNG thumbnail for an image attachment and caches it under the office files thumbnail
 * folder, named by strGuid and size. It makes a new thumbnail only when the attachment is newer
 * than the cached file.
 */
using Brasator.FlowCore.Office;
using SkiaSharp;

namespace ExpressOA.Pages.office.attach
{
    /// <summary>
    /// 图片缩略图（页面的另一半）
    /// </summary>
    public partial class thumbnailModel
    {
        private HostConfig _HostConfig => new(HttpContext);

        /// <summary>
        /// 生成（或取已生成的）PNG 缩略图：宽高不大于 w、h（缺省 400×300），不放大；不是图片时为 null
        /// </summary>
        private string GetThumbnailPath(string strAttachmentPath, int intWidth, int intHeight)
        {
            if (!System.IO.File.Exists(strAttachmentPath))
            {
                return null;
            }
            // Sizes of zero or less fall back to the page defaults, and larger sizes are capped at
            // 2000, so a requested width of 5000 becomes 2000.
            intWidth = intWidth > 0 ? Math.Min(intWidth, 2000) : intThumbnailWidth;
            intHeight = intHeight > 0 ? Math.Min(intHeight, 2000) : intThumbnailHeight;
            string strThumbnailPath = Path.Combine(OfficeStorage.OfficeFilesPath, "thumbnail", Path.GetFileName(strGuid) + "_" + intWidth + "x" + intHeight + ".png");
            // Reuses the cached file when it was written no earlier than the attachment.
            if (System.IO.File.Exists(strThumbnailPath) && System.IO.File.GetLastWriteTimeUtc(strThumbnailPath) >= System.IO.File.GetLastWriteTimeUtc(strAttachmentPath))
            {
                return strThumbnailPath;
            }
            using SKBitmap bitmap = SKBitmap.Decode(strAttachmentPath);
            // Decode returns null for data it cannot read as an image, so a non-image gives null.
            if (bitmap == null)
            {
                return null;
            }
            // The scale never exceeds 1, so images are not enlarged. For example, 1600x1200 into
            // 400x300 scales by 0.25 to 400x300, while 200x100 stays 200x100.
            float scale = Math.Min(1f, Math.Min((float)intWidth / bitmap.Width, (float)intHeight / bitmap.Height));
            using SKBitmap thumbnail = bitmap.Resize(new SKImageInfo(Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale))), new SKSamplingOptions(SKCubicResampler.Mitchell));
            Directory.CreateDirectory(Path.GetDirectoryName(strThumbnailPath));
            using (FileStream stream = new(strThumbnailPath, FileMode.Create))
            {
                thumbnail.Encode(stream, SKEncodedImageFormat.Png, 100);
            }
            return strThumbnailPath;
        }
    }
}
