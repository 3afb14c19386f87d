namespace Kouteizu.Network
{
    /// <summary>
    /// A bar placed on a tree node.
    /// </summary>
    public abstract class AbstractBar
    {
        /// <summary>
        /// The node the bar is on, or null.
        /// </summary>
        internal KzTreeNode node;

        public abstract bool IsGroupBar();
    }
}
