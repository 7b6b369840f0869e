/*
 * Looks up a user's calendar events through a CommonBuilder bound to the calendar module and the
 * Default connection. It returns an empty list unless IsManagedUser accepts that user.
 */
using System.Globalization;

namespace ExpressOA.Pages.office.calendar.@managed
{
    /// <summary>
    /// 管理的用户日历（页面的另一半）
    /// </summary>
    public partial class userModel
    {
        private HostConfig _HostConfig => new(HttpContext);

        private static string GetModuleName() => "calendar";

        private static string GetConnectionName() => "Default";

        private static string GetCurrentCulture() => CultureInfo.CurrentUICulture.Name;

        /// <summary>
        /// 用户的日程；不在管理范围内时为空列表
        /// </summary>
        private object GetEventsList(string strUserId)
        {
            CommonBuilder commonBuilder = new(_HostConfig, GetModuleName(), GetConnectionName());
            // A new builder is made on each call, and the managed check and the event query both
            // run on that same instance.
            return commonBuilder.IsManagedUser(strUserId) ? commonBuilder.GetEventsList(strUserId) : new List<object>();
        }
    }
}
