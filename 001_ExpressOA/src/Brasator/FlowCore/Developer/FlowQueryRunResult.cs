/*
 * Carries the outcome of one flow-run query as plain settable properties: lookup and permission
 * flags, timing text, workflow and flow identity, starter details, and run dates. It holds no
 * logic of its own; callers fill it in and read it back.
 */
using System;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    ///     运行查询
    /// </summary>
    public class FlowQueryRunResult
    {
        public string ReturnCode { get; set; }

        /// <summary>
        /// Starts false, as does the permission flag below, so a new instance reports a missing run
        /// with no view or print right until a caller sets them.
        /// </summary>
        public bool IsExist { get; set; } = false;

        public bool IsHaveViewOrPrintPermissions { get; set; } = false;

        /// <summary>
        /// Split printing starts enabled for both DOCX and PDF output unless a caller turns it off.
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
        /// If never set, this stays at DateTime.MinValue, while the nullable EndTime and
        /// ArchiveTime stay null instead.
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
