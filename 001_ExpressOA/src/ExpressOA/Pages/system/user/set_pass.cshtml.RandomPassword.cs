/*
 * Generates a random password of the given length through RandomString, with all three of its
 * boolean options switched on.
 */
using Brasator.FlowCore;

namespace ExpressOA.Pages.system.user
{
    public partial class set_passModel
    {
        /// <summary>
        /// 生成随机密码（大小写字母、数字与 - _ ~）
        /// </summary>
        private static string RandomPassword(int length)
        {
            return new RandomString(true, true, true).Generate(length);
        }
    }
}
