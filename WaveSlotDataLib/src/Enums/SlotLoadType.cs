/*
 * Names the load-type codes read from each binary slot record.
 */
namespace WaveSlotDataLib.Enums
{
    public enum SlotLoadType
    {
        BANK = 0,
        WAVE = 1,
        STREAM = 2,
    }
}
