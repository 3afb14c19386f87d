using System;

namespace Kouteizu.Network
{
    /// <summary>
    /// A resource assigned to an activity bar.
    /// </summary>
    public class ResourceBar
    {
        internal ResourceBar(string resCode)
        {
            S_RES_CODE = resCode;
            S_STORED_BARID = Guid.NewGuid();
        }

        public Guid S_STORED_BARID { get; private set; }
        public string S_RES_CODE { get; set; }

        /// <summary>
        /// Copies the stored resource code to bar.
        /// </summary>
        /// <param name="copiesId">true overwrites bar's S_STORED_BARID with this bar's; false keeps bar's own.</param>
        public void CopyTo(ResourceBar bar, bool copiesId)
        {
            bar.S_RES_CODE = S_RES_CODE;
            if (copiesId)
            {
                bar.S_STORED_BARID = S_STORED_BARID;
            }
        }
    }
}
