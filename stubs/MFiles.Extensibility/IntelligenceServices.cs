// Stand-in for MFiles.Extensibility (M-Files Intelligence Service SDK, not served here): intelligence
// services - the provider interface, metadata requests/results/suggestions, declarations, the service base.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.Extensibility.Applications;
using MFiles.Extensibility.Terminologies;
using MFilesAPI;
using Newtonsoft.Json;

namespace MFiles.Extensibility.IntelligenceServices
{
    /// <summary>A provider that answers metadata requests for files.</summary>
    public interface IIntelligenceProvider
    {
        string Name { get; }
        IntelligenceServiceDeclaration Declaration { get; }
        bool CanExtractMetadata { get; }
        MetadataResult ExtractMetadata(IOperationContext operationContext, MetadataRequest request);
    }

    /// <summary>Which term of the provider feeds which property definition.</summary>
    [DataContract]
    public partial class MetadataSuggestionDeclaration
    {
        [DataMember] public string Term { get; set; }
        [DataMember] public int? PropertyDefId { get; set; }
    }

    [DataContract]
    public partial class IntelligenceServiceDeclaration
    {
        [DataMember] public List<MetadataSuggestionDeclaration> Suggestions { get; set; } = new List<MetadataSuggestionDeclaration>();
    }

    /// <summary>One file of a metadata request.</summary>
    public partial class FileContent
    {
        private readonly byte[] _bytes;
        public FileContent(string extension, byte[] bytes) { Extension = extension ?? ""; _bytes = bytes ?? new byte[0]; }
        public string Extension { get; }
        public long Size => _bytes.LongLength;
        public Stream GetFileStream() => new MemoryStream(_bytes, false);
    }

    /// <summary>A request for metadata: the files, the object's current properties and its version.</summary>
    public partial class MetadataRequest
    {
        public List<FileContent> FileContents { get; set; } = new List<FileContent>();
        public PropertyValues ExistingMetadata { get; set; }
        public ObjVer TargetObject { get; set; }
    }

    /// <summary>One suggested value for a term.</summary>
    public abstract partial class MetadataSuggestion
    {
        protected MetadataSuggestion(string term, double confidence, bool isClassSuggestion = false)
        {
            Term = term;
            Confidence = confidence;
            IsClassSuggestion = isClassSuggestion;
        }
        public string Term { get; }
        public double Confidence { get; }
        public bool IsClassSuggestion { get; }
        public abstract object RawValue { get; }
        public override string ToString() => $"{Term}: {RawValue}";
    }

    public partial class TextValueMetadataSuggestion : MetadataSuggestion
    {
        public TextValueMetadataSuggestion(string term, string value, double confidence, bool isClassSuggestion = false) : base(term, confidence, isClassSuggestion) { Value = value; }
        public string Value { get; }
        public override object RawValue => Value;
    }

    public partial class IntValueMetadataSuggestion : MetadataSuggestion
    {
        public IntValueMetadataSuggestion(string term, int value, double confidence) : base(term, confidence) { Value = value; }
        public int Value { get; }
        public override object RawValue => Value;
    }

    public partial class DoubleValueMetadataSuggestion : MetadataSuggestion
    {
        public DoubleValueMetadataSuggestion(string term, double value, double confidence) : base(term, confidence) { Value = value; }
        public double Value { get; }
        public override object RawValue => Value;
    }

    public partial class BooleanValueMetadataSuggestion : MetadataSuggestion
    {
        public BooleanValueMetadataSuggestion(string term, bool value, double confidence) : base(term, confidence) { Value = value; }
        public bool Value { get; }
        public override object RawValue => Value;
    }

    public partial class DateValueMetadataSuggestion : MetadataSuggestion
    {
        public DateValueMetadataSuggestion(string term, ushort year, ushort month, ushort day, double confidence) : base(term, confidence)
        {
            Year = year; Month = month; Day = day;
        }
        public ushort Year { get; }
        public ushort Month { get; }
        public ushort Day { get; }
        public override object RawValue => new DateTime(Year, Month, Day).ToString("yyyy-MM-dd");
    }

