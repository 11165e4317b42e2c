/*
 * Groups banks under a name and platform and recomputes the group sizes on every read. Each bank's
 * int size is widened to long before summing so large totals fit, and the delta is current minus
 * original.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommitWatcher.Data
{
    public class BankGroupDetails
    {
        public BankGroupDetails()
        {
            this.Banks = new List<BankDetails>();
        }

        public string Name { get; set; }
        public string Platform { get; set; }
        public IList<BankDetails> Banks { get; private set; }
        public long OriginalSize => this.Banks.Sum(bank => (long)bank.OriginalSize);
        public long CurrentSize => this.Banks.Sum(bank => (long)bank.CurrentSize);
        /// <summary>
        /// Negative when the group shrank, e.g. original 500 and current 300 give -200.
        /// </summary>
        public long SizeDelta => this.CurrentSize - this.OriginalSize;
    }
}
