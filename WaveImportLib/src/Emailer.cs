/*
 * Sends the importer's notification emails through one SMTP host. Exception reports go at high
 * priority to the fixed error recipients. HTML lists of waves go to the wave-list recipients,
 * which AddUserAddressToRecipients can extend at run time. Both paths build a MailMessage and hand
 * it to Send, which sets the sender and picks the recipient list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using WaveImportLib.Templates;

namespace WaveImportLib
{
	public class Emailer
	{
		private List<MailAddress> recipientsForErrors;
		private List<MailAddress> recipientsForWaveLists;
		private MailAddress sender;
		private string smtpHost;

		public Emailer(string[] recipientsForErrors, string[] recipientsForWaveLists, string sender, string smtpHost)
		{
			this.recipientsForErrors = new List<MailAddress>();
			this.recipientsForWaveLists = new List<MailAddress>();
			// Null or empty entries are skipped; any other text must be a valid address or
			// MailAddress throws FormatException.
			foreach (var recipient in recipientsForErrors)
			{
				if (!string.IsNullOrEmpty(recipient))
				{
					this.recipientsForErrors.Add(new MailAddress(recipient));
				}
			}
			foreach (var recipient in recipientsForWaveLists)
			{
				if (!string.IsNullOrEmpty(recipient))
				{
					this.recipientsForWaveLists.Add(new MailAddress(recipient));
				}
			}
			this.sender = new MailAddress(sender);
			this.smtpHost = smtpHost;
		}

		public void AddUserAddressToRecipients(string userAddress)
		{
			var userEmail = new MailAddress(userAddress);
			// An address equal to one already present is not added again.
			if (!recipientsForWaveLists.Contains(userEmail))
			{
				recipientsForWaveLists.Add(new MailAddress(userAddress));
			}
		}

		public void SendException(Exception e, bool toolIsCreatingReport = false)
		{
			var email = new MailMessage();
			email.Priority = MailPriority.High;

			// The flag only changes the subject and body text; the body holds the exception
			// message followed by its stack trace.
			if (!toolIsCreatingReport)
			{
				email.Subject = "Failed to import audio to RAVE";
				email.Body = "Trying to import audio to RAVE, resulted in the following exception: \n" + e.Message + Environment.NewLine + e.StackTrace;
			}
			else
			{
				email.Subject = "Failed to create import consistency report";
				email.Body = "Trying to create import consistency report, resulted in the following exception: \n" + e.Message + Environment.NewLine + e.StackTrace;
			}

			this.Send(email, true);
		}

		public void SendListOfWaves(List<string> waves, string subject, string description)
		{
			var email = new MailMessage();
			var emailSubject = "List of " + subject;
			email.Subject = emailSubject;
			// Example: the subject "waves with errors." gives the title "List of waves with
			// errors.", used as the email subject and passed to the table template.
			var wavesTable = new WavesTableTemplate(description, emailSubject, waves);
			email.Body = wavesTable.TransformText();
			email.IsBodyHtml = true;
			Send(email);
		}

		private void Send(MailMessage email, bool containsError = false)
		{
			email.From = sender;
			if (containsError)
			{
				foreach (var recipient in recipientsForErrors)
				{
					email.To.Add(recipient);
				}
			}
			else
			{
				foreach (var recipient in recipientsForWaveLists)
				{
					email.To.Add(recipient);
				}
			}

			// A new client is created and disposed for each message.
			using (var smtpClient = new SmtpClient(smtpHost))
			{
				//Send the mail using the credentials of the user running the tool.
				smtpClient.Credentials = CredentialCache.DefaultNetworkCredentials;
				smtpClient.Send(email);
			}
		}
	}
}
