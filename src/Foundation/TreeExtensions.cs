/*
 * Lazy traversal helpers over trees and graphs that are described only by callbacks. They cover
 * breadth-first and depth-first walks with optional depth and TreePruning control, an ancestor
 * walk, a depth-first enumeration of every path from start nodes that reports cycles and pruned
 * nodes, and a worklist calculation that fixes nodes once their backward neighbours allow. The
 * tree walks keep no visited set, so the selector must describe a tree; a node reachable twice is
 * yielded twice. The path walkers share one mutable GraphPath between yields unless isBuffered
 * asks for copies. TraverseGraphPathsOnce layers a visited set over TraverseGraphPaths through its
 * pruner.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.KzdLib.Foundation
{
    public static class TreeExtensions
    {
        #region TraverseTreeAsBreadthFirst

        /// <summary>
        /// A FIFO queue makes nodes come out level by level in selector order. Descendants stops
        /// the selector being called for a node, while Self only hides the node and its children
        /// are still queued. Example: root A with children B and C, and B with child D, yields A,
        /// B, C, D; returning Self for B yields A, C, D. A null child sequence counts as a leaf.
        /// </summary>
        public static IEnumerable<T> TraverseTreeAsBreadthFirst<T>
            (T root, Func<T, IEnumerable<T>> selector, Func<T, TreePruning> pruner = null)
        {
            if (pruner == null) { pruner = _ => TreePruning.None; }
            var queue = new Queue<T>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                var pruning = pruner(node);
                if (!pruning.HasFlag(TreePruning.Descendants))
                {
                    var children = selector(node);
                    if (children != null)
                    {
                        foreach (var child in children)
                        {
                            queue.Enqueue(child);
                        }
                    }
                }

                if (!pruning.HasFlag(TreePruning.Self))
                {
                    yield return node;
                }
            }
        }

        public static IEnumerable<Tuple<T, int>> TraverseTreeAsBreadthFirst<T>
            (T root, Func<T, int, IEnumerable<T>> selector, Func<T, int, bool> pruner)
        {
            return TraverseTreeAsBreadthFirst(root, selector, (n, d) => pruner(n, d) ? TreePruning.SelfAndDescendants : TreePruning.None);
        }
        /// <summary>
        /// Each queue entry carries its depth: the root is 0 and a child is its parent's depth plus
        /// one. Both selector and pruner receive it. For the tree above the results are (A,0),
        /// (B,1), (C,1), (D,2).
        /// </summary>
        public static IEnumerable<Tuple<T, int>> TraverseTreeAsBreadthFirst<T>
            (T root, Func<T, int, IEnumerable<T>> selector, Func<T, int, TreePruning> pruner = null)
        {
            if (pruner == null) { pruner = (_, __) => TreePruning.None; }
            var queue = new Queue<Tuple<T, int>>();
            queue.Enqueue(Tuple.Create(root, 0));

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                var pruning = pruner(node.Item1, node.Item2);
                if (!pruning.HasFlag(TreePruning.Descendants))
                {
                    var children = selector(node.Item1, node.Item2);
                    if (children != null)
                    {
                        foreach (var child in children)
                        {
                            queue.Enqueue(Tuple.Create(child, node.Item2 + 1));
                        }
                    }
                }

                if (!pruning.HasFlag(TreePruning.Self))
                {
                    yield return node;
                }
            }
        }

        #endregion TraverseTreeAsBreadthFirst
        #region TraverseTreeAsDepthFirst
        /// <summary>
        /// Pre-order walk with an explicit stack, so deep trees do not grow the call stack.
        /// Children are pushed reversed so that the first one the selector returned is popped next:
        /// for B and C, C is pushed first and B comes out first.
        /// </summary>
        public static IEnumerable<T> TraverseTreeAsDepthFirst<T>
            (this T root, Func<T, IEnumerable<T>> selector, Func<T, TreePruning> pruner = null)
        {
            if (pruner == null) { pruner = _ => TreePruning.None; }
            var stack = new Stack<T>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var node = stack.Pop();
                var pruning = pruner(node);
                if (!pruning.HasFlag(TreePruning.Descendants))
                {
                    var children = selector(node);
                    if (children != null)
                    {
                        foreach (var child in children.Reverse())
                        {
                            stack.Push(child);
                        }
                    }
                }

                if (!pruning.HasFlag(TreePruning.Self))
                {
                    yield return node;
                }
            }
        }

        public static IEnumerable<Tuple<T, int>> TraverseTreeAsDepthFirst<T>
            (T root, Func<T, int, IEnumerable<T>> selector, Func<T, int, bool> pruner, bool ensureSelectOrder = true)
        {
            return TraverseTreeAsDepthFirst(root, selector, (n, d) => pruner(n, d) ? TreePruning.SelfAndDescendants : TreePruning.None, ensureSelectOrder);
        }
        /// <summary>
        /// With ensureSelectOrder the children are reversed before pushing, so siblings come out in
        /// selector order. With false they are pushed as given and come out last-first, which
        /// avoids buffering them.
        /// </summary>
        public static IEnumerable<Tuple<T, int>> TraverseTreeAsDepthFirst<T>
            (T root, Func<T, int, IEnumerable<T>> selector, Func<T, int, TreePruning> pruner = null, bool ensureSelectOrder = true)
        {
            if (pruner == null) { pruner = (_, __) => TreePruning.None; }
            var selector2 = ensureSelectOrder ? new Func<T, int, IEnumerable<T>>((a, _) => selector(a, _)?.Reverse()) : selector;
            var stack = new Stack<Tuple<T, int>>();
            stack.Push(Tuple.Create(root, 0));

            while (stack.Count > 0)
            {
                var node = stack.Pop();
                var pruning = pruner(node.Item1, node.Item2);
                if (!pruning.HasFlag(TreePruning.Descendants))
                {
                    var children = selector2(node.Item1, node.Item2);
                    if (children != null)
                    {
                        foreach (var child in children)
                        {
                            stack.Push(Tuple.Create(child, node.Item2 + 1));
                        }
                    }
                }

                if (!pruning.HasFlag(TreePruning.Self))
                {
                    yield return node;
                }
            }
        }
        #endregion TraverseTreeAsDepthFirst
        /// <summary>
        /// Yields self, then each parent until a node satisfying isRoot, which is yielded last; a
        /// root alone yields only itself. Example: C with parent B and root A gives C, B, A.
        /// Enumeration goes on for as long as isRoot stays false.
        /// </summary>
        public static IEnumerable<T> TraverseAncestors<T>(this T self, Func<T, bool> isRoot, Func<T, T> toParent)
        {
            T node = self;
            while (!isRoot(node))
            {
                yield return node;
                node = toParent(node);
            }

            yield return node;
        }

        public static IEnumerable<IGraphPath<TNode, TEdge>> TraversePaths<TNode, TEdge>(TNode root, Func<TNode, IEnumerable<TEdge>> selector, Func<TNode, TEdge, TNode> toNode, Func<TNode, bool> nodePruner = null, IDictionary<TNode, int> circulationChecker = null, bool isBuffered = false, bool ensureSelectOrder = false)
        {
            return TraverseGraphPaths(new[] { root }, selector, toNode, nodePruner, circulationChecker, isBuffered, ensureSelectOrder);
        }

        /// <summary>
        /// Depth-first enumeration of every simple path from each start, keeping the current path
        /// in itemList and node-to-index entries in circulationChecker. A node already on the path
        /// is not expanded: the path ends before it, with IsCirculated, NextNode and
        /// FirstCirculatedNodeIndex set. A node rejected by the pruner ends the path the same way,
        /// with IsPruned. Example: A with edges to B and C and B with an edge back to A, using
        /// default order, yields first A/C as a plain end with Count 2, then A/B circulated at A,
        /// with index 0 and one shared node.
        /// </summary>
        public static IEnumerable<IGraphPath<TNode, TEdge>> TraverseGraphPaths<TNode, TEdge>(IEnumerable<TNode> starts, Func<TNode, IEnumerable<TEdge>> selector, Func<TNode, TEdge, TNode> toNode, Func<TNode, bool> nodePruner = null, IDictionary<TNode, int> circulationChecker = null, bool isBuffered = false, bool ensureSelectOrder = false)
        {
            if (nodePruner == null) { nodePruner = _ => false; }
            // The stack pops the last pushed edge first, so the edges are reversed when selector
            // order is wanted; by default siblings run last-first.
            var selector2 = ensureSelectOrder ? new Func<TNode, IEnumerable<TEdge>>(a => selector(a)?.Reverse()) : selector;
            var itemList = new List<KeyValuePair<TNode, TEdge>>();
            var path = new GraphPath<TNode, TEdge>(itemList);
            if (circulationChecker == null)
            {
                circulationChecker = new Dictionary<TNode, int>();
            }
            Func<GraphPath<TNode, TEdge>, GraphPath<TNode, TEdge>> ret = r => r;
            // With isBuffered each yielded path is an independent copy. Otherwise the same object
            // is yielded every time and changes as soon as enumeration resumes, and a supplied
            // circulationChecker is cleared at every start.
            Func<GraphPath<TNode, TEdge>, GraphPath<TNode, TEdge>> buffered = r => new GraphPath<TNode, TEdge>(r);
            ret = isBuffered ? buffered : ret;
            // Entries are nodes to visit or markers. A Centinel sits below a node's children and
            // closes that node when popped; a Pruned or Circulated marker closes a depth whose
            // node never entered itemList.
            var stack = new Stack<PathItem<TNode, TEdge>>();

            foreach (var start in starts)
            {
                stack.Push(new PathItem<TNode, TEdge>(start));
                path.CommonNodeCountWithPrevious = 0;
                int depth = -1;
                circulationChecker.Clear();
                itemList.Clear();

                while (stack.Count > 0)
                {
                    var item = stack.Pop();
                    if (item.State != PathItem<TNode, TEdge>.ItemState.Object)
                    {
                        if (itemList.Count > 0)
                        {
                            if (item.State == PathItem<TNode, TEdge>.ItemState.Centinel)
                            {
                                // Every remaining ancestor still has its own Centinel on the
                                // stack. If those are all that is left, no further path can come
                                // from this start, so unwinding is skipped and the last unbuffered
                                // path stays as yielded.
                                if (!isBuffered && stack.Count == itemList.Count - 1)
                                {
                                    //if this is last path then exit directly
                                    stack.Clear();
                                    continue;
                                }

                                // Removing the node from the checker as it leaves the path lets
                                // other branches visit it again.
                                circulationChecker.Remove(itemList[itemList.Count - 1].Key); //restore circulation state
                                itemList.RemoveAt(itemList.Count - 1); //remove this item
                            }
                            else
                            {
                                if (!isBuffered && stack.Count == itemList.Count)
                                {
                                    //if this is last path then exit directly
                                    stack.Clear();
                                    continue;
                                }
                            }

                            // The new last node's edge led into the finished branch. It is cleared
                            // until the next sibling writes its own edge.
                            if (itemList.Count > 0)
                            {
                                itemList[itemList.Count - 1]
                                    = new KeyValuePair<TNode, TEdge>(itemList[itemList.Count - 1].Key, default(TEdge));
                            }
                        }

                        // The next path shares the nodes below the closed index. Example: after
                        // A/B/C, C's Centinel sets 2 and B's sets 1, so a following A/D reports 1.
                        path.CommonNodeCountWithPrevious = depth;
                        --depth;
                    }
                    else
                    {
                        ++depth;
                        int itemCount = 0;
                        path.IsCirculated = false;
                        path.IsPruned = false;
                        path.NextNode = default(TNode);
                        // The checker holds the nodes currently on the path at their indices, so a
                        // hit means a cycle. A miss returns int.MaxValue and passes the test.
                        path.FirstCirculatedNodeIndex = circulationChecker.GetValueOrDefault(item.Node, int.MaxValue);
                        if (path.FirstCirculatedNodeIndex >= depth)
                        {
                            path.FirstCirculatedNodeIndex = -1; //no circulation

                            if (!nodePruner(item.Node))
                            {
                                stack.Push(new PathItem<TNode, TEdge>(PathItem<TNode, TEdge>.ItemState.Centinel));
                                foreach (var edge in selector2(item.Node) ?? Enumerable.Empty<TEdge>())
                                {
                                    var next = toNode(item.Node, edge);
                                    stack.Push(new PathItem<TNode, TEdge>(next, edge));
                                    itemCount++;
                                }

                                circulationChecker[item.Node] = depth;
                                itemList.Add(new KeyValuePair<TNode, TEdge>(item.Node, default(TEdge)));
                            }
                            else
                            {
                                stack.Push(new PathItem<TNode, TEdge>(PathItem<TNode, TEdge>.ItemState.Pruned));
                                path.IsPruned = true;
                                path.NextNode = item.Node;
                            }
                        }
                        else
                        {
                            stack.Push(new PathItem<TNode, TEdge>(PathItem<TNode, TEdge>.ItemState.Circulated));
                            path.IsCirculated = true;
                            path.NextNode = item.Node;
                        }

                        if (depth > 0)
                        {
                            // Each pair holds a node and the edge leaving it, so the edge that
                            // reached this node is written onto the parent's entry. For a
                            // circulated or pruned node this is the edge toward NextNode.
                            itemList[depth - 1] = new KeyValuePair<TNode, TEdge>(itemList[depth - 1].Key, item.Edge);
                        }

                        if (itemCount == 0)
                        {
                            if (!path.IsCirculated && !path.IsPruned)
                            {
                                // A plain end includes the current node, so depth 2 gives Count 3,
                                // and its last pair keeps a default edge.
                                path.Count = depth + 1;
                            }
                            else
                            {
                                path.Count
                                    = depth; //the circulated or pruned node itself is not part of the path

                            }

                            yield return ret(path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nodes already marked visited are pruned, so a node reached again from another branch or
        /// a later start ends that path as pruned instead of being expanded again. isVisited and
        /// onVisited must be given together or both omitted; when both are omitted a private
        /// HashSet supplies them. A mismatch throws ArgumentNullException, and only on the first
        /// MoveNext, because this is an iterator.
        /// </summary>
        public static IEnumerable<IGraphPath<TNode, TEdge>> TraverseGraphPathsOnce<TNode, TEdge>(IEnumerable<TNode> starts, Func<TNode, IEnumerable<TEdge>> selector, Func<TNode, TEdge, TNode> toNode, Func<TNode, bool> isVisited = null, Action<TNode> onVisited = null, Func<TNode, bool> nodePruner = null, IDictionary<TNode, int> circulationChecker = null, bool isBuffered = false, bool ensureSelectOrder = false)
        {
            if (isVisited == null)
            {
                if (onVisited == null)
                {
                    var hash = new HashSet<TNode>();
                    isVisited = hash.Contains;
                    onVisited = n => hash.Add(n);
                }
                else
                {
                    throw new ArgumentNullException();
                }
            }
            else if (onVisited == null)
            {
                throw new ArgumentNullException();
            }
            Func<TNode, bool> pruner = nodePruner == null ? isVisited : (n => isVisited(n) || nodePruner(n));
            // Where is lazy, so each start is tested only when reached, after earlier paths have
            // marked their nodes; a start that was already reached is skipped.
            foreach (var p in TraverseGraphPaths(starts.Where(n => !isVisited(n)),
                    selector, toNode,
                    pruner, circulationChecker, isBuffered, ensureSelectOrder))
            {
                // Nodes in the shared prefix were marked with the previous path. NextNode lies
                // beyond Count and is not marked here.
                for (int i = p.CommonNodeCountWithPrevious; i < p.Count; ++i)
                {
                    onVisited(p[i].Key);
                }

                yield return p;
            }
        }

        /// <summary>
        /// Read-only view over the traversal's working list. Only the first Count entries are
        /// visible through enumeration and the indexer, and every mutator throws
        /// NotSupportedException.
        /// </summary>
        private class GraphPath<TNode, TEdge> : IGraphPath<TNode, TEdge>
        {
            internal List<KeyValuePair<TNode, TEdge>> list { get; private set; }

            public int FirstCirculatedNodeIndex { get; internal set; }

            public int CommonNodeCountWithPrevious { get; internal set; }
            public bool IsCirculated { get; internal set; }
            public bool IsPruned { get; internal set; }

            internal GraphPath(List<KeyValuePair<TNode, TEdge>> list)
            {
                this.list = list;
            }

            internal int Capacity
            {
                get { return list.Count; }
            }

            /// <summary>
            /// Snapshot used in buffered mode. ToList reads through this view, so the copy holds
            /// exactly Count entries and later traversal steps leave it unchanged.
            /// </summary>
            internal GraphPath(GraphPath<TNode, TEdge> other)
            {
                list = other.ToList();
                Count = other.Count;
                FirstCirculatedNodeIndex = other.FirstCirculatedNodeIndex;
                CommonNodeCountWithPrevious = other.CommonNodeCountWithPrevious;
                IsCirculated = other.IsCirculated;
                IsPruned = other.IsPruned;
                NextNode = other.NextNode;
            }
            public TNode NextNode { get; internal set; }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return list.Take(Count).GetEnumerator();
            }

            public int IndexOf(KeyValuePair<TNode, TEdge> item)
            {
                return list.IndexOf(item);
            }

            public void Insert(int index, KeyValuePair<TNode, TEdge> item)
            {
                throw new NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            public KeyValuePair<TNode, TEdge> this[int index]
            {
                get
                {
                    if (index < Count) { return list[index]; } else { throw new IndexOutOfRangeException(); }
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public void Add(KeyValuePair<TNode, TEdge> item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(KeyValuePair<TNode, TEdge> item)
            {
                return list.Contains(item);
            }

            public void CopyTo(KeyValuePair<TNode, TEdge>[] array, int arrayIndex)
            {
                list.CopyTo(0, array, arrayIndex, Math.Min(array.Length - arrayIndex, Count));
            }

            public int Count { get; internal set; }
            public bool IsReadOnly { get { return true; } }

            public bool Remove(KeyValuePair<TNode, TEdge> item)
            {
                throw new NotSupportedException();
            }

            public IEnumerable<TNode> Nodes { get { return this.Select(kv => kv.Key); } }
            /// <summary>
            /// A plain end's last node has no outgoing edge, giving Count-1 edges, while a
            /// circulated or pruned path gives Count, the last leading to NextNode. Example: A/B/C
            /// ending normally gives 2 edges, and A/B circulating back to A also gives 2.
            /// </summary>
            public IEnumerable<TEdge> Edges
            {
                get
                {
                    var c = Count;
                    if (!IsCirculated && !IsPruned)
                    {
                        --c; //if end of graph, last item has no edge
                    }
                    return this.Take(Math.Max(0, c)).Select(kv => kv.Value);
                }
            }

            IEnumerator<KeyValuePair<TNode, TEdge>> IEnumerable<KeyValuePair<TNode, TEdge>>.GetEnumerator()
            {
                return list.Take(Count).GetEnumerator();
            }

            /// <summary>
            /// Debug text such as "C@0(A), 2#A/B cmn:1" for A/B circulating to A at index 0 with
            /// one shared node.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{1},{2} {0}#{3} cmn:{4}", Count, IsCirculated ? $"C@{FirstCirculatedNodeIndex}({NextNode})" : "", IsPruned ? $"P({NextNode})" : "", string.Join("/", this.Nodes), CommonNodeCountWithPrevious);
            }
        }

        /// <summary>
        /// Stack entry that is either a node with the edge that reached it (default for a start) or
        /// a state-only marker with no node.
        /// </summary>
        private class PathItem<TNode, TEdge>
        {
            public TNode Node { get; private set; }
            public TEdge Edge { get; set; }
            public ItemState State { get; private set; }
            public PathItem(TNode node, TEdge edge)
            {
                this.Node = node;
                this.Edge = edge;
                this.State = ItemState.Object;
            }

            public PathItem(TNode node)
            {
                this.Node = node;
                this.State = ItemState.Object;
            }
            public PathItem(ItemState state)
            {
                this.State = state;
            }

            public override string ToString()
            {
                return string.Format("{0}, {1} ({2}", Node, Edge, State);
            }
            public enum ItemState { Pruned, Circulated, Object, Centinel }
        }

        /// <summary>
        /// Worklist calculation that fixes nodes one at a time, starting from nodeSet and spreading
        /// forward. Each pass gives every pending node firstStepAtNode with initialValue. On
        /// Continue, the value is folded through nextStepAtNode over the backward edges, stopping
        /// at the first status other than Continue; getting through every edge counts as Fixed. A
        /// Fixed node goes to lastStepAtNode, whose return value is discarded, and is then removed,
        /// and its unseen forward nodes are queued. Any other status keeps the node for the next
        /// pass.
        /// </summary>
        public static void CalculateOnPaths<TNode, TEdge, TValue>(ISet<TNode> nodeSet, TValue initialValue, Func<TNode, IEnumerable<TEdge>> toForwardEdges, Func<TNode, TEdge, TNode> toForwardNode, Func<TNode, IEnumerable<TEdge>> toBackwardEdges, Func<TNode, TEdge, TNode> toBackwardNode, Func<TValue, TNode, Tuple<TValue, CalculationPathStatus>> firstStepAtNode, Func<TValue, TNode, TEdge, TNode, Tuple<TValue, CalculationPathStatus>> nextStepAtNode, Func<TValue, TNode, TValue> lastStepAtNode, ISet<TNode> reverseNodeSet = null)
        {

            // The copy leaves the caller's set untouched as it grows with discovered nodes, and
            // keeps each node queued at most once.
            nodeSet = new HashSet<TNode>(nodeSet);
            var unprocessedQueue = new List<TNode>(nodeSet);

            while (0 < unprocessedQueue.Count)
            {
                bool accepted = false;
                for (int i = 0; i < unprocessedQueue.Count;)
                {
                    var node = unprocessedQueue[i];
                    // Each pass restarts from initialValue, so a deferred node is recomputed from
                    // scratch.
                    var accept = firstStepAtNode(initialValue, node);
                    if (accept.Item2 == CalculationPathStatus.Continue)
                    {
                        bool continued = false;
                        accept = Tuple.Create(accept.Item1, CalculationPathStatus.Continue);
                        foreach (var edge in toBackwardEdges(node))
                        {
                            // The arguments are the running value, the backward neighbour, the
                            // edge and the current node. Fixed ends the fold early with that
                            // value, and NotReady defers the node.
                            accept = nextStepAtNode(accept.Item1, toBackwardNode(node, edge), edge, node);
                            if (accept.Item2 != CalculationPathStatus.Continue)
                            {
                                continued = true; break;
                            }
                        }

                        if (!continued)
                        {
                            accept = Tuple.Create(accept.Item1, CalculationPathStatus.Fixed);
                        }
                    }

                    if (accept.Item2 == CalculationPathStatus.Fixed)
                    {
                        lastStepAtNode(accept.Item1, node);
                        // i is not advanced because RemoveAt shifts the next node into slot i.
                        // Nodes appended below are reached in the same pass, since the loop
                        // rereads Count.
                        unprocessedQueue.RemoveAt(i);
                        // This lazy sequence is enumerated twice, by Any and by foreach, so the
                        // forward callbacks run twice per fixed node.
                        var forwardNodes = toForwardEdges(node).Select(edge => toForwardNode(node, edge));
                        if (forwardNodes.Any())
                        {
                            foreach (var next in forwardNodes)
                            {
                                if (!nodeSet.Contains(next))
                                {
                                    nodeSet.Add(next);
                                    unprocessedQueue.Add(next);
                                }
                            }
                        }
                        else
                        {
                            // A fixed node with no forward nodes is recorded here when a set is
                            // given.
                            if (reverseNodeSet != null) { reverseNodeSet.Add(node); }
                        }
                        accepted = true;
                    }
                    else
                    {
                        ++i;
                    }
                }
                // Example: with pending [B, A], and nextStepAtNode returning NotReady for B until
                // A is fixed, pass one defers B and fixes A, and pass two fixes B. A pass that
                // fixes nothing throws instead of looping.
                if (!accepted)
                {
                    throw new InfinityLoopException($"safety loop out:state was not modifed");
                }
            }
        }
    }
}
