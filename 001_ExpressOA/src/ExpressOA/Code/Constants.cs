namespace ExpressOA.Code
{
    /// <summary>
    /// 表单与流程的代码
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// 流程步骤表中草稿步骤的列
        /// </summary>
        public const string FormDraftId = "DraftStepId";

        /// <summary>
        /// 删除学习文章的表单
        /// </summary>
        public const string Form_Del_CmsLearning = "cms_learning_del";

        /// <summary>
        /// 修改文章的表单
        /// </summary>
        public const string Form_Edit_CmsPost = "cms_post_edit";
    }
}
