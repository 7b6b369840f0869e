/*
 * Writes a flat name-to-value set into a REQUEST element and reads such XML back into a model by
 * reflection. Attributes and leaf elements are matched to writable properties by name, ignoring
 * underscores and case. The CONDATE value uses the round-trip "o" format on write and
 * RoundtripKind on read, so its kind or offset survives the trip.
 */
using System.Xml.Linq;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 请求的 XML：CreateBaseXml 把数据（名 -> 值）写成 REQUEST 元素（操作人、年月、时间为属性），VXmlToModel 按名（去掉下划线，不分大小写）填入模型的属性
    /// </summary>
    public static class RequestHelper
    {
        public static string CreateBaseXml<T>(string userId, T data, string yearMonth, DateTime time) where T : IEnumerable<KeyValuePair<string, object>>
        {
            // A null userId is written as an empty USER_ID attribute. Each item key becomes an
            // element name, so keys must be valid XML names or XElement throws.
            XElement root = new XElement("REQUEST", new XAttribute("USER_ID", userId ?? ""), new XAttribute("YM", yearMonth), new XAttribute("CONDATE", time.ToString("o")));
            // A value that is itself a sequence of pairs becomes a nested element with one child
            // per pair. Any other value is written as its string form, so a null value becomes
            // empty text.
            foreach (KeyValuePair<string, object> item in data)
                root.Add(new XElement(item.Key, item.Value is IEnumerable<KeyValuePair<string, object>> children
                    ? children.Select(child => new XElement(child.Key, child.Value)) : (object)Convert.ToString(item.Value)));
            return root.ToString();
        }

        public static T VXmlToModel<T>(string xml) where T : new()
        {
            T model = new T();
            XElement root = XElement.Parse(xml);
            // Attributes come first, then only elements without children, so nested lists written
            // by CreateBaseXml are not read back.
            IEnumerable<(string Name, string Value)> values = root.Attributes().Select(a => (a.Name.LocalName, a.Value))
                .Concat(root.Elements().Where(e => !e.HasElements).Select(e => (e.Name.LocalName, e.Value)));
            foreach ((string name, string value) in values)
            {
                // Removing underscores lets USER_ID fill UserId and CONDATE fill ConDate. Names
                // with no matching property are ignored.
                var property = typeof(T).GetProperties().FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, name.Replace("_", ""), StringComparison.OrdinalIgnoreCase));
                // An empty value leaves the property at its default, so a blank attribute never
                // overwrites anything.
                if (property == null || string.IsNullOrEmpty(value))
                    continue;
                // A nullable property, such as long?, is converted to its underlying type.
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // Convert.ChangeType throws on text that does not parse as the target type, and so
                // does DateTime.Parse.
                property.SetValue(model, type == typeof(DateTime) ? DateTime.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind) : Convert.ChangeType(value, type));
            }
            return model;
        }
    }
}
