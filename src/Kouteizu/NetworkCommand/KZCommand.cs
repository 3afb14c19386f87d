using System;
using System.Collections.Generic;
using Kouteizu.DataType;
using Kouteizu.Network;

namespace Kouteizu.NetworkCommand
{
    /// <summary>
    /// One schedule and the commands that change it.
    /// </summary>
    public class KZCommand
    {
        private readonly Dictionary<TreeId, KzTreeNode> roots = new Dictionary<TreeId, KzTreeNode>();

        /// <summary>
        /// Makes one root per tree, a group node at Level 0.
        /// </summary>
        public KZCommand()
        {
            foreach (TreeId treeId in Enum.GetValues(typeof(TreeId)))
            {
                roots[treeId] = new KzTreeNode(treeId, null, true);
            }
        }

        public KzTreeNode GetRootNode(TreeId treeId)
        {
            return roots[treeId];
        }

        /// <summary>
        /// Makes a node with a new S_STORED_NODEID under parent, in parent's tree, at index; -1
        /// appends it.
        /// </summary>
        public KzTreeNode InsertNode(KzTreeNode parent, int index, bool isGroupNode)
        {
            var node = new KzTreeNode(parent.TreeId, parent, isGroupNode);
            parent.nodes.Insert(index == -1 ? parent.nodes.Count : index, node);
            return node;
        }

        /// <summary>
        /// Puts a new group bar on node.
        /// </summary>
        public ActivityBar CreateGroupBar(KzTreeNode node)
        {
            var bar = new ActivityBar(true, false);
            MoveBar(bar, node);
            return bar;
        }

        /// <summary>
        /// Makes a task bar, or a milestone, on no node.
        /// </summary>
        public ActivityBar CreateActivityBar(bool isMilestone)
        {
            return new ActivityBar(false, isMilestone);
        }

        /// <summary>
        /// Takes bar off its node, if any, and appends it to node.
        /// </summary>
        public void MoveBar(AbstractBar bar, KzTreeNode node)
        {
            if (bar.node != null)
            {
                bar.node.bars.Remove(bar);
            }
            node.bars.Add(bar);
            bar.node = node;
        }

        /// <summary>
        /// Links precedence to subsequent; the constraint is listed in both bars' Constraints.
        /// </summary>
        public Constraint CreateConstraint(ActivityBar precedence, ActivityBar subsequent)
        {
            var constraint = new Constraint(precedence, subsequent);
            precedence.constraints.Add(constraint);
            subsequent.constraints.Add(constraint);
            return constraint;
        }

        /// <summary>
        /// Adds a resource bar for resCode to bar at index; -1 appends it.
        /// </summary>
        public ResourceBar InsertResourceBar(ActivityBar bar, int index, string resCode)
        {
            var resourceBar = new ResourceBar(resCode);
            bar.resourceBars.Insert(index == -1 ? bar.resourceBars.Count : index, resourceBar);
            return resourceBar;
        }
    }
}
