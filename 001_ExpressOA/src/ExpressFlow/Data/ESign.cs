namespace ExpressFlow.Data
{
    /// <summary>
    /// 用户的电子签章设置（org_user.esign_color、esign_tip_size）
    /// </summary>
    public class ESign
    {
        /// <summary>
        /// 签章颜色（如 #000000）
        /// </summary>
        public string e_color { get; set; }

        /// <summary>
        /// 笔迹大小
        /// </summary>
        public int e_tip_size { get; set; }
    }
}
