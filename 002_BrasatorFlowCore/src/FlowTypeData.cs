namespace Brasator.FlowCore
{
    /// <summary>
    /// 流程类型数据
    /// </summary>
    public class FlowTypeData
    {
        /// <summary>
        /// 流程编号
        /// </summary>
        public int FlowId { get; set; }

        /// <summary>
        /// 流程分类编号
        /// </summary>
        public int FlowSort { get; set; }

        /// <summary>
        /// 流程编号（文号）
        /// </summary>
        public string FlowNo { get; set; }

        /// <summary>
        /// 流程名称
        /// </summary>
        public string FlowName { get; set; }

        /// <summary>
        /// 流程类型（1、2、3）
        /// </summary>
        public string FlowType { get; set; }

        /// <summary>
        /// 表单编号
        /// </summary>
        public int FormId { get; set; }

        /// <summary>
        /// 套印表单1编号
        /// </summary>
        public int FormId2 { get; set; }

        /// <summary>
        /// 套印表单2编号
        /// </summary>
        public int FormId3 { get; set; }

        /// <summary>
        /// 子流程
        /// </summary>
        public string SubFlow { get; set; }

        /// <summary>
        /// 自动文号表达式
        /// </summary>
        public string AutoName { get; set; }

        /// <summary>
        /// 自动文号计数器
        /// </summary>
        public string AutoCounter { get; set; }

        /// <summary>
        /// 自动文号长度
        /// </summary>
        public int AutoLen { get; set; }

        /// <summary>
        /// 自动文号可修改
        /// </summary>
        public string AutoEdit { get; set; }

        /// <summary>
        /// 自动文号当前值
        /// </summary>
        public int AutoSn { get; set; }

        /// <summary>
        /// 其它规则
        /// </summary>
        public string RuleOther { get; set; }

        /// <summary>
        /// 流程说明
        /// </summary>
        public string FlowDesc { get; set; }

        /// <summary>
        /// 流程文档
        /// </summary>
        public string FlowDoc { get; set; }

        /// <summary>
        /// 允许复制
        /// </summary>
        public int CopyFlag { get; set; }

        /// <summary>
        /// 允许导出Excel（0、1）
        /// </summary>
        public int QueryExcel { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Pindx { get; set; }

        /// <summary>
        /// 打印方式
        /// </summary>
        public int PrintModel { get; set; }

        /// <summary>
        /// Word分开打印（0、1）
        /// </summary>
        public int DocxSplitPrint { get; set; }

        /// <summary>
        /// PDF分开打印（0、1）
        /// </summary>
        public int PdfSplitPrint { get; set; }

        /// <summary>
        /// 打印签章（0、1）
        /// </summary>
        public int PrintTemplateSignature { get; set; }

        /// <summary>
        /// 打印附件（0、1）
        /// </summary>
        public int PrintTemplateAttach { get; set; }

        /// <summary>
        /// 打印会签意见（0、1）
        /// </summary>
        public int PrintTemplateComment { get; set; }

        /// <summary>
        /// 打印流程图（0、1）
        /// </summary>
        public int PrintTemplateDiagram { get; set; }

        /// <summary>
        /// 流程管理人员
        /// </summary>
        public string ManageUser { get; set; }

        /// <summary>
        /// 流程查询人员
        /// </summary>
        public string QueryUser { get; set; }

        /// <summary>
        /// 标题字段
        /// </summary>
        public string TitleItem { get; set; }

        /// <summary>
        /// 查询字段
        /// </summary>
        public string QueryItem { get; set; }

        /// <summary>
        /// 新建权限(人员)
        /// </summary>
        public string NewUser { get; set; }

        /// <summary>
        /// 新建权限(部门)
        /// </summary>
        public string NewDept { get; set; }
    }
}
