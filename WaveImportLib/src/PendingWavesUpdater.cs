using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GalvoTra;
using Solvitra.AssetManager.Infrastructure;
using Solvitra.AssetManager.Interfaces;

namespace WaveImportLib
{
    public static class PendingWavesUpdater
    {
        #region Pending Waves XML manipulation

        /// <summary>
        /// Records the chain from bank folder and sub bank folder down through bank and wave folder
        /// to the wave. Names are replaced by their briralia casing when found. Only the wave
        /// itself can be deleted; its parents are always added or modified.
        /// </summary>
        public static XElement UpdatePendingWave(ref XDocument pendingWavesXml, Pack pack, string bankName, string waveName, string bankFolderName = null, string subBankFolderName = null, string waveFolderName = null, bool deleteWave = false)
        {
            XElement packElement = pendingWavesXml.Element("PendingWaves")?.Element("Pack");
            if (bankFolderName != null)
                packElement = SetPendingAction(packElement, bankFolderName, "BankFolder", pack.Any(p => string.Equals(p.name, bankFolderName, StringComparison.CurrentCultureIgnoreCase) && p is BankFolder));
            if (subBankFolderName != null)
                packElement = SetPendingAction(packElement, subBankFolderName, "BankFolder", pack.OfType<BankFolder>().Any(f => string.Equals(f.name, bankFolderName, StringComparison.CurrentCultureIgnoreCase) && f.Any(p => string.Equals(p.name, subBankFolderName, StringComparison.CurrentCultureIgnoreCase) && p is BankFolder)));

            var briraLiaBank = pack.GetBank(bankName);
            if (briraLiaBank != null)
                bankName = briraLiaBank.name;
            packElement = SetPendingAction(packElement, bankName, "Bank", briraLiaBank != null, false);

            if (waveFolderName != null)
                packElement = SetPendingAction(packElement, waveFolderName, "WaveFolder", briraLiaBank != null && briraLiaBank.Any(p => string.Equals(p.name, waveFolderName, StringComparison.CurrentCultureIgnoreCase) && p is WaveFolder));

            var waveElement = briraLiaBank?.GetWave(waveName);
            if (waveElement != null)
                waveName = waveElement.name;
            // The wave is looked up again under its canonical name, so the result matches the
            // rename above.
            return SetPendingAction(packElement, waveName, "Wave", briraLiaBank?.GetWave(waveName) != null, deleteWave);
        }

        /// <summary>
        /// The folder itself is never deleted here; false is always passed.
        /// </summary>
        public static XElement UpdatePendingWaveFolder(ref XDocument pendingWavesXml, Pack pack, string bankName, string waveFolderName, string bankFolderName = null, string subBankFolderName = null, bool deleteWave = false)
        {
            XElement packElement = pendingWavesXml.Element("PendingWaves")?.Element("Pack");
            if (bankFolderName != null)
                packElement = SetPendingAction(packElement, bankFolderName, "BankFolder", pack.Any(p => string.Equals(p.name, bankFolderName, StringComparison.CurrentCultureIgnoreCase) && p is BankFolder));
            if (subBankFolderName != null)
                packElement = SetPendingAction(packElement, subBankFolderName, "BankFolder", pack.OfType<BankFolder>().Any(f => string.Equals(f.name, bankFolderName, StringComparison.CurrentCultureIgnoreCase) && f.Any(p => string.Equals(p.name, subBankFolderName, StringComparison.CurrentCultureIgnoreCase) && p is BankFolder)));

            var briraLiaBank = pack.GetBank(bankName);

            if (briraLiaBank != null)
                bankName = briraLiaBank.name;
            packElement = SetPendingAction(packElement, bankName, "Bank", briraLiaBank != null, false);

            var foundFolderElement = briraLiaBank?.FirstOrDefault(p => string.Equals(p.name, waveFolderName, StringComparison.CurrentCultureIgnoreCase) && p is WaveFolder);
            bool existsInBriraLia = false;
            if (foundFolderElement != null)
            {
                existsInBriraLia = true;
                waveFolderName = foundFolderElement.name;
            }
            return SetPendingAction(packElement, waveFolderName, "WaveFolder", existsInBriraLia, false);
        }

