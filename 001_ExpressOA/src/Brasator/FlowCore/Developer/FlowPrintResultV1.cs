/*
 * Same print outcome shape as FlowPrintResult but without the presigned download and preview URLs;
 * every string starts null and IsExist starts true.
 */
namespace Brasator.FlowCore.Developer
{
    public class FlowPrintResultV1
    {
        public string ReturnCode { get; set; } = null!;

        public bool IsExist { get; set; } = true;

        public string ReturnAttachId { get; set; } = null!;

        public string ReturnFileName { get; set; } = null!;

        public string ErrorMessage { get; set; } = null!;

        public string TotalMilliseconds { get; set; } = null!;
    }
}
