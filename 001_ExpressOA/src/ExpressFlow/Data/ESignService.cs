/*
 * Reads a logged-in user's signature settings and signature images. Settings come from the user's
 * row, which UserColumn fetches once and reuses for later calls. Images come from the sign table
 * and are returned only to participants in the sign's run.
 */
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using ExpressFlow.Shared.Objects;
using ExpressOA.Pages.users;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 用户的电子签章：签章设置（颜色、笔迹大小）与签章图片
    /// </summary>
    public class ESignService
    {
        private readonly LoginUser user;

        private DataRow drUser;

        public ESignService(LoginUser user)
        {
            this.user = user;
        }

        private string UserColumn(string column)
        {
            // The row is loaded on first use. A missing user or row makes every column read as
            // empty, and a missing row is queried again on the next call.
            if (this.drUser == null && this.user.Exists)
            {
                DataTable dtb = UserDao.SelectByUserId(this.user.UserId);
                this.drUser = dtb.Rows.Count > 0 ? dtb.Rows[0] : null;
            }
            return this.drUser == null ? string.Empty : Convert.ToString(this.drUser[column]);
        }

        /// <summary>
        /// 签章颜色；没有设置时为 null
        /// </summary>
        public ESign GetESignColor()
        {
            string strColor = this.UserColumn("esign_color");
            return strColor.Length == 0 ? null : new ESign { e_color = strColor };
        }

        /// <summary>
        /// 笔迹大小；没有设置（或不是整数）时为 null
        /// </summary>
        public ESign GetESignTipSize()
        {
            // A stored value such as "3" gives e_tip_size 3; empty or non-numeric text gives null.
            return int.TryParse(this.UserColumn("esign_tip_size"), out int intTipSize) ? new ESign { e_tip_size = intTipSize } : null;
        }

        /// <summary>
        /// 签章的图片（PNG）；没有该签章或当前用户不是其流程的发起人、经办人时为 null
        /// </summary>
        public byte[] GetESignFile(int signId)
        {
            DataTable dtb = FlowSignDao.SelectBySignId(signId);
            // Checks run in order: the sign exists, the user exists, the run id parses, then
            // participation. Any failure gives null.
            if (dtb.Rows.Count == 0 || !this.user.Exists || !long.TryParse(Convert.ToString(dtb.Rows[0]["run_id"]), out long lngRunId)
                || !WFFormRecord.IsParticipant(lngRunId, this.user.Id))
            {
                return null;
            }
            return ESignDTO.ImageOf(dtb.Rows[0]["sign_data"]);
        }
    }
}
