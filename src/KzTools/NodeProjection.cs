/*
 * Describes how one node brought in from another schedule is to be placed: a Mode plus the fields
 * that mode uses. The static factories are the only code here that sets the private setters. Each
 * factory sets Mode and just the fields for that mode, leaving the rest at null or 0. Batch
 * instead carries a dictionary that maps each node to its own projection.
 */
using System;
using System.Collections.Generic;

namespace ZalriTra.KzdLib.KzTools
{
  /// <summary>
  /// 他スケジュールの内容を取り込む際に、提示されたノードをどのように作成するかを示すクラス。
  /// </summary>
  public class NodeProjection
  {
    /// <summary>
    /// 取り込み方法を示すモード。
    /// </summary>
    public ProjectionMode Mode { get; private set; }

    /// <summary>
    /// Mode が Merge、CreateNewBefore、CreateNewAfter である場合、基準となる既存ノードを返す。
    /// </summary>
    public Kouteizu.Network.KzTreeNode ExistingNode { get; private set;}

    /// <summary>
    /// Mode が CreateNew の場合に、何番目に取り込むかに該当するインデックスを返す。
    /// </summary>
    public int Index { get; private set; }
    /// <summary>
    /// Mode が CreateNewBefore、CreateNewAfter の場合に、上下移動した結果挿入位置がどれだけずれるかを相対位置で返す。
    /// </summary>
    public int Offset { get; private set; }
    /// <summary>
    /// ノードごとのプロジェクションを一括して記録しておくディクショナリを返す。
    /// Mode が Batch の場合のみ。
    /// </summary>
    public Dictionary<Kouteizu.Network.KzTreeNode, NodeProjection> AllPreparations { get; private set; }

    /// <summary>
    /// 他スケジュールを取り込まない状態のプロジェクションを作成する。
    /// </summary>
    public static NodeProjection Skip() { return new NodeProjection { Mode = ProjectionMode.Skip }; }
    /// <summary>
    /// 指定されたインデックスの位置に新規作成するプロジェクションを作成する。
    /// </summary>
    public static NodeProjection CreateInto(int index) { return new NodeProjection { Mode = ProjectionMode.CreateNew, Index = index }; }
    /// <summary>
    /// Offset defaults to 0, meaning the insert position is right before existingNode.
    /// </summary>
    public static NodeProjection CreateBefore(Kouteizu.Network.KzTreeNode existingNode, int offset = 0) 
    { return new NodeProjection { Mode = ProjectionMode.CreateNewBefore, ExistingNode = existingNode, Offset = offset }; }
    /// <summary>
    /// Mirrors CreateBefore, with the same Offset meaning but relative to the position after
    /// existingNode.
    /// </summary>
    public static NodeProjection CreateAfter(Kouteizu.Network.KzTreeNode existingNode, int offset = 0)
    { return new NodeProjection { Mode = ProjectionMode.CreateNewAfter, ExistingNode = existingNode, Offset = offset }; }
    /// <summary>
    /// Stores -1 as Index, so readers of Index must tell this value apart from a real non-negative
    /// position.
    /// </summary>
    public static NodeProjection CreateIntoLast() { return CreateInto(-1); }
    public static NodeProjection MergeWith(Kouteizu.Network.KzTreeNode existingNode) 
    { return new NodeProjection { Mode = ProjectionMode.Merge, ExistingNode = existingNode }; }
    /// <summary>
    /// Stores the caller's dictionary reference as is, so later changes the caller makes to it are
    /// seen through AllPreparations.
    /// </summary>
    public static NodeProjection Batch(Dictionary<Kouteizu.Network.KzTreeNode, NodeProjection> allPreparations) 
    { return new NodeProjection { Mode = ProjectionMode.Batch, AllPreparations = allPreparations }; }

    /// <summary>
    /// Only the mode is shown; ExistingNode, Index and Offset are not included.
    /// </summary>
    public override string ToString() { return Mode.ToString(); }
  }
}
