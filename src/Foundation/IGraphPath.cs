/*
 * Declares the read-only path view yielded by TreeExtensions' graph path traversals, and the
 * per-node status returned by CalculateOnPaths' callbacks.
 */
using System.Collections.Generic;

namespace ZalriTra.KzdLib.Foundation
{
    public enum CalculationPathStatus
    {
        NotReady = 0,
        Continue = 1,
        Fixed = 2,
    }
    public interface IGraphPath<TNode, TEdge> : IList<KeyValuePair<TNode, TEdge>>
    {
        int FirstCirculatedNodeIndex { get; }
        int CommonNodeCountWithPrevious { get; }
        bool IsCirculated { get; }
        bool IsPruned { get; }
        TNode NextNode { get; }
        IEnumerable<TNode> Nodes { get; }
        IEnumerable<TEdge> Edges { get; }
    }
}
