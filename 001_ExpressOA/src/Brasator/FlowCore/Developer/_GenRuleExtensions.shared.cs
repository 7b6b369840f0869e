/*
 * Plain property bags for operation results: one for posting flow run data, and two classes of
 * identical shape that carry a list of FlowToDo items. Each has a return code, an error message
 * and an elapsed time held as a string, not a number.
 */
using System.Collections.Generic;

namespace Brasator.FlowCore.Developer
{
    public class FlowRunDataPostResult
    {
        public string ReturnCode { get; set; }
        public long WorkflowId { get; set; }
        public bool IsExist { get; set; }
        public bool IsHavePostPermission { get; set; }
        public string AttachmentId { get; set; }
        public string DownloadError { get; set; }
        public string DownloadImageError { get; set; }
        public string DownloadFileError { get; set; }
        public string ErrorMessage { get; set; }
        public string TotalMilliseconds { get; set; }
    }
    /// <summary>
    /// Has the same members as FlowToDoResult but is a separate type, so a change to one does not
    /// carry over to the other.
    /// </summary>
    public class FlowToDoResultV1
    {
        public string ReturnCode { get; set; }
        /// <summary>
        /// With no initializer, this list stays null until it is assigned.
        /// </summary>
        public List<FlowToDo> FlowToDoList { get; set; }
        public string ErrorMessage { get; set; }
        public string TotalMilliseconds { get; set; }
    }
    public class FlowToDoResult
    {
        public string ReturnCode { get; set; }
        public List<FlowToDo> FlowToDoList { get; set; }
        public string ErrorMessage { get; set; }
        public string TotalMilliseconds { get; set; }
    }
}
