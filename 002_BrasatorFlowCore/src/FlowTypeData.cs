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
        /// 表单编号
        /// </summary>
        public int FormId { get; set; }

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
