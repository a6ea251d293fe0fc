/*
 * Renders an application license as dashboard HTML and maps its status to a label, a colour and a
 * DomainStatus. The IApplicationLicense overload reads the license content as License and hands it
 * to the License overload, which builds the HTML from the label and colour helpers. All three
 * helpers switch on the same status enum and fall back to a default when the license is null or
 * the status is not listed, so a new status needs a case in each switch to get its own output.
 */
using MFiles.VAF.Configuration.Domain;
using MFiles.VAF.Configuration.Domain.Dashboards;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Fenleno.ExtensionKit.Common.Dashboard
{
    public static class LicenseDashboardExtensions
    {
        /// <summary>
        /// A null license object and null license content both give the same red "not installed"
        /// heading, with no module list.
        /// </summary>
        public static DashboardCustomContent GenerateLicenseDashboardContent(this MFiles.VAF.IApplicationLicense license, IEnumerable<string> availableModules = null)
        {
            var content = license?.Content<License>();
            if(content is null)
                return new DashboardCustomContent($"<h2><span style='color: #dc3545'>&#9899;</span>License is not installed</h2>");

            return content.GenerateLicenseDashboardContent(availableModules);
        }
        
        public static DashboardCustomContent GenerateLicenseDashboardContent(this License license, IEnumerable<string> availableModules = null)
        {
            // The modules are read into an array once. With none, the list block is left out;
            // ["A", "B"] renders as the bold caption followed by "<br/> - A<br/> - B".
            string[] modules = availableModules?.ToArray() ?? Array.Empty<string>();
            string modulesContent = modules.Any() 
                ? $"<strong>Modules included in license: </strong>" +
                           $"<br/> - {string.Join("<br/> - ", modules)}" 
                : String.Empty;
            
            if(license is null)
                return new DashboardCustomContent($"<h2><span style='color: #dc3545'>&#9899;</span>License is not installed</h2>");

            // Each text field is HTML-encoded and dropped when blank, while Is trial and Expires
            // are always written. The heading lowercases the label, so Trial renders as "License
            // is trial" with an orange #ffa007 dot. A Guid that parses is shown in "N" form, 32
            // hex digits without hyphens; otherwise the raw text is shown.
            return new DashboardCustomContent(
                (string.IsNullOrWhiteSpace(license.LicenseStatusPretty()) ? "" : $"<h2><span style='color: {license.LicenseStatusColor()}'>&#9899; </span>License is {WebUtility.HtmlEncode(license.LicenseStatusPretty().ToLower())}</h2>") +
                $"<p>" +
                (string.IsNullOrWhiteSpace(license.Guid) ? "" : $"<strong>Seq Api Key:</strong> {WebUtility.HtmlEncode(Guid.TryParse(license.Guid, out Guid guidSeqApiKey) ? guidSeqApiKey.ToString("N") : license.Guid)} <br/>") +
                (string.IsNullOrWhiteSpace(license.IssuedBy) ? "" : $"<strong>Issued by:</strong> {WebUtility.HtmlEncode(license.IssuedBy)} <br/>") +
                (string.IsNullOrWhiteSpace(license.OnBehalfOf) ? "" : $"<strong>On behalf of:</strong> {WebUtility.HtmlEncode(license.OnBehalfOf)} <br/>") +
                (string.IsNullOrWhiteSpace(license.LicensedTo) ? "" : $"<strong>Licensed to:</strong> {WebUtility.HtmlEncode(license.LicensedTo)} <br/>") +
                (string.IsNullOrWhiteSpace(license.MFilesSerialNumber) ? "" : $"<strong>M-Files Serial Number:</strong> {WebUtility.HtmlEncode(license.MFilesSerialNumber)} <br/>") +
                $"<strong>Is trial:</strong> {license.IsTrial} <br/>" +
                $"<strong>Expires:</strong> {WebUtility.HtmlEncode(license.LicenseExpireDate ?? string.Empty)} <br/><br/>" +
                modulesContent +
                $"</p>");
        }


        /// <summary>
        /// A null license or an unlisted status returns "Unknown". Every label is non-blank, so the
        /// builder above always writes the status heading.
        /// </summary>
        public static string LicenseStatusPretty(this License license)
        {
            switch (license?.LicenseStatus)
            {
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusNotNeeded:
                    return ("Not needed");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled:
                    return ("Not installed");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInstalled:
                    return ("Installed");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusValid:
                    return ("Valid");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid:
                    return ("Invalid");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalidFormat:
                    return ("Invalid (format error)");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusTrial:
                    return ("Trial");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInGracePeriod:
                    return ("In grace period");
            }

            return ("Unknown");
        }
        
        /// <summary>
        /// These are the same hex values as the BaseDashboardContent constants: grey for not needed
        /// or unknown, green for installed or valid, orange for trial or grace period, and red for
        /// not installed, invalid and format errors.
        /// </summary>
        public static string LicenseStatusColor(this License license)
        {
            switch (license?.LicenseStatus)
            {
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusNotNeeded:
                    return ("#ccc");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled:
                    return ("#dc3545");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInstalled:
                    return ("#18a558");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusValid:
                    return ("#18a558");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid:
                    return ("#dc3545");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalidFormat:
                    return ("#dc3545");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusTrial:
                    return ("#ffa007");
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInGracePeriod:
                    return ("#ffa007");
            }
            return ("#ccc");
        }

        /// <summary>
        /// NotNeeded has no case, so it yields Undefined, as a null license does. Installed and
        /// valid enable, trial and grace period warn, and not installed or invalid are errors.
        /// </summary>
        public static DomainStatus LicenseDomainStatus(this License license)
        {
            switch (license?.LicenseStatus)
            {
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInstalled:
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusValid:
                    return DomainStatus.Enabled;
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled:
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid:
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalidFormat:
                    return DomainStatus.Error;
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusTrial:
                case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInGracePeriod:
                    return DomainStatus.Warning;
            }
            return DomainStatus.Undefined;
        }
    }
}
