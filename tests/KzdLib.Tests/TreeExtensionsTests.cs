/*
 * Tests tree walks, graph path enumeration and path-based calculation from TreeExtensions on small
 * integer and string graphs. Children come from a fixed dictionary, and results are joined into
 * comma strings so that order is checked as well as content. Pruning callbacks show how Self,
 * Descendants and bool predicates each change which nodes are yielded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalriTra.KzdLib.Foundation;

namespace ZalriTra.KzdLib.Tests
{
    public class TreeExtensionsTests
    {
        /// <summary>
        /// Node 1 has children 2 and 3, 2 has 4 and 5, and 3 has 6. The leaves have no entry.
        /// </summary>
        private static readonly Dictionary<int, int[]> Tree = new Dictionary<int, int[]>
        {
            { 1, new[] { 2, 3 } }, { 2, new[] { 4, 5 } }, { 3, new[] { 6 } },
        };

        private static IEnumerable<int> Children(int n)
        {
            // For a leaf this returns null, so the walks must treat null as having no children.
            return Tree.GetValueOrDefault(n);
        }

        private static string J<T>(IEnumerable<T> items)
        {
            return string.Join(",", items);
        }

        [Fact]
        public void TreeWalks()
        {
            // Self drops node 2 but still visits 4 and 5, while Descendants keeps 2 and drops its
            // subtree.
            Func<int, TreePruning> self2 = n => n == 2 ? TreePruning.Self : TreePruning.None;
            Func<int, TreePruning> descendants2 = n => n == 2 ? TreePruning.Descendants : TreePruning.None;
            Assert.Equal("1,2,3,4,5,6", J(TreeExtensions.TraverseTreeAsBreadthFirst(1, Children)));
            Assert.Equal("1,3,4,5,6", J(TreeExtensions.TraverseTreeAsBreadthFirst(1, Children, self2)));
            Assert.Equal("1,2,3,6", J(TreeExtensions.TraverseTreeAsBreadthFirst(1, Children, descendants2)));
            Assert.Equal("1,2,4,5,3,6", J(1.TraverseTreeAsDepthFirst(Children)));
            Assert.Equal("1,4,5,3,6", J(1.TraverseTreeAsDepthFirst(Children, self2)));
            Assert.Equal("1,2,3,6", J(1.TraverseTreeAsDepthFirst(Children, descendants2)));

            // This overload also passes the depth, and each item is yielded as a (node, depth)
            // tuple.
            Func<int, int, IEnumerable<int>> children = (n, d) => Children(n);
            Assert.Equal("(1, 0),(2, 1),(3, 1),(4, 2),(5, 2),(6, 2)", J(TreeExtensions.TraverseTreeAsBreadthFirst(1, children)));
            // A true predicate removes node 2 together with its subtree, so 4 and 5 never appear.
            Assert.Equal("(1, 0),(3, 1),(6, 2)", J(TreeExtensions.TraverseTreeAsBreadthFirst(1, children, (n, d) => n == 2)));
            // Only the leaves 4 and 6 are removed; node 3 stays even though its only child was
            // pruned.
            Assert.Equal("(1, 0),(2, 1),(5, 2),(3, 1)", J(TreeExtensions.TraverseTreeAsDepthFirst(1, children, (n, d) => n == 4 || n == 6)));
            // With the final argument false, siblings come out reversed (3 before 2), and
            // Descendants at depth 1 stops the walk there.
            Assert.Equal("(1, 0),(3, 1),(2, 1)", J(TreeExtensions.TraverseTreeAsDepthFirst(1, children, (n, d) => d == 1 ? TreePruning.Descendants : TreePruning.None, false)));

            var parents = new Dictionary<int, int> { { 4, 2 }, { 2, 1 } };
            // The start node is yielded first and the walk stops once the predicate holds; for
            // node 1 the parent lookup is never called, so parents[1] cannot throw.
            Assert.Equal("4,2,1", J(4.TraverseAncestors(n => n == 1, n => parents[n])));
            Assert.Equal("1", J(1.TraverseAncestors(n => n == 1, n => parents[n])));
        }

        /// <summary>
        /// Writes the nodes, then @ and the index where a cycle returns, then &gt; and the next
        /// node if the path was pruned, then the edges and the count of nodes shared with the
        /// previous path.
        /// </summary>
        private static string Describe(IGraphPath<int, string> p)
        {
            return J(p.Nodes) + (p.IsCirculated ? "@" + p.FirstCirculatedNodeIndex : "") + (p.IsPruned ? ">" + p.NextNode : "")
                + " " + J(p.Edges) + " c" + p.CommonNodeCountWithPrevious;
        }

        [Fact]
        public void GraphPaths()
        {
            // Path 1,2,3 returns to node 1 at index 0; path 1,2,4 shares its first two nodes with
            // that path, hence c2.
            var graph = new Dictionary<int, int[]> { { 1, new[] { 2 } }, { 2, new[] { 3, 4 } }, { 3, new[] { 1 } } };
            Func<int, IEnumerable<string>> edges = n => graph.GetValueOrDefault(n, new int[0]).Select(m => n + ">" + m);
            Func<int, string, int> toNode = (n, e) => int.Parse(e.Split('>')[1]);
            var expected = new[] { "1,2,3@0 1>2,2>3,3>1 c0", "1,2,4 1>2,2>4 c2" };
            Assert.Equal(expected, TreeExtensions.TraversePaths(1, edges, toNode, isBuffered: true, ensureSelectOrder: true).ToList().Select(Describe));
            // Unbuffered, each path is described while enumeration is running; buffered, the paths
            // are listed first. Both runs must give the same strings.
            Assert.Equal(expected, TreeExtensions.TraversePaths(1, edges, toNode, ensureSelectOrder: true).Select(Describe).ToList());

            // In this diamond, 4 is reached first through 2, so the path through 3 is pruned
            // before 4 and start 2 yields nothing more.
            graph = new Dictionary<int, int[]> { { 1, new[] { 2, 3 } }, { 2, new[] { 4 } }, { 3, new[] { 4 } } };
            Assert.Equal(new[] { "1,2,4 1>2,2>4 c0", "1,3>4 1>3,3>4 c1" },
                TreeExtensions.TraverseGraphPathsOnce(new[] { 1, 2 }, edges, toNode, ensureSelectOrder: true).Select(Describe).ToList());
            // Passing isVisited alone fails with ArgumentNullException once ToList enumerates the
            // sequence.
            Assert.Throws<ArgumentNullException>(() => TreeExtensions.TraverseGraphPathsOnce(new[] { 1 }, edges, toNode, isVisited: n => false).ToList());
        }

        [Fact]
        public void CalculateOnPathsFindsLongestPathsAndStopsWhenStuck()
        {
            // Node d can be reached by 3+2=5 or by 1+5=6, so the longest distance to d is 6.
            var arcs = new[] { Tuple.Create("a", "b", 3), Tuple.Create("a", "c", 1), Tuple.Create("b", "d", 2), Tuple.Create("c", "d", 5) };
            var dist = new Dictionary<string, int>();
            var ends = new HashSet<string>();
            // The lambdas give outgoing edges and their target, incoming edges and their source, a
            // start value of 0, and a step that reports NotReady until the predecessor has a
            // distance. The dist map and ends set are captured and kept across calls.
            Action<IEnumerable<Tuple<string, string, int>>, ISet<string>> calculate = (edges, starts) =>
                TreeExtensions.CalculateOnPaths(starts, 0,
                    n => edges.Where(e => e.Item1 == n), (n, e) => e.Item2,
                    n => edges.Where(e => e.Item2 == n), (n, e) => e.Item1,
                    (v, n) => Tuple.Create(v, CalculationPathStatus.Continue),
                    (v, prev, e, n) => dist.ContainsKey(prev)
                        ? Tuple.Create(Math.Max(v, dist[prev] + e.Item3), CalculationPathStatus.Continue)
                        : Tuple.Create(v, CalculationPathStatus.NotReady),
                    (v, n) => dist[n] = v, ends);

            calculate(arcs, new HashSet<string> { "a" });
            Assert.Equal(6, dist["d"]);
            Assert.Equal(3, dist["b"]);
            Assert.Equal(new[] { "d" }, ends);

            // Each of x and y waits on the other, so no progress is possible and an
            // InfinityLoopException is thrown.
            var loop = new[] { Tuple.Create("x", "y", 1), Tuple.Create("y", "x", 1) };
            Assert.Throws<InfinityLoopException>(() => calculate(loop, new HashSet<string> { "x" }));
        }
    }
}
