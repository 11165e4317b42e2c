namespace GalvoTra
{
    /// <summary>
    /// A folder of banks, bank folders and tags inside a pack; it is read, written and searched as a
    /// pack is.
    /// </summary>
    public class BankFolder : Pack, PackElement
    {
    }
}
