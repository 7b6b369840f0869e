/*
 * Holds one flow type record as plain settable properties with no logic of its own, its names
 * matching the org_flow_type columns plus SORT_NAME for the category name. Numeric columns are
 * typed int and text columns string. NEW_USER and NEW_DEPT keep id lists as text, in the
 * comma-wrapped form given in NEW_USER's summary. The three form ids FORM_ID, FORM_ID2 and
 * FORM_ID3 sit side by side.
 */
namespace ExpressOA.Model
{
    /// <summary>
    /// 流程类型（org_flow_type 的一行）
    /// </summary>
    public class FlowType
    {
        public int FLOW_ID { get; set; }
        public string FLOW_NAME { get; set; }
        public int SORT_ID { get; set; }
        public string FLOW_NO { get; set; }
        /// <summary>
        /// 流程类型（1、2、3）
        /// </summary>
        public int FLOW_TYPE { get; set; }
        public string SUBFLOW { get; set; }
        public int FORM_ID { get; set; }
        public int FORM_ID2 { get; set; }
        public int FORM_ID3 { get; set; }
        public string AUTO_NAME { get; set; }
        public int AUTO_LEN { get; set; }
        public int AUTO_COUNTER { get; set; }
        public string AUTO_EDIT { get; set; }
        /// <summary>
        /// 可以新建的人员、部门（",1,5,"）
        /// </summary>
        public string NEW_USER { get; set; }
        public string NEW_DEPT { get; set; }
        public string RULE_OTHER { get; set; }
        public string FLOW_DESC { get; set; }
        public string FLOW_DOC { get; set; }
        public int COPY_FLAG { get; set; }
        public int QUERY_EXCEL { get; set; }
        public int PINDX { get; set; }
        public int PRINT_MODEL { get; set; }
        public int DOCX_SPLIT_PRINT { get; set; }
        public int PDF_SPLIT_PRINT { get; set; }
        public int PRINT_TEMPLATE_SIGNATURE { get; set; }
        public int PRINT_TEMPLATE_ATTACH { get; set; }
        public int PRINT_TEMPLATE_COMMENT { get; set; }
        public int PRINT_TEMPLATE_DIAGRAM { get; set; }
        /// <summary>
        /// 分类名称
        /// </summary>
        public string SORT_NAME { get; set; }
    }
}
