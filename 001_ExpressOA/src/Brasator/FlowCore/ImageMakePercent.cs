namespace Brasator.FlowCore
{
    /// <summary>
    /// Summary description for ImageMakePercent
    /// </summary>
    public class ImageMakePercent
    {   
        /// <summary>
        /// 百分比图片制作
        /// </summary>
        /// <param name="tempPercent">进度百分比</param>
        public static string Make(int tempPercent)
        {
            // The percentage is an int, so fractions must be rounded by the caller before the
            // call.
            return null;
        }
    }
}
