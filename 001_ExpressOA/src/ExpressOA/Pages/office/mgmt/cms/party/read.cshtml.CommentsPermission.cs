/*
 * Builds the "view,reply" permission pair from the comment mode alone: Yes gives "Yes,Yes", and
 * any other mode gives "No,No". Status, post id and key do not change the result.
 */
namespace ExpressOA.Pages.office.mgmt.cms.party
{
    public partial class readModel
    {
        /// <summary>
        /// 评论权限 "可看,可回复"（Y / N）：文章允许评论（CommentMode 为 Y）时都可以
        /// </summary>
        private string Get_Comments_Permission(string strCommentMode, string strStatus, string strPostId, string strKey)
        {
            string strAllow = strCommentMode == Code.AppConstant.Yes ? Code.AppConstant.Yes : Code.AppConstant.No;
            return strAllow + "," + strAllow;
        }
    }
}
