/*
 * Carries a submitted signature setting, with colour and tip size as raw strings, unlike ESign
 * whose tip size is an int.
 */
namespace ExpressFlow.Data
{
    /// <summary>
    /// 提交的电子签章设置
    /// </summary>
    public class ESignPostData
    {
        public string esign_color { get; set; }

        public string esign_tip_size { get; set; }

        /// <summary>
        /// 设置的用户（登录帐号）
        /// </summary>
        public string esign_actor_id { get; set; }

        public string esign_actor_name { get; set; }
    }
}
