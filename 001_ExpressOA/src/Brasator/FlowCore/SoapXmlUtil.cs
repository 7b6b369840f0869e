/*
 * Builds and reads the parameter XML used for requests and responses. On the writing side,
 * Init(root, version) starts a fresh document, AddNode and AddAttribute grow it in place, and
 * ToString serialises it. On the reading side, Init(xml) or ToXmlNode parses text to a root node,
 * and GetNode, GetNodes and GetValue look up entries below it. The methods share no state; new
 * nodes always come from parent.OwnerDocument, so they belong to the parent's document.
 */
using System.Xml;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 请求/应答 XML 的读写：根节点带 version 属性；参数节点为 PARAM（name/value/key 等属性），
    /// 值按 name 属性（取 value 属性，没有时取节点文本）或按节点名（取节点文本）读出
    /// </summary>
    public static class SoapXmlUtil
    {
        public const string PARAMETER_VERSION_20 = "2.0";
        public const string NODE_TYPE_INFO_CALL_MODULE = "CALL_MODULE";
        public const string NODE_TYPE_INFO_CONFIG_PARAMETER = "CONFIG_PARAMETER";
        public const string NODE_TYPE_INFO_CALL_SECURITY = "CALL_SECURITY";
        public const string NODE_TYPE_INFO_RESULT = "RESULT";
        public const string NODE_TYPE_INFO_DOCUMENT = "DOCUMENT";
        public const string NODE_COLUMN_TYPE_INFO = "COLUMN";
        public const string NODE_BIZ_DOC_CONTENT = "BIZ_DOC_CONTENT";
        public const string MODULE_TYPE_ATTRIBUTE = "type";
        public const string NODE_NAME_ATTRIBUTE = "name";
        public const string NODE_VALUE_ATTRIBUTE = "value";
        public const string NODE_KEY_ATTRIBUTE = "key";
        public const string PARAMETER_ERROR_MSG = "ERROR_MSG";

        /// <summary>
        /// 参数节点名
        /// </summary>
        public const string NODE_TYPE_PARAM = "PARAM";

        /// <summary>
        /// 新文档的根节点
        /// </summary>
        public static XmlNode Init(string root, string version)
        {
            // Each call makes a separate XmlDocument, and the returned root reaches it through
            // OwnerDocument, which AddNode relies on.
            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement(root);
            element.SetAttribute("version", version);
            doc.AppendChild(element);
            return element;
        }

        /// <summary>
        /// 读入 XML，返回根节点；空或不是 XML 时为 null
        /// </summary>
        public static XmlNode Init(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            // Only XmlException is turned into null; any other exception from loading reaches the
            // caller.
            try
            {
                // With XmlResolver null, external DTDs and entities named in the text are not
                // fetched while loading.
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(xml);
                return doc.DocumentElement;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        public static XmlNode ToXmlNode(string xml)
        {
            return Init(xml);
        }

        /// <summary>
        /// 加一个名为 nodeType 的子节点
        /// </summary>
        public static XmlNode AddNode(string nodeType, XmlNode parent)
        {
            XmlNode node = parent.OwnerDocument.CreateElement(nodeType);
            parent.AppendChild(node);
            return node;
        }

        /// <summary>
        /// 加一个参数节点：attributes 每项为 { 属性名, 值 }，inner 为节点内容（可为 CDATA）
        /// </summary>
        public static XmlNode AddNode(object[][] attributes, XmlNode parent, string inner)
        {
            XmlNode node = AddNode(NODE_TYPE_PARAM, parent);
            // Each attribute row is read by index as { name, value }, so a row needs at least two
            // items; any later items are ignored.
            foreach (object[] attribute in attributes)
                AddAttribute(Convert.ToString(attribute[0]), Convert.ToString(attribute[1]), node);
            if (!string.IsNullOrEmpty(inner))
                node.InnerXml = inner;
            return node;
        }

        public static void AddAttribute(string name, string value, XmlNode node)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = value ?? "";
            node.Attributes.Append(attribute);
        }

        /// <summary>
        /// 节点（含下级）的 XML 文本
        /// </summary>
        public static string ToString(XmlNode node)
        {
            return node?.OuterXml ?? "";
        }

        /// <summary>
        /// path 所指的下级节点（也可是节点本身的名称）；没有时为 null
        /// </summary>
        public static XmlNode GetNode(string path, XmlNode node)
        {
            if (node == null)
                return null;
            // Lookup order is the node itself when its name equals path, then the relative XPath,
            // then any descendant of that name. For example, "RESULT" under
            // <ROOT><A><RESULT/></A></ROOT> is found only by the .// step.
            return node.Name == path ? node : node.SelectSingleNode(path) ?? node.SelectSingleNode(".//" + path);
        }

        /// <summary>
        /// path 所指的全部下级节点；没有时为空数组
        /// </summary>
        public static XmlNode[] GetNodes(string path, XmlNode node)
        {
            if (node == null)
                return Array.Empty<XmlNode>();
            // Unlike GetNode, path is used as given, with no self match and no descendant
            // fallback.
            return node.SelectNodes(path).Cast<XmlNode>().ToArray();
        }

        /// <summary>
        /// 名为 name 的参数值（name 属性相同的节点的 value 属性或文本，或名为 name 的节点的文本）；没有时为空串
        /// </summary>
        public static string GetValue(string name, XmlNode node)
        {
            // name is placed inside a single-quoted XPath literal, so a name that contains a quote
            // is refused and yields an empty string.
            if (node == null || string.IsNullOrEmpty(name) || name.Contains('\''))
                return "";
            // A descendant with a matching name attribute wins first, and its value attribute is
            // preferred: <PARAM name="ERROR_MSG" value="x">y</PARAM> gives "x", and without value
            // it gives "y".
            XmlNode param = node.SelectSingleNode(".//*[@" + NODE_NAME_ATTRIBUTE + "='" + name + "']");
            if (param != null)
                return param.Attributes[NODE_VALUE_ATTRIBUTE]?.Value ?? param.InnerText;
            // This fallback runs only when no name attribute matches: it takes the text of the
            // first descendant element called name.
            XmlNode element = node.SelectSingleNode(".//" + name);
            return element?.InnerText ?? "";
        }
    }
}
