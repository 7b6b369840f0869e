/*
 * Maps a plan status code to a status div, e.g. "1" to 进行中. Unknown codes, null included, produce
 * an empty string so nothing is shown.
 */
namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 单据状态
    /// </summary>
    public class GetEDMSClasses
    {
        /// <summary>
        /// 计划状态的提示（0 未开始，1 进行中，2 已完成，-1 已取消）
        /// </summary>
        public static string GetStatusMessage(string status)
        {
            string strStatus = status switch
            {
                "0" => "未开始",
                "1" => "进行中",
                "2" => "已完成",
                "-1" => "已取消",
                _ => ""
            };
            return strStatus == "" ? "" : "<div class=\"status\">状态：" + strStatus + "</div>";
        }
    }
}
