/*
 * Sends mail through Emailer in a separate app domain whose configuration points SMTP at a local
 * sink, then checks the two captured mails. The first is the exception mail, which goes to the
 * error list; the second is an HTML list of waves, which goes to the list recipients plus an added
 * user. The checks cover how recipients are put together and how wave text is escaped into the
 * HTML table.
 */
using System;
using System.Collections.Generic;
using Tests.CommitWatcher;
using WaveImportLib;
using Xunit;

namespace Tests.WaveImportLib
{
    [Collection("WaveImportLib")]
    public class EmailerTests
    {
        /// <summary>
        /// Deriving from MarshalByRefObject lets MailDomain.Create return a proxy, so Send runs
        /// inside the mail domain and reads that domain's SMTP port.
        /// </summary>
        public class Sender : MarshalByRefObject
        {
            public void Send()
            {
                // The error recipients include an empty entry, and the check on the To line
                // expects only the real address to remain.
                var emailer = new Emailer(new[] { "errors@x.com", "" }, new[] { "lists@x.com" }, "tool@x.com", "127.0.0.1");
                emailer.AddUserAddressToRecipients("user@x.com");
                // The same address is added twice; the list mail expects it once in its To line.
                emailer.AddUserAddressToRecipients("user@x.com");
                emailer.SendException(new Exception("disk full"));
                // The first entry holds a newline, which the mail shows as <br>. The second holds
                // angle brackets, which must come out as &lt; and &gt;.
                emailer.SendListOfWaves(new List<string> { "AB/ONE.WAV\nhas too many channels", "AB/<TWO>.WAV" }, "waves with errors.", "Some waves had errors.");
            }
        }

        [Fact]
        public void SendsTheExceptionMailAndTheWaveListMail()
        {
            using (var sink = new SmtpSink())
            using (var mailDomain = new MailDomain(sink))
            {
                mailDomain.Create<Sender>().Send();

                // Exactly two mails are sent: one per Send call, and none for adding recipients.
                Assert.Equal(2, sink.Mails.Count);
                var exceptionMail = sink.Next(0);
                Assert.Contains("To: errors@x.com\n", exceptionMail);
                Assert.Contains("Subject: Failed to import audio to RAVE", exceptionMail);
                Assert.Contains("resulted in the following exception: \ndisk full", exceptionMail);
                var listMail = sink.Next(0);
                Assert.Contains("To: lists@x.com, user@x.com\n", listMail);
                Assert.Contains("Subject: List of waves with errors.", listMail);
                Assert.Contains("text/html", listMail);
                Assert.Contains("<td>AB/ONE.WAV<br>has too many channels</td>", listMail);
                Assert.Contains("<td>AB/&lt;TWO&gt;.WAV</td>", listMail);
                Assert.Contains("Some waves had errors.", listMail);
            }
        }
    }
}
