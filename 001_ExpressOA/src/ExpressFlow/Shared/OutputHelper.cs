/*
 * Formats signer details for form output.
 */
namespace ExpressFlow.Shared
{
    /// <summary>
    /// 表单输出的文字
    /// </summary>
    public static class OutputHelper
    {
        /// <summary>
        /// 签章人信息：“身份：姓名（职务）”，没有身份或职务时略去该部分；没有姓名时为空字符串
        /// </summary>
        public static string FormatUserInfo(string userName, string leaderTitle, string userType)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return string.Empty;
            }
            // Example: name N, title T and type U give "U：N（T）". Without a title this becomes
            // "U：N", and without a type "N（T）".
            string strInfo = string.IsNullOrEmpty(leaderTitle) ? userName : $"{userName}（{leaderTitle}）";
            return string.IsNullOrEmpty(userType) ? strInfo : $"{userType}：{strInfo}";
        }
    }
}
