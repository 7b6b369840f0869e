/*
 * Describes up to three form layouts for a flow: FlowQueryFormsModelResult pairs FormName,
 * FormName2 and FormName3 with matching lists of FlowFormField entries, alongside ids, existence
 * flags, return code, error text and elapsed time.
 */
namespace Brasator.FlowCore.Developer
{
    public class FlowQueryFormsModelResult
    {
        public string ReturnCode { get; set; } = null!;

        public int FlowId { get; set; }

        public long WorkflowId { get; set; }

        /// <summary>
        /// Both existence flags start true and stay true unless the producer clears them.
        /// </summary>
        public bool IsFlowTypeExist { get; set; } = true;

        public bool IsWorkflowExist { get; set; } = true;

        public string FormName { get; set; } = null!;

        public string FormName2 { get; set; } = null!;

        public string FormName3 { get; set; } = null!;

        public List<FlowFormField> FormModel { get; set; } = null!;

        public List<FlowFormField> FormModel2 { get; set; } = null!;

        public List<FlowFormField> FormModel3 { get; set; } = null!;

        public string ErrorMessage { get; set; } = null!;

        public string TotalMilliseconds { get; set; } = null!;
    }

    public class FlowFormField
    {
        public int SequenceId { get; set; }
        public string FieldId { get; set; } = null!;
        public string FieldName { get; set; } = null!;
        public string ControlType { get; set; } = null!;
    }
}
