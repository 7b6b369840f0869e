/*
 * Maps form attachments: each row is an org_attachment file linked to a form through
 * form_js_attachment_id, with rows flagged deleted left out, and file_guid exposed as id so
 * MDQuery.WhereId matches on it.
 */
namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单的附件（表单 form_js_attachment_id 下的文件，编号为 org_attachment.file_guid）
    /// </summary>
    public class MDFormFile : MDRecord
    {
        public string id;

        public string name;

        public int form_id;

        protected internal override string Source =>
            "SELECT a.file_guid AS id, a.name, f.form_id FROM org_attachment a JOIN org_flow_form f ON f.form_js_attachment_id = a.attachment_id WHERE a.delete_flag = false";
    }
}
