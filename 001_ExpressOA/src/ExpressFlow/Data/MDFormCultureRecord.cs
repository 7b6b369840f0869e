using Brasator.FlowCore;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单的语言信息：选项、语言、说明、标识与显示名称
    /// </summary>
    public class MDFormCultureRecord
    {
        /// <summary>
        /// 表单的选项（设置）
        /// </summary>
        public string option { get; set; }

        /// <summary>
        /// 表单的语言（如 zh-CN）
        /// </summary>
        public string language { get; set; }

        /// <summary>
        /// 说明（表单备注）
        /// </summary>
        public string notice { get; set; }

        /// <summary>
        /// 表单的唯一标识（表单编号）
        /// </summary>
        public string uni_name { get; set; }

        /// <summary>
        /// 显示名称（表单名称）
        /// </summary>
        public string display_name { get; set; }

        /// <summary>
        /// 表单数据的语言信息
        /// </summary>
        public static MDFormCultureRecord From(FlowFormData form)
        {
            return new MDFormCultureRecord
            {
                option = form.FormSetting ?? "",
                language = form.FormLanguage ?? "",
                notice = form.FormRemark ?? "",
                uni_name = form.FormId.ToString(),
                display_name = form.FormName
            };
        }
    }
}
