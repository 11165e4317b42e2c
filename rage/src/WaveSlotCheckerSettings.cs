/*
 * Builds wave slot checker settings from an XML node. The constructor walks the node's direct
 * children once, filling the email notification fields and a per-platform table of slot size
 * limits. It throws on a malformed limit or a non-numeric port. Unknown child elements are
 * ignored, and a repeated scalar element overwrites the earlier value.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace rage
{
	/// <summary>
	/// Wave slot checker build service settings
	/// </summary>
	public class WaveSlotCheckerSettings
	{
		public WaveSlotCheckerSettings(XmlNode settingsNode)
		{
			if (settingsNode == null)
			{
				throw new ArgumentNullException("settingsNode");
			}
			// Both collections are created before parsing, so they are non-null even when the XML
			// has no matching elements. Platform keys are looked up without regard to case.
			this.NotificationRecipients = new HashSet<string>();
			this.WaveSlotLimits = new Dictionary<string, IList<KeyValuePair<string, uint>>>(StringComparer.OrdinalIgnoreCase);

			foreach (XmlNode node in settingsNode.ChildNodes)
			{
				switch (node.Name)
				{
					case "NotificationRecipients":
						foreach (XmlNode recipientNode in node.ChildNodes)
						{
							if (recipientNode.Name == "Recipient")
							{
								// The set drops duplicate recipients, compared case-sensitively by
								// the default comparer.
								this.NotificationRecipients.Add(recipientNode.InnerText);
							}
						}
						break;

					case "NotificationSender":
						this.NotificationSender = node.InnerText;
						break;

					case "SmtpHost":
						this.SmtpHost = node.InnerText;
						break;

					case "SmtpPort":
						int smtpPort;
						// A missing SmtpPort element leaves the port at 0, while a present but
						// non-integer value aborts construction.
						if (!Int32.TryParse(node.InnerText, out smtpPort))
						{
							throw new Exception("Failed to get SMTP port: " + node.InnerText);
						}
						this.SmtpPort = smtpPort;
						break;

					case "Limits":
						foreach (XmlNode limitNode in node.ChildNodes)
						{
							if (limitNode.Name != "Limit")
							{
								continue;
							}
							if (limitNode.Attributes == null)
							{
								throw new Exception("<Limit> element expected to have attributes");
							}

							var slotAttrib = limitNode.Attributes["slot"];
							if (slotAttrib == null || String.IsNullOrEmpty(slotAttrib.Value))
							{
								throw new Exception("<Limit> element requires 'slot' attribute");
							}

							var maxSizeAttrib = limitNode.Attributes["maxSize"];
							if (maxSizeAttrib == null || String.IsNullOrEmpty(maxSizeAttrib.Value))
							{
								throw new Exception("<Limit> element requires 'maxSize' attribute");
							}

							var platformAttrib = limitNode.Attributes["platform"];
							if (platformAttrib == null || String.IsNullOrEmpty(platformAttrib.Value))
							{
								throw new Exception("<Limit> element requires 'platform' attribute");
							}

							string slotName = slotAttrib.Value;
							uint maxSize;
							// maxSize must fit an unsigned 32-bit integer, so negative or larger
							// values throw.
							if (!UInt32.TryParse(maxSizeAttrib.Value, out maxSize))
							{
								throw new Exception("Failed to parse limit 'maxSize' value: " + maxSizeAttrib.Value);
							}
							// The platform attribute is a semicolon list: "pc;;xb" splits into
							// "pc", "" and "xb". The empty entry is skipped and the others are
							// stored under "PC" and "XB".
							string[] platformNames = platformAttrib.Value.Split(new char[] {';'});
							foreach (string platformName in platformNames)
							{
								if (String.IsNullOrEmpty(platformName))
								{
									continue;
								}

								if (!WaveSlotLimits.ContainsKey(platformName.ToUpper()))
								{
									WaveSlotLimits[platformName.ToUpper()] = new List<KeyValuePair<string, uint>>();
								}

								// Slot names are uppercased too. A slot listed twice for one
								// platform adds a second entry instead of replacing the first, so
								// each list keeps XML order.
								KeyValuePair<string, uint> limit = new KeyValuePair<string, uint>(slotName.ToUpper(), maxSize);
								WaveSlotLimits[platformName.ToUpper()].Add(limit);
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Key: Platform
		/// Value: list of wave slots allowed and max size in bytes.
		/// </summary>
		public IDictionary<string, IList<KeyValuePair<string, uint>>> WaveSlotLimits { get; private set; } 

		/// <summary>
		/// Email notification recipient list
		/// </summary>
		public HashSet<string> NotificationRecipients { get; private set; }

		/// <summary>
		/// Email notification sender address
		/// </summary>
		public string NotificationSender { get; private set; }

		/// <summary>
		/// SMTP hostname
		/// </summary>
		public string SmtpHost { get; private set; }

		/// <summary>
		/// SMTP port number
		/// </summary>
		public int SmtpPort { get; private set; }
	}
}
