/*
 * Builds and sends the run's emails over SMTP: a plain-text exception notice, or an HTML report
 * assembled from three text templates. Both go through Send, which applies the optional sender and
 * every recipient held by the instance. Addresses added with AddUserAddressToRecipients therefore
 * reach all later messages, including an exception email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Solvitra.AssetManager.Interfaces;

namespace DstarRecordedCheckboxAutomation
{
    public class Emailer
    {
        /// <summary>
        /// Null when no sender was configured; Send then leaves From unset.
        /// </summary>
        private MailAddress sender;
        private List<MailAddress> recipients = new List<MailAddress>();
        private string _smtpHost;

        /// <summary>
        /// Recipients are copied, so later changes to recipientsList do not affect this instance.
        /// An invalid from address throws FormatException here; without one, mail goes from the
        /// address the program's configuration gives (system.net/mailSettings/smtp from).
        /// </summary>
        public Emailer(List<MailAddress> recipientsList, string from, string smtpHost)
        {
            foreach (var recipient in recipientsList)
            {
                recipients.Add(recipient);
            }
            sender = from != null ? new MailAddress(from) : null;
            this._smtpHost = smtpHost;
        }

        /// <summary>
        /// Appended with no duplicate check, and used for every later message.
        /// </summary>
        public void AddUserAddressToRecipients(MailAddress userAddress)
        {
            recipients.Add(userAddress);
        }

        /// <summary>
        /// A plain-text, high-priority message carrying the exception's message and stack trace.
        /// </summary>
        public void SendException(Exception e)
        {
            MailMessage email = new MailMessage();
            email.Priority = MailPriority.High;
            email.Subject = "Failed to find and update recorded dialogue";
            email.Body = "Trying to match wave files to dialogue lines and update the recorded property, resulted in the following exception: \n" 
                + e.Message + Environment.NewLine
                + e.StackTrace;
            Send(email);
        }

        /// <summary>
        /// A new SmtpClient is disposed after each send and authenticates with the process user's
        /// default network credentials. Send failures propagate to the caller.
        /// </summary>
        private void Send(MailMessage email)
        {
            if (sender != null) email.From = sender;
            foreach (var recipient in recipients)
            {
                email.To.Add(recipient);
            }
            using (SmtpClient smtpClient = new SmtpClient(_smtpHost))
            {
                smtpClient.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                smtpClient.Send(email);
            }
        }

        internal void SendEmailReport(string processedChangelistNumber, Dictionary<string, DstarRecordedUpdater.DialogueFileToWavFailedMatch> wavsWithoutMatchingDStarFileOrLineProjection, List<string> processedWavFiles, IChangeList submittedChangelistDStarFiles, string submittedChangelistNumber)
        {
            MailMessage email = new MailMessage();
            uint changelistNumber;
            // The subject names the changelist only when the text parses as an unsigned integer.
            // For example, "12345" gives "Submitted Mastered Dialogue Files CL12345", while "No
            // changelist" gives the generic subject.
            if (uint.TryParse(processedChangelistNumber, out changelistNumber))
            {
                email.Subject = string.Format("Submitted Mastered Dialogue Files CL{0}", processedChangelistNumber);
            }
            else
            {
                email.Subject = "Processed Mastered Dialogue Files";
            }
            string processedWaves = string.Empty;
            // Each sub-table is rendered only if its collection is non-null and non-empty;
            // otherwise the main template gets an empty string.
            if ((processedWavFiles?.Count ?? 0) > 0)
            {
                var processedWavesTemplate = new Templates.ProcessedWavesTable();
                processedWavesTemplate.ProcessedWavFiles = processedWavFiles;
                processedWaves = processedWavesTemplate.TransformText();
            }

            string warningsAndErrors = string.Empty;
            if ((wavsWithoutMatchingDStarFileOrLineProjection?.Count ?? 0) > 0)
            {
                var warningsAndErrorsTemplate = new Templates.WarningsAndErrors();
                warningsAndErrorsTemplate.WavsWithoutMatch = wavsWithoutMatchingDStarFileOrLineProjection;
                warningsAndErrors = warningsAndErrorsTemplate.TransformText();
            }

            var mainEmailTemplate = new Templates.EmailTemplate();
            mainEmailTemplate.ProcessedWaves = processedWaves;
            mainEmailTemplate.WarningsAndErrors = warningsAndErrors;
            mainEmailTemplate.ProcessedChangelistNumber = processedChangelistNumber;
            // May be null when the dialogue changelist was deleted, in which case the number is
            // "0".
            mainEmailTemplate.SubmittedChangelist = submittedChangelistDStarFiles;
            mainEmailTemplate.SubmittedChangelistNumber = submittedChangelistNumber;

            email.Body = mainEmailTemplate.TransformText();
            email.IsBodyHtml = true;

            Send(email);
        }
    }
}
