/*
 * Builds HTML for a licensing dashboard panel from an M-Files application license and a list of
 * module names, and maps license status to display text, a colour and a configuration domain
 * status. GenerateLicenseDashboardContent is the entry point: it calls LicenseStatusPretty and
 * LicenseStatusColor for the status heading, then adds the license content fields and the module
 * list. The three status mappers are independent switches over the same LicenseStatus values, so a
 * null license or an unlisted status falls to each switch's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Domain;
using MFiles.VAF.Configuration.Domain.Dashboards;
using MFilesAPI;
using Fenleno.ExtensionKit.Common;

namespace Fenleno.ExtensionKit.VAF.Dashboard.Licensing
{
	public static class LicenseDashboardExtensions
	{
		public static DashboardCustomContent GenerateLicenseDashboardContent(this IApplicationLicense license, IEnumerable<string> availableModules)
		{
			// A null module sequence becomes an empty array, so the module section below is simply
			// left out instead of throwing.
			string[] availableModulesData = availableModules?.ToArray();

			if (availableModulesData == null)
			{
				availableModulesData = new string[0];
			}
			
			// For modules ["A", "B"] this gives the bold heading, then "<br/> - A<br/> - B", one
			// line per module; with no modules the string is empty.
			string moduleInfoHtml = availableModulesData.Any() ? $"<strong>Modules included in license: </strong><br/> - {string.Join("<br/> - ", availableModulesData)}" : string.Empty;

			// A null license or a license whose content cannot be read as the License type both
			// lead to the fixed "not installed" heading, whatever LicenseStatus says.
			Fenleno.ExtensionKit.Common.License licenseContent = license?.Content<Fenleno.ExtensionKit.Common.License>();
			
			if (licenseContent == null)
			{
				return new DashboardCustomContent($@"<h2><span style='color: #dc3545'>&#9899;</span>License is not installed</h2>");
			}
			
			// Each optional field is left out when null or whitespace, and every shown value is
			// HTML-encoded; since LicenseStatusPretty returns non-empty text in every case, the
			// heading is always present, e.g. Valid gives "License is valid".
			return new DashboardCustomContent(
				(string.IsNullOrWhiteSpace(license.LicenseStatusPretty()) ? "" : $"<h2><span style='color: {license.LicenseStatusColor()}'>&#9899; </span>License is {WebUtility.HtmlEncode(license.LicenseStatusPretty().ToLower())}</h2>") +
				"<p>" +
				(string.IsNullOrWhiteSpace(licenseContent.Guid) ? "" : $"<strong>Seq Api Key:</strong> {WebUtility.HtmlEncode(licenseContent.Guid)} <br/>") +
				(string.IsNullOrWhiteSpace(licenseContent.IssuedBy) ? "" : $"<strong>Issued by:</strong> {WebUtility.HtmlEncode(licenseContent.IssuedBy)} <br/>") +
				(string.IsNullOrWhiteSpace(licenseContent.OnBehalfOf) ? "" : $"<strong>On behalf of:</strong> {WebUtility.HtmlEncode(licenseContent.OnBehalfOf)} <br/>") +
				(string.IsNullOrWhiteSpace(licenseContent.LicensedTo) ? "" : $"<strong>Licensed to:</strong> {WebUtility.HtmlEncode(licenseContent.LicensedTo)} <br/>") +
				(string.IsNullOrWhiteSpace(licenseContent.MFilesSerialNumber) ? "" : $"<strong>M-Files Serial Number:</strong> {WebUtility.HtmlEncode(licenseContent.MFilesSerialNumber)} <br/>") +
				$"<strong>Is trial:</strong> {licenseContent.IsTrial} <br/>" +
				$"<strong>Expires:</strong> {WebUtility.HtmlEncode(licenseContent.LicenseExpireDate ?? string.Empty)} <br/><br/>" +
				moduleInfoHtml +
				"</p>");
		}

		/// <summary>
		/// Turns the license status into short display text; a null license makes the switch value
		/// null, which reaches the default "Unknown".
		/// </summary>
		public static string LicenseStatusPretty(this IApplicationLicense license)
		{
			switch (license?.LicenseStatus)
			{
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusNotNeeded:
					return "Not needed";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled:
					return "Not installed";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusInstalled:
					return "Installed";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusValid:
					return "Valid";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid:
					return "Invalid";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusFormatError:
					return "Invalid (format error)";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusTrial:
					return "Trial";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusGracePeriod:
					return "In grace period";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Groups statuses by colour: not-installed, invalid and format error share the value used
		/// by the "not installed" heading, installed and valid share one, trial and grace period
		/// share one, and not-needed matches the unknown default.
		/// </summary>
		public static string LicenseStatusColor(this IApplicationLicense license)
		{
			switch (license?.LicenseStatus)
			{
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusNotNeeded:
					return "#ccc";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled:
					return "#dc3545";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusInstalled:
					return "#18a558";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusValid:
					return "#18a558";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid:
					return "#dc3545";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusFormatError:
					return "#dc3545";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusTrial:
					return "#ffa007";
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusGracePeriod:
					return "#ffa007";
				default:
					return "#ccc";
			}
		}

		/// <summary>
		/// Maps status to a domain status for the configuration UI; not-needed has no case here, so
		/// it ends up Undefined like a null license.
		/// </summary>
		public static DomainStatus LicenseDomainStatus(this IApplicationLicense license)
		{
			switch (license?.LicenseStatus)
			{
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled:
					return DomainStatus.Error;
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusInstalled:
					return DomainStatus.Enabled;
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusValid:
					return DomainStatus.Enabled;
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid:
					return DomainStatus.Error;
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusFormatError:
					return DomainStatus.Error;
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusTrial:
					return DomainStatus.Warning;
				case MFApplicationLicenseStatus.MFApplicationLicenseStatusGracePeriod:
					return DomainStatus.Warning;
				default:
					return DomainStatus.Undefined;
			}
		}
	}
}
