using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Solvitra.AssetManager.Interfaces;

namespace CommitWatcher
{
    /// <summary>
    /// Marks sound banks for rebuild by writing their element paths, each carrying a rebuild tag,
    /// into per-platform pending-wave files, with one change list per pack and platform.
    /// </summary>
    public class BankRebuilder
    {
        /// <summary>
        /// Each bank name is a path (either separator) whose first segment is the pack, e.g.
        /// "PACK\\FOLDER\\BANK" gives pack "PACK" and path [FOLDER, BANK]. Any failure throws and
        /// stops the remaining packs and platforms.
        /// </summary>
        public static void MarkBanksForRebuildAndSubmit(List<string> banksToRebuild, IEnumerable<string> platforms,
            IAssetManager assetManager, Settings settings)
        {
            var bankPathsByPack = new Dictionary<string, List<List<string>>>();

            // group changes by pack
            foreach (var bankName in banksToRebuild)
            {
                // RemoveEmptyEntries drops leading, trailing and doubled separators, so
                // "\\PACK\\BANK" still yields "PACK" first. An empty name leaves no entries, and
                // First() then throws.
                var splitPath = new List<string>(bankName.Split(new[] {"\\", "/"}, StringSplitOptions.RemoveEmptyEntries));
                var packName = splitPath.First();

                // The rest of the path is matched level by level under the root of the briralia
                // file, so the pack segment must not be part of it.
                splitPath.RemoveAt(0);

                if (!bankPathsByPack.ContainsKey(packName))
                    bankPathsByPack[packName] = new List<List<string>>();

                bankPathsByPack[packName].Add(splitPath);
            }

            // make one change per pack
            foreach (var kvp in bankPathsByPack)
            {
                string packName = kvp.Key;
                List<List<string>> bankPaths = kvp.Value;

                foreach (string platform in platforms)
                {
                    // The "{platform}" token is replaced without regard to case, e.g.
                    // "audio/{PLATFORM}/pending" becomes "audio/PS4/pending" for platform "PS4".
                    // The braces are regex quantifier syntax, but this particular pattern is still
                    // matched literally.
                    string pendingWavesPath =
                        Path.Combine(
                            assetManager.GetLocalPath(Regex.Replace(settings.PendingWavePath, "{platform}", platform,
                                RegexOptions.IgnoreCase)), packName + ".xml");
                    string briraLiaPath =
                        Path.Combine(
                            assetManager.GetLocalPath(Regex.Replace(settings.BuiltWavePath, "{platform}", platform,
                                RegexOptions.IgnoreCase)), packName + "_pack_file.xml");

                    // The briralia file is checked before the change list is created, so a
                    // missing file leaves no empty change list behind.
                    if (!File.Exists(briraLiaPath))
                    {
                        throw new Exception("Failed to find file " + briraLiaPath);
                    }

                    // The change list is reverted on any failure while marking, so no half-edited
                    // pending-waves file stays checked out or locked.
                    var changeList = assetManager.CreateChangeList("Mark pack " + packName + " for rebuild [" + platform + "]"); try
                    {
                        MarkBanksForRebuildHelper(changeList, platform, packName, bankPaths, pendingWavesPath,
                            briraLiaPath,
                            assetManager);
                    }
                    catch (Exception e)
                    {
                        // The first argument reverts the files in the list. The original error is
                        // wrapped so the cause is kept.
                        changeList.Revert(true, false);
                        throw new Exception("Failed to mark banks for rebuild: " + packName, e);
                    }

                    // revert unchanged files (files that were exclusive non-opened)
                    changeList.RevertUnchanged();

                    // only submit change lists containing files
                    if (changeList.Assets.Any())
                    {
                        if (!changeList.Submit())
                        {
                            throw new Exception("Failed to submit change list: " + changeList.NumberAsString);
                        }
                    }
                    else
                        changeList.Delete();
                }
            }
        }

        /// <summary>
        /// Finds each bank path in the briralia file, then checks out and locks the
        /// pending-waves file, or marks it for add, before writing the banks into it.
        /// </summary>
        private static void MarkBanksForRebuildHelper(IChangeList changeList, string platform, string packName,
            List<List<string>> paths, string pendingWavesPath, string briraLiaPath, IAssetManager assetManager)
        {
            var briraLiaDoc = XDocument.Load(briraLiaPath);

            var bankElems = new List<XElement>();

            foreach (var path in paths)
            {
                var elem = briraLiaDoc.Root;

                foreach (var name in path)
                {
                    // Names match without regard to case. An element lacking a "name" attribute
                    // throws a NullReferenceException here, not the "Failed to find" message.
                    elem = elem.Elements().FirstOrDefault(e => e.Attribute("name").Value.ToUpper() == name.ToUpper());

                    if (elem == null)
                    {
                        // One unresolved path fails the whole pack, and nothing is written for it.
                        throw new Exception("Failed to find element to mark for rebuild: " + (path == null ? null : string.Join("\\", path)));
                    }
                }

                // An empty path leaves elem at the document root, so the whole briralia tree is
                // queued.
                if (elem != null)
                    bankElems.Add(elem);
            }

            // With no banks the file is never checked out, so RevertUnchanged and Delete in the
            // caller leave nothing behind.
            if (bankElems.Any())
            {
                // check out and lock pending waves file (checkout the asset if it exists otherwise mark for add)

                if (assetManager.ExistsAsAsset(pendingWavesPath, false))
                {
                    // The file is locked so a concurrent submit cannot interleave edits. A null
                    // return means the checkout failed.
                    var pendingWavesAsset = changeList.CheckoutAsset(pendingWavesPath, lock_asset: true);

                    if (pendingWavesAsset == null)
                    {
                        throw new Exception("Failed to check out and lock pending waves file: " + pendingWavesPath);
                    }
                }
                else
                {
                    // A new file is marked for add before it exists on disk, and WritePendingWaves
                    // then creates it.
                    changeList.MarkAssetForAdd(pendingWavesPath);
                }

                // write changes into pending waves file

                try
                {
                    WritePendingWaves(bankElems, pendingWavesPath);
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to write pending wave changes to file: " + pendingWavesPath, e);
                }
            }
        }

