/*
 * Carries a flow's attachment list back to a caller: FlowQueryFilesResult wraps a return code,
 * error text and elapsed time around a list of FlowFileItem records, each describing one stored
 * file.
 */
namespace Brasator.FlowCore.Developer
{
    public class FlowQueryFilesResult
    {
        public string ReturnCode { get; set; } = null!;

        /// <summary>
        /// Starts null rather than empty, so readers must check it before iterating.
        /// </summary>
        public List<FlowFileItem> FlowFilesList { get; set; } = null!;

        public string ErrorMessage { get; set; } = null!;

        public string TotalMilliseconds { get; set; } = null!;
    }

    public class FlowFileItem
    {
        public long AttachId { get; set; }

        public string AttachType { get; set; } = null!;

        public string AttachmentId { get; set; } = null!;

        public string Name { get; set; } = null!;

        public string UserId { get; set; } = null!;

        public string UserName { get; set; } = null!;

        public string DeptName { get; set; } = null!;

        public DateTime? AddTime { get; set; } = null!;

        public string AddIp { get; set; } = null!;

        public string AddRemark { get; set; } = null!;

        public string ContentType { get; set; } = null!; 

        public long? ContentLength { get; set; } = null!;

        public string FileGuid { get; set; } = null!;

        /// <summary>
        /// Starts true and stays true unless the producer sets it false.
        /// </summary>
        public bool DeleteFlag { get; set; } = true;
    }
}
