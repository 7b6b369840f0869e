namespace Brasator.FlowCore
{
    /// <summary>
    /// Summary description for TreeItems
    /// </summary>
    public class TreeItems
    {
        /// <summary>
        /// Nodes are matched by this Id, so each node in one tree should carry a distinct value.
        /// </summary>
        public string nodeId;        //结点的Id（主键）
        public string nodeText;      //节点显示的标签
        public string icon;          //节点前的图标，不设置将使用默认的
        public bool expanded;      //是否为展开状态，默认false
        public bool selected;      //是否为被选中，默认false
        /// <summary>
        /// Child nodes nest to any depth; a leaf may leave this null or set an empty list.
        /// </summary>
        public System.Collections.Generic.List<TreeItems> child;
        /// <summary>
        /// Kept as a plain string, so callers decide what it holds when the node is clicked.
        /// </summary>
        public string nodeClicked;
    }
}
