/*
 * Carries a merged signature: the signed control, the image download URL, the preview image path
 * and the signing time.
 */
namespace ExpressFlow.Shared.Objects
{
    /// <summary>
    /// 并入表单的签章信息
    /// </summary>
    public class AppSignData
    {
        public string item_id { get; set; }

        public string download_url { get; set; }

        public string preview_image { get; set; }

        public string sign_time { get; set; }
    }
}