        public static XElement UpdatePendingBank(ref XDocument pendingWavesXml, Pack pack, string bankName, string bankFolderName = null, string subBankFolderName = null, bool deleteBank = false)
        {
            XElement packElement = pendingWavesXml.Element("PendingWaves")?.Element("Pack");
            if (bankFolderName != null)
                packElement = SetPendingAction(packElement, bankFolderName, "BankFolder", pack.Any(p => string.Equals(p.name, bankFolderName, StringComparison.CurrentCultureIgnoreCase) && p is BankFolder));
            if (subBankFolderName != null)
                packElement = SetPendingAction(packElement, subBankFolderName, "BankFolder", pack.OfType<BankFolder>().Any(f => string.Equals(f.name, bankFolderName, StringComparison.CurrentCultureIgnoreCase) && f.Any(p => string.Equals(p.name, subBankFolderName, StringComparison.CurrentCultureIgnoreCase) && p is BankFolder)));

            var briraLiaBank = pack.GetBank(bankName);
            if (briraLiaBank != null)
                bankName = briraLiaBank.name;
            return SetPendingAction(packElement, bankName, "Bank", briraLiaBank != null, deleteBank);
        }

        /// <summary>
        /// Parents are passed with the default existsInBriraLia = true, so they become "modify"
        /// unless already "add". The tag is "add" when set and removed when deleted, because it
        /// counts as missing from briralia.
        /// </summary>
        public static XElement AddRemoveTag(ref XDocument pendingWavesXml, Pack pack, string tag, string value, bool delete, string bankFolder = null, string bank = null, string waveFolder = null, string wave = null)
        {
            XElement packElement = pendingWavesXml.Element("PendingWaves")?.Element("Pack");
            if (bankFolder != null)
                packElement = SetPendingAction(packElement, bankFolder, "BankFolder");
            if (bank != null)
                packElement = SetPendingAction(packElement, bank, "Bank");
            if (waveFolder != null)
                packElement = SetPendingAction(packElement, waveFolder, "WaveFolder");
            if (wave != null)
                packElement = SetPendingAction(packElement, wave, "Wave");
            return SetPendingAction(packElement, tag, "Tag", false, delete, value);
        }
        #endregion
        
