namespace Kouteizu.Network
{
    /// <summary>
    /// A link from a preceding bar to a subsequent bar.
    /// </summary>
    public class Constraint
    {
        internal Constraint(ActivityBar precedence, ActivityBar subsequent)
        {
            Precedence = precedence;
            Subsequent = subsequent;
        }

        public ActivityBar Precedence { get; private set; }
        public ActivityBar Subsequent { get; private set; }
        /// <summary>
        /// The kind of link: "SS", "SF", "FS" or "FF".
        /// </summary>
        public string S_TYPE { get; set; } = "FS";

        /// <summary>
        /// Copies the stored kind to constraint; its bars are left as they are.
        /// </summary>
        public void CopyTo(Constraint constraint)
        {
            constraint.S_TYPE = S_TYPE;
        }
    }
}
