/*
 * Provides a connector test page whose POST handler sends a test verification code by SMS. It
 * finds the signed-in user from the NameIdentifier claim and uses the secure mobile number, or the
 * ordinary mobile number when that is empty. It then sends a random code through SmsService and
 * returns the service's sent flag and error message as JSON.
 */
using ExpressOA.Base;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Brasator.FlowCore;

namespace ExpressOA.Pages.system.connector
{

    [ValidateAntiForgeryToken]
    [Authorize]
    public class indexModel : PageModel
    {
        public void OnGet()
        {

        }

        /// <summary>
        /// 向当前用户的安全手机（没有则为手机）发送一条测试验证码，报告短信服务的应答
        /// </summary>
        public async Task<ActionResult> OnPostSendSms()
        {
            DataTable dtbUser = Brasator.FlowCore.Data.UserDao.SelectByUserId(User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value);
            string strMobile = dtbUser.Rows.Count == 0 ? "" : dtbUser.Rows[0]["secure_mobile"].ToString();
            // The fallback applies only when a user row was found; with no row, strMobile stays
            // empty and the handler returns "No mobile number".
            if (string.IsNullOrEmpty(strMobile) && dtbUser.Rows.Count > 0)
            {
                strMobile = dtbUser.Rows[0]["mobile"].ToString();
            }
            if (string.IsNullOrEmpty(strMobile))
            {
                return new JsonResult(new { result = false, message = "No mobile number" });
            }
            // The upper bound is exclusive, so the code lies in 100000–999999 and always has six
            // digits.
            string strCode = System.Security.Cryptography.RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            Belsalia.FlowCore.SmsResponse response = await new Belsalia.FlowCore.SmsService().SendCodeAsync(strMobile, strCode);
            return new JsonResult(new { result = response.IsSent, message = response.ErrorMessage });
        }
    }
}
