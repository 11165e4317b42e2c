/*
 * Checks the animation scene files in a submitted changelist for audio-event problems and emails
 * an HTML report of them. Run takes each changelist asset under a path prefix, syncs the submitted
 * revision, loads it as XML, then syncs other revisions into the same local path to compare
 * against. Each file's messages join a list shared across the whole run, and EmailError sends that
 * list after every file with errors and after any exception. The asset manager's local working
 * copy is shared state, so the order of the sync and load calls decides which revision each
 * document holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.IO;
using System.Xml.Linq;
using CommitWatcher.Data.P4ChangeList;
using CommitWatcher.EmailTemplates;
using CommitWatcher.Models;
using NLog;
using Solvitra.AssetManager.Interfaces;

namespace CommitWatcher.Reports
{
    public class AnimSceneAudioReport
    {
        private readonly IAssetManager assetManager;
        /// <summary>
        /// Reset at the start of each Run but never cleared between files, so every email carries
        /// the messages of all files reported so far in that run.
        /// </summary>
        private List<AnimReportErrors> _animErrors;
        private readonly Settings _settings;
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public AnimSceneAudioReport(Settings settings, IAssetManager assetManager)
        {
            this.assetManager = assetManager;
            _settings = settings;
        }

        public void Run(ChangeList changeList, string filePath, IList<MailAddress> mailAddresses)
        {
            try
            {
                _animErrors = new List<AnimReportErrors>();
                // Both sides are lowercased, so a filePath of //Depot/Anim matches
                // //depot/anim/x.ias.
                var assets = assetManager.GetChangeList(changeList.ChangeListNumber, true).Assets.Where(p => p.DepotPath.ToLower().StartsWith(filePath.ToLower()));
                foreach (var asset in assets)
                {
                    // Syncs the exact submitted revision, so the document loaded below reflects
                    // this changelist rather than whatever the workspace held.
                    assetManager.GetRevision($"{asset.DepotPath}", (uint) asset.Revision.Value, true);
                    var localPath = Uri.UnescapeDataString(assetManager.GetLocalPath(asset.DepotPath));
                    // The comparison is case-sensitive, so a file ending in .IAS is skipped.
                    if (Path.GetExtension(localPath) != ".ias")
                        continue;
                    var pedItems = new[] {
                        "fwAnimScenePlayAudioEventData", "fwAnimScenePlayAudioStreamEventData",
                        "fwAnimScenePlayConversationAudioEventData", "fwAnimScenePlaySoundEventData",
                        "fwAnimScenePlayMixerSceneEventData", "fwAnimScenePlayMixGroupEventData",
                        "fwAnimScenePlayAmbientSpeechEventData"
                    };
                    var errorList = new List<string>();

                    var file = new FileInfo(localPath);
                    // Loaded before the following syncs overwrite the same local file, so every
                    // later check on xmlDocument uses the submitted revision.
                    var xmlDocument = XDocument.Load(file.FullName);

                    assetManager.GetLatest(asset, true);

                    // GetXmlDiff reads the latest revision at localPath, then syncs the previous
                    // one there; a non-empty result means some item type in that earlier revision
                    // is gone from the latest, with at least one of the gone types being a watched
                    // event type.
                    var newAnimSceneEvents = GetXmlDiff(localPath, pedItems, true);

                    if (newAnimSceneEvents != null && newAnimSceneEvents.Count > 0)
                    {
                        errorList.Add($"You have removed items from the animScene that are critical for its proper function please check your submit and revert any removed elements in CL: {changeList.ChangeListNumber}");
                    }

                    // Only Item elements under a nested events/events pair count as events here.
                    var events = xmlDocument.Descendants("events").Descendants("events").Descendants("Item").ToList();

                    var xmlEntities = xmlDocument.Descendants("entities").Descendants("Item").ToList();

                    foreach (var name in events)
                    {
                        var eventName = name.Attribute("type")?.Value;
                        // Events of other types, or with no type attribute, are not checked.
                        if (!pedItems.Contains(eventName)) continue;
                        var idCheck = name.Descendants("entity").Descendants("entityId").FirstOrDefault();
                        if (idCheck == null)
                            continue;
                        if (string.IsNullOrEmpty(idCheck.Value))
                            errorList.Add("An event exists that does not have an entityId");

                        // An event with an empty entityId also gets this message unless some
                        // entity key is itself empty.
                        if (xmlEntities.Attributes("key").All(x => x.Value != idCheck.Value))
                            errorList.Add(
                                $"An event with an entityId {idCheck.Value} exists that is not related to any entity");

                        // Only events that play sound from an entity get the next check, so an
                        // unmatched id in such an event adds two messages.
                        if (!name.Descendants("PlaySoundType").Any(c => c.Value == "FromEntity"))
                            continue;

                        if (xmlEntities.Attributes("key").All(x => x.Value != idCheck.Value))
                            errorList.Add("An event requires a specific entity to play sound from but it does not exist.");
                    }

                    // Collects entityId values that appear more than once under
                    // EntityToSpeakerIds; for values A, B, A the list is just A.
                    var entityToSpeakerIds = xmlDocument.Descendants("EntityToSpeakerIds").Descendants("entityId").ToList()
                        .Select(d => d.Value).GroupBy(x => x)
                        .Where(group => group.Count() > 1)
                        .Select(group => group.Key).ToList();

                    if (entityToSpeakerIds.Count() != 0)
                        errorList.Add($"Multiple entityId's have been found in the same file: {string.Join("\n ", entityToSpeakerIds)}");
                    // Only the first PlaySoundType in the document is examined, and its entity is
                    // the first Entity/entityId in the document, not necessarily from the same
                    // event.
                    var playSoundType = xmlDocument.Descendants("PlaySoundType").FirstOrDefault();
                    if (playSoundType != null && playSoundType.Value == "FromEntity")
                    {
                        var Entity = xmlDocument.Descendants("Entity").Descendants("entityId").FirstOrDefault();
                        if (string.IsNullOrEmpty(Entity?.Value))
                        {
                            errorList.Add("The PlaySoundType does not contain any information on the entity it is supposed to be linked.");
                        }
                        else if (!xmlEntities.Any(x => x.LastAttribute.Value == Entity.Value))
                        {
                            // This match uses each entity Item's last attribute rather than its
                            // key attribute.
                            errorList.Add("The entity that the PlaySoundType is linked to does not exist in the entities section.");
                        }
                    }

                    var times = xmlDocument.Descendants("preloadTime").ToList();

                    // Each preloadTime whose value exceeds 4 adds its own message, so three such
                    // elements add three identical lines; a value Convert.ToDecimal cannot parse
                    // throws into the catch below.
                    errorList.AddRange(times.Where(c => Convert.ToDecimal(c.Attribute("value").Value) > (decimal)4).Select(time => "The Preload Time is over 4 seconds"));
                    if (xmlDocument.Descendants("EntityToSpeakerIds").Any())
                    {
                        var SpeakerElement = xmlDocument.Descendants("EntityToSpeakerIds").Descendants("entityId").ToList();
                        if (SpeakerElement.Count > 0)
                        {
                            // Adds one message per speaker entityId whose value matches no
                            // descendant of any entity Item.
                            var missingLinks = SpeakerElement.Select(pedItem => xmlEntities.Descendants().Any(x => x.Value == pedItem.Value)).Where(pedExists => !pedExists).Select(pedExists => "There is no entity linked to the SpeakerId");
                            errorList.AddRange(missingLinks);
                        }
                    }

                    // This call syncs the previous revision into the same local path and loads
                    // that file as a separate document, so events are compared by their content.
                    var prevRevisionItems = getPrevElements(asset, changeList, true);
                    // Except compares whole subtrees with XNode.EqualityComparer and yields
                    // distinct elements, so any event whose markup differs at all from every
                    // previous event is listed.
                    var result = events.Except<XElement>(prevRevisionItems, XNode.EqualityComparer).ToList();
                    if (result.Any())
                    {
                        errorList.Add($"The Events have been changed since the previous version: {string.Join("\n ", result)}");
                    }

                    // Calls GetPrevious again and reloads the same local path, this time returning
                    // preloadTime elements.
                    var prevPreloadRever = getPrevElements(asset, changeList, false);
                    

                    var changedPreloadTime = times.Except<XElement>(prevPreloadRever, XNode.EqualityComparer).ToList();
                    // IsEmpty is true for elements without content, such as a self-closing
                    // preloadTime, so changed elements of that form alone add no message.
                    if (changedPreloadTime.Any(d => !d.IsEmpty))
                    {
                        errorList.Add("Preload Time has been changed since the previous revision: " + 
                                      string.Join("\n ", changedPreloadTime)
                        );
                    }
                    if (errorList.Count > 0)
                    {
                        _animErrors.Add(new AnimReportErrors(file.FullName, errorList));
                        // Sent once per failing file, so recipients can receive several emails in
                        // one run.
                        EmailError(mailAddresses);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the inner exception when there is one; any exception ends processing of
                // the remaining assets.
                _animErrors.Add(new AnimReportErrors("Exception", (ex.InnerException ?? ex).ToString()));
                EmailError(mailAddresses);
            }
        }

        private void EmailError(IList<MailAddress> mailAddresses)
        {
            // With no recipients nothing is sent, though the errors stay in _animErrors.
            if (!mailAddresses.Any())
                return;
            var mail = new MailMessage
            {
                From = _settings.From,
                Subject = $"Anim Scene Audio Report Errors",
                IsBodyHtml = true
            };
            foreach (var address in mailAddresses)
            {
                mail.To.Add(address);
            }

            var view = new EmailTemplate { ErrorList = _animErrors };
            mail.Body = view.TransformText();

            // The client is disposed after its single send; a send failure propagates to the
            // caller.
            using (var smtpClient = new SmtpClient(_settings.SmtpHost))
            {
                smtpClient.Send(mail);
            }
        }

        /// <summary>
        /// Syncs the previous revision by depot path and reads it back from the local path;
        /// getEvents picks event Items or preloadTime elements with the same selectors Run uses, so
        /// the Except comparisons line up.
        /// </summary>
        public List<XElement> getPrevElements(IAsset asset, ChangeList changeList, bool getEvents)
        {
            assetManager.GetPrevious(asset.DepotPath, false);
            var localPath = Uri.UnescapeDataString(assetManager.GetLocalPath(asset.DepotPath));
            var file = new FileInfo(localPath);
            var xmlDocument = XDocument.Load(file.FullName);
            if (getEvents)
                return xmlDocument.Descendants("events").Descendants("events").Descendants("Item").ToList();
            else
                return xmlDocument.Descendants("preloadTime").ToList();
        }

        private List<AnimSceneModel> GetXmlDiff(string xmlPath, string[] events, bool removed)
        {
            // This first load reads what is at xmlPath now, the latest revision when called from
            // Run; the document loaded after GetPrevious is the earlier one, and newDoc and oldDoc
            // follow that order.
            var oldDocument = XDocument.Load(new FileInfo(xmlPath).FullName);
            assetManager.GetPrevious(xmlPath, true);
            var newDocument = XDocument.Load(new FileInfo(xmlPath).FullName);

            var newDoc = oldDocument.Descendants("Item").Where(c => c.HasAttributes && c.Attribute("type") != null)
                .Select(d => new AnimSceneModel { Attribute = d.Attribute("type").Value, InnerXml = d }).OrderBy(d => d.Attribute)
                .ToList();
            var oldDoc = newDocument.Descendants("Item").Where(c => c.HasAttributes && c.Attribute("type") != null)
                .Select(d => new AnimSceneModel { Attribute = d.Attribute("type").Value, InnerXml = d })
                .OrderBy(d => d.Attribute).ToList();

            // Items are compared by type only, so a changed item whose type stays the same appears
            // in neither list.
            var newElements = newDoc.Where(d => !oldDoc.Select(c => c.Attribute).Contains(d.Attribute)).ToList();
            var removedElements = oldDoc.Where(d => !newDoc.Select(c => c.Attribute).Contains(d.Attribute)).ToList();

            // When it returns, it returns every removed item, including unwatched types; removing
            // one watched and one unwatched type returns both.
            if (removedElements.Any(d => events.Contains(d.Attribute)) && removed)
            {
                return removedElements;
            }

            if (newElements.Any(d => events.Contains(d.Attribute)) && !removed)
            {
                return newElements;
            }

            // Null means no watched type changed in the requested direction.
            return null;
        }
    }
}
