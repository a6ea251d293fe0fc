/*
 * Licensed vault application that creates the single document AI service and keeps that service's
 * license current. CreateServices must run before SetApplicationLicense, because the latter copies
 * the newly evaluated License into the service. LoadAndEvaluate parses a license string into a
 * License object under a lock. It then checks that the license belongs to the extension kit
 * application, evaluates its conditions, and records errors, infos and status flags on the object.
 */
using NLog;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common;
using Constants = Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Helpers;
using MFiles.Extensibility.Applications;
using MFiles.Extensibility.Framework.Applications;
using MFiles.VAF.Configuration;
using Newtonsoft.Json;

namespace Fenleno.ExtensionKit.DocumentAi.IML;

/// <summary>
/// Information about this application. Namely, license information.
/// </summary>
internal class ImlApplication : LicensedVaultApplication<License>
{
    private DocumentAiImlService _documentAiImlService;

    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    private const string LicenseIncorrectApplicationMessage = "License is not supported for this application.";

    protected override void CreateServices(IOperationContext operationContext)
    {

        // TLS settings are raised before the service is created, ahead of any outgoing calls it
        // makes.
        NetworkHelpers.EnsureLatestTlsVersion();

        // The service receives the license as it stands now. Later changes reach it only through
        // SetApplicationLicense.
        _documentAiImlService = new DocumentAiImlService(operationContext, this, License);
    }

    public override void SetApplicationLicense(string license)
    {
        base.SetApplicationLicense(license);
        // Copies the license evaluated by the base call into the service. This requires
        // CreateServices to have run first, because the field is null until then.
        _documentAiImlService.License = License;
    }

    /// <summary>
    /// A new array is returned on each read, holding the one service.
    /// </summary>
    public override IEnumerable<IService> Services => new IService[] { _documentAiImlService };

    #region Licensing

    protected override void DecryptionKeys(out string mainKey, out string altKey)
    {
        mainKey = LicenseKeys.Main;
        altKey = LicenseKeys.Alt;
    }

    private readonly object _concurrencyLock = new();
    protected override void LoadAndEvaluate(ref License licenseObject, string license)
    {
        // The lock serializes evaluations on this instance, so concurrent callers do not fill
        // licenseObject at the same time.
        lock (_concurrencyLock)
        {
            var errors = new List<string>();
            var infos = new List<string>();
            var error = false;

            // If license not loaded, load and check it (License could have been loaded in inherited constructor)
            if (licenseObject == null)
            {
                // Deserialize the license
                licenseObject = new License();
                // A null or empty string yields a blank License marked IsEmpty with no format
                // error, so the condition checks below still run.
                if (string.IsNullOrEmpty(license))
                {
                    licenseObject.IsEmpty = true;
                }
                else
                {
                    try
                    {
                        var dataToDeserialize = license;
                        // Without a Decoder, the raw string is deserialized as JSON directly.
                        if (Decoder != null)
                        {
                            dataToDeserialize = Decoder.Decode(license);
                        }
                        // With throwOnError set to true, a malformed license reaches the catch
                        // below. The catch replaces it with a blank License, stores the exception
                        // message in infos and marks a format error.
                        licenseObject = Deserialize(dataToDeserialize, true);

                        // A wrong application GUID sets error, which skips the condition checks
                        // below.
                        error = !IsFormatCorrect(licenseObject, Constants.AdditionalApplications.ExtensionKitGuid, ref errors);

                        licenseObject.IsEmpty = false;
                    }
                    catch (Exception e)
                    {
                        licenseObject = new License();
                        infos.Add(e.Message);
                        error = true;
                    }
                }
            }

            // Skip condition evaluation on Error === true
            if (!error)
            {
                // Check license conditions
                if (IsGroundLinkProxy == true)
                {
                    // Client application is GroundLink, license conditions not checked, proceed without server license
                    licenseObject.IsConditionsOK(null, null, ApplicationBuildDate, ref errors, ref infos);
                }
                else
                {
                    // Outside a GroundLink proxy, conditions are checked against the permanent
                    // vault and the server license.
                    licenseObject.IsConditionsOK(ApplicationContext.PermanentVault, ServerLicense, ApplicationBuildDate, ref errors, ref infos);
                }
            }

            // Set status of license
            licenseObject.IsEvaluated = ServerLicense != null;
            // Errors and infos are stored even when deserialization failed, and IsEvaluated
            // reflects only whether a server license is present.
            licenseObject.Errors = errors;
            licenseObject.Infos = infos;
            licenseObject.FormatError = error;
        }
    }

    /// <summary>
    /// Returns the parsed License. With throwOnError false, a parse failure is logged and a blank
    /// License is returned; otherwise the exception propagates to the caller.
    /// </summary>
    private static License Deserialize(string json, bool throwOnError)
    {
        try
        {
            return JsonConvert.DeserializeObject<License>(json);
        }
        catch (Exception e)
        {
            if (!throwOnError)
            {
                Log.Error(e, "Error deserializing license. Your application may not work properly.");
                return new License();
            }

            throw;
        }
    }


    private static bool IsFormatCorrect(License license, Guid extensionKitGuid, ref List<string> errors)
    {
        // The check fails only when both GUIDs are set and differ, so an empty GUID on either side
        // passes. The error message is added to the list at most once, even across repeated calls
        // with the same list.
        if (license.Application != Guid.Empty && extensionKitGuid != Guid.Empty && license.Application != extensionKitGuid)
        {
            if (!errors.Contains(LicenseIncorrectApplicationMessage))
            {
                errors.Add(LicenseIncorrectApplicationMessage);
            }

            return false;
        }

        return true;
    }

    #endregion
}
