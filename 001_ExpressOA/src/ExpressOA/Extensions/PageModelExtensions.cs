/*
 * Gives legacy flow pages the signed-in user's numeric id and fixed Chinese message texts, handed
 * out as two shared singleton objects.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Extensions
{
    /// <summary>
    /// 旧版流程页面的页面扩展：当前用户编号与提示信息
    /// </summary>
    public static class PageModelExtensions
    {
        /// <summary>
        /// 当前用户编号（org_user.id）；未登录为 0
        /// </summary>
        public static int GetOnlineUserId(this PageModel page)
        {
            // Returns 0 when the page has no user, or the identity name is missing, non-numeric or
            // outside the int range.
            return int.TryParse(page.User?.Identity?.Name, out int intUserId) ? intUserId : 0;
        }

        /// <summary>
        /// Every page gets the same instance; all its texts are constant, so sharing it across
        /// requests carries no per-request state.
        /// </summary>
        public static FlowNotice Notice(this PageModel page) => FlowNotice.Instance;

        public static FlowNoticeLang NoticeLang(this PageModel page) => FlowNoticeLang.Instance;
    }

    /// <summary>
    /// 工作流的提示信息（CallBack、NotSubmit、NotInProcess 与存储过程 FLOW_RUN_CALLBACK_POST、FLOW_RUN_DATA_FINISH 给出的信息相同）
    /// </summary>
    public class FlowNotice
    {
        public static readonly FlowNotice Instance = new FlowNotice();

        public string HaveChildCannotReturn => "当前工作存在子工作，无法回退！";
        public string CallBack => "工作已收回";
        public string WorkCallBack => "工作已被收回";
        public string PrcsNotEditCommmentAttachment => "当前办理人无会签意见附件删除权限！";
        public string AttachmentDeleted => "附件已删除";
        public string PrcsNotEditAttachment => "当前办理人无附件删除权限！";
        public string NotSubmit => "工作已结束或不存在";
        public string NotInProcess => "当前没有离线审批的工作";
        public string RunIsNotExist => "工作不存在！";
        public string NoActPriv => "无当前工作的办理权限！";
        public string FixupEntrust => "工作移交：";
        public string ShiftWork => " 移交给您的工作";
        public string WorkWillBeDo => "您有新的工作需要办理";
    }

    /// <summary>
    /// Further constant texts, reached through NoticeLang and shared the same way as FlowNotice.
    /// </summary>
    public class FlowNoticeLang
    {
        public static readonly FlowNoticeLang Instance = new FlowNoticeLang();

        public string AssociatedNow => "（关联工作）";
        public string IsMainWorkingCannotReturn => "当前工作是主办工作，无法回退！";
        public string Revolve => "流转";
    }
}
