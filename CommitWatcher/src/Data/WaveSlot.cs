/*
 * Plain data for wave slots. WaveslotInfo holds a slot's name with its total and header sizes in
 * bytes. WaveslotChange adds the size deltas and whether the slot is existing, deleted or new.
 */
namespace CommitWatcher.Data
{
    public class WaveSlot
    {
        public struct WaveslotInfo
        {
            public string Name;
            public int SizeBytes;
            public int HeaderSizeBytes;
        }

        public struct WaveslotChange
        {
            public enum ChangeState
            {
                Existing,
                Deleted,
                New
            }

            public string SlotName;
            public int SizeBytes;
            public int HeaderSizeBytes;
            public int SizeDeltaBytes;
            public int HeaderSizeDeltaBytes;
            public ChangeState State;
        }
    }
}
