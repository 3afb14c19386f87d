/*
 * Copies a set of source tree nodes, with their activity bars, resource bars and constraints,
 * under a destination parent node, then repeats this recursively for each source node's children.
 * Every step is a replaceable delegate. PrepareNodeProjection decides whether each source merges
 * into an existing child or is inserted as a new one, and where. ProjectNode, the bar delegates
 * and ProjectConstraint create the copies, and the matching Projected callbacks receive each
 * source/result pair. The public Project checks the tree pair, runs the recursive pass that fills
 * a ProjectionResult and gathers constraints, and only then projects the constraints whose two
 * bars were both projected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using ZalriTra.KzdLib.Foundation;
using Kouteizu;
using Kouteizu.DataType;
using Kouteizu.NetworkCommand;
using Kouteizu.Network;

namespace ZalriTra.KzdLib.KzTools
{
    /// KzTreeNode/ActivityBar/ConstraintのNetwork内での投影処理を行うクラス。
    public class KzProjector {

        /// 投影先の親ノード内で、投影元ノードをどのように配置するかを決める。
        private Func<KzTreeNode, KzTreeNode, IEnumerable<KzTreeNode>, NodeProjection> prepareNodeProjection;
        public KZCommand SourceKzCommand { get; set; }
        /// <summary>
        /// Every default creation delegate (node, bar, constraint, resource bar) calls through this
        /// command, so it must be set before Project runs with any default; otherwise those
        /// defaults throw on the null reference.
        /// </summary>
        public KZCommand DestinationKzCommand { get; set; }
        /// <summary>
        /// A null backing field yields InsertNewToLastProjection, so assigning null restores the
        /// default. The delegate receives the destination parent, the current source node and the
        /// whole source sibling list, so a batch implementation can plan all siblings in one call.
        /// </summary>
        public Func<KzTreeNode, KzTreeNode, IEnumerable<KzTreeNode>, NodeProjection> PrepareNodeProjection {
            get {
                if( prepareNodeProjection == null ) {
                    return InsertNewToLastProjection;
                }
                return prepareNodeProjection;
            }
            set {
                prepareNodeProjection = value;
            }
        }
        /// 投影先の親ノードの末尾に新規ノードを作成して投影する。
        ///（PrepareNodeProjectionのデフォルト実装）
        public NodeProjection InsertNewToLastProjection(KzTreeNode destParentNode, KzTreeNode srcNode, IEnumerable<KzTreeNode> srcNodes) {
            // Ignores all three arguments; the plan never depends on the parent or the siblings.
            return NodeProjection.CreateIntoLast();
        }

        /// matcherのキーが一致する既存ノードとのマージを一括で行いたいときに用いる。
        public Func<KzTreeNode, KzTreeNode, IEnumerable<KzTreeNode>, NodeProjection> PrepareNodeMergeProjection<T>(Func<KzTreeNode, T> matcher) {
            return (KzTreeNode destParentNode, KzTreeNode srcNode, IEnumerable<KzTreeNode> srcNodes) => {
                // Maps each key to the ascending indices of the destination children that carry
                // it; for example, children keyed [A, B, A] give {A: [0, 2], B: [1]}.
                var map = destParentNode.Nodes.Select((n, i) => new {Key = matcher(n), Index = i}).ToLookup(o => o.Key, o => o.Index).ToDictionary(lu => lu.Key, lu => lu.ToList());

                List<Tuple<KzTreeNode, int, NodeProjection>> results = new List<Tuple<KzTreeNode, int, NodeProjection>> ();
                // Plans every source sibling at once and ignores the srcNode argument; Project
                // caches the returned batch and looks the remaining siblings up in it.
                foreach (KzTreeNode srcNode0 in srcNodes) {
                    var key = matcher(srcNode0);
                    var result = map.InvokeIfContainsKey<T, List<int>, Tuple<KzTreeNode, int, NodeProjection>>(key,
                     list => {
                        // Takes the lowest unclaimed index and removes it, so each existing child
                        // is claimed at most once and duplicates pair up in order. With {A: [0,
                        // 2]}, the first source keyed A merges into child 0 and the second into
                        // child 2. A third finds the key gone and is created new.
                        int index = list[0]; list.RemoveAt(0);
                        if(list.Count == 0) { map.Remove(key); }
                        return Tuple.Create(srcNode0, index, NodeProjection.MergeWith(destParentNode.Nodes[index]));
                    },
                    Tuple.Create(srcNode0, 0,(NodeProjection)null)
                    );
                    results.Add(result);
                }
                // Unmatched sources become CreateIntoLast. The dictionary is keyed by source node,
                // so a node listed twice in srcNodes makes ToDictionary throw; the same holds for
                // the ordered variant below.
                return NodeProjection.Batch(results.ToDictionary(res => res.Item1, res => res.Item3 ?? NodeProjection.CreateIntoLast()));
            }; 
        }

        /// matcherのキーが一致する既存ノードとのマージを、投影順序を対応させて一括で行いたいときに用いる。
        public Func<KzTreeNode, KzTreeNode, IEnumerable<KzTreeNode>, NodeProjection> PrepareNodeMergeProjection2<T>(Func<KzTreeNode, T> matcher) {
            // Matches keys the same way, then uses a second pass to place each unmatched source
            // next to the nearest matched ones, so source order is kept around the merged
            // children.
            return (KzTreeNode destParentNode, KzTreeNode srcNode, IEnumerable<KzTreeNode> srcNodes) => {
                var map = destParentNode.Nodes.Select((n, i) => new {Key = matcher(n), Index = i}).ToLookup(o => o.Key, o => o.Index).ToDictionary(lu => lu.Key, lu => lu.ToList());

                List<Tuple<KzTreeNode, int, NodeProjection>> results = new List<Tuple<KzTreeNode, int, NodeProjection>> ();
                // axisNode is the next matched existing child ahead of the current entry, the
                // anchor to insert before. formerAxisNode is the last matched one already passed,
                // the anchor to insert after once no match lies ahead.
                KzTreeNode axisNode = null, formerAxisNode = null;
                foreach (KzTreeNode srcNode0 in srcNodes) {
                    var key = matcher(srcNode0);
                    var result = map.InvokeIfContainsKey<T, List<int>, Tuple<KzTreeNode, int, NodeProjection>>(key,
                     list => {
                        int index = list[0]; list.RemoveAt(0);
                        if(list.Count == 0) { map.Remove(key); }
                        // During matching, only the first match sets the anchor; the second pass
                        // advances it from match to match.
                        if(axisNode == null) { axisNode = destParentNode.Nodes[index]; }
                        return Tuple.Create(srcNode0, index, NodeProjection.MergeWith(destParentNode.Nodes[index]));
                    },
                    Tuple.Create(srcNode0, 0,(NodeProjection)null)
                    );
                    results.Add(result);
                }
                // offset counts the unmatched sources placed after the same formerAxisNode and is
                // reset at each match. Example: sources [X, A, Y, Z, B, W, V] with only A and B
                // matched. X goes before A, Y and Z go before B, W goes after B with offset 0, and
                // V goes after B with offset 1.
                int offset = 0;
                for(int i=0; i<results.Count; i++ ) {
                    // If no source matched at all, both anchors stay null, the entry keeps its
                    // null projection, and it later becomes CreateIntoLast.
                    if(results[i].Item3 == null ) {
                        if(axisNode != null ) {
                            // Offset stays 0 for every node before the same anchor, because
                            // Project reads the anchor's Index only at the moment each node is
                            // inserted.
                            results[i] = Tuple.Create(results[i].Item1, 0, NodeProjection.CreateBefore(axisNode, 0));
                        } else if(formerAxisNode != null ) {
                            // Inserting after the anchor does not move the anchor, so the growing
                            // offset puts successive trailing nodes at its index+1, index+2 and so
                            // on, in source order.
                            results[i] = Tuple.Create(results[i].Item1, 0, NodeProjection.CreateAfter(formerAxisNode, offset++));
                        }
                    } else {
                        // At a matched entry, axisNode already points at this entry's existing
                        // node. That node becomes the anchor for later trailing inserts, and the
                        // search moves on to the next match ahead.
                        formerAxisNode = axisNode;
                        offset = 0;
                        var axisTuple = results.Skip(i+1).FirstOrDefault(result => result.Item3 != null && result.Item3.ExistingNode != null);
                        axisNode = axisTuple != null ? axisTuple.Item3.ExistingNode : null;
                    }
                }
                return NodeProjection.Batch(results.ToDictionary(res => res.Item1, res => res.Item3 ?? NodeProjection.CreateIntoLast()));
            }; 
        }

        /// projectNode:
        ///     KzTreeNode srcNode: The node to project.
        ///     KzTreeNode destParentNode: The parent node for the projection.
        ///     int: To the last: -1.
        ///     KzTreeNode: The projected node.
        private Func<KzTreeNode, KzTreeNode, int, KzTreeNode> projectNode;
        /// ノードを投影するときに用いる。
        /// （デフォルト実装はCreateCopyNode）
        public Func<KzTreeNode, KzTreeNode, int, KzTreeNode> ProjectNode {
            get {
                // Null falls back to CreateCopyNode. If a custom delegate returns null, Project
                // skips that source node together with its whole subtree, including its bars.
                if( projectNode == null ) {
                    return CreateCopyNode;
                }
                return projectNode;
            }
            set {
                projectNode = value;
            }
        }
        /// KzTreeNodeのコピーを作成してdestParentNode内に投影する。
        /// コピーノードのS_STORED_NODEIDは一切引き継がない。
        public KzTreeNode CreateCopyNode(KzTreeNode srcNode, KzTreeNode destParentNode, int index) {
                // Inserts an empty node of the same kind (group or not) at index in the
                // destination parent, and only then copies the content into it.
                KzTreeNode copy = DestinationKzCommand.InsertNode(destParentNode, index, srcNode.IsGroupNode);
                // The ID is saved before CopyTo and restored after it, so whatever CopyTo writes,
                // the copy keeps the S_STORED_NODEID it was created with.
                var guid = copy.S_STORED_NODEID;
                srcNode.CopyTo(copy);
                copy.S_STORED_NODEID = guid;
                return copy;
        }
        /// 投影が行われるたびに、投影前のノードと投影後のノードを引数として呼ばれる。
        private Action<KzTreeNode, KzTreeNode> nodeProjected;
        public Action<KzTreeNode, KzTreeNode> NodeProjected {
            get {
                // Returns a no-op when unset, so Project can invoke the callback without a null
                // check; the other Projected properties follow the same pattern.
                return nodeProjected ?? delegate { };
            }
            set {
                nodeProjected = value;
            }
        }

        /// projectTaskBar, projectGroupBar, projectMilestone:
        ///      ActivityBar srcABar: The bar to project.
        ///      KzTreeNode destParentNode: The parent node to project.
        ///      ActivityBar: The projected bar.
        private Func<ActivityBar, KzTreeNode, ActivityBar> projectTaskBar, projectGroupBar, projectMilestone, projectActivityBar;
        /// 未設定の場合はProjectActivityBarに処理を委譲して実行。
        public Func<ActivityBar, KzTreeNode, ActivityBar> ProjectTaskBar {
            get {
                // Uses the task-bar delegate if one is set, and otherwise the ProjectActivityBar
                // chain, which itself defaults to CreateCopyActivityBar. Project chooses among the
                // three kind-specific delegates by IsGroupBar first, then IsMilestone, else task
                // bar.
                return projectTaskBar ?? ProjectActivityBar;
            }
            set {
                projectTaskBar = value;
            }
        }
        /// 未設定の場合はProjectActivityBarに処理を委譲して実行。
        public Func<ActivityBar, KzTreeNode, ActivityBar> ProjectGroupBar {
            get {
                return projectGroupBar ?? ProjectActivityBar;
            }
            set {
                projectGroupBar = value;
            }
        }
        /// 未設定の場合はProjectActivityBarに処理を委譲して実行。
        public Func<ActivityBar, KzTreeNode, ActivityBar> ProjectMilestone {
            get {
                return projectMilestone ?? ProjectActivityBar;
            }
            set {
                projectMilestone = value;
            }
        }
        /// ActivityBarを投影するときに用いる。
        /// （デフォルト実装はCreateCopyActivityBar）
        public Func<ActivityBar, KzTreeNode, ActivityBar> ProjectActivityBar {
            get {
                if( projectActivityBar == null ) {
                    return CreateCopyActivityBar;
                }
                return projectActivityBar;
            }
            set {
                projectActivityBar = value;
            }
        }
        /// srcActivityBarの内容をコピーしたActivityBarを作成し、destNode内に配置する。
        public ActivityBar CreateCopyActivityBar(ActivityBar srcABar, KzTreeNode destNode) {
            // A group bar already on destNode, as on a merged node, is overwritten instead of
            // duplicated; a new group bar is created on the node only when none exists.
            if ( srcABar.IsGroupBar() ) {
                ActivityBar copy = destNode.AbstractBars.FirstOrDefault(abar => abar.IsGroupBar()) as ActivityBar;
                if( copy != null ) {
                    srcABar.CopyTo(copy, false);
                    return copy;
                } else {
                    ActivityBar newABar = DestinationKzCommand.CreateGroupBar(destNode);
                    srcABar.CopyTo(newABar, false);
                    return newABar;
                }
            } else {
                // A non-group bar is created from the milestone flag alone, filled by CopyTo, and
                // then placed on destNode with MoveBar.
                ActivityBar newABar = DestinationKzCommand.CreateActivityBar(srcABar.IsMilestone());
                srcABar.CopyTo(newABar, false);
                DestinationKzCommand.MoveBar(newABar, destNode);
                return newABar;
            }
        }

        /// 投影が行われるたびに、投影前のバーと投影後のバーを引数として呼ばれる。
        private Action<ActivityBar, ActivityBar> taskBarProjected, groupBarProjected, milestoneProjected, activityBarProjected;
        public Action<ActivityBar, ActivityBar> TaskBarProjected {
            get {
                // Falls back to ActivityBarProjected and then to a no-op, so a single
                // ActivityBarProjected handler receives all three bar kinds unless a kind-specific
                // one is set.
                return taskBarProjected ?? ActivityBarProjected;
            }
            set {
                taskBarProjected = value;
            }
        }
        public Action<ActivityBar, ActivityBar> GroupBarProjected {
            get {
                return groupBarProjected ?? ActivityBarProjected;
            }
            set {
                groupBarProjected = value;
            }
        }
        public Action<ActivityBar, ActivityBar> MilestoneProjected {
            get {
                return milestoneProjected ?? ActivityBarProjected;
            }
            set {
                milestoneProjected = value;
            }
        }
        public Action<ActivityBar, ActivityBar> ActivityBarProjected {
            get {
                return activityBarProjected ?? delegate { };
            }
            set {
                activityBarProjected = value;
            }
        }

        /// projectConstraint:
        ///     Constraint srcConstraint: The constraint to project.
        ///     ActivityBar destPrecedence: The predecessor to project.
        ///     ActivityBar destSubsequent: The successor to project.
        ///     Constraint: The projected constraint.
        ///     Must be null when the projection failed.
        private Func<Constraint, ActivityBar, ActivityBar, Constraint> projectConstraint;
        /// Constraintを投影するときに用いる。
        /// （デフォルト実装はCreateCopyConstraint）
        public Func<Constraint, ActivityBar, ActivityBar, Constraint> ProjectConstraint {
            get {
                if( projectConstraint == null ) {
                    // A custom delegate that returns null marks the constraint as not projected;
                    // Project then records nothing and does not raise ConstraintProjected.
                    return CreateCopyConstraint;
                }
                return projectConstraint;
            }
            set {
                projectConstraint = value;
            }
        }
        /// srcConstraintの内容をコピーしたConstraintを作成し、destPrecedence・destSubsequent間に
        /// 配置する。
        public Constraint CreateCopyConstraint(Constraint srcConstraint, ActivityBar destPrecedence, ActivityBar destSubsequent) {
            // Both end bars must already exist in the destination; Project calls this only after
            // the whole node pass has finished.
            var copy = DestinationKzCommand.CreateConstraint(destPrecedence, destSubsequent);
            srcConstraint.CopyTo(copy);
            return copy;
        }
        /// 投影が行われるたびに、投影前の制約と投影後の制約を引数として呼ばれる。
        private Action<Constraint, Constraint> constraintProjected;
        public Action<Constraint, Constraint> ConstraintProjected {
            get {
                return constraintProjected ?? delegate { };
            }
            set {
                constraintProjected = value;
            }
        }

        /// projectResourceBar:
        ///     ResourceBar srcRBar: The resource bar to project.
        ///     int index: To the last: -1.
        ///     ActivityBar destABar: The parent activity bar to project.
        ///     ResourceBar: The projected resource bar.
        private Func<ResourceBar, int, ActivityBar, ResourceBar> projectResourceBar;
        /// ResourceBarを投影するときに用いる。
        /// （デフォルト実装はCreateCopyResourceBar）
        public Func<ResourceBar, int, ActivityBar, ResourceBar> ProjectResourceBar {
            get {
                if( projectResourceBar == null ) {
                    return CreateCopyResourceBar;
                }
                return projectResourceBar;
            }
            set {
                projectResourceBar = value;
            }
        }
        /// srcRBarの内容をコピーしたResourceBarを作成し、indexを指定して
        /// destABar内に配置する。
        public ResourceBar CreateCopyResourceBar(ResourceBar srcRBar, int index, ActivityBar destABar) {
            // The new bar is created with the source's S_RES_CODE before the rest is copied;
            // Project always passes index -1.
            var copy = DestinationKzCommand.InsertResourceBar(destABar, index, srcRBar.S_RES_CODE);
            srcRBar.CopyTo(copy, false);
            return copy;
        }
        /// 投影が行われるたびに、投影前の資源バーと投影後の資源バーを引数として呼ばれる。
        private Action<ResourceBar, ResourceBar> resourceBarProjected;
        public Action<ResourceBar, ResourceBar> ResourceBarProjected {
            get {
                return resourceBarProjected ?? delegate { };
            }
            set {
                resourceBarProjected = value;
            }
        }

        public ProjectionResult Project(KzTreeNode destParentNode, IEnumerable<KzTreeNode> srcNodes, CancellationToken canceller) {
            // Rejects a resource-tree node on either side. It then requires the procedure tree on
            // both sides or on neither, and throws before anything is created if they are mixed.
            // srcNodes is enumerated several times here and again in the recursive pass, so it
            // must yield the same nodes each time.
            if( srcNodes.Any(srcNode => srcNode.TreeId == TreeId.ResourceTree) || destParentNode.TreeId == TreeId.ResourceTree ) {
                throw new NotSupportedException("projection of resource tree is not supported.");
            } else if( srcNodes.Any(srcNode => srcNode.TreeId == TreeId.ProcedureTree) && destParentNode.TreeId != TreeId.ProcedureTree 
            || srcNodes.Any(srcNode => srcNode.TreeId != TreeId.ProcedureTree) && destParentNode.TreeId == TreeId.ProcedureTree ) {
                throw new ArgumentException("invalid projection pair (source/destination).");
            }
            // A HashSet, because a constraint is reached from both its predecessor bar and its
            // successor bar; collecting it twice still projects it only once.
            var constraintsStorage = new HashSet<Constraint>();
            var mapResult = new ProjectionResult();
            Project(destParentNode, srcNodes, constraintsStorage, mapResult, canceller);
            // Runs after the whole recursive pass, so every projected bar already appears in
            // ActivityBarMap.
            foreach( var constraint in constraintsStorage ) {
                // A constraint with an end outside the projected nodes, or whose bar projection
                // returned null, has no mapping on that side and is skipped.
                ActivityBar destPrecedence = mapResult.ActivityBarMap.GetValueOrDefault(constraint.Precedence, (ActivityBar)null), destSubsequent = mapResult.ActivityBarMap.GetValueOrDefault(constraint.Subsequent, (ActivityBar)null);
                //Check propriety.
                if(destPrecedence == null || destSubsequent == null) { continue; }
                var projectedConstraint = ProjectConstraint(constraint, destPrecedence, destSubsequent);
                if(projectedConstraint != null) {
                    mapResult.ConstraintMap[constraint] = projectedConstraint;
                    ConstraintProjected.Invoke(constraint, projectedConstraint);
                }
            }

            return mapResult;
        }

        private void Project(KzTreeNode destParentNode, IEnumerable<KzTreeNode> srcNodes, HashSet<Constraint> constraintsStorage, ProjectionResult mapResult, CancellationToken canceller) {
            // Checked once per call, that is once per tree level before each sibling list and not
            // between siblings. Nodes created before a cancellation stay in place.
            canceller.ThrowIfCancellationRequested();
            Dictionary<KzTreeNode, NodeProjection> allPreparations = null;
            foreach( var srcNode in srcNodes ) {
                KzTreeNode projectedNode = null;
                // The first sibling always calls PrepareNodeProjection. If that returns a batch
                // (AllPreparations set), later siblings are read from it, and only a sibling
                // missing from it triggers a new call. allPreparations is local, so each
                // destination parent gets its own plan.
                var allNodeProjection = allPreparations == null ? PrepareNodeProjection(destParentNode, srcNode, srcNodes) : allPreparations.GetValueOrDefault(srcNode, () => PrepareNodeProjection(destParentNode, srcNode, srcNodes));
                if(allNodeProjection.AllPreparations != null) {
                    allPreparations = allNodeProjection.AllPreparations;
                    allNodeProjection = allPreparations[srcNode];
                }
                switch( allNodeProjection.Mode ) {
                    case ProjectionMode.Merge: projectedNode = allNodeProjection.ExistingNode; break;
                    case ProjectionMode.CreateNew: projectedNode = ProjectNode(srcNode, destParentNode, allNodeProjection.Index); break;
                    // CreateNewBefore inserts at the anchor's current Index plus Offset, and
                    // CreateNewAfter one position past that. A mode not listed here leaves
                    // projectedNode null, and the source subtree is skipped.
                    case ProjectionMode.CreateNewBefore: projectedNode = ProjectNode(srcNode, destParentNode, allNodeProjection.ExistingNode.Index + allNodeProjection.Offset); break;
                    case ProjectionMode.CreateNewAfter: projectedNode = ProjectNode(srcNode, destParentNode, allNodeProjection.ExistingNode.Index + 1 + allNodeProjection.Offset); break;
                }
                if(projectedNode != null) {
                    // The bar, constraint and resource collections are copied with ToList, so
                    // iteration runs over them as they were before each projection step changed
                    // anything.
                    foreach( var abar in srcNode.AbstractBars.OfType<ActivityBar>().ToList() ) {
                        var constraintList = abar.Constraints.ToList();
                        // The same predicate order picks both the projector and its callback:
                        // group bar, then milestone, else task bar.
                        var projector = abar.IsGroupBar() ? ProjectGroupBar : abar.IsMilestone() ? ProjectMilestone : ProjectTaskBar;
                        var projected = abar.IsGroupBar() ? GroupBarProjected : abar.IsMilestone() ? MilestoneProjected : TaskBarProjected;
                        var projectedActivityBar = projector(abar, projectedNode);
                        if(projectedActivityBar != null) {
                            foreach( var rbar in abar.ResourceBars.ToList() ) {
                                // Resource bars are appended to the projected bar in source order.
                                // They and the bar's constraints are handled only when the bar
                                // itself was projected.
                                var projectedResource = ProjectResourceBar(rbar, -1, projectedActivityBar);
                                if(projectedResource != null) {
                                    ResourceBarProjected(rbar, projectedResource);
                                }
                            }
                            // ActivityBarMap is the only lookup the constraint pass in the public
                            // Project uses to find each constraint's destination ends.
                            mapResult.ActivityBarMap[abar] = projectedActivityBar;
                            projected(abar, projectedActivityBar);
                            foreach( var constraint in constraintList ) {
                                constraintsStorage.Add(constraint);
                            }
                        }
                    }
                    mapResult.NodeMap[srcNode] = projectedNode;
                    NodeProjected(srcNode, projectedNode);
                    // Recurses with the projected node as the new parent, so the children of a
                    // merged node are matched against that node's existing children by the same
                    // PrepareNodeProjection.
                    Project(projectedNode, srcNode.Nodes, constraintsStorage, mapResult, canceller);
                }
            }
            return;
        }
    }
}
