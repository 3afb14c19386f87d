/*
 * Bit values tested with HasFlag: Self hides a node, and Descendants skips its children.
 */
namespace ZalriTra.KzdLib.Foundation
{
    public enum TreePruning {
        None=0x00,
        Self=0x01,
        Descendants=0x02,
        SelfAndDescendants=Self|Descendants,
    }
}
