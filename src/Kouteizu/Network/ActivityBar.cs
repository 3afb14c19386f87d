using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Kouteizu.Network
{
    /// <summary>
    /// An activity: a group bar, a task bar or a milestone.
    /// </summary>
    public class ActivityBar : AbstractBar
    {
        private readonly bool isGroupBar;
        private readonly bool isMilestone;
        internal readonly List<Constraint> constraints = new List<Constraint>();
        internal readonly List<ResourceBar> resourceBars = new List<ResourceBar>();

        internal ActivityBar(bool isGroupBar, bool isMilestone)
        {
            this.isGroupBar = isGroupBar;
            this.isMilestone = isMilestone;
            S_STORED_BARID = Guid.NewGuid();
        }

        public override bool IsGroupBar() { return isGroupBar; }
        public bool IsMilestone() { return isMilestone; }

        /// <summary>
        /// The constraints that start or end at this bar.
        /// </summary>
        public ReadOnlyCollection<Constraint> Constraints { get { return constraints.AsReadOnly(); } }
        /// <summary>
        /// The resource bars, in order.
        /// </summary>
        public ReadOnlyCollection<ResourceBar> ResourceBars { get { return resourceBars.AsReadOnly(); } }

        public Guid S_STORED_BARID { get; private set; }
        /// <summary>
        /// Early start; index 0 holds the bar's date.
        /// </summary>
        public DateTime[] S_ES { get; } = new DateTime[1];
        /// <summary>
        /// Early finish; index 0 holds the bar's date.
        /// </summary>
        public DateTime[] S_EF { get; } = new DateTime[1];

        /// <summary>
        /// Copies the stored dates to bar; its kind, node, constraints and resource bars are left
        /// as they are.
        /// </summary>
        /// <param name="copiesId">true overwrites bar's S_STORED_BARID with this bar's; false keeps bar's own.</param>
        public void CopyTo(ActivityBar bar, bool copiesId)
        {
            S_ES.CopyTo(bar.S_ES, 0);
            S_EF.CopyTo(bar.S_EF, 0);
            if (copiesId)
            {
                bar.S_STORED_BARID = S_STORED_BARID;
            }
        }
    }
}
