/*
 * Builds an HTML email describing how the XML object-store files in a Perforce changelist changed,
 * and sends it to the given addresses. Run writes the header and the changelist comment, then
 * DescribeChangedFiles picks the qualifying XML files and works out one overall change type for
 * the subject line. DescribeXmlFiles fetches each file's previous and current revisions with p4
 * print, sorts them into added, deleted or changed, and diffs the top-level named objects of
 * changed files. CompareXmlObjects recurses through matching child elements to produce
 * Field/Action/Old/New/Delta table rows, using type definitions to format values with units.
 */
using static CommitWatcher.Data.P4ChangeList;
using NLog;
using ObjectDiffLib;
using Solvitra.AssetManager.Interfaces;
using rage;
using rage.Fields;
using rage.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// A CommitReport whose mail is sent only when the changelist touches at least one XML file
    /// that passes the path filters in DescribeChangedFiles.
    /// </summary>
    public class ObjectCommitReport : CommitReport
    {
        public ObjectCommitReport(Settings settings, IAssetManager assetManager)
            : base(settings, assetManager)
        {
        }

        /// <summary>
        /// The overall kind of object-store action in a changelist: one value per operation kind,
        /// MIXED when the qualifying files disagree, and NONE when no file qualified.
        /// </summary>
        private enum ObjectStoreChangeType
        {
            OBJECTSTORE_CHANGE,
            OBJECTSTORE_CREATION,
            OBJECTSTORE_DELETION,
            OBJECTSTORE_MIXED,
            NONE
        }
        
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps a change type to the phrase used in the mail subject; NONE has no phrase and
        /// throws, so callers must check for NONE first, as Run does.
        /// </summary>
        private string getChangeTypeDescription(ObjectStoreChangeType type)
        {
            switch (type)
            {
                case ObjectStoreChangeType.OBJECTSTORE_CHANGE:
                    return "Objectstore change";
                case ObjectStoreChangeType.OBJECTSTORE_CREATION:
                    return "Objectstore creation";
                case ObjectStoreChangeType.OBJECTSTORE_DELETION:
                    return "Objectstore deletion";
                case ObjectStoreChangeType.OBJECTSTORE_MIXED:
                    return "Mixed objectstore actions";
                default:
                    throw new Exception("No description given for ObjectStoreChangeType " + type);
            }
        }

        /// <summary>
        /// Does nothing when there are no recipients or no files; any exception while building or
        /// sending is logged rather than rethrown, so a failed report never reaches the caller.
        /// </summary>
        public override void Run(ChangeList changeList, IList<MailAddress> mailAddresses)
        {
            if (!mailAddresses.Any() || !changeList.Files.Any())
            {
                return;
            }

            logger.Info("Running object commit report on " + changeList);

            try
            {
                var mailBuilder = new StringBuilder();

                mailBuilder.Append(CreateHtmlHeader());

                mailBuilder.AppendLine("<body>");

                mailBuilder.AppendLine("<p>");
                // Header and Comment are inserted without HTML encoding.
                mailBuilder.AppendLine("<strong>" + changeList.Header + "</strong>");
                mailBuilder.AppendLine("</p>");

                mailBuilder.AppendLine("<p><i>");
                mailBuilder.AppendLine(changeList.Comment);
                mailBuilder.AppendLine("</i>");

                // This call also appends the file lists and per-file diff sections to mailBuilder,
                // so it must come after the header and comment and before the closing tags.
                ObjectStoreChangeType changeType = DescribeChangedFiles(changeList, mailBuilder);
                // NONE means no file passed the XML filter, so no mail is sent and the partly
                // built body is discarded.
                if (changeType != ObjectStoreChangeType.NONE)
                {
                    mailBuilder.AppendLine("</body>");
                    mailBuilder.AppendLine("</html>");

                    var mail = new MailMessage
                    {
                        From = settings.From,
                        Subject = "[" + settings.Project + "] " + getChangeTypeDescription(changeType) +
                        " committed by " + GetUserName(changeList),
                        IsBodyHtml = true
                    };

                    foreach (var mailAddress in mailAddresses)
                    {
                        mail.To.Add(mailAddress);
                    }

                    mail.Body = mailBuilder.ToString();

                    // A new SmtpClient is created per mail and disposed right after sending.
                    using (var client = new SmtpClient(settings.SmtpHost))
                    {
                        client.Send(mail);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Collects the qualifying XML files, passes them to DescribeXmlFiles to append their
        /// description to sb, and returns the combined change type.
        /// </summary>
        private ObjectStoreChangeType DescribeChangedFiles(ChangeList changeList, StringBuilder sb)
        {
            var changeType = ObjectStoreChangeType.NONE;
            var xmlFiles = new List<ChangeListFile>();

            foreach (var file in changeList.Files)
            {
                // Only files with a .xml extension, in any letter case, qualify. Paths containing
                // any of the three listed substrings are skipped in any letter case, so they
                // neither appear in the mail nor affect the change type.
                if (Path.GetExtension(file.File).Equals(".XML", StringComparison.OrdinalIgnoreCase) &&
                    !file.File.ToLower().Contains("briralia") &&
                    !file.File.ToLower().Contains("pendingwaves") &&
                    !file.File.ToLower().Contains("waveslots"))
                {
                    xmlFiles.Add(file);

                    // Any operation other than "add" or "delete" counts as a plain change.
                    var objectChange = ObjectStoreChangeType.OBJECTSTORE_CHANGE;

                    if (file.Operation.Equals("add", StringComparison.OrdinalIgnoreCase))
                    {
                        objectChange = ObjectStoreChangeType.OBJECTSTORE_CREATION;
                    }
                    else if (file.Operation.Equals("delete", StringComparison.OrdinalIgnoreCase))
                    {
                        objectChange = ObjectStoreChangeType.OBJECTSTORE_DELETION;
                    }

                    // The first qualifying file sets the type, and any later file with a different
                    // kind turns it into MIXED. For example, an add followed by an edit gives
                    // CREATION and then MIXED. MIXED then stays, because no single file's kind can
                    // equal it.
                    if (changeType == ObjectStoreChangeType.NONE)
                        changeType = objectChange;
                    if (changeType != objectChange)
                        changeType = ObjectStoreChangeType.OBJECTSTORE_MIXED;
                }
            }
            DescribeXmlFiles(xmlFiles, sb);

            return changeType;
        }

        /// <summary>
        /// Sorts the files into changed, added and deleted by comparing their two revisions. It
        /// writes the per-file object diffs into a separate builder first, because the summary
        /// lists must come before those sections in sb.
        /// </summary>
        private void DescribeXmlFiles(IList<ChangeListFile> files, StringBuilder sb)
        {
            var added = new List<ChangeListFile>();
            var deleted = new List<ChangeListFile>();
            var changed = new List<ChangeListFile>();

            // Fetched once here and reused for every file and every nested comparison.
            Dictionary<audMetadataType, TypeDefinitionsManager> typeDefinitionsManagers = GetTypeDefinitionsManagers();

            var mailLinks = new StringBuilder();
            foreach (var file in files)
            {
                // The previous revision is taken as Revision - 1. For a newly added file this asks
                // for a revision that does not exist. The test below expects that case to produce
                // empty output.
                var oldFile = Utils.RunCommand("p4", "print " + QuoteArgument(file.File + "#" + (file.Revision - 1)), true);
                var newFile = Utils.RunCommand("p4", "print " + QuoteArgument(file.File + "#" + file.Revision), true);

                // Text before the first '<' is dropped so that only the XML is kept. If one side
                // has no '<' at all, it becomes empty and the file is classed as added or deleted.
                // This trimming runs only when both outputs are non-empty.
                if (oldFile.Length > 0 && newFile.Length > 0)
                {
                    if (oldFile.IndexOf('<') == -1)
                        oldFile = "";
                    else
                        oldFile = oldFile.Substring(oldFile.IndexOf('<')).Trim();

                    if (newFile.IndexOf('<') == -1)
                        newFile = "";
                    else
                        newFile = newFile.Substring(newFile.IndexOf('<')).Trim();
                }

                // Empty old text means added, otherwise empty new text means deleted. Only files
                // with both revisions present get a diff section.
                if (oldFile.Length == 0)
                {
                    added.Add(file);
                }
                else if (newFile.Length == 0)
                {
                    deleted.Add(file);
                }
                else
                {
                    changed.Add(file);

                    mailLinks.Append("<p><hr/>");
                    // The anchor name is the pretty file name with '/' replaced by '-'. The links
                    // in the Changed Files list below build the same string, so the two must stay
                    // in step.
                    mailLinks.Append("<h3><a name=\"" + Utils.MakePrettyFileName(file.File).Replace("/", "-") + "\">Changed File " + Utils.MakePrettyFileName(file.File) + ":</a></h3>");
                    mailLinks.Append("<div class=\"indented\">");

                    try
                    {
                        var oldDoc = new XmlDocument();
                        oldDoc.LoadXml(oldFile);

                        var newDoc = new XmlDocument();
                        newDoc.LoadXml(newFile);

                        // Top-level children are keyed by their name attribute. A duplicate name
                        // makes Hashtable.Add throw, and the catch below reports that as a parse
                        // error for this file.
                        var oldNodes = new Hashtable();
                        foreach (XmlNode node in oldDoc.DocumentElement.SelectNodes("*[@name]"))
                        {
                            oldNodes.Add(node.Attributes["name"].Value, node);
                        }

                        var newNodes = new Hashtable();
                        foreach (XmlNode node in newDoc.DocumentElement.SelectNodes("*[@name]"))
                        {
                            newNodes.Add(node.Attributes["name"].Value, node);
                        }

                        // Compare Stores

                        foreach (DictionaryEntry item in oldNodes)
                        {
                            var oldNode = (XmlNode)item.Value;
                            // The Hashtable indexer returns null for a missing key, so null here
                            // means the object was removed in the new revision.
                            var newNode = (XmlNode)newNodes[item.Key];

                            if (newNode == null)
                            {
                                mailLinks.AppendFormat("<p>Deleted {0} object <strong>{1}</strong></p>", oldNode.Name, item.Key);
                            }
                            else if (oldNode.OuterXml != newNode.OuterXml)
                            {
                                mailLinks.AppendFormat("<p>Changed {0} object <strong>{1}</strong></p>", newNode.Name, item.Key);

                                // ModularSynth objects are only listed as changed, with a line
                                // break and no field table.
                                if (!newNode.Name.Equals("ModularSynth", StringComparison.OrdinalIgnoreCase))
                                {
                                    mailLinks.AppendLine("<table>");
                                    mailLinks.AppendLine("<tr>");
                                    mailLinks.AppendLine("<th>Field</th>");
                                    mailLinks.AppendLine("<th>Action</th>");
                                    mailLinks.AppendLine("<th>Old Value</th>");
                                    mailLinks.AppendLine("<th>New Value</th>");
                                    mailLinks.AppendLine("<th>Delta</th>");
                                    mailLinks.AppendLine("</tr>");

                                    CompareXmlObjects(typeDefinitionsManagers, oldNode, newNode, mailLinks, string.Empty);

                                    mailLinks.AppendLine("</table>");
                                }
                                else
                                {
                                    mailLinks.AppendLine("<br />");
                                }
                            }
                        }

                        // A second pass over the new objects finds names that did not exist
                        // before. Objects present on both sides were already handled in the loop
                        // above.
                        foreach (DictionaryEntry item in newNodes)
                        {
                            var oldNode = oldNodes[item.Key];
                            if (oldNode == null)
                            {
                                var nodeType = ((XmlNode)item.Value).Name;
                                mailLinks.AppendFormat("<p>Added {0} object <strong>{1}</strong></p>", nodeType, item.Key);
                            }
                        }
                        mailLinks.AppendLine("</div>");
                    }
                    catch (Exception ex)
                    {
                        // Malformed XML or any other failure while diffing this file writes the
                        // exception message into its section, and the remaining files are still
                        // processed.
                        mailLinks.AppendLine("<p><b>Parse error: </b>" + ex.Message + "</p>");
                    }
                }
            }

            if (changed.Any())
            {
                sb.Append("<p>Changed Files:");
                sb.Append("<ul style=\"list-style-type:disc\">");
                foreach (var file in changed)
                {
                    sb.Append("<li><a href=\"#" + Utils.MakePrettyFileName(file.File).Replace("/", "-") + "\">" + Utils.MakePrettyFileName(file.File) + "</a></li>");
                }
                sb.Append("</ul>");
            }

            if (added.Any())
            {
                sb.Append("<p>Added Files:");
                sb.Append("<ul style=\"list-style-type:disc\">");
                foreach (var file in added)
                {
                    sb.Append("<li>" + Utils.MakePrettyFileName(file.File) + "</li>");
                }
                sb.Append("</ul>");
            }

            if (deleted.Any())
            {
                sb.Append("<p>Deleted Files:");
                sb.Append("<ul style=\"list-style-type:disc\">");
                foreach (var file in deleted)
                {
                    sb.Append("<li> " + Utils.MakePrettyFileName(file.File) + "</li>");
                }
                sb.Append("</ul>");
            }

            // The detailed sections go after all three summary lists, so the summary links can
            // point down to the anchors.
            sb.Append("<p>");
            sb.Append(mailLinks);
        }

        /// <summary>
        /// Wraps a value in double quotes for a Windows-style command line. Backslashes are held
        /// back until the next character is known. Before a quote, n backslashes become 2n+1 so the
        /// quote stays literal: a\"b becomes "a\\\"b". Elsewhere they are copied unchanged.
        /// Trailing backslashes are doubled so the closing quote is not escaped: C:\dir\ becomes
        /// "C:\dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    quoted.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    quoted.Append('\\', backslashes);
                }
                quoted.Append(c);
                backslashes = 0;
            }
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Appends table rows for the differences between two elements. fieldBase holds the
        /// slash-joined path of enclosing element names, so a nested field shows as Outer/Inner.
        /// parentFieldDefinition, when given, supplies the type whose fields describe the children.
        /// </summary>
        private void CompareXmlObjects(
            Dictionary<audMetadataType, TypeDefinitionsManager> typeDefinitionsManagers, 
            XmlNode oldNode, 
            XmlNode newNode, 
            StringBuilder sb, 
            string fieldBase,
            ICompositeFieldDefinition parentFieldDefinition = null)
        {
            // The type is looked up by element name across all managers, and the first manager
            // that knows it wins. If none does, typeDef stays null and field definitions come back
            // null, so values are shown unformatted.
            ITypeDefinition typeDef = null;
            foreach (TypeDefinitionsManager manager in typeDefinitionsManagers.Values)
            {
                typeDef = manager.FindTypeDefinition(newNode.Name);

                if (typeDef != null)
                    break;
            }

            var modifiedNewNodes = new ArrayList();
            // Attribute differences are handled by MetadataDiff, which writes into the same
            // builder before the field rows.
            MetadataDiff.CompareAttributes(oldNode, newNode, sb);
            foreach (XmlNode oldField in oldNode.ChildNodes)
            {
                ICommonFieldDefinition oldFieldDef = parentFieldDefinition != null ?
                    GetFieldDefinition(parentFieldDefinition.TypeDefinition, oldField.Name) :
                    GetFieldDefinition(typeDef, oldField.Name);
                if (oldFieldDef == null)
                    logger.Warn("Failed to find field definition: " + oldField.Name);

                string fieldType = fieldBase + oldField.Name;
                XmlNode newField = null;
                // An old child pairs with the first new child of the same name that has not been
                // claimed yet, so repeated elements pair up in order. For example, with two old
                // <Item> and three new <Item>, the first two pair and the third is reported as
                // Added by the loop further down.
                foreach (XmlNode newChildNode in newNode.ChildNodes)
                {
                    if (newChildNode.Name == oldField.Name && !modifiedNewNodes.Contains(newChildNode))
                    {
                        newField = newChildNode;
                        break;
                    }
                }

                if (newField != null)
                {
                    modifiedNewNodes.Add(newField);

                    if (newField.OuterXml != oldField.OuterXml)
                    {
                        // If either side has child elements, the comparison recurses with the path
                        // extended by this name. Only leaves produce a Modified row.
                        if (newField.SelectNodes("*").Count > 0 || oldField.SelectNodes("*").Count > 0)
                        {
                            // If the field definition is not composite, the cast gives null and
                            // the nested call falls back to looking up a type by the child
                            // element's name.
                            CompareXmlObjects(typeDefinitionsManagers, oldField, newField, sb, fieldType + "/", oldFieldDef as ICompositeFieldDefinition);
                        }
                        else
                        {
                            sb.AppendLine("<tr>");
                            sb.AppendLine("<td>" + fieldType + "</td>");
                            sb.AppendLine("<td>Modified</td>");
                            sb.AppendLine("<td>" + GetPrettyValue(oldField, oldFieldDef) + "</td>");
                            // The new value is formatted with the old field's definition, which
                            // matches because the two nodes share a name.
                            sb.AppendLine("<td>" + GetPrettyValue(newField, oldFieldDef) + "</td>");
                            sb.AppendLine("<td>" + GetFormattedValueDiff(oldField.InnerText, newField.InnerText, oldFieldDef) + "</td>");
                            sb.AppendLine("</tr>");
                        }
                    }
                }
                else
                {
                    sb.AppendLine("<tr>");
                    sb.AppendLine("<td>" + fieldType + "</td>");
                    sb.AppendLine("<td>Deleted</td>");
                    sb.AppendLine("<td>" + GetPrettyValue(oldField, oldFieldDef) + "</td>");
                    sb.AppendLine("<td>-</td>");
                    sb.AppendLine("<td>-</td>");
                    sb.AppendLine("</tr>");
                }
            }

            // New children not claimed during the pairing above are the added fields.
            foreach (XmlNode newField in newNode.ChildNodes)
            {
                string fieldType = fieldBase + newField.Name;

                if (!modifiedNewNodes.Contains(newField))
                {
                    ICommonFieldDefinition newFieldDef = parentFieldDefinition != null ?
                        GetFieldDefinition(parentFieldDefinition.TypeDefinition, newField.Name) :
                        GetFieldDefinition(typeDef, newField.Name);
                    if (newFieldDef == null)
                        logger.Warn("Failed to find field definition: " + newField.Name);

                    sb.AppendLine("<tr>");
                    sb.AppendLine("<td>" + fieldType + "</td>");
                    sb.AppendLine("<td>Added</td>");
                    sb.AppendLine("<td>-</td>");
                    sb.AppendLine("<td>" + GetPrettyValue(newField, newFieldDef) + "</td>");
                    sb.AppendLine("<td>-</td>");
                    sb.AppendLine("</tr>");
                }
            }
        }

        /// <summary>
        /// Finds a field by case-insensitive name, first on the type and then up its InheritsFrom
        /// chain. If that fails, it looks one level into the composite fields of the starting type.
        /// Returns null when typeDef is null or nothing matches.
        /// </summary>
        private ICommonFieldDefinition GetFieldDefinition(ITypeDefinition typeDef, string fieldType)
        {
            if (typeDef == null)
                return null;

            string fieldTypeLower = fieldType.ToLower();

            ICommonFieldDefinition fieldDef = null;

            ITypeDefinition currentTypeDef = typeDef;
            while (currentTypeDef != null && fieldDef == null)
            {
                fieldDef = currentTypeDef.AllFields.FirstOrDefault(f => f.Name.ToLower() == fieldTypeLower);
                currentTypeDef = currentTypeDef.InheritsFrom;
            }

            if (fieldDef == null)
            {
                foreach (var field in typeDef.AllFields)
                {
                    var compositeField = field as ICompositeFieldDefinition;
                    if (compositeField != null)
                    {
                        fieldDef = compositeField.AllFields.FirstOrDefault(f => f.Name.ToLower() == fieldTypeLower);

                        if (fieldDef != null)
                            break;
                    }
                }
            }

            return fieldDef;
        }

        /// <summary>
        /// A missing or non-composite definition makes the value a leaf: the node's inner text,
        /// HTML-encoded and then unit-formatted. A composite definition lists each child field in
        /// the definition's order, prefixed with its name.
        /// </summary>
        private string GetPrettyValue(XmlNode fieldNode, ICommonFieldDefinition fieldDef, bool includeFieldName = false)
        {
            var builder = new StringBuilder();

            var compositeFieldDef = fieldDef as ICompositeFieldDefinition;

            if(compositeFieldDef == null)
            {
                var result = GetFormattedValue(System.Net.WebUtility.HtmlEncode(fieldNode.InnerText), fieldDef);

                // This relies on fieldDef being non-null. Here it is only true for the recursive
                // calls below, which always pass a definition.
                if(includeFieldName)
                    result = $"{fieldDef.Name}: {result}";

                return result;
            }

            foreach (var childFieldDef in compositeFieldDef.AllFields)
            {
                XmlNode childFieldNode = null;
                foreach (XmlNode node in fieldNode.ChildNodes)
                {
                    // Children are matched by exact, case-sensitive local name. Fields the XML
                    // does not contain are left out.
                    if (node.LocalName == childFieldDef.Name)
                    {
                        childFieldNode = node;
                        break;
                    }
                }
                if (childFieldNode != null)
                {
                    builder.AppendLine(GetPrettyValue(childFieldNode, childFieldDef, true));
                    builder.AppendLine("<br />");
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Values that do not parse as numbers, or whose unit has no case, are returned unchanged.
        /// Several units store hundredths, for example a stored 300 in cDecibels is passed on as 3
        /// and shown with "dB".
        /// </summary>
        private string GetFormattedValue(string value, ICommonFieldDefinition fieldDefinition)
        {
            if (fieldDefinition == null)
                return value;

            switch (fieldDefinition.Unit)
            {
                case Units.cDecibels:
                    double nUnitConvert;
                    if (double.TryParse(value, out nUnitConvert))
                        return Utils.FormatDecimalValue(nUnitConvert / 100.0, 2) + "dB";
                    return value;
                case Units.cDb:
                    double dbValue;
                    if (double.TryParse(value, out dbValue))
                        return Utils.FormatDecimalValue(dbValue, 2) + "dB";
                    return value;
                case Units.cSemitones:
                    double semitonesValue;
                    if (double.TryParse(value, out semitonesValue))
                        return Utils.FormatDecimalValue(semitonesValue / 100.0, 2) + " semitones";
                    return value;
                case Units.cRatio:
                    double ratioValue;
                    if (double.TryParse(value, out ratioValue))
                        return Utils.FormatDecimalValue(ratioValue / 100.0, 2);
                    return value;
                case Units.cSeconds:
                    double timeValue;
                    if (double.TryParse(value, out timeValue))
                        return Utils.FormatDecimalValue(timeValue, 2) + "s";
                    return value;
                case Units.cMilliseconds:
                    double longerTimeValue;
                    if (double.TryParse(value, out longerTimeValue))
                    {
                        // Values of 1000 ms or more are shown in seconds to three places, so 1500
                        // is passed on as 1.5 with "s". Smaller values keep their original text
                        // plus "ms", for example "250ms".
                        if (Math.Abs(longerTimeValue) >= 1000)
                            return Utils.FormatDecimalValue(longerTimeValue / 1000.0, 3) + "s";
                        return value + "ms";
                    }
                    return value;
                case Units.cPercent:
                    // Percent values are not parsed, so any text gets the sign appended.
                    return $"{value}%";
                default:
                    return value;
            }
        }

        /// <summary>
        /// Returns "-" unless both texts parse as doubles.
        /// </summary>
        private string GetFormattedValueDiff(string oldValue, string newValue, ICommonFieldDefinition fieldDefinition)
        {
            double oldDoubleValue;
            double newDoubleValue;

            // ok if we can convert them both to doubles we can calculate a difference
            if (double.TryParse(oldValue, out oldDoubleValue) && double.TryParse(newValue, out newDoubleValue))
            {
                // The difference is formatted like a value of the same field, with "+" added only
                // when it is positive. Negative differences carry the minus sign from ToString,
                // and zero has no sign. For example, cDecibels values going from 300 to 450 give a
                // change of 150, shown as "+" and 1.5 dB.
                double valueChange = newDoubleValue - oldDoubleValue;
                return (valueChange > 0 ? "+" : string.Empty) + this.GetFormattedValue(valueChange.ToString(System.Globalization.CultureInfo.InvariantCulture), fieldDefinition);
            }

            return "-";
        }
    }
}
