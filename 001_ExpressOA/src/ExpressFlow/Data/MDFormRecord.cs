/*
 * Maps org_flow_form rows for MDDatabase, with form_id as id, form_name as name, and form_setting
 * as option, where COALESCE makes a missing setting an empty string rather than null.
 */
namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单（org_flow_form）：编号、名称与选项（表单的设置）
    /// </summary>
    public class MDFormRecord : MDRecord
    {
        public int id;

        public string name;

        /// <summary>
        /// 表单的选项（form_setting）
        /// </summary>
        public string option;

        protected internal override string Source => "SELECT form_id AS id, form_name AS name, COALESCE(form_setting, '') AS option FROM org_flow_form";
    }
}
