/*
 * Walks KzTreeNode trees through TraverseAncestors and TraverseTreeAsDepthFirst from the
 * Foundation namespace. The descendant enumerations turn an optional relative depth or absolute
 * level into a pruning function with MakePruner. That function returns a TreePruning value for
 * each node, based on its Level. GetPathText gathers a node and its ancestors, trims them by its
 * flags, and joins them root first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriTra.KzdLib.Foundation;

namespace ZalriTra.KzdLib.KzTools
{
  public static class NodeExtensions
  {
    [Obsolete]
    public static IEnumerable<Kouteizu.Network.KzTreeNode> EnumerateSelfAndAncesters(this Kouteizu.Network.KzTreeNode node)
    {
      // Obsolete alias that only forwards to EnumerateSelfAndAncestors.
      return node.EnumerateSelfAndAncestors();
    }
    public static IEnumerable<Kouteizu.Network.KzTreeNode> EnumerateSelfAndAncestors(this Kouteizu.Network.KzTreeNode node)
    {
      // Passes a stop condition of having no parent and a step to the parent.
      return node.TraverseAncestors(n => n.Parent == null, n => n.Parent);
    }

    /// <summary>
    /// node の子孫、及び node 自身を返す。順序は深さ優先先行。
    /// maxDepth、maxLevel のどちらかのみ指定する。
    /// maxDepth は node からの相対的な距離で、1 を指定すると子のみ。maxLevel は Level の絶対値。
    /// </summary>
    /// <param name="maxDepth">node を基準とした、node 自身からの距離</param>
    public static IEnumerable<Kouteizu.Network.KzTreeNode> EnumerateSelfAndDescendants(this Kouteizu.Network.KzTreeNode node, int? maxDepth = null, int? maxLevel = null)
    {
      var pruner = MakePruner(node, maxDepth, maxLevel);
      return node.TraverseTreeAsDepthFirst(n => n.Nodes, pruner);

    }
    /// <summary>
    /// node の子孫を返す。順序は深さ優先先行。
    /// maxDepth、maxLevel のどちらかのみ指定する。
    /// maxDepth は node からの相対的な距離で、1 を指定すると子のみ。maxLevel は Level の絶対値。
    /// </summary>
    /// <param name="maxDepth">node を基準とした、node 自身からの距離</param>
    public static IEnumerable<Kouteizu.Network.KzTreeNode> EnumerateDescendants(this Kouteizu.Network.KzTreeNode node, int? maxDepth = null, int? maxLevel = null)
    {
      var pruner = MakePruner(node, maxDepth, maxLevel);
      // Skip(1) removes the starting node, which the pre-order walk yields first.
      return node.TraverseTreeAsDepthFirst(n => n.Nodes, pruner).Skip(1);

    }
    public static IEnumerable<Kouteizu.Network.KzTreeNode> EnumerateDescendants(this Kouteizu.Network.KzTreeNode node,
      Func<Kouteizu.Network.KzTreeNode, bool> canEnter)
    {
      if (canEnter == null) throw new ArgumentNullException(nameof(canEnter));
      // The starting node is always given TreePruning.None so that its children are visited even
      // if canEnter rejects it; Skip(1) then drops it from the output.
      Func<Kouteizu.Network.KzTreeNode, TreePruning> pruner = n => n == node || canEnter(n) ? TreePruning.None : TreePruning.SelfAndDescendants;
      return node.TraverseTreeAsDepthFirst(n => n.Nodes, pruner).Skip(1);

    }
    private static Func<Kouteizu.Network.KzTreeNode, TreePruning> MakePruner(Kouteizu.Network.KzTreeNode node, int? maxDepth, int? maxLevel)
    {
      if (maxDepth != null && maxLevel != null) throw new ArgumentException("Only one of maxDepth or maxLevel should be given.");
      if (maxDepth == null)
      {
        if (maxLevel == null)
        {
          // With no limit given, a null pruner is handed straight to the traversal.
          return null;
        }
        return makeDepthPruner(maxLevel.Value);
      }
      else
      {
        // Converts the relative depth into an absolute level. For example, a node at Level 2 with
        // maxDepth 1 gives a limit of 3, which covers its children only.
        return makeDepthPruner(node.Level + maxDepth.Value);
      }
    }
    private static Func<Kouteizu.Network.KzTreeNode, TreePruning> makeDepthPruner(int maxDepth)
    {
      return node =>
      {
        // Example with a limit of 3: Level 2 returns None, Level 3 returns Descendants, and Level
        // 4 returns SelfAndDescendants.
        if (node.Level < maxDepth)
        {
          return TreePruning.None;
        }
        else if (node.Level == maxDepth)
        {
          return TreePruning.Descendants;
        }
        else
        {
          return TreePruning.SelfAndDescendants;
        }
      };
    }
    /// <summary>
    /// node の兄弟ノードを返す。parent が null の場合、空のシーケンスを返す。
    /// </summary>
    public static IEnumerable<Kouteizu.Network.KzTreeNode> EnumerateSiblings(this Kouteizu.Network.KzTreeNode node)
    {
      if(node.Parent == null)
      {
        return new Kouteizu.Network.KzTreeNode[0];
      }
      // Every child of the parent except node itself.
      return node.Parent.Nodes.Where(n => n != node);
    }

    public static string GetPathText(this Kouteizu.Network.KzTreeNode node,
      string delimiter, Func<Kouteizu.Network.KzTreeNode, string> toText, bool includesLeaf = false, bool includesRoot = false)
    {
      // Starting from node and moving toward the root, this skips node unless it is a group node
      // or includesLeaf is set. TakeWhile stops at the first parentless node unless includesRoot
      // is set. For a tree R > G > L with L not a group node and default flags, only G remains;
      // with both flags set and "/" as delimiter, the result is "R/G/L".
      IEnumerable<string> query =
        from ancestorNode in node.EnumerateSelfAndAncestors().Skip(node.IsGroupNode || includesLeaf ? 0 : 1).TakeWhile(n => n.Parent != null || includesRoot)
        select toText(ancestorNode);

      return string.Join(delimiter, query.Reverse());
    }
  }
}