        /// <summary>
        /// Inserts the specified XML elements into the pending waves file and creates the necessary parent elements if they don't already exist
        /// </summary>
        private static void WritePendingWaves(IEnumerable<XElement> bankElems, string pendingWavesPath)
        {
            // Merges the elements into the pending-waves file. Ancestors are copied without
            // children, and each Bank copy gets a rebuild Tag with operation "add".
            XDocument pendingWavesDoc = new XDocument();

            // load existing pending waves document

            if (File.Exists(pendingWavesPath))
            {
                pendingWavesDoc = XDocument.Load(pendingWavesPath);
            }
            // create new pending waves document
            else
            {
                var pendingWavesElem = new XElement("PendingWaves");

                pendingWavesDoc.Add(pendingWavesElem);
            }

            // for each bank element
            foreach (var bankElem in bankElems)
            {
                // build full element path from bank to root element excluding document root
                var fullPath = new List<XElement> {bankElem};

                for (XElement elem = bankElem.Parent; elem != null; elem = elem.Parent)
                {
                    // Every ancestor is kept apart from a "PendingWaves" element, including the
                    // briralia root, so the path starts at that root's copy under PendingWaves.
                    if (elem.Name.LocalName != "PendingWaves") // exclude document root
                    {
                        fullPath.Insert(0, elem);
                    }
                }

                // traverse tree starting at root element

                XElement currentElem = pendingWavesDoc.Root;

                foreach (XElement pathElem in fullPath)
                {
                    // find element with matching name attribute
                    XElement foundElem = FindExistingElement(currentElem, pathElem);

                    // A found element is reused, so running twice on the same bank does not
                    // duplicate it or its tag.
                    if (foundElem != null)
                    {
                        var operationAttr = foundElem.Attribute("operation");

                        if (operationAttr != null && operationAttr.Value.ToLower() == "remove")
                        {
                            // This skips only the current level. The next path element is then
                            // searched under the same parent, not inside the removed one.
                            continue; // skip if an existent element is marked for removal
                        }
                    }
                    else
                    {
                        // element has not been found ...

                        // create copy of original XML element without any child elements
                        foundElem = new XElement(pathElem);
                        // The XElement copy constructor clones the whole subtree. Removing the
                        // nodes keeps the attributes but drops every child, so only the path gets
                        // copied.
                        foundElem.RemoveNodes();

                        // if we hit a Bank element we need to add the tag
                        bool isBankElem = false;

                        // The rebuild tag is added only to a newly created Bank. A Bank that is
                        // already pending keeps the tags it has.
                        if (foundElem.Name.LocalName == "Bank")
                        {
                            isBankElem = true;

                            // add rebuild tag
                            var tagElem = new XElement("Tag");

                            tagElem.SetAttributeValue("name", "rebuild");
                            tagElem.SetAttributeValue("operation", "add");

                            foundElem.Add(tagElem);
                        }

                        // insert element if doesn't exist
                        currentElem.Add(foundElem);

                        if (isBankElem)
                        {
                            // Anything below a new Bank is not copied, because the tag already
                            // marks the whole bank.
                            break;
                        }
                    }

                    // make current element the newly inserted one
                    currentElem = foundElem;
                }
            }

            // save xml document

            pendingWavesDoc.Save(pendingWavesPath);
        }

        /// <summary>
        /// Matches on element name and then on the exact, case-sensitive "name" attribute. Two
        /// elements that both lack the attribute count as equal. If only one lacks it they do not
        /// match.
        /// </summary>
        private static XElement FindExistingElement(XElement parentElem, XElement elem)
        {
            // foreach child element of the parent
            foreach (var childElem in parentElem.Elements())
            {
                // if there is no name match then skip
                if (childElem.Name.LocalName != elem.Name.LocalName)
                {
                    continue;
                }

                // if the endpoint cannot define equality, then equality is defined by the name

                var nameAttrChild = childElem.Attribute("name");
                var nameAttrElem = elem.Attribute("name");

                if (nameAttrChild == null && nameAttrElem == null)
                {
                    return childElem;
                }

                if (nameAttrChild == null || nameAttrElem == null)
                {
                    continue;
                }

                var nameValueChild = nameAttrChild.Value;
                var nameValueElem = nameAttrElem.Value;

                if (nameValueChild == nameValueElem)
                {
                    return childElem;
                }
            }

            // no child element found
            return null;      
        }
    }
}
