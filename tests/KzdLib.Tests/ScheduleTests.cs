/*
 * Tests KzProjector copying selected subtrees of one KZCommand schedule under a node of another,
 * with bars, resource bars and only the constraints inside the copied set. It covers the merge
 * projections that match source nodes to existing destination nodes by name, the checks on which
 * trees may be combined, and the node extensions that walk, filter and name tree paths. Node and
 * Names keep the set-up and the expected strings short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Kouteizu.DataType;
using Kouteizu.Network;
using Kouteizu.NetworkCommand;
using Xunit;
using ZalriTra.KzdLib.Foundation;
using ZalriTra.KzdLib.KzTools;

namespace ZalriTra.KzdLib.Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// Appends a named node under parent; the default makes a plain, non-group node.
        /// </summary>
        private static KzTreeNode Node(KZCommand command, KzTreeNode parent, string name, bool isGroupNode = false)
        {
            var node = command.InsertNode(parent, -1, isGroupNode);
            node.S_NAME = name;
            return node;
        }

        private static string Names(IEnumerable<KzTreeNode> nodes)
        {
            return string.Join(",", nodes.Select(n => n.S_NAME));
        }

        [Fact]
        public void ProjectCopiesNodesBarsResourcesAndInsideConstraints()
        {
            var src = new KZCommand();
            var dest = new KZCommand();
            var srcRoot = src.GetRootNode(TreeId.WbsTree);
            var group = Node(src, srcRoot, "G", true);
            var a = Node(src, group, "A");
            var b = Node(src, group, "B");
            var x = Node(src, srcRoot, "X");
            var groupBar = src.CreateGroupBar(group);
            var task = src.CreateActivityBar(false);
            src.MoveBar(task, a);
            var milestone = src.CreateActivityBar(true);
            src.MoveBar(milestone, b);
            var outside = src.CreateActivityBar(false);
            src.MoveBar(outside, a);
            // Moving takes the bar off A, so A keeps only the task and the bar sits outside the
            // projected group on X.
            src.MoveBar(outside, x);
            task.S_ES[0] = new DateTime(2024, 1, 2);
            task.S_EF[0] = new DateTime(2024, 1, 5);
            milestone.S_ES[0] = milestone.S_EF[0] = new DateTime(2024, 1, 9);
            groupBar.S_ES[0] = new DateTime(2024, 1, 1);
            groupBar.S_EF[0] = new DateTime(2024, 1, 3);
            src.InsertResourceBar(task, -1, "R2");
            // R2 is appended, then R1 inserted at 0, giving the order R1, R2.
            src.InsertResourceBar(task, 0, "R1");
            src.InsertResourceBar(milestone, -1, "R3");
            src.CreateConstraint(task, milestone).S_TYPE = "SS";
            // This link goes from inside the group to X, outside it, and is expected to be
            // dropped.
            src.CreateConstraint(milestone, outside);

            var destRoot = dest.GetRootNode(TreeId.WbsTree);
            Node(dest, destRoot, "Existing");
            var projector = new KzProjector { SourceKzCommand = src, DestinationKzCommand = dest };
            var result = projector.Project(destRoot, new[] { group }, CancellationToken.None);

            // Nodes G, A and B; the group, task and milestone bars; and only the inside SS link.
            Assert.Equal("node#:3, abar#:3, constraint#:1", result.ToString());
            // The copy is appended after the destination's existing node.
            Assert.Equal("Existing,G", Names(destRoot.Nodes));
            var groupCopy = destRoot.Nodes[1];
            Assert.Same(groupCopy, result.NodeMap[group]);
            Assert.True(groupCopy.IsGroupNode);
            Assert.Equal("A,B", Names(groupCopy.Nodes));
            // Every copied node and activity bar gets a new stored ID rather than the source's.
            Assert.All(result.NodeMap, kv => Assert.NotEqual(kv.Key.S_STORED_NODEID, kv.Value.S_STORED_NODEID));
            Assert.All(result.ActivityBarMap, kv => Assert.NotEqual(kv.Key.S_STORED_BARID, kv.Value.S_STORED_BARID));

            var taskCopy = (ActivityBar)groupCopy.Nodes[0].AbstractBars.Single();
            var milestoneCopy = (ActivityBar)groupCopy.Nodes[1].AbstractBars.Single();
            Assert.Same(taskCopy, result.ActivityBarMap[task]);
            Assert.True(milestoneCopy.IsMilestone());
            Assert.True(((ActivityBar)groupCopy.AbstractBars.Single()).IsGroupBar());
            Assert.Equal(new[] { "R1", "R2" }, taskCopy.ResourceBars.Select(r => r.S_RES_CODE));
            Assert.NotEqual(task.ResourceBars[0].S_STORED_BARID, taskCopy.ResourceBars[0].S_STORED_BARID);
            Assert.Equal(new DateTime(2024, 1, 5), taskCopy.S_EF[0]);

            // The milestone copy keeps just the inside link; one object is listed on both bars.
            var constraint = milestoneCopy.Constraints.Single();
            Assert.Same(constraint, taskCopy.Constraints.Single());
            Assert.Equal("SS", constraint.S_TYPE);
            Assert.Same(taskCopy, constraint.Precedence);
            Assert.Same(milestoneCopy, constraint.Subsequent);

            // From the group bar's start, 2024-01-01, to the milestone's finish, 2024-01-09; the
            // copied dates are unchanged, so both terms match.
            var term = new DateTimeRange(new DateTime(2024, 1, 1), new DateTime(2024, 1, 9));
            Assert.Equal(term, result.GetSourceTerm());
            Assert.Equal(term, result.GetDestinationTerm());
        }

        [Fact]
        public void MergeProjectionsMergeMatchedNodesAndPlaceTheOthers()
        {
            Func<bool, string> project = useSecond =>
            {
                var src = new KZCommand();
                var dest = new KZCommand();
                var srcRoot = src.GetRootNode(TreeId.WbsTree);
                var destRoot = dest.GetRootNode(TreeId.WbsTree);
                // Source root holds C, A and D, with A1 under A; the destination already holds X
                // and A with its own A1.
                foreach (var name in new[] { "C", "A", "D" }) Node(src, srcRoot, name);
                Node(src, srcRoot.Nodes[1], "A1");
                Node(dest, destRoot, "X");
                var existing = Node(dest, destRoot, "A");
                Node(dest, existing, "A1");
                var projector = new KzProjector { SourceKzCommand = src, DestinationKzCommand = dest };
                projector.PrepareNodeProjection = useSecond
                    ? projector.PrepareNodeMergeProjection2(n => n.S_NAME)
                    : projector.PrepareNodeMergeProjection(n => n.S_NAME);
                var result = projector.Project(destRoot, srcRoot.Nodes, CancellationToken.None);
                // Source A is matched by name to the existing node instead of being copied.
                Assert.Same(existing, result.NodeMap[srcRoot.Nodes[1]]);
                // A1 is merged too, so the existing A still has one child.
                Assert.Equal("A1", Names(existing.Nodes));
                return Names(destRoot.Nodes);
            };
            // The first variant appends C and D after the existing nodes; the second places them
            // around the matched A in source order.
            Assert.Equal("X,A,C,D", project(false));
            Assert.Equal("X,C,A,D", project(true));
        }

        [Fact]
        public void ProjectRefusesResourceTreeAndMixedProcedureTree()
        {
            var src = new KZCommand();
            var dest = new KZCommand();
            var projector = new KzProjector { SourceKzCommand = src, DestinationKzCommand = dest };
            // Each call adds a new node "N" under the root of the given source tree.
            Func<TreeId, KzTreeNode> srcNode = id => Node(src, src.GetRootNode(id), "N");
            // Resource-tree nodes are refused outright; procedure nodes may go only into a
            // procedure tree, and WBS nodes not into one.
            Assert.Throws<NotSupportedException>(() => projector.Project(dest.GetRootNode(TreeId.WbsTree), new[] { srcNode(TreeId.ResourceTree) }, CancellationToken.None));
            Assert.Throws<ArgumentException>(() => projector.Project(dest.GetRootNode(TreeId.WbsTree), new[] { srcNode(TreeId.ProcedureTree) }, CancellationToken.None));
            Assert.Throws<ArgumentException>(() => projector.Project(dest.GetRootNode(TreeId.ProcedureTree), new[] { srcNode(TreeId.WbsTree) }, CancellationToken.None));
            projector.Project(dest.GetRootNode(TreeId.ProcedureTree), new[] { srcNode(TreeId.ProcedureTree) }, CancellationToken.None);
            Assert.Equal("N", Names(dest.GetRootNode(TreeId.ProcedureTree).Nodes));
        }

        [Fact]
        public void NodeExtensionsWalkTheTree()
        {
            var command = new KZCommand();
            var root = command.GetRootNode(TreeId.WbsTree);
            root.S_NAME = "root";
            var a = Node(command, root, "A", true);
            var a1 = Node(command, a, "A1", true);
            // The tree is root > A > (A1 > A11, A2), plus B under root.
            var a11 = Node(command, a1, "A11");
            Node(command, a, "A2");
            var b = Node(command, root, "B");

            Assert.Equal("A11,A1,A,root", Names(a11.EnumerateSelfAndAncestors()));
            Assert.Equal(3, a11.Level);
            Assert.Equal(1, b.Index);
            // Descendants come depth-first in child order, excluding the start node.
            Assert.Equal("A,A1,A11,A2,B", Names(root.EnumerateDescendants()));
            // maxDepth counts from the start node, so A's grandchild A11 is left out.
            Assert.Equal("A,A1,A2", Names(a.EnumerateSelfAndDescendants(maxDepth: 1)));
            // maxLevel uses absolute Level, so A11 at level 3 is left out.
            Assert.Equal("A,A1,A2,B", Names(root.EnumerateDescendants(maxLevel: 2)));
            // The predicate prunes A1 together with its subtree.
            Assert.Equal("A,A2,B", Names(root.EnumerateDescendants(n => n != a1)));
            // The expected ArgumentException for the arguments (1, 1).
            Assert.Throws<ArgumentException>(() => root.EnumerateDescendants(1, 1));
            Assert.Equal("B", Names(a.EnumerateSiblings()));
            Assert.Empty(root.EnumerateSiblings());
            // By default the path leaves out the root and the node itself; the flags add each
            // back.
            Assert.Equal("A/A1", a11.GetPathText("/", n => n.S_NAME));
            Assert.Equal("A/A1/A11", a11.GetPathText("/", n => n.S_NAME, includesLeaf: true));
            Assert.Equal("root/A/A1", a1.GetPathText("/", n => n.S_NAME, includesRoot: true));
        }
    }
}
