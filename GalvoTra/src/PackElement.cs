/*
 * Contract for items a PackElement list can hold; each exposes a read-only name.
 */
namespace GalvoTra
{
	public interface PackElement
	{
    string name { get; }
	}
}
