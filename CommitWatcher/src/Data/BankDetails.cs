/*
 * Holds one bank's name, pack, file path, platform and bank group name, with its original and
 * current sizes as ints.
 */
namespace CommitWatcher.Data
{
    public class BankDetails
    {
        public string Name { get; set; }
        public string PackName { get; set; }
        public string FilePath { get; set; }
        public string Platform { get; set; }
        public string BankGroupName { get; set; }
        public int OriginalSize { get; set; }
        public int CurrentSize { get; set; }
    }
}
