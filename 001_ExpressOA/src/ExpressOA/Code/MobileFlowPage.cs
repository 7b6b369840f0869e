/*
 * Lets a mobile Razor page reuse a desktop page model's handler. Run gives the desktop model the
 * mobile PageContext and copies matching public members from mobile to desktop. It then runs the
 * handler and copies the members back, so the mobile page holds the results. Copy matches members
 * by name and writes a value only to a writable field or property whose type accepts it.
 */
using System;
using System.Reflection;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Code
{
    /// <summary>
    /// 手机端流程页面：由同名的桌面页面办理（两页同名的公开字段与属性办理前后互相复制）
    /// </summary>
    public static class MobileFlowPage
    {
        public static T Run<T>(PageModel mobile, T desktop, Action<T> handler) where T : PageModel
        {
            desktop.PageContext = mobile.PageContext;
            Copy(mobile, desktop);
            handler(desktop);
            Copy(desktop, mobile);
            return desktop;
        }

        private static void Copy(object from, object to)
        {
            // DeclaredOnly limits copying to members declared on each page's own class, so
            // inherited PageModel members are skipped; indexers are skipped too, and null is
            // written only to targets that are not value types.
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (MemberInfo member in from.GetType().GetMembers(flags))
            {
                object value;
                if (member is System.Reflection.FieldInfo field)
                    value = field.GetValue(from);
                else if (member is PropertyInfo property && property.CanRead && property.GetIndexParameters().Length == 0)
                    value = property.GetValue(from);
                else
                    continue;
                MemberInfo target = Array.Find(to.GetType().GetMember(member.Name, flags), m => m is System.Reflection.FieldInfo || m is PropertyInfo);
                if (target is System.Reflection.FieldInfo toField && !toField.IsInitOnly && (value == null ? !toField.FieldType.IsValueType : toField.FieldType.IsInstanceOfType(value)))
                    toField.SetValue(to, value);
                else if (target is PropertyInfo toProperty && toProperty.CanWrite && (value == null ? !toProperty.PropertyType.IsValueType : toProperty.PropertyType.IsInstanceOfType(value)))
                    toProperty.SetValue(to, value);
            }
        }
    }
}