    public partial class TimeValueMetadataSuggestion : MetadataSuggestion
    {
        public TimeValueMetadataSuggestion(string term, ushort hour, ushort minute, ushort second, double confidence) : base(term, confidence)
        {
            Hour = hour; Minute = minute; Second = second;
        }
        public ushort Hour { get; }
        public ushort Minute { get; }
        public ushort Second { get; }
        public override object RawValue => new TimeSpan(Hour, Minute, Second).ToString();
    }

    public partial class DateTimeValueMetadataSuggestion : MetadataSuggestion
    {
        public DateTimeValueMetadataSuggestion(string term, DateTime value, double confidence) : base(term, confidence) { Value = value; }
        public DateTime Value { get; }
        public override object RawValue => Value.ToString("o");
    }

    /// <summary>The answer to a metadata request.</summary>
    public partial class MetadataResult
    {
        public bool Cacheable { get; set; } = true;
        public List<MetadataSuggestion> Suggestions { get; set; } = new List<MetadataSuggestion>();
    }
}

namespace MFiles.Extensibility.Framework.IntelligenceServices
{
    using MFiles.Extensibility.Framework.Applications;
    using MFiles.Extensibility.IntelligenceServices;

    /// <summary>The configuration of one service instance: the declaration plus the application's own part.</summary>
    [DataContract]
    public partial class IntelligenceServiceConfiguration<TCustom> where TCustom : class, new()
    {
        [DataMember] public IntelligenceServiceDeclaration Declaration { get; set; } = new IntelligenceServiceDeclaration();
        [DataMember] public TCustom CustomConfiguration { get; set; } = new TCustom();
    }

    /// <summary>Base of an intelligence service: builds providers from configuration, gives terminology and a dashboard.</summary>
    public abstract partial class IntelligenceService<TConfiguration> : IService where TConfiguration : class, new()
    {
        protected IntelligenceService(IOperationContext operationContext, VaultApplication vaultApplication)
        {
            VaultApplication = vaultApplication;
            ApplicationContext = vaultApplication?.ApplicationContext ?? new ApplicationContext { PermanentVault = operationContext?.TransactionVault };
        }

        public VaultApplication VaultApplication { get; }
        public ApplicationContext ApplicationContext { get; }
        public abstract string Name { get; }
        public abstract Guid Guid { get; }

        public abstract IIntelligenceProvider Construct(string instanceName, TConfiguration structureConfig, bool hasConfigurationErrors);

        public virtual ITerminology GetTerminology(IOperationContext operationContext, string providerId) => null;

        public virtual string GetDefaultConfigurationString(IOperationContext operationContext, string instance) => "{}";

        public virtual IEnumerable<MFiles.VAF.Configuration.ValidationFinding> RunCustomValidation(IOperationContext operationContext, string instance, TConfiguration newConfiguration)
            => Enumerable.Empty<MFiles.VAF.Configuration.ValidationFinding>();

        public virtual string GetDashboardContent(IOperationContext operationContext, string instance) => "";

        /// <summary>
        /// Host step: reads the instance's configuration JSON (the default configuration when null),
        /// validates it and constructs the provider.
        /// </summary>
        public IIntelligenceProvider ConstructFromJson(IOperationContext operationContext, string instance, string configurationJson = null)
        {
            var json = configurationJson ?? GetDefaultConfigurationString(operationContext, instance) ?? "{}";
            var configuration = JsonConvert.DeserializeObject<TConfiguration>(json) ?? new TConfiguration();
            var findings = RunCustomValidation(operationContext, instance, configuration)?.ToList() ?? new List<MFiles.VAF.Configuration.ValidationFinding>();
            return Construct(instance, configuration, findings.Count > 0);
        }
    }
}
