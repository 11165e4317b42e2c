/*
 * Contract for items a WaveElement list can hold; each exposes a read-only name.
 */
namespace GalvoTra
{
	public interface WaveElement
	{
    string name { get; }
	}
}