        #region  Folder and src UpdatePendingWaves methods
        /// <summary>
        /// Updates UpdatePendingWaves from a location (folder, spt, wav, etc...)
        /// </summary>
        /// <param name="pendingWavesXml">A reference to the PendingWaves XDocument.</param>
        /// <param name="pack">The pack containing the UpdatePendingWaves.</param>
        /// <param name="location">Location of the UpdatePendingWaves.</param>
        public static XElement UpdatePendingLocation(ref XDocument pendingWavesXml, Pack pack, string location, bool delete)
        {
            // Maps a path under assets/waves/ onto list entries by segment count after the token.
            // For example ".../assets/waves/PACK/BF/BANK" splits to ["PACK","BF","BANK"]: 3
            // segments, so BANK inside bank folder BF. The first segment must be this pack's name,
            // compared ignoring case.
            location = location.Replace('\\', '/');
            const string token = "assets/waves/";
            // The index is found on a lower-cased copy but used on the original string. This
            // relies on lower-casing keeping the length.
            var index = location.ToLower().IndexOf(token, StringComparison.Ordinal);
            if (index < 0)
                throw new Exception($"{location} is not part of wave assets in audio folder.");

            var nameStart = index + token.Length;
            var projectString = location.Substring(nameStart);
            var uriSplit = projectString.Split('/');
            if (!uriSplit[0].Equals(pack.name, StringComparison.CurrentCultureIgnoreCase))
                throw new Exception($"{location} is not part of pack {pack.name}");

            // if we found a folder
            if (!Path.HasExtension(location))
                switch (uriSplit.Length)
                {
                    case 2:
                        return UpdatePendingBank(ref pendingWavesXml, pack, uriSplit[1], null, null, delete);
                    
                    case 3:
                        return UpdatePendingBank(ref pendingWavesXml, pack, uriSplit[2], uriSplit[1], null, delete);
                    case 4:
                        return UpdatePendingWaveFolder(ref pendingWavesXml, pack, uriSplit[2], uriSplit[3], uriSplit[1], null, delete);
                    case 5:
                        return UpdatePendingWaveFolder(ref pendingWavesXml, pack, uriSplit[3], uriSplit[4], uriSplit[1], uriSplit[2], delete);
                }

            // otherwise the specific wave must be searched for
            switch (uriSplit.Length)
            {
                case 3:
                    return UpdatePendingWave(ref pendingWavesXml, pack, uriSplit[1], uriSplit[2], null, null, null, delete);
                    
                case 5:
                    return UpdatePendingWave(ref pendingWavesXml, pack, uriSplit[2], uriSplit[4], uriSplit[1], null, uriSplit[3], delete);
                    
                case 6:
                    return UpdatePendingWave(ref pendingWavesXml, pack, uriSplit[3], uriSplit[5], uriSplit[1], uriSplit[2], uriSplit[4], delete);
                // Four segments can be bank folder/bank/wave or bank/wave folder/wave. It is read
                // as the first when the pack or the pending list already knows segment 1 as a bank
                // folder.
                case 4:
                    var bankFolder = pack.FirstOrDefault(element => element is BankFolder && element.name.Equals(uriSplit[1], StringComparison.CurrentCultureIgnoreCase));
                    var bankFolderElement = pendingWavesXml?.Descendants().FirstOrDefault(node => IsNode(node, uriSplit[1], "BankFolder"));
                    if (bankFolder != null || bankFolderElement != null)  
                        return UpdatePendingWave(ref pendingWavesXml, pack, uriSplit[2], uriSplit[3], uriSplit[1], null, null, delete);


                    return UpdatePendingWave(ref pendingWavesXml, pack, uriSplit[1], uriSplit[3], null, null, uriSplit[2], delete);
                // Unrecognised depths record nothing and return null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Updates the pending waves with the selected path, then checks out and saves the pending waves file in the changelist.
        /// </summary>
        /// <param name="packLocalPath">The path to the pack in the assets folder.</param>
        /// <param name="localPath">The path of the uri being updated/added.</param>
        public static XElement UpdateAndSavePendingWaves(string packLocalPath, string localPath, bool delete, IChangeList changelist)
        {
            var packData = Loader.GetPack(packLocalPath);
            // The pending list sits beside the pack file's parent folder. For example,
            // "C:/x/packs/built/P.xml" gives "C:/x/packs/PendingWaves/P.XML".
            var pendingWavesPath = Path.GetDirectoryName(packLocalPath);
            pendingWavesPath = Path.Combine(Path.GetDirectoryName(pendingWavesPath), "PendingWaves");
            var pendingWavesXml = GetOrCreatePendingWavesXml(changelist, pendingWavesPath, packData.name);
            var packElement = UpdatePendingLocation(ref pendingWavesXml, packData, localPath, delete);
            CheckoutAndSavePendingWavesXml(changelist, pendingWavesPath, pendingWavesXml);

            return packElement;
        }

        /// <summary>
        /// First drops banks that were pending "add" but have no Wave left in them. Then it marks
        /// every bank whose waves are all pending removal, walking the pack tree.
        /// </summary>
        public static void RemoveEmptyBanks(ref XDocument pendingWavesXml, Pack pack)
        {
            if (pendingWavesXml == null || pack == null)
                return;
            var packElement = pendingWavesXml?.Element("PendingWaves")?.Element("Pack");

            foreach (var bankElement in packElement.Elements("Bank").ToList())
            {
                if (bankElement?.Attribute("operation")?.Value != "add")
                    continue;
                if (!bankElement.Descendants("Wave").Any())
                    bankElement.Remove();
            }
           
            RemoveEmptyBanks(pack, packElement);
        }
        #endregion
        #region Pending waves xml File functions

        /// <summary>
        /// Loads the PendingWaves.xml, or creates it if it doesn't exist.
        /// </summary>
        /// <param name="pendingWavesDirectory">The path to the directory containing the PendingWaves.</param>
        public static XDocument GetOrCreatePendingWavesXml(IChangeList changelist, string pendingWavesDirectory, string packName)
        {
            XDocument pendingWavesXml;
            var localPath = Path.Combine(pendingWavesDirectory, packName + ".XML");
            // Syncs first so local edits build on the latest depot copy. A new file is written to
            // disk at once, even if it is never added to the changelist.
            if (changelist.AssetManager.ExistsAsAsset(localPath))
                changelist.AssetManager.GetLatest(localPath, true);
            if (!File.Exists(localPath))
            {
                pendingWavesXml = new XDocument(new XElement("PendingWaves", new XElement("Pack", new XAttribute("name", packName))));
                pendingWavesXml.Save(localPath);
            }
            else
            {
                pendingWavesXml = XDocument.Load(localPath);

                var pendingWaves = pendingWavesXml.Element("PendingWaves");
                // A loaded file missing its root gets an empty one added. The Pack element is only
                // added when the root was already present.
                if (pendingWaves == null)
                    pendingWavesXml.Add(new XElement("PendingWaves"));
                if (pendingWaves?.Element("Pack") == null)
                    pendingWaves?.Add(new XElement("Pack", new XAttribute("name", packName)));
            }

            return pendingWavesXml;
        }

        /// <param name="pendingWavesDirectory">The path to the directory containing the PendingWaves.</param>
        /// <param name="pendingWavesXml">The XML for the PendingWaves to save.</param>
        public static void CheckoutAndSavePendingWavesXml(IChangeList changelist, string pendingWavesDirectory, XDocument pendingWavesXml)
        {
            // Nothing is saved unless at least one Wave or Tag entry exists. Changes that touch
            // only banks or folders stay in memory.
            if (pendingWavesXml == null ||(!pendingWavesXml.Descendants("Wave").Any() && !pendingWavesXml.Descendants("Tag").Any()))
                return;

            var packName = pendingWavesXml.Element("PendingWaves")?.Element("Pack")?.Attribute("name")?.Value;
            var localPath = Path.Combine(pendingWavesDirectory, packName + ".XML");
            // A file already under version control is checked out; otherwise it is marked for add.
            // Either way it is saved locally afterwards.
            if (changelist.AssetManager.ExistsAsAsset(localPath))
                changelist.CheckoutAsset(localPath, true);
            else
                changelist.MarkAssetForAdd(localPath);
            pendingWavesXml.Save(localPath);
        }

        /// <summary>
        /// Reads the local paths and pending assets from perforce.
        /// </summary>
        public static void ApplyFromChangelist(IChangeList changelist, string briraLiaDirectory)
        {
            // Only .wav files under assets\waves\ are handled. Banks and folders come in only
            // through their waves. Local paths are taken with backslashes, as the token and the
            // split below are written.
            foreach (var localPath in changelist.AssetLocalPaths.Select(path => path.Replace('/', '\\')))
            {
                const string token = "assets\\waves\\";
                var index = localPath.ToLower().IndexOf(token, StringComparison.Ordinal);
                if (index < 0 || Path.GetExtension(localPath).ToLower() != ".wav")
                    continue;
                var nameStart = index + token.Length;
                var projectString = localPath.Substring(nameStart);
                var uriSplit = projectString.Split('\\');
                // The pack file name is built from the first path segment as
                // "<PACK>_PACK_FILE.xml" and upper-cased.
                var wavePackLocal = Path.Combine(briraLiaDirectory, uriSplit[0] + "_PACK_FILE.xml").ToUpper();
                var assetManager = changelist.AssetManager;
                assetManager.GetLatest(wavePackLocal);
                // Any changelist action containing "delete" is treated as a removal.
                UpdateAndSavePendingWaves(assetManager.GetLocalPath(wavePackLocal), localPath, changelist.GetAsset(localPath).Action.ToLower().Contains("delete"), changelist);
            }
        }

        #endregion

        #region Pending tags functions

        /// <summary>
        /// Records the location, then a "voice" tag holding tagValue. Passing false marks the tag
        /// "add". The changelist is refreshed so the saved file shows up in it.
        /// </summary>
        public static XElement SetPendingTag(IChangeList _changeList, Pack pack, string packLocalPath, string tagValue, string location)
        {
            var pendingWavesPath = Path.GetDirectoryName(packLocalPath);

            pendingWavesPath = Path.Combine(Path.GetDirectoryName(pendingWavesPath), "PendingWaves");
            var pendingWavesXml = GetOrCreatePendingWavesXml(_changeList, pendingWavesPath, pack.name);
            var packElement = UpdatePendingLocation(ref pendingWavesXml, pack, location, false);
            packElement = SetPendingAction(packElement, "voice", "Tag", false, false, tagValue);
            CheckoutAndSavePendingWavesXml(_changeList, pendingWavesPath, pendingWavesXml);
            _changeList.Refresh();
            return packElement;
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// Finds or creates one child entry and sets its operation, and returns that entry so
        /// callers can nest the next level under it. The lookup ignores case, but an existing entry
        /// is renamed to the casing passed in. Rules: an item missing from briralia becomes
        /// "add", or its whole subtree is removed on delete. An item present in briralia becomes
        /// "modify" or "remove", except that an entry already marked "add" stays "add". Deleting an
        /// item that has no entry and no built wave returns null, so nothing is recorded and later
        /// calls get a null parent.
        /// </summary>
        public static XElement SetPendingAction(XElement parentElement, string elementName, string elementType, bool existsInBriraLia = true, bool delete = false, string value = null)
        {
            XElement element = parentElement?.Nodes().OfType<XElement>().FirstOrDefault(node => node.IsNode(elementName, elementType));
            if (element == null)
            {
                // Returning here means a delete of something never built leaves no trace in the
                // list.
                if (delete && !existsInBriraLia)
                    return null;
                element = new XElement(elementType, new XAttribute("name", elementName), new XAttribute("operation", ""));
                parentElement?.Add(element);
            }
            else
                element.Attribute("name")?.SetValue(elementName);

            var operation = element.Attribute("operation");
            // A removed element is detached, but it is still returned, and any value below is set
            // on the detached copy.
            if (!existsInBriraLia)       // not found in BriraLia.xml
            {
                if (delete) // remove the full subtree
                    element.Remove();
                else
                    operation?.SetValue("add");
            }
            else // found in BriraLia.xml
            {
                // "add" wins over later changes: a wave added and then edited in the same pending
                // list is still a new wave.
                if (operation?.Value != "add")
                    operation?.SetValue(delete ? "remove" : "modify");
            }
                
            if (value != null)
            {
                XAttribute valueAttribute = element.Attribute("value");
                if (valueAttribute == null)
                    element.Add(new XAttribute("value", value));
                else
                    valueAttribute.SetValue(value);
            }
            return element;
        }
    
        /// <summary>
        /// A node without a name attribute never matches.
        /// </summary>
        private static bool IsNode(this XElement node, string elementName, string elementType)
        {
            if (node.Name == elementType)
                return node.Attribute("name")?.Value.Equals(elementName, StringComparison.CurrentCultureIgnoreCase) ?? false;
            return false;
        }

        /// <summary>
        /// Recurses through bank folders and mirrors them as "modify" entries where missing. A bank
        /// is marked "remove" once its removed waves number at least its waves in briralia and no
        /// wave is pending "add" in it. For example, 3 waves with 3 "remove" entries gives remove.
        /// A bank with 0 waves ends as remove unless a wave is being added to it.
        /// </summary>
        private static void RemoveEmptyBanks(TaggableGenericList<PackElement> bankContainer, XElement parentElement)
        {
            if (parentElement == null)
                return;
            foreach (var element in bankContainer)
            {
                if (element is Bank bank)
                {
                    var numWaves = bank.GetAllDescendantWaves().Count;
                    // Matches on the first attribute, which is "name" for entries created here.
                    var bankElement = parentElement.Elements("Bank").FirstOrDefault(b => b.FirstAttribute.Value.Equals(bank.name, StringComparison.CurrentCultureIgnoreCase));
                    if (bankElement == null)
                    {
                        // A bank with waves and no pending entry cannot have every wave removed,
                        // so it is left alone.
                        if (numWaves > 0)
                            continue;
                        bankElement = new XElement("Bank", new XAttribute("name", bank.name), new XAttribute("operation", "modify"));
                        parentElement.Add(bankElement);
                    }

                    int numWavesRemoved = 0;
                    foreach (var wave in bankElement.Elements("Wave"))
                    {
                        var operation = wave?.Attribute("operation")?.Value;
                        if (operation != null && operation == "remove")
                        {
                            numWavesRemoved++;
                        }
                    }
                    if (numWavesRemoved < numWaves || bankElement.Descendants("Wave").Any(w => w.Attribute("operation")?.Value == "add"))
                        continue;
                    var attribute = bankElement.Attribute("operation");
                    if (attribute == null)
                        bankElement.Add(new XAttribute("operation", "remove"));
                    else
                        attribute.SetValue("remove");
                }
                if (element is BankFolder bankFolder)
                {
                    var folderElement = parentElement.Nodes().OfType<XElement>().FirstOrDefault(node => node.IsNode(bankFolder.name, "BankFolder"));
                    if (folderElement == null)
                    {
                        folderElement = new XElement("BankFolder", new XAttribute("name", bankFolder.name), new XAttribute("operation", "modify"));
                        parentElement.Add(folderElement);
                    }
                    RemoveEmptyBanks(bankFolder, folderElement);
                }
            }
        }
        #endregion
    }
}
