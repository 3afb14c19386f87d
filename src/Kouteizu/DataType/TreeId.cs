namespace Kouteizu.DataType
{
    /// <summary>
    /// The trees of one schedule; every node belongs to exactly one of them.
    /// </summary>
    public enum TreeId
    {
        /// <summary>
        /// The work-breakdown tree that holds the schedule's activities.
        /// </summary>
        WbsTree,
        ResourceTree,
        ProcedureTree,
    }
}
