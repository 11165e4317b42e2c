/*
 * Contract for items a BankElement list can hold; each exposes a read-only name.
 */
namespace GalvoTra
{
	public interface BankElement
	{
    string name { get; }
	}
}
