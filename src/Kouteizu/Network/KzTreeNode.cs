using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Kouteizu.DataType;

namespace Kouteizu.Network
{
    /// <summary>
    /// A row of one of the schedule's trees. Nodes are made and placed by KZCommand.
    /// </summary>
    public class KzTreeNode
    {
        internal readonly List<KzTreeNode> nodes = new List<KzTreeNode>();
        internal readonly List<AbstractBar> bars = new List<AbstractBar>();

        internal KzTreeNode(TreeId treeId, KzTreeNode parent, bool isGroupNode)
        {
            TreeId = treeId;
            Parent = parent;
            IsGroupNode = isGroupNode;
            S_STORED_NODEID = Guid.NewGuid();
        }

        /// <summary>
        /// The children, in order.
        /// </summary>
        public ReadOnlyCollection<KzTreeNode> Nodes { get { return nodes.AsReadOnly(); } }
        /// <summary>
        /// Null at a root.
        /// </summary>
        public KzTreeNode Parent { get; private set; }
        /// <summary>
        /// 0 at a root; one more than the parent's below it.
        /// </summary>
        public int Level { get { return Parent == null ? 0 : Parent.Level + 1; } }
        /// <summary>
        /// The position in Parent.Nodes; 0 at a root.
        /// </summary>
        public int Index { get { return Parent == null ? 0 : Parent.nodes.IndexOf(this); } }
        public bool IsGroupNode { get; private set; }
        public TreeId TreeId { get; private set; }
        /// <summary>
        /// The bars on this node, in order.
        /// </summary>
        public ReadOnlyCollection<AbstractBar> AbstractBars { get { return bars.AsReadOnly(); } }

        public Guid S_STORED_NODEID { get; set; }
        public string S_NAME { get; set; }

        /// <summary>
        /// Copies the stored values, S_STORED_NODEID included, to node; its place in the tree and its
        /// bars are left as they are.
        /// </summary>
        public void CopyTo(KzTreeNode node)
        {
            node.S_NAME = S_NAME;
            node.S_STORED_NODEID = S_STORED_NODEID;
        }
    }
}
