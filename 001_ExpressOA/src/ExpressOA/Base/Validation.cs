using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Base
{
    /// <summary>
    /// 页面权限验证
    /// </summary>
    public static class Validation
    {
        /// <summary>
        /// 验证当前用户能否使用该页面：系统管理员角色（不可删除的角色）可以使用；
        /// 否则转到无权限页面并返回 false（旧版的无权限页面 noPrivUrl 在本应用中为 /errors/error403）
        /// </summary>
        /// <param name="strUserLib">旧版的用户权限库（Cookie UserLib）</param>
        /// <param name="page">当前页面</param>
        /// <param name="strNoPrivUrl">旧版的无权限页面</param>
        /// <param name="isEndResponse">旧版的结束输出参数</param>
        public static bool Proving(string strUserLib, PageModel page, string strNoPrivUrl, bool isEndResponse)
        {
            string strUserId = page.User.Identity?.Name ?? "";
            if (Convert.ToInt32(ExpressOA.Data.Funs.DB.ExecuteScalar("SELECT count(*) FROM org_user u JOIN org_role r ON r.role_id = u.role_id WHERE r.no_delete AND u.id::text = @0", strUserId)) > 0)
            {
                return true;
            }
            page.Response.Redirect("/errors/error403");
            return false;
        }
    }
}
