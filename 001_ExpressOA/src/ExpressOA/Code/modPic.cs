/*
 * Scales one CMS attachment image to a fixed height, with the width following the aspect ratio,
 * and writes it as a quality-90 JPEG to Files/Temp under the working directory. The ref arguments
 * carry back the original size, the scale factor and the new height. They are left untouched when
 * the lookup or decoding fails.
 */
using SkiaSharp;

namespace ExpressOA.Code
{
    /// <summary>
    /// 首页图片：把文章的一张图片缩放后存为 Files/Temp 下的 JPEG
    /// （高 310 为 HomeTop400_310{临时 guid}.jpg，高 110 为 HomeBottom200_110{临时 guid}.jpg）
    /// </summary>
    public class modPic
    {
        private readonly HttpContext httpContext;

        public modPic(HttpContext httpContext)
        {
            this.httpContext = httpContext;
        }

        /// <summary>
        /// 缩放图片 photo（文章文件的 guid）到高 intMaxHeight；返回错误信息（成功为空），并给出原图与新图的尺寸
        /// </summary>
        public string getPhotoInfo(string strPhoto, ref double dblHeight, ref double dblNumber, ref double dblPictureInfoHeight, ref double dblWidth, int intMaxHeight)
        {
            // Only attachments of type cms are looked up; an unknown guid returns "photo not
            // found".
            object objPath = Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(Base.Common.InitConnectString(), CommandType.Text,
                "SELECT file_path FROM org_attachment WHERE attach_type = 'cms' AND file_guid = @file_guid", new Microsoft.Data.SqlClient.SqlParameter("@file_guid", strPhoto ?? ""));
            if (objPath == null)
                return "photo not found";
            using SKBitmap bitmap = SKBitmap.Decode(Models.CmsPosts.FileContent(Convert.ToString(objPath)));
            if (bitmap == null)
                return "not an image";
            dblHeight = bitmap.Height;
            dblWidth = bitmap.Width;
            // For example, a 620-high, 800-wide image with intMaxHeight 310 gives 0.5 and a
            // 400-wide result; Math.Max below keeps the width at least 1.
            dblNumber = (double)intMaxHeight / bitmap.Height;
            dblPictureInfoHeight = intMaxHeight;
            using SKBitmap resized = bitmap.Resize(new SKImageInfo(Math.Max(1, (int)(bitmap.Width * dblNumber)), intMaxHeight), SKSamplingOptions.Default);
            string strDir = Path.Combine(Directory.GetCurrentDirectory(), "Files/Temp/");
            Directory.CreateDirectory(strDir);
            // Any height other than 310 uses the bottom prefix. The strTempGuid query value ends
            // the name, and File.Create overwrites an existing file of that name.
            string strName = (intMaxHeight == 310 ? "HomeTop400_310" : "HomeBottom200_110") + httpContext.Request.Query["strTempGuid"] + ".jpg";
            using FileStream stream = File.Create(Path.Combine(strDir, strName));
            resized.Encode(stream, SKEncodedImageFormat.Jpeg, 90);
            return "";
        }
    }
}
