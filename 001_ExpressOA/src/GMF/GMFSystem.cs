namespace GMF
{
    /// <summary>
    /// 模块名
    /// </summary>
    public static class GMFSystem
    {
        /// <summary>
        /// 协同办公（组织机构）模块
        /// </summary>
        public const string LICENSE_TB_COLLABORATION_PCC = "COLLABORATION_PCC";
    }
}
