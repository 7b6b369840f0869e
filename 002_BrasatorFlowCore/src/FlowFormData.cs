namespace Brasator.FlowCore
{
    /// <summary>
    /// 表单数据
    /// </summary>
    public class FlowFormData
    {
        /// <summary>
        /// 表单Id
        /// </summary>
        public int FormId { get; set; }

        /// <summary>
        /// 表单名称
        /// </summary>
        public string FormName { get; set; }

        /// <summary>
        /// 语言
        /// </summary>
        public string FormLanguage { get; set; }

        /// <summary>
        /// 表单模型
        /// </summary>
        public string FormModel { get; set; }

        /// <summary>
        /// 表单设置
        /// </summary>
        public string FormSetting { get; set; }

        /// <summary>
        /// 附件位置(JS/CSS)
        /// </summary>
        public string FormJsAttachmentId { get; set; }

        /// <summary>
        /// 脚本
        /// </summary>
        public string FormScript { get; set; }

        /// <summary>
        /// CSS样式(Html)
        /// </summary>
        public string FormCssHtml { get; set; }

        /// <summary>
        /// CSS样式(Docx)
        /// </summary>
        public string FormCssDocx { get; set; }

        /// <summary>
        /// CSS样式(Pdf)
        /// </summary>
        public string FormCssPdf { get; set; }

        /// <summary>
        /// 页眉(Pdf)
        /// </summary>
        public string FormHeaderPdf { get; set; }

        /// <summary>
        /// 页脚(Pdf)
        /// </summary>
        public string FormFooterPdf { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string FormRemark { get; set; }
    }
}
