/*
 * Runs a minimal SMTP server for the tests on one background thread. The constructor starts the
 * listener and then Serve. Serve handles one client at a time, answers each command with a success
 * code and adds every message to Mails, from which Next takes them in arrival order. Dispose stops
 * the listener, which ends Serve.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// A mail sink on 127.0.0.1 for the tests: answers the SMTP dialogue of SmtpClient and keeps
    /// each mail's raw text.
    /// </summary>
    public sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads back once the listener has
        /// started.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread thread;

        public BlockingCollection<string> Mails { get; } = new BlockingCollection<string>();

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public SmtpSink()
        {
            listener.Start();
            // A background thread does not keep the test process alive while Serve is still
            // blocked waiting for a client.
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>The next mail, or null when none comes within the time given.</summary>
        public string Next(int seconds)
        {
            string mail;
            // Waits up to the given seconds. Taking a mail removes it, so each mail is returned
            // only once.
            return Mails.TryTake(out mail, TimeSpan.FromSeconds(seconds)) ? mail : null;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream, Encoding.ASCII))
                    using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                    {
                        writer.WriteLine("220 localhost");
                        string line;
                        // ReadLine strips the CRLF, so stored mails use \n and their headers end
                        // at the first \n\n.
                        while ((line = reader.ReadLine()) != null)
                        {
                            var command = line.ToUpperInvariant();
                            if (command.StartsWith("EHLO") || command.StartsWith("HELO"))
                                writer.WriteLine("250 localhost");
                            else if (command.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 end with .");
                                var mail = new StringBuilder();
                                // Lines up to a lone dot make up the message, and lines starting
                                // with a dot are stored as sent.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    mail.Append(line).Append('\n');
                                Mails.Add(mail.ToString());
                                writer.WriteLine("250 queued");
                            }
                            else if (command.StartsWith("QUIT"))
                            {
                                writer.WriteLine("221 bye");
                                break;
                            }
                            else
                                writer.WriteLine("250 ok");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            // AcceptTcpClient then throws, and the catch in Serve lets the thread end.
            listener.Stop();
        }
    }
}
