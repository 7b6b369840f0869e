namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单数据库的表：编号列写作“表.列”
    /// </summary>
    public static class Domain
    {
        /// <summary>
        /// 表单（视图 wf_form）
        /// </summary>
        public static class WFForm
        {
            public const string Id = "wf_form.id";
        }
    }
}
