/*
 * Plain data holder for a flow print outcome: return code, existence flag, produced attachment id
 * and file name, error text, presigned links and elapsed time.
 */
namespace Brasator.FlowCore.Developer
{
    public class FlowPrintResult
    {
        public string ReturnCode { get; set; } = null!;

        /// <summary>
        /// Starts true, so it reads true unless the producer sets it false.
        /// </summary>
        public bool IsExist { get; set; } = true;

        public string ReturnAttachId { get; set; } = null!;

        public string ReturnFileName { get; set; } = null!;

        public string ErrorMessage { get; set; } = null!;

        public string PreSignedDownloadUrl { get; set; } = null!;

        public string PreSignedPreviewUrl { get; set; } = null!;

        public string TotalMilliseconds { get; set; } = null!;
    }
}
