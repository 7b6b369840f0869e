/*
 * Renders a completion progress bar through Global.MakeProgressBar, passing the percent as text
 * and flagging completion only at exactly 100.
 */
namespace ExpressOA.Pages.office.team
{
    /// <summary>
    /// 团队工作（页面的另一半）
    /// </summary>
    public partial class workModel
    {
        /// <summary>
        /// 完成进度条
        /// </summary>
        public string MakePercentImage(int completedPercent)
        {
            return Global.MakeProgressBar(completedPercent.ToString(), completedPercent == 100);
        }
    }
}
