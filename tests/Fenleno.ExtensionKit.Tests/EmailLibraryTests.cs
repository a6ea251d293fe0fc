/*
 * Mail goes over a real TCP connection: each SmtpReceiver listens on a loopback port chosen by the
 * OS and runs one SMTP session on a background thread. That session records every command line and
 * the dot-unstuffed message body. A test points an OutgoingMailServer at that port, sends, and
 * then waits on Finished before reading Commands or Data, since the session thread fills both. The
 * captured body goes back through EmailFileParser.ParseEml so the test can check that the subject,
 * sender, recipients and attachment survive the round trip. Validation failures are sent to port
 * 1, where no receiver listens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Fenleno.ExtensionKit.Common.Email;
using Fenleno.ExtensionKit.Common.Email.EmailProcessing;
using Fenleno.ExtensionKit.Common.Email.MailServers;
using Xunit;
using AuthenticationType = Fenleno.ExtensionKit.Common.Email.Config.AuthenticationType;
using OutgoingMailServerConfig = Fenleno.ExtensionKit.Common.Email.Config.OutgoingMailServerConfig;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Common.Email: mail sent through OutgoingMailServer (delivery-status client) to a local SMTP receiver, read back with EmailFileParser.
    public class EmailLibraryTests
    {
        // Accepts one SMTP session on 127.0.0.1 (offering DSN), keeps the commands and the message text.
        private sealed class SmtpReceiver
        {
            /// <summary>
            /// Port 0 lets the OS pick a free port, so receivers never clash on a fixed number. The
            /// Port property reads back the actual port once the listener has started.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Commands = new List<string>();
            /// <summary>
            /// Data is set only when the lone "." line ends the DATA phase. Until then it stays
            /// null.
            /// </summary>
            public string Data;
            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
            private readonly Thread _session;

            public SmtpReceiver()
            {
                // The listener starts here, before the thread, so Port is valid as soon as the
                // constructor returns. A client that connects before AcceptTcpClient runs waits in
                // the listen queue.
                _listener.Start();
                _session = new Thread(() =>
                {
                    using (var client = _listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        // SMTP lines end in CRLF. AutoFlush sends each reply at once; without it,
                        // replies would sit in the buffer while the client waits for them.
                        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                        writer.WriteLine("220 localhost ESMTP");
                        var data = new StringBuilder();
                        var inData = false;
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (inData)
                            {
                                // A lone "." closes the message. Otherwise a leading ".." loses
                                // one dot (SMTP dot-stuffing), so "..x" is stored as ".x". Each
                                // line is re-terminated with CRLF.
                                if (line == ".") { Data = data.ToString(); inData = false; writer.WriteLine("250 queued"); }
                                else data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                                continue;
                            }
                            // Only lines outside the DATA phase are recorded, so Commands never
                            // holds message content.
                            Commands.Add(line);
                            // The EHLO reply is multi-line: "250-" continues and "250 " ends it.
                            // Advertising DSN lets the client add ENVID and NOTIFY parameters. Any
                            // command not handled here gets "250 OK".
                            if (line.StartsWith("EHLO")) { writer.WriteLine("250-localhost"); writer.WriteLine("250 DSN"); }
                            else if (line == "DATA") { writer.WriteLine("354 go"); inData = true; }
                            else if (line == "QUIT") { writer.WriteLine("221 bye"); break; }
                            else writer.WriteLine("250 OK");
                        }
                    }
                    // Stopping after the one session means each receiver serves a single
                    // connection.
                    _listener.Stop();
                }) { IsBackground = true };
                _session.Start();
            }

            /// <summary>
            /// Waits up to 10 seconds for the session thread. After true, the thread has ended, so
            /// Commands and Data are complete.
            /// </summary>
            public bool Finished() => _session.Join(10000);
        }

        /// <summary>
        /// Plain connection with no TLS. From is the address the tests expect in MAIL FROM and in
        /// the parsed From header.
        /// </summary>
        private static OutgoingMailServer Server(int port) => new OutgoingMailServer(new OutgoingMailServerConfig
        {
            Host = "127.0.0.1", Port = port, Security = Security.None, AuthType = AuthenticationType.UserCredentials, From = "vault@example.test"
        });

        private static EmailMessage Message(string to = "buyer@example.test")
        {
            var message = new EmailMessage { Subject = "Invoice 42", Body = "See attachment." };
            message.To.Add(to);
            // The attachment bytes are UTF-8 "total 42", which the round-trip test decodes and
            // compares.
            message.Attachments.Add("invoice.txt", Encoding.UTF8.GetBytes("total 42"));
            return message;
        }

        [Fact]
        public void SentMailArrivesAndParsesBack()
        {
            var receiver = new SmtpReceiver();
            Server(receiver.Port).Send(Message());
            Assert.True(receiver.Finished());

            // Data holds the message with CRLF line ends, as received. It is turned back into
            // bytes for the parser.
            var parsed = EmailFileParser.ParseEml(Encoding.UTF8.GetBytes(receiver.Data));
            Assert.Equal("Invoice 42", parsed.Subject);
            Assert.Equal("vault@example.test", parsed.From);
            Assert.Equal(new[] { "buyer@example.test" }, parsed.To);
            var attachment = Assert.Single(parsed.Attachments);
            Assert.Equal("invoice.txt", attachment.FileName);
            // Extension comes back without the dot: "invoice.txt" gives "txt".
            Assert.Equal("txt", attachment.Extension);
            Assert.Equal("total 42", Encoding.UTF8.GetString(attachment.Content));
        }

        [Fact]
        public void DeliveryStatusIsRequestedOnlyWhenAsked()
        {
            var receiver = new SmtpReceiver();
            // Send returns a message id. The test expects that same id as the ENVID parameter of
            // MAIL FROM.
            var messageId = Server(receiver.Port).Send(Message(), deliveryNotification: true);
            Assert.True(receiver.Finished());
            Assert.Contains(receiver.Commands, c => c.StartsWith("MAIL FROM:<vault@example.test>") && c.Contains("ENVID=" + messageId));
            Assert.Contains(receiver.Commands, c => c.StartsWith("RCPT TO:<buyer@example.test>") && c.Contains("NOTIFY=SUCCESS,FAILURE"));

            receiver = new SmtpReceiver();
            Server(receiver.Port).Send(Message());
            Assert.True(receiver.Finished());
            // Without the flag the client still sends NOTIFY, with NEVER, so no delivery report is
            // requested for the recipient.
            Assert.Contains(receiver.Commands, c => c.StartsWith("RCPT TO:") && c.Contains("NOTIFY=NEVER"));
        }

        [Fact]
        public void MissingSenderOrBadRecipientFailsBeforeConnecting()
        {
            // Port 1 has no receiver, so these calls can pass only if validation throws before any
            // connection. The reason arrives as the InnerException of a plain Exception.
            var noSender = Server(1);
            // A whitespace-only sender counts as empty.
            noSender.From = " ";
            Assert.Equal("From field is empty", Assert.Throws<Exception>(() => noSender.Send(Message())).InnerException.Message);
            Assert.Contains("Invalid To e-mail address", Assert.Throws<Exception>(() => Server(1).Send(Message("nobody"))).InnerException.Message);
        }

        [Fact]
        public void ParseEmlFallsBackToHtmlTextAndRefusesEmptyContent()
        {
            const string eml = "From: a@example.test\r\nTo: b@example.test\r\nSubject: s\r\nMIME-Version: 1.0\r\n" +
                               "Content-Type: text/html\r\n\r\n<p>Hello <b>you</b></p>\r\n";
            var body = EmailFileParser.ParseEml(Encoding.ASCII.GetBytes(eml)).Body;
            // The message has only an HTML part, so Body is text taken from the HTML. Splitting on
            // spaces and line breaks ignores how the conversion lays out whitespace.
            Assert.Equal(new[] { "Hello", "you" }, body.Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            // Zero bytes are refused with ArgumentException rather than parsed into an empty
            // message.
            Assert.Throws<ArgumentException>(() => EmailFileParser.ParseEml(new byte[0]));
        }
    }
}
