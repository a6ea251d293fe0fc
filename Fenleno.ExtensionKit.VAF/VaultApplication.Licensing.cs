/*
 * Handles the application's licensing and connects several feature modules to the vault.
 * SetLicenseDecoder loads the two key files into AltKey and MainKey and builds License.
 * SetApplicationLicense then evaluates License against the vault and passes it to every module.
 * Decrypt needs those keys loaded first, and it supplies the password used to unpack the zipped
 * Aspose and JSchema license files. The remaining members route an extension method, configuration
 * updates, validation and object events to the automatic-property, property-operations and
 * document-processing modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using System.IO;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Schema;
using Ionic.Zip;
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Modules.PropertyOperations;
using Fenleno.ExtensionKit.Modules.DocumentProcessing;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.ExtensionMethods;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using MFiles.Crypto;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// Runs only the automatic-property rules whose property ID is in the caller's list.
        /// Returns an empty string when there is nothing to do, otherwise "True" or "False" from
        /// ExecuteRules.
        /// </summary>
        [VaultExtensionMethod("MacroPropertiesRuleExtensionMethodHandler")]
        private string MacroPropertiesRuleExtensionMethodHandler(EventHandlerEnvironment env)
        {
            // A JSON input of "null" deserializes to null, which ends the call here.
            var input = JsonConvert.DeserializeObject<AutomaticPropertyModuleExtMethodInput>(env.Input);
            if (input == null)
                return string.Empty;

            // Rules without a property, or whose property has no available ID, are dropped before
            // the ID match, so r.Property.ID is read only where it is available.
            var rules = Configuration?.AutoProperties?.Rules?.Where(r => r.Property != null && r.Property.IsIDAvailable)?.Where(r => input.Properties.Contains(r.Property.ID))?.ToList();
            if (rules == null || !rules.Any())
                return string.Empty;
            // Turns the trigger object from the input into an ObjVerEx bound to the calling vault,
            // which is the form ExecuteRules takes.
            var objver = Fenleno.ExtensionKit.Common.ExtensionMethods.ObjectVersion.ToObjVerEx(input.TriggerObject, env.Vault);
            // A missing AutoPropertiesModule gives false, so the caller gets "False" rather than
            // an error.
            return (AutoPropertiesModule?.ExecuteRules(objver, rules: rules) ?? false).ToString();
        }

        /// <summary>
        /// Written by SetLicenseDecoder from Keys/Alt.xml and read by Decrypt as the alternate key.
        /// </summary>
        private string AltKey
        {
            get { return d; }
            set { d = value; }
        }

        /// <summary>
        /// Written by SetLicenseDecoder from Keys/Main.xml and read by Decrypt as the main key.
        /// </summary>
        private string MainKey
        {
            get { return e; }
            set { e = value; }
        }

        private string HolidayApiKey
        {
            get { return f; }
            set { f = value; }
        }

        /// <summary>
        /// Returns the decoded text on success and null on failure, so callers cannot tell a failed
        /// read from other null results.
        /// </summary>
        private string Decrypt(string password)
        {
            string result;
            bool success = LicenseHelper.ReadLicenseTwoKeys(password, AltKey, MainKey, out result);
            return success ? result : null;
        }
        /// <summary>
        /// A null license skips the base call, but evaluation and the push to modules still run, so
        /// modules are refreshed with the current License.
        /// </summary>
        public override void SetApplicationLicense(string license)
        {
            logger.Trace("Setting application license.");
            if (license != null)
                base.SetApplicationLicense(license);
            EvaluateLicense(PermanentVault);
            // If GetModules returns null, the loop runs over an empty array instead of throwing.
            var ekModules = GetModules() ?? Array.Empty<IEKModule>();
            foreach (var ekModule in ekModules)
            {
                if (ekModule == null)
                    continue;

                // Each module gets the same License instance, so later evaluations are seen by all
                // of them.
                ekModule.SetLicense(License);
            }
        }

        /// <summary>
        /// Errors such as missing key files go to the event log rather than being thrown, and they
        /// leave License unset, so EvaluateLicense then returns without doing anything.
        /// </summary>
        private void SetLicenseDecoder()
        {
            try
            {
                // The paths are resolved against the process's current directory.
                AltKey = File.ReadAllText(Path.GetFullPath("Keys/Alt.xml"));
                MainKey = File.ReadAllText(Path.GetFullPath("Keys/Main.xml"));
                // The decoder is set to decode only, with both keys, and License keeps it for its
                // own evaluations.
                var decoder = new LicenseDecoder(LicenseDecoder.EncMode.PublicDecOnly)
                {
                    MainKey = MainKey,
                    AltKey = AltKey
                };
                License = new LicenseManagerBase<Fenleno.ExtensionKit.Common.License>(decoder);
            }
            catch (Exception e)
            {
                SysUtils.ReportErrorToEventLog(EventSourceIdentifier,
                    "Error instantiating license decoder for application: " + e.Message);
            }
        }
        /// <summary>
        /// Any exception during evaluation is logged as a warning and swallowed. Callers continue
        /// even when the status could not be determined.
        /// </summary>
        public void EvaluateLicense(MFilesAPI.Vault vault)
        {
            try
            {
                if (License == null)
                    return;

                License.Evaluate(vault);
                string prettyLicenseStatus;
                string logMsg;
                var ls = License.LicenseStatus;
                // Both branches log the same message. Only the log level differs: info for a valid
                // license and warning for any other status.
                switch (ls)
                {
                    case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusValid:
                        prettyLicenseStatus = LicenseStatusPretty();
                        logMsg = $"Application license is {prettyLicenseStatus}.";
                        logger.Info(logMsg);
                        break;
                    default:
                        prettyLicenseStatus = LicenseStatusPretty();
                        logMsg = $"Application license is {prettyLicenseStatus}.";
                        logger.Warn(logMsg);
                        break;
                }
            }
            catch (Exception e)
            {
                logger.Warn("Error evaluating license", e);
            }
        }
        /// <summary>
        /// Turns the status enum name into lower-case words, and reports a null License as invalid.
        /// </summary>
        private string LicenseStatusPretty()
        {
            var licenseStatus = License?.LicenseStatus ?? MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid;
            // Strips the shared enum prefix. For example, MFApplicationLicenseStatusValid becomes
            // "Valid".
            var prettyLicenseStatus = licenseStatus.ToString().Substring("MFApplicationLicenseStatus".Length);
            // If nothing is left after the prefix, the full enum name is used.
            if (string.IsNullOrWhiteSpace(prettyLicenseStatus))
                prettyLicenseStatus = licenseStatus.ToString();
            else
            {
                // Puts a space before each capital, trims and lowercases. "Valid" becomes "valid",
                // and a name like "FooBar" would become "foo bar".
                string regexResult = Regex.Replace(prettyLicenseStatus, @"([A-Z])", " $1",
                    RegexOptions.Compiled).Trim().ToLower();
                if (!string.IsNullOrWhiteSpace(regexResult))
                    prettyLicenseStatus = regexResult;
            }
            return prettyLicenseStatus;
        }

        /// <summary>
        /// Sets a license for Aspose (if there is one)
        /// </summary>
        /// <param name="licenseZipFile">The license file to use when setting the license.</param>
        private void SetAsposeLicense(string licenseZipFile)
        {
            try
            {
                // The zip file is opened by path, and the license is extracted into memory rather
                // than written to disk.
                using (Stream licenseZipFileStream = new FileStream(licenseZipFile, FileMode.Open))
                using (ZipFile licenseZip = ZipFile.Read(licenseZipFileStream))
                using (MemoryStream licenseFileStream = new MemoryStream())
                {
                    // The entry name is the zip path minus ".zip". For example, "Lic.xml.zip"
                    // reads the entry "Lic.xml", and any directory part of the path stays in the
                    // name.
                    licenseZip[licenseZipFile.Substring(0, licenseZipFile.Length - ".zip".Length)]
                        .ExtractWithPassword(licenseFileStream, Decrypt(c));
                    // Rewinding is required before each SetLicense call. Each one reads the
                    // stream, and without resetting, the next library would start at the end.
                    licenseFileStream.Position = 0;

                    new Aspose.Pdf.License().SetLicense(licenseFileStream);
                    licenseFileStream.Position = 0;

                    new Aspose.Words.License().SetLicense(licenseFileStream);
                    licenseFileStream.Position = 0;

                    new Aspose.Cells.License().SetLicense(licenseFileStream);
                    licenseFileStream.Position = 0;

                    new Aspose.Html.License().SetLicense(licenseFileStream);
                    licenseFileStream.Position = 0;

                    new Aspose.BarCode.License().SetLicense(licenseFileStream);
                }
            }
            catch (Exception e)
            {
                // A failure here is only reported, so the application keeps running without these
                // library licenses.
                SysUtils.ReportErrorToEventLog(EventSourceIdentifier,
                    "Error setting license for Aspose. Application may not function correctly: " + e.Message);
            }
        }

        /// <summary>
        /// Uses the same zip layout and password as SetAsposeLicense, but registers the extracted
        /// text as the JSchema license.
        /// </summary>
        private void SetJSchemaLicense(string licenseZipFile)
        {
            try
            {
                using (Stream licenseZipFileStream = new FileStream(licenseZipFile, FileMode.Open))
                using (ZipFile licenseZip = ZipFile.Read(licenseZipFileStream))
                using (MemoryStream licenseFileStream = new MemoryStream())
                {
                    licenseZip[licenseZipFile.Substring(0, licenseZipFile.Length - ".zip".Length)]
                        .ExtractWithPassword(licenseFileStream, Decrypt(c));
                    licenseFileStream.Position = 0;

                    // Reads the whole entry as text, because RegisterLicense takes a string rather
                    // than a stream.
                    var readText = new StreamReader(licenseFileStream).ReadToEnd();
                    Newtonsoft.Json.Schema.License.RegisterLicense(readText);
                }
            }
            catch (Exception e)
            {
                SysUtils.ReportErrorToEventLog(EventSourceIdentifier,
                    "Error setting license for Newtonsoft.Json.JSchema. Application may not function correctly: " + e.Message);
            }
        }
        /// <summary>
        /// Passes the module factory to Enrich to set up PropertyOperationsModule.
        /// </summary>
        public void InitializePropertyOperationsModule()
        {
            Enrich<PropertyOperationsModule>(null, CreatePropertyOperationsModule);
        }

        public void UpdatePropertyOperationsModule(Config.Configuration old, Config.Configuration @new)
        {
            TryEnrich(PropertyOperationsModule, () =>
            {
                try
                {
                    PropertyOperationsModule_OnConfigUpdate(old, @new);
                }
                catch (Exception)
                {
                    // Re-applies the update with the arguments swapped, to return the module to
                    // the old configuration. The original error is then rethrown to TryEnrich.
                    PropertyOperationsModule_OnConfigUpdate(@new, old);
                    throw;
                }
            }, "There was an error updating module configuration.");
        }

        public IEnumerable<ValidationFinding> ValidatePropertyOperationsModule(Config.Configuration config)
        {
            // Validation runs through TryEnrich with its own error message, and it returns the
            // module's findings.
            return TryEnrich(PropertyOperationsModule, () => PropertyOperationsModule_ValidateConfig(config), "There was an error validating module configuration.");
        }

        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize)]
        public void CopyPropertiesEventHandler(EventHandlerEnvironment env)
        {
            // Events without an object version are ignored.
            if (env?.ObjVerEx == null)
                return;

            // React decides whether this event is processed at all. It runs before the module
            // check.
            var react = React(env);
            if (!react)
                return;

            if (PropertyOperationsModule == null)
                return;

            // Passes the property-operations configuration, user, transaction and event type, so
            // one handler serves all three registered events.
            PropertyOperationsModule.EventHandler(PermanentVault, Configuration?.PropertyOperations, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID.DisplayValue, env.EventType);
        }
        private void InitializeDocumentProcessingModule()
        {
            // Passes the module factory to Enrich to set up DocumentProcessingModule, in the same
            // way as the property-operations module.
            Enrich<DocumentProcessingModule>(null, CreateDocumentProcessingModule);
        }

        public void UpdateDocumentProcessingModule(Config.Configuration old, Config.Configuration @new)
        {
            TryEnrich(DocumentProcessingModule, () =>
            {
                try
                {
                    DocumentProcessingModule_OnConfigUpdate(old, @new);
                }
                catch (Exception)
                {
                    // As with property operations, a failed update is reversed by swapping old and
                    // new before the error is rethrown.
                    DocumentProcessingModule_OnConfigUpdate(@new, old);
                    throw;
                }
            }, "There was an error updating module configuration.");
        }

        public IEnumerable<ValidationFinding> ValidateDocumentProcessingModule(Config.Configuration config)
        {
            // The document-processing configuration is checked through TryEnrich in the same way
            // as the property-operations configuration.
            return TryEnrich(DocumentProcessingModule, () => DocumentProcessingModule_ValidateConfig(config), "There was an error validating module configuration.");
        }
    }
}
