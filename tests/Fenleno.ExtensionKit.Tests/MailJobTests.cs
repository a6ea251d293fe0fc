/*
 * Sends notification mail, built by the email notifications module from in-memory vault objects,
 * to a loopback SMTP sink. The tests then check the received messages and their envelopes, the
 * delivery records in named value storage, and the properties written back to the objects. Each
 * test makes its own vault with a Notified text property, a rule whose mapping sets it to
 * "mailed", and a module pointed at the sink's port. Private steps are reached by reflection
 * through Below. Delivery reports go through the listener's queueing method and the task manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using MimeKit;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Common.Email.DeliveryNotifications;
using Fenleno.ExtensionKit.Common.Email.MailServers;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Config;
using Fenleno.ExtensionKit.Modules.Notifications.Config;
using Fenleno.ExtensionKit.VAF;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using MailConfiguration = Fenleno.ExtensionKit.Modules.EmailNotifications.Config.Configuration;
using BodyPart = Fenleno.ExtensionKit.Common.Email.Config.Type;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.EmailNotifications/Fenleno.ExtensionKit.Modules.Notifications on Fenleno.ExtensionKit.Common.Email. The licence stand-in refuses, so Send, SendDigestInSingleMail and TestConnection stop at
    // their Enabled check; mail is sent through the private steps below that check (CreateEmailMessage + SendEmail,
    // CreateDigestEmailMessage + SendInSingleEmail) to an SMTP sink on 127.0.0.1.
    [Collection("VaultHost")]
    public class MailJobTests
    {
        // Serves SMTP sessions one after another, keeping each message with its envelope lines.
        private sealed class SmtpSink : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free loopback port; Port reads it back once Start has
            /// bound the socket.
            /// </summary>
            private readonly TcpListener _tcp = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Filled by the accept thread; an entry is added before the "250 queued" reply, so
            /// once a synchronous send returns, its mail is already here.
            /// </summary>
            public readonly List<(List<string> Envelope, MimeMessage Message)> Mails = new List<(List<string>, MimeMessage)>();
            /// <summary>
            /// Counts every accepted connection, including one that only greets and quits, such as
            /// a connection test.
            /// </summary>
            public int Sessions;
            public int Port => ((IPEndPoint)_tcp.LocalEndpoint).Port;

            public SmtpSink()
            {
                _tcp.Start();
                // Clients are served one at a time on a background thread; Dispose stops the
                // listener, which makes AcceptTcpClient throw, and the catch ends the loop
                // quietly.
                new Thread(() => { try { while (true) using (var c = _tcp.AcceptTcpClient()) Serve(c.GetStream()); } catch (Exception) { } }) { IsBackground = true }.Start();
            }

            private void Serve(Stream s)
            {
                Interlocked.Increment(ref Sessions);
                var r = new StreamReader(s, Encoding.ASCII);
                var w = new StreamWriter(s, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                var envelope = new List<string>();
                w.WriteLine("220 sink");
                for (string line; (line = r.ReadLine()) != null;)
                {
                    var verb = line.Split(' ')[0].ToUpperInvariant();
                    // A two-line reply whose last line advertises DSN, so the client may add
                    // NOTIFY parameters to RCPT TO, which the first test looks for in the
                    // envelope.
                    if (verb == "EHLO") w.Write("250-sink\r\n250 DSN\r\n");
                    else if (verb == "QUIT") { w.WriteLine("221 bye"); return; }
                    else if (verb != "DATA") { envelope.Add(line); w.WriteLine("250 ok"); }
                    else
                    {
                        w.WriteLine("354 go");
                        var data = new StringBuilder();
                        // Reads up to the lone "." line and removes one leading dot from each
                        // line, undoing SMTP dot-stuffing: a body line ".x" arrives as "..x" and
                        // is stored as ".x".
                        for (string d; (d = r.ReadLine()) != ".";) data.Append(d.StartsWith(".") ? d.Substring(1) : d).Append("\r\n");
                        Mails.Add((envelope, Parse(data.ToString())));
                        // A fresh list for the next message of the same session, since the stored
                        // tuple keeps the old one.
                        envelope = new List<string>();
                        w.WriteLine("250 queued");
                    }
                }
            }

            public void Dispose() => _tcp.Stop();
        }

        private const string Nvs = "Fenleno.ExtensionKit.VAF.EmailNotifications";   // the module's namespace (ModuleGuid)
        private static MimeMessage Parse(string text) => MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        /// <summary>
        /// Formats a version as "(type-id-version)"; type 0, ID 5, version 2 gives "(0-5-2)", the
        /// form CommitRule is given below.
        /// </summary>
        private static string Ver(ObjVerEx o) => $"({o.ObjVer.Type}-{o.ObjVer.ID}-{o.ObjVer.Version})";

        /// <summary>
        /// The n-th test gets a vault GUID ending in "070" plus n, so MailVault(3) ends in 0703 and
        /// each test has its own vault. It also returns the Notified property's ID and the ID of
        /// user carol, whose login account carries an email address.
        /// </summary>
        private static (Vault vault, int notified, int carol) MailVault(int n)
        {
            var vault = new Vault("Mail vault", $"{{0F0F0F0F-0000-0000-0000-00000000070{n}}}");
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = "Notified";
            pd.PropertyDef.DataType = MFDataType.MFDatatypeText;
            int carol = vault.UserOperations.AddUserAccount(new UserAccount { LoginName = "carol" },
                new LoginAccount { AccountName = "carol", UserName = "carol", EmailAddress = "carol@example.test" }).ID;
            return (vault, vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID, carol);
        }

        /// <summary>
        /// Creates and checks in an object of type 0 with class cls (property 100) and name title
        /// (property 0), wrapped with its vault.
        /// </summary>
        private static ObjVerEx Create(Vault vault, string title, int cls = 0)
        {
            var props = new PropertyValues();
            var c = new PropertyValue { PropertyDef = 100 };
            c.TypedValue.SetValue(MFDataType.MFDatatypeLookup, cls);
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, title);
            props.Add(-1, c);
            props.Add(-1, name);
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, null, true, true));
        }

        /// <summary>
        /// An enabled single-mail rule on class 0 of type 0 that sends to a fixed address. The
        /// subject and the second body part carry %TITLE% and %VERSION%, and the mapping sets the
        /// Notified property to the static text "mailed". report turns on delivery-report requests,
        /// with reports saved as files on the object.
        /// </summary>
        private static EmailNotificationRule Rule(int notified, NotificationType type = NotificationType.EventTriggered, bool report = false) => new EmailNotificationRule
        {
            Name = type.ToString(), Enabled = true, NotificationType = type, EmailType = EmailType.SingleEmail,
            TriggerObjConfig = new TriggerSourceObj { ObjType = new MFIdentifier(0), Class = new MFIdentifier(0) },
            RequestDeliveryNotification = report, DeliveryNotificationSettings = new DeliveryNotificationSettings { SaveAsFileToObject = true },
            Notification = new EmailNotification
            {
                To = new[] { new DynamicEmailAddress { Value = "buyer@example.test" } },
                Subject = "Changed: %TITLE%",
                EmailBody = new List<EmailBody> { new EmailBody { Body = "Digest", Type = BodyPart.Static }, new EmailBody { Body = "%TITLE% v%VERSION%", Type = BodyPart.Dynamic } }
            },
            Mappings = new[] { new PropertySetterWithUpdateBehavior { Property = new MFIdentifier(notified), AdditionalProperty = true,
                Value = new TypedValueSetter { Mode = TypedValueSettingMode.Static, TypedValue = new TypedValueJA { DataType = MFDataType.MFDatatypeText, Value = "mailed" } } } }
        };

        // Built as VaultApplication.CreateEmailNotificationsModule builds it (vault before the class name).
        private static EmailNotificationsModule Module(Vault vault, EmailNotificationRule rule, int port, TaskManager tasks = null) =>
            new EmailNotificationsModule(null, new MailConfiguration
            {
                Enabled = true,
                MailServer = new MailServerConfig { Host = "127.0.0.1", Port = port, Security = Security.None, AuthType = AuthenticationType.UserCredentials, From = "vault@example.test", DeliveryNotificationEnabled = true },
                RuleGroups = new List<EmailNotificationRuleGroup> { new EmailNotificationRuleGroup { Name = "G", Rules = new List<EmailNotificationRule> { rule } } }
            }, new EnvironmentsConfiguration(), vault, "MailJobTests", tasks);

        /// <summary>
        /// Calls a non-public instance method of the module by name; GetMethod without parameter
        /// types needs that name to be unique, and exceptions from the step arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        private static object Below(EmailNotificationsModule module, string step, params object[] args)
            => typeof(EmailNotificationsModule).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(module, args);

        /// <summary>
        /// The instant-mail path: CreateEmailMessage(doc, rule, retry) builds the message, and
        /// SendEmail(message, rule, doc) sends it and returns whether it succeeded.
        /// </summary>
        private static bool Send(EmailNotificationsModule m, EmailNotificationRule rule, ObjVerEx doc, bool retry = false)
            => (bool)Below(m, "SendEmail", Below(m, "CreateEmailMessage", doc, rule, retry), rule, doc);

        private static string Text(Vault vault, ObjID id, int property)
        {
            var props = vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(id, false, true));
            // Null when the latest version has no such property, as for objects the rule never
            // touched.
            return props.IndexOf(property) > 0 ? props.SearchForProperty(property).TypedValue.DisplayValue : null;
        }

        [Fact]
        public void InstantMailIsBuiltFromTheObjectAndItsDeliveryReportRequestIsRecorded()
        {
            var (vault, notified, carol) = MailVault(1);
            // Making carol the current user, with NotifyEveryone set, adds her to the recipients
            // next to the rule's fixed address.
            vault.CurrentLoggedInUserID = carol;
            var doc = Create(vault, "Order 7");
            var rule = Rule(notified, report: true);
            rule.NotifyEveryone = true;
            using (var sink = new SmtpSink())
            {
                var module = Module(vault, rule, sink.Port);
                Assert.False(module.Enabled);   // licence gate closed
                Assert.True(Send(module, rule, doc, true));

                var (envelope, mail) = Assert.Single(sink.Mails);
                Assert.Equal("Changed: Order 7", mail.Subject);
                Assert.Contains("Order 7 v1", mail.TextBody);
                // Sorted so the check does not depend on recipient order.
                Assert.Equal(new[] { "buyer@example.test", "carol@example.test" }, mail.To.Mailboxes.Select(m => m.Address).OrderBy(a => a));
                // The DSN offered by the sink lets the delivery-report request reach the envelope
                // as NOTIFY on carol's RCPT line.
                Assert.Contains(envelope, l => l.StartsWith("RCPT TO:<carol@example.test>") && l.Contains("NOTIFY=SUCCESS,FAILURE"));

                // The delivery record is stored under the sent Message-Id in the module's
                // namespace.
                Assert.True(vault.TryGetValueFromNVS(mail.MessageId, out EmailNotificationNvs record, Nvs, MFNamedValueType.MFNotDefinedType));
                Assert.Equal(MFUtils.ObjVerString(doc.ObjVer), record.ObjVerID);
                // Two recipients, buyer and carol, give a total of 2.
                Assert.Equal(2, record.TotalNotifications);
            }
        }

        /// <summary>
        /// A minimal delivery-status report with a {0} slot in In-Reply-To, filled with a
        /// Message-Id by string.Format.
        /// </summary>
        private const string Report = "Subject: Delivered\r\nMessage-ID: <dsn@example.test>\r\nIn-Reply-To: <{0}>\r\nMIME-Version: 1.0\r\n" +
            "Content-Type: multipart/report; report-type=delivery-status; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nDelivered.\r\n" +
            "--b\r\nContent-Type: message/delivery-status\r\n\r\nReporting-MTA: dns; example.test\r\n\r\n" +
            "Final-Recipient: rfc822; buyer@example.test\r\nAction: delivered\r\nStatus: 2.0.0\r\n--b--\r\n";

        [Fact]
        public void DeliveryReportIsQueuedByTheListenerAndTheTaskAttachesItToTheObject()
        {
            var (vault, notified, _) = MailVault(2);
            var doc = Create(vault, "Order 8");
            var rule = Rule(notified, report: true);
            var app = new VaultApplication();
            // The task manager gets a queue resolver built from the application so that queued
            // tasks can be processed.
            var tasks = new TaskManager(app, "MailJobTests", vault) { Resolver = new TaskQueueResolver(app) };
            // EmailNotificationsModule is static, so the previous value is kept and put back in
            // finally for the other tests.
            var before = VaultApplication.EmailNotificationsModule;
            using (var sink = new SmtpSink())
                try
                {
                    var module = Module(vault, rule, sink.Port, tasks);
                    VaultApplication.EmailNotificationsModule = module;   // the task processor runs only with the module in place
                    Assert.True(Send(module, rule, doc));
                    var sentId = sink.Mails.Single().Message.MessageId;

                    // What the IMAP listener does with each fetched message: a delivery-status report queues a task.
                    var server = new IncomingMailServer(tasks, new MailServerConfig { DeliveryNotificationsListener = new DeliveryNotificationsListenerConfig { Host = "127.0.0.1" } }, Nvs);
                    var listener = new DeliveryNotificationsListener(vault, server);
                    // The overload taking a MimeMessage is picked by its parameter types.
                    var queue = typeof(DeliveryNotificationsListener).GetMethod("QueueDeliveryStatusNotificationProcessing", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MimeMessage) }, null);
                    // Four inputs: two reports answering the sent mail, one answering an unknown
                    // Message-Id, and a plain message with no report part.
                    foreach (var text in new[] { string.Format(Report, sentId), string.Format(Report, sentId), string.Format(Report, "other@x"), "Subject: hi\r\n\r\nnot a report\r\n" })
                        queue.Invoke(listener, new object[] { Parse(text) });

                    var run = tasks.ProcessAllQueues();
                    // Three tasks, so the plain message queued none; all three still complete.
                    Assert.Equal(3, run.Count);
                    Assert.All(run, t => Assert.Equal(MFTaskState.MFTaskStateCompleted, t.State));

                    // Attached once: the second report finds the record used up, the third belongs to no record.
                    var file = Assert.Single(vault.ObjectFileOperations.GetFiles(vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true)).Cast<ObjectFile>());
                    Assert.Equal("Delivered (1).eml", file.Title + "." + file.Extension);
                    // After attaching, no record remains under the sent Message-Id.
                    Assert.False(vault.TryGetValueFromNVS(sentId, out EmailNotificationNvs _, Nvs, MFNamedValueType.MFNotDefinedType));
                }
                finally { VaultApplication.EmailNotificationsModule = before; }
        }

        [Fact]
        public void DigestGoesOutInOneMessageAndObjectsChangedSinceTheLastRunGetTheirProperties()
        {
            var (vault, notified, _) = MailVault(3);
            // A second class on type 0, so that one object lies outside the rule's trigger class
            // 0.
            int memo = vault.ClassOperations.AddObjectClassAdmin(new ObjectClassAdmin { Name = "Memo", ObjectType = 0, NamePropertyDef = 0 }).ID;
            var a = Create(vault, "Order A");
            var b = Create(vault, "Order B");
            var other = Create(vault, "Memo C", memo);
            var rule = Rule(notified, NotificationType.Digest);
            using (var sink = new SmtpSink())
            {
                var module = Module(vault, rule, sink.Port);
                var objs = new List<ObjVerEx> { a, b };
                // The digest path: CreateDigestEmailMessage(objs, rule) builds one message, and
                // SendInSingleEmail(message, rule, objs) sends it.
                Assert.True((bool)Below(module, "SendInSingleEmail", Below(module, "CreateDigestEmailMessage", objs, rule), rule, objs));
                var mail = Assert.Single(sink.Mails).Message;
                // The subject takes its %TITLE% from the first object.
                Assert.Equal("Changed: Order A", mail.Subject);
                // The static part appears once and the dynamic part once per object, in list
                // order.
                Assert.Equal(new[] { "Digest", "Order A v1", "Order B v1" }, mail.TextBody.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));

                // The digest task's entry: nothing changed after a later time, so nothing is touched.
                module.ProcessDigestBasedRule(vault, "Digest", DateTime.UtcNow.AddMinutes(5));
                Assert.Null(Text(vault, a.ObjID, notified));

                // Changed since the last run: objects of the trigger class get the properties (SendDigestInSingleMail
                // reports success at the closed licence without sending); the memo of another class does not.
                module.ProcessDigestBasedRule(vault, "Digest", DateTime.UtcNow.AddMinutes(-5));
                // Order a, b, memo: both orders get "mailed", and the memo of class Memo keeps no
                // value.
                Assert.Equal(new[] { "mailed", "mailed", null }, new[] { a, b, other }.Select(o => Text(vault, o.ObjID, notified)));
                // Still only the mail from the direct digest send.
                Assert.Single(sink.Mails);

                // An event-triggered rule is not run as a digest.
                rule.NotificationType = NotificationType.EventTriggered;
                var d = Create(vault, "Order D");
                // With the rule switched to event-triggered, even a call with no time leaves the
                // new object untouched.
                module.ProcessDigestBasedRule(vault, "Digest", null);
                Assert.Null(Text(vault, d.ObjID, notified));
            }
        }

        [Fact]
        public void DigestAttachesTheSameNamedFileOfEachObject()
        {
            var (vault, notified, _) = MailVault(7);
            var objs = new List<ObjVerEx>();
            foreach (var title in new[] { "Order E", "Order F" })
            {
                // A unique temporary file per object holds "Terms of " plus the title; it is
                // deleted once the object has been created from it.
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(path, "Terms of " + title);
                var files = new SourceObjectFiles();
                // Both objects get a file with the same title "terms" and extension "txt".
                files.AddFile("terms", "txt", path);
                var props = new PropertyValues();
                // Class 0 (property 100) and name (property 0), as Create sets them, but here the
                // object is created together with the source file.
                foreach (var (id, type, value) in new (int, MFDataType, object)[] { (100, MFDataType.MFDatatypeLookup, 0), (0, MFDataType.MFDatatypeText, title) })
                {
                    var pv = new PropertyValue { PropertyDef = id };
                    pv.TypedValue.SetValue(type, value);
                    props.Add(-1, pv);
                }
                objs.Add(new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, files, true, true)));
                File.Delete(path);
            }
            var rule = Rule(notified, NotificationType.Digest);
            // Attachments are taken from the digest's source objects.
            rule.Notification.Attachments = new List<Attachment> { new Attachment { Mode = Fenleno.ExtensionKit.Common.Config.Common.Selector.Mode.SourceObject } };
            using (var sink = new SmtpSink())
            {
                var module = Module(vault, rule, sink.Port);
                Assert.True((bool)Below(module, "SendInSingleEmail", Below(module, "CreateDigestEmailMessage", objs, rule), rule, objs));
                var parts = Assert.Single(sink.Mails).Message.Attachments.Cast<MimePart>().ToList();
                // The second attachment, whose name is already used, gets " (2)" before the
                // extension.
                Assert.Equal(new[] { "terms.txt", "terms (2).txt" }, parts.Select(p => p.FileName));
                Assert.Equal(new[] { "Terms of Order E", "Terms of Order F" }, parts.Select(p =>
                {
                    // DecodeTo undoes the part's transfer encoding, so the original file text can
                    // be compared.
                    using (var content = new MemoryStream()) { p.Content.DecodeTo(content); return Encoding.UTF8.GetString(content.ToArray()); }
                }));
            }
        }

        [Fact]
        public void PropertiesAreSetOnTheSourceAfterTheSendThroughExecuteAndCommit()
        {
            var (vault, notified, _) = MailVault(4);
            var doc = Create(vault, "Order 9");
            var other = Create(vault, "Order 10");
            var rule = Rule(notified);
            var module = Module(vault, rule, 1);
            // The after-check-in finalize event passed to CommitRule.
            const MFEventHandlerType checkIn = MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize;
            // CommitRule gets the version as the "(type-id-version)" string built by Ver, and the
            // mapping then writes "mailed" on the object.
            Assert.NotNull(module.CommitRule(vault, Ver(doc), null, "EventTriggered", ExecutionContext.External, checkIn));
            Assert.Equal("mailed", Text(vault, doc.ObjID, notified));

            // A setter whose property does not resolve fails the rule unless property errors are set to Continue.
            rule.Mappings = rule.Mappings.Append(new PropertySetterWithUpdateBehavior { Property = new MFIdentifier("PD.Missing") }).ToList();
            rule.PropertyErrorHandlingBehaviourConfig = ErrorHandlingBehaviour.Stop;
            // With Stop the failure throws, and the other object keeps no Notified value, so the
            // valid setter was not applied either.
            Assert.ThrowsAny<Exception>(() => module.CommitRule(vault, Ver(other), null, "EventTriggered", ExecutionContext.External, checkIn));
            Assert.Null(Text(vault, other.ObjID, notified));
            rule.PropertyErrorHandlingBehaviourConfig = ErrorHandlingBehaviour.Continue;
            // With Continue the unresolved setter is passed over, and the valid one still writes
            // "mailed".
            module.CommitRule(vault, Ver(other), null, "EventTriggered", ExecutionContext.External, checkIn);
            Assert.Equal("mailed", Text(vault, other.ObjID, notified));
        }

        [Fact]
        public void TestConnectionAndFailedSendsAreReportedWithoutThrowing()
        {
            var (vault, notified, _) = MailVault(5);
            var doc = Create(vault, "Order 11");
            var rule = Rule(notified, report: true);
            int port;
            using (var sink = new SmtpSink())
            {
                // The port is kept for the last part, after the sink has been disposed.
                var module = Module(vault, rule, port = sink.Port);
                // The dashboard command stops at the closed licence; the server check below it connects and quits.
                module.Commands.Single(c => c.ID == "TestConnection").Execute(null, null);
                // No session: the command returned before connecting.
                Assert.Equal(0, sink.Sessions);
                module.OutgoingMailServer.TryTestConnection();
                // One session, from TryTestConnection.
                Assert.Equal(1, sink.Sessions);

                // A recipient without '@' fails before connecting, and no delivery record is kept.
                rule.Notification.To = new[] { new DynamicEmailAddress { Value = "nobody" } };
                Assert.False(Send(module, rule, doc));
                // Still one session: the failing send never connected.
                Assert.Equal(1, sink.Sessions);
                Assert.Empty(sink.Mails);
                // No names in the module's namespace, so no record was stored.
                Assert.Equal(0, vault.NamedValueStorageOperations.GetNamedValues(MFNamedValueType.MFNotDefinedType, Nvs).Names.Count);
            }

            // Server gone (connection refused): the send reports false, the test connection only logs.
            var fresh = Rule(notified);
            // The sink was disposed, so the kept port no longer has a listener.
            var gone = Module(vault, fresh, port);
            gone.OutgoingMailServer.TryTestConnection();
            Assert.False(Send(gone, fresh, doc));
        }

        [Fact]
        public void TestConnectionStaysAmongTheCommandsWhenTheConfigurationIsUpdated()
        {
            var (vault, notified, _) = MailVault(6);
            var module = Module(vault, Rule(notified), 25);
            // Old and new configuration are the same object.
            module.OnConfigUpdate(vault, module.Config, module.Config, new EnvironmentsConfiguration());
            Assert.Contains(module.Commands, c => c.ID == "TestConnection");
            // After the update there are exactly three commands.
            Assert.Equal(3, module.Commands.Count);
        }
    }
}
