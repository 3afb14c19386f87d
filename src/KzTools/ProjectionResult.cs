/*
 * Holds the object mappings a projection produced for nodes, activity bars and constraints, can
 * fold another result into itself, and reports the date span covered on each side. The term
 * methods read the map keys as the source side and the values as the destination side.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.KzdLib.KzTools
{
  /// <summary>
  /// プロジェクション実行の結果、別のドキュメントに添付する変更を記録するクラス。
  /// </summary>
  public class ProjectionResult
  {
    public ProjectionResult()
    {
      // All three maps start empty and are never null, because the setters are private.
      NodeMap = new Dictionary<Kouteizu.Network.KzTreeNode, Kouteizu.Network.KzTreeNode>();
      ActivityBarMap = new Dictionary<Kouteizu.Network.ActivityBar, Kouteizu.Network.ActivityBar>();
      ConstraintMap = new Dictionary<Kouteizu.Network.Constraint, Kouteizu.Network.Constraint>();

    }
    public Dictionary<Kouteizu.Network.KzTreeNode, Kouteizu.Network.KzTreeNode> NodeMap { get; private set; }
    public Dictionary<Kouteizu.Network.ActivityBar, Kouteizu.Network.ActivityBar> ActivityBarMap { get; private set; }
    public Dictionary<Kouteizu.Network.Constraint, Kouteizu.Network.Constraint> ConstraintMap { get; private set; }

    /// <summary>
    /// Copies every entry of other into this instance; on a duplicate key the entry from other
    /// wins. A null other is ignored. Returns this so merges can be chained.
    /// </summary>
    public ProjectionResult Merge(ProjectionResult other)
    {
      if (other != null)
      {
        foreach (var kv in other.NodeMap)
        {
          NodeMap[kv.Key] = kv.Value;
        }
        foreach (var kv in other.ActivityBarMap)
        {
          ActivityBarMap[kv.Key] = kv.Value;
        }
        foreach(var kv in other.ConstraintMap)
        {
          ConstraintMap[kv.Key] = kv.Value;
        }
      }
      return this;
    }

    public override string ToString()
    {
      return $"node#:{NodeMap.Count}, abar#:{ActivityBarMap.Count}, constraint#:{ConstraintMap.Count}";
    }
    public ZalriTra.KzdLib.Foundation.DateTimeRange? GetSourceTerm()
    {
      if(ActivityBarMap.Count == 0)
      {
        return null;
      }
      // Each bar contributes the range from its first S_ES to its first S_EF, and the ranges are
      // unioned. The empty check above is needed because Aggregate without a seed throws on an
      // empty sequence.
      return ActivityBarMap.Keys
        .Select(abar => new ZalriTra.KzdLib.Foundation.DateTimeRange(abar.S_ES[0], abar.S_EF[0]))
        .Aggregate((a, b) => a.Union(b));
    }
    public ZalriTra.KzdLib.Foundation.DateTimeRange? GetDestinationTerm()
    {
      if (ActivityBarMap.Count == 0)
      {
        return null;
      }
      // Same union as GetSourceTerm, but taken over the mapped destination bars.
      return ActivityBarMap.Values
        .Select(abar => new ZalriTra.KzdLib.Foundation.DateTimeRange(abar.S_ES[0], abar.S_EF[0]))
        .Aggregate((a, b) => a.Union(b));

    }

  }
}
