/*
 * Unit tests for smaller ToolLib helpers: the 16-bit name hash, ObservableSortedSet change
 * notifications, the timed file-system watcher, path joining, comparison-aware string replacement
 * and the id-keyed repository. Each test class stands alone and shares no state with the others.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using rage.ToolLib;
using rage.ToolLib.Extensions;
using rage.ToolLib.FileSystem;
using rage.ToolLib.Repository;
using Xunit;

namespace Tests.rageToolLib
{
    public class HashU16Tests
    {
        [Fact]
        public void SameNameInAnyCasing_GivesSameFoldedId()
        {
            // Casing must not change the hash; the expected values are fixed outputs, not derived
            // here.
            Assert.Equal(29876, HashU16.getHash("ped_scream_01"));
            Assert.Equal(29876, HashU16.getHash("PED_SCREAM_01"));
            Assert.Equal(433, HashU16.getHash("a"));
        }
    }

    public class ObservableSortedSetTests
    {
        [Fact]
        public void EveryChange_NotifiesSoAMirroredListMatchesTheSet()
        {
            var set = new ObservableSortedSet<int>();
            var mirror = new List<int>();
            // The handler replays each notification onto a plain list; Add inserts at
            // NewStartingIndex, so the set must report each new item's position in sorted order or
            // the mirror drifts out of order.
            set.CollectionChanged += (s, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (int item in e.NewItems)
                        {
                            mirror.Insert(e.NewStartingIndex, item);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (int item in e.OldItems)
                        {
                            mirror.Remove(item);
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        mirror[mirror.IndexOf((int)e.OldItems[0])] = (int)e.NewItems[0];
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // A Reset carries no items, so the mirror is rebuilt from the set itself.
                        mirror = set.ToList();
                        break;
                }
            };
            var steps = new List<Action>
            {
                () => Assert.True(set.Add(5)),
                () => Assert.True(set.Add(1)),
                () => Assert.False(set.Add(1)),
                () => Assert.False(set.AddRange(new[] { 3, 9, 5 })),
                () => Assert.True(set.Remove(5)),
                () => set.UnionWith(new[] { 2, 7 }),
                () => set.ExceptWith(new[] { 1 }),
                () => set.SymmetricExceptWith(new[] { 2, 4 }),
                () => set.IntersectWith(new[] { 3, 4, 7 }),
                () => set.Clear(),
            };
            var expected = new[] { new[] { 5 }, new[] { 1, 5 }, new[] { 1, 5 }, new[] { 1, 3, 5, 9 }, new[] { 1, 3, 9 },
                new[] { 1, 2, 3, 7, 9 }, new[] { 2, 3, 7, 9 }, new[] { 3, 4, 7, 9 }, new[] { 3, 4, 7 }, new int[0] };

            // Both the set and the mirror are checked after every step, so a missing or misplaced
            // notification fails at the step that caused it.
            for (var i = 0; i < steps.Count; i++)
            {
                steps[i]();
                Assert.Equal(expected[i], set.ToArray());
                Assert.Equal(expected[i], mirror);
            }
        }

        [Fact]
        public void CountChange_RunsEachHandlerOnceAfterTheChange()
        {
            var set = new ObservableSortedSet<string>();
            var counts = new List<int>();
            // The handler reads Count when it runs, so the recorded values show the notification
            // fires after the change.
            set.PropertyChanged += (s, e) => counts.Add(set.Count);

            set.Add("a");
            Assert.Equal(new[] { 1 }, counts);
            // Two new items give a single notification with the final count 3, not one per item.
            set.UnionWith(new[] { "b", "c" });
            Assert.Equal(new[] { 1, 3 }, counts);
        }
    }

    public class TimeOutFileSystemWatcherTests
    {
        [Fact]
        public void FolderGone_RaisesErrorOnce()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            var errors = 0;
            using (var raised = new ManualResetEvent(false))
            using (var watcher = new TimeOutFileSystemWatcher(20) { Path = folder })
            {
                // The increment is interlocked since the handler may run off the test thread.
                watcher.Error += (s, e) =>
                {
                    Interlocked.Increment(ref errors);
                    raised.Set();
                };
                Directory.Delete(folder);

                // Up to five seconds for the first error, then a short pause so that a repeated
                // error would be counted before the check.
                Assert.True(raised.WaitOne(5000));
                Thread.Sleep(200);
                Assert.Equal(1, errors);
            }
        }
    }

    public class PathHelperTests
    {
        [Fact]
        public void Combine_KeepsFirstPathWhenSecondIsRooted()
        {
            var root = Path.GetTempPath();
            // A leading separator makes the second path rooted; System.IO.Path.Combine would then
            // return it alone, while PathHelper.Combine still joins it under root.
            var second = Path.DirectorySeparatorChar + Path.Combine("audio", "wave.wav");
            Assert.Equal(Path.Combine(root, "audio", "wave.wav"), PathHelper.Combine(root, second));
        }
    }

    public class StringExtentionsTests
    {
        [Fact]
        public void Replace_MatchesByComparisonWithoutRescanningReplacements()
        {
            Assert.Equal("WAVE_01.mp3 wave_02.mp3", "WAVE_01.WAV wave_02.wav".Replace(".wav", ".mp3", StringComparison.OrdinalIgnoreCase));
            // The inserted xa contains the search text yet is not searched again, so each of the
            // two matches is replaced once.
            Assert.Equal("xaxa", "aA".Replace("a", "xa", StringComparison.OrdinalIgnoreCase));
            // An empty search text leaves the string unchanged.
            Assert.Equal("abc", "abc".Replace("", "x", StringComparison.Ordinal));
        }
    }

    public class RepositoryTests
    {
        private class Item : RepositoryItem
        {
            public string Id { get; set; }
        }

        [Fact]
        public void ItemsAreFoundReplacedAndRemovedByIdInAnyCase()
        {
            var repository = new Repository<Item>();
            repository.Add(new Item { Id = "Wave" });
            var replacement = new Item { Id = "WAVE" };
            // Adding an item whose Id differs only in case replaces the first one rather than
            // adding a second.
            repository.Add(replacement);

            Assert.True(repository.TryGetItem("wave", out var found));
            Assert.Same(replacement, found);
            Assert.Single(repository.Items);

            // Removal goes by Id, so a new object with the same Id in other casing removes the
            // stored item.
            repository.Remove(new Item { Id = "wAvE" });
            Assert.False(repository.TryGetItem("Wave", out found));
        }
    }
}
