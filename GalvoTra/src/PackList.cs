/*
 * Resolves a path split on slashes or backslashes to a node in a tree of packs, pack elements and
 * bank elements, matching each segment by name, ignoring case under the current culture. The
 * public lookup matches the first segment against the packs in this list, then passes the
 * remaining segments to a static recursive helper that descends through the matched item's
 * children. Each match consumes one segment from the shared list, and the node is returned once
 * none remain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GalvoTra
{
    public class PackList : List<Pack>
    {
        public PackList(IEnumerable<Pack> packs)
        {
            AddRange(packs);
        }
        public IEnumerable GetNodeFromPath(string path)
        {
            List<string> splitPath = path.Split('/', '\\').ToList();

            foreach (Pack pack in this)
            {
                if (pack.name.Equals(splitPath[0], System.StringComparison.CurrentCultureIgnoreCase))
                {
                    // Removing by value drops index 0 itself, since that is the first equal
                    // string; for "Tools/Brushes" the list becomes ["Brushes"] before descending.
                    splitPath.Remove(splitPath[0]);
                    if (splitPath.Count == 0)
                        return pack;
                    // Only the first pack whose name matches is searched, so a miss below it
                    // returns null without trying later packs.
                    return GetNodeFromPath(splitPath, pack);
                }
            }
            return null;
        }
        /// <summary>
        /// Every recursive call shares and shortens the same segment list, one segment per level;
        /// items that are neither pack nor bank elements are skipped.
        /// </summary>
        static IEnumerable GetNodeFromPath(List<string> splitPath, IEnumerable genericList)
        {
            foreach (var item in genericList)
            {
                if (item is PackElement packElement)
                {
                    if (!packElement.name.Equals(splitPath[0], System.StringComparison.CurrentCultureIgnoreCase))
                        continue;
                    splitPath.Remove(splitPath[0]);
                    if (splitPath.Count == 0)
                        return item as IEnumerable;
                    else
                        return GetNodeFromPath(splitPath, item as IEnumerable);
                }
                else if (item is BankElement bankElement && bankElement.name.Equals(splitPath[0], System.StringComparison.CurrentCultureIgnoreCase))
                {
                    splitPath.Remove(splitPath[0]);
                    if (splitPath.Count == 0)
                        return item as IEnumerable;
                    else
                        return GetNodeFromPath(splitPath, item as IEnumerable);
                }
            }
            return null;
        }
    }
}
