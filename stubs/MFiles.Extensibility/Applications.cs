// Stand-in for MFiles.Extensibility (M-Files Intelligence Service SDK, not served here): the application
// side - operation context, services, the vault application base and its licensed variant.
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace MFiles.Extensibility.Applications
{
    /// <summary>The context of one operation: the vault of the current transaction.</summary>
    public interface IOperationContext
    {
        Vault TransactionVault { get; }
    }

    /// <summary>Plain operation context the host hands to the application and its services.</summary>
    public partial class OperationContext : IOperationContext
    {
        public OperationContext(Vault transactionVault) { TransactionVault = transactionVault; }
        public Vault TransactionVault { get; }
    }

    /// <summary>A service an application offers (e.g. an intelligence service).</summary>
    public interface IService
    {
        string Name { get; }
        Guid Guid { get; }
    }

    public partial class ApplicationInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Publisher { get; set; }
    }

    /// <summary>What the host tells the application about itself and its vault.</summary>
    public partial class ApplicationContext
    {
        public string Name { get; set; }
        public Guid Guid { get; set; }
        public Vault PermanentVault { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; } = new ApplicationInfo();
    }
}

namespace MFiles.Extensibility.Framework.Applications
{
    using MFiles.Extensibility.Applications;

    /// <summary>Base of an application loaded by the intelligence service host.</summary>
    public abstract partial class VaultApplication
    {
        public ApplicationContext ApplicationContext { get; protected set; } = new ApplicationContext();

        /// <summary>Services created by the application (after Start).</summary>
        public virtual IEnumerable<IService> Services => Enumerable.Empty<IService>();

        /// <summary>Creates the application's services for the given context.</summary>
        protected abstract void CreateServices(IOperationContext operationContext);

        /// <summary>Host entry: records the vault and application identity, then creates the services.</summary>
        public virtual void Start(IOperationContext operationContext, ApplicationContext applicationContext = null)
        {
            if (applicationContext != null) ApplicationContext = applicationContext;
            if (ApplicationContext.PermanentVault == null) ApplicationContext.PermanentVault = operationContext?.TransactionVault;
            if (string.IsNullOrEmpty(ApplicationContext.Name)) ApplicationContext.Name = GetType().Name;
            if (ApplicationContext.ApplicationInfo.Name == null) ApplicationContext.ApplicationInfo.Name = ApplicationContext.Name;
            CreateServices(operationContext);
        }
    }

    /// <summary>Reads a licence string into its content; the stand-in has none that can be read.</summary>
    public interface ILicenseDecoder
    {
        string Decode(string license);
    }

    /// <summary>
    /// The licence decoder stand-in: it always refuses. No licence can be decoded here, so every
    /// licence string ends as a format error in LoadAndEvaluate.
    /// </summary>
    public sealed partial class RefusingLicenseDecoder : ILicenseDecoder
    {
        public string Decode(string license) => throw new InvalidOperationException("The licence cannot be verified: no licence decoder is available in this environment.");
    }

    /// <summary>An application whose licence is loaded and evaluated by the derived class.</summary>
    public abstract partial class LicensedVaultApplication<TLicense> : VaultApplication where TLicense : class
    {
        private TLicense _license;

        /// <summary>The evaluated licence (evaluated on first use).</summary>
        public TLicense License
        {
            get
            {
                if (_license == null) LoadAndEvaluate(ref _license, LicenseString);
                return _license;
            }
            protected set => _license = value;
        }

        protected string LicenseString { get; private set; }

        /// <summary>Decoder of the licence string: always the refusing stand-in.</summary>
        protected ILicenseDecoder Decoder { get; } = new RefusingLicenseDecoder();

        /// <summary>True when the client is a proxy that does not hand on a server licence.</summary>
        protected bool? IsGroundLinkProxy { get; set; } = false;

        /// <summary>The server's licence status; none is present here.</summary>
        protected object ServerLicense { get; set; }

        protected DateTime ApplicationBuildDate { get; set; } = new System.IO.FileInfo(typeof(TLicense).Assembly.Location).LastWriteTimeUtc;

        protected abstract void DecryptionKeys(out string mainKey, out string altKey);

        protected abstract void LoadAndEvaluate(ref TLicense licenseObject, string license);

        /// <summary>Sets a new licence string and evaluates it again.</summary>
        public virtual void SetApplicationLicense(string license)
        {
            LicenseString = license;
            TLicense fresh = null;
            LoadAndEvaluate(ref fresh, license);
            _license = fresh;
        }
    }
}
