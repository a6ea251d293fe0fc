// Stand-in for the data of MFiles.VAF.Configuration.LicenseContentBase (licensee, serial number, expiry, modules,
// evaluation results) and its condition check, for the callers (026 licence dashboard, 041 ImlApplication,
// 056 logging, 007/010 module lists). The check ALWAYS refuses: IsConditionsOK adds an error and returns false,
// IsValid is always false and LicenseStatus never reports a valid, trial or grace state. Nothing passes it.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFilesAPI;

namespace MFiles.VAF.Configuration
{
    public abstract partial class LicenseContentBase
    {
        [DataMember] public string LicensedTo { get; set; }
        [DataMember] public string MFilesSerialNumber { get; set; }
        [DataMember] public string LicenseExpireDate { get; set; }
        [DataMember] public bool IsTrial { get; set; }
        [DataMember] public List<string> Modules { get; set; } = new List<string>();

        /// <summary>True when no licence text was given.</summary>
        public bool IsEmpty { get; set; } = true;
        public bool IsEvaluated { get; set; }
        public bool FormatError { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public List<string> Infos { get; set; } = new List<string>();

        /// <summary>Never valid in this build.</summary>
        public bool IsValid => false;

        /// <summary>Not installed for an empty licence, invalid (format) otherwise; never valid.</summary>
        public MFApplicationLicenseStatus LicenseStatus => IsEmpty
            ? MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled
            : FormatError ? MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalidFormat : MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid;

        /// <summary>Checks the licence conditions against the vault and the server licence: always refuses here.</summary>
        public virtual bool IsConditionsOK(Vault vault, object serverLicense, DateTime buildDate, ref List<string> errors, ref List<string> infos)
        {
            if (errors == null) errors = new List<string>();
            if (infos == null) infos = new List<string>();
            const string refused = "The licence conditions cannot be verified: licence checking always refuses in this build.";
            if (!errors.Contains(refused)) errors.Add(refused);
            return false;
        }
    }
}
