using System;
using System.Collections.Generic;
using WaveImportLib;
using Xunit;

namespace Tests.WaveImportLib
{
    [Collection("WaveImportLib")]
    public class EmailerTests
    {
        public class Sender : MarshalByRefObject
        {
            public void Send()
            {
                var emailer = new Emailer(new[] { "errors@x.com", "" }, new[] { "lists@x.com" }, "tool@x.com", "127.0.0.1");
                emailer.AddUserAddressToRecipients("user@x.com");
                emailer.AddUserAddressToRecipients("user@x.com");
                emailer.SendException(new Exception("disk full"));
                emailer.SendListOfWaves(new List<string> { "AB/ONE.WAV\nhas too many channels", "AB/<TWO>.WAV" }, "waves with errors.", "Some waves had errors.");
            }
        }

        [Fact]
        public void SendsTheExceptionMailAndTheWaveListMail()
        {
            using (var sink = new MailSink())
            {
                sink.Create<Sender>().Send();

                Assert.Equal(2, sink.Mails.Count);
                var exceptionMail = sink.Mails[0];
                Assert.Contains("To: errors@x.com\r\n", exceptionMail);
                Assert.Contains("Subject: Failed to import audio to RAVE", exceptionMail);
                Assert.Contains("resulted in the following exception: \ndisk full", exceptionMail.Replace("\r\n", "\n"));
                var listMail = sink.Mails[1];
                Assert.Contains("To: lists@x.com, user@x.com\r\n", listMail);
                Assert.Contains("Subject: List of waves with errors.", listMail);
                Assert.Contains("text/html", listMail);
                Assert.Contains("<td>AB/ONE.WAV<br>has too many channels</td>", listMail);
                Assert.Contains("<td>AB/&lt;TWO&gt;.WAV</td>", listMail);
                Assert.Contains("Some waves had errors.", listMail);
            }
        }
    }
}
