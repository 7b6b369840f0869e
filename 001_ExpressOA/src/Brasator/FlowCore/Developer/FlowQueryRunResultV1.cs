/*
 * Holds the same flow-run query result as FlowQueryRunResult, with matching member names, types
 * and defaults. Because it is a separate class with no shared base type, an instance cannot be
 * passed where FlowQueryRunResult is expected, and values have to be moved property by property.
 */
using System;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    ///     运行查询
    /// </summary>
    public class FlowQueryRunResultV1
    {
        public string ReturnCode { get; set; }

        /// <summary>
        /// Both the existence and permission flags default to false, so a fresh object claims no
        /// run found and no access until these are set.
        /// </summary>
        public bool IsExist { get; set; } = false;

        public bool IsHaveViewOrPrintPermissions { get; set; } = false;

        /// <summary>
        /// The DOCX and PDF split-print flags default to true.
        /// </summary>
        public bool DocxSplitPrint { get; set; } = true;

        public bool PdfSplitPrint { get; set; } = true;

        /// <summary>
        ///     错误
        /// </summary>
        public string ErrorMessage { get; set; }

        public string TotalMilliseconds { get; set; }

        public long WorkflowId { get; set; }

        public string WorkflowName { get; set; }

        public long AutoCounter { get; set; }

        public int FlowId { get; set; }

        public string FlowName { get; set; }

        public int FlowType { get; set; }

        public string FormName { get; set; }

        public string FormName2 { get; set; }

        public string FormName3 { get; set; }

        public string BeginUser { get; set; }

        public string BeginUserName { get; set; }

        public string BeginDeptName { get; set; }

        /// <summary>
        /// Being a non-nullable DateTime, this defaults to DateTime.MinValue when unset; EndTime
        /// and ArchiveTime below may be null.
        /// </summary>
        public DateTime RunTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string RunIp { get; set; }

        public string AttachmentId { get; set; }

        public int Status { get; set; }

        public int DelFlag { get; set; }

        public long TeamId { get; set; }

        public DateTime? ArchiveTime { get; set; }
    }
}
