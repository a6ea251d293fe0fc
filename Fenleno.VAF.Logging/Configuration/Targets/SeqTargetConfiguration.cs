/*
 * Describes a Seq log target as editable configuration and converts it into a live NLog target.
 * AsNLogTarget copies the server address, API key and any key/value properties onto a SeqTarget.
 * It then wraps that target in a buffering wrapper sized by the buffer settings, and the wrapper
 * is what the logging setup receives. SeqProperty is the editor-friendly key/value pair used for
 * the extra event properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Logging.Targets;
using NLog.Targets.Seq;
using NLog.Targets.Wrappers;

namespace Fenleno.VAF.Logging.Configuration.Targets
{
    /// <summary>
    /// Target configuration for the Seq sink, built on the VAF NLog target base class.
    /// </summary>
    [DataContract]
    public class SeqTargetConfiguration : NLogLogTargetConfigurationBase
    {
        /// <summary>
        /// Type name the logging framework uses to identify this kind of target.
        /// </summary>
        public override string TypeName => "Seq";

        /// <summary>
        /// Required in the editor; passed unchanged to SeqTarget.ServerUrl.
        /// </summary>
        [DataMember(Order = 1, Name = "ServerUrl")]
        [JsonConfEditor(Label = "Server URL", HelpText = "Address of the Seq server to write to.", IsRequired = true)]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrator, ViewBy = SecurityAttribute.UserLevel.Administrator)]
        public string ServerUrl { get; set; }
        
        /// <summary>
        /// Required in the editor and restricted to administrators.
        /// </summary>
        [DataMember(Order = 2, Name = "ApiKey")]
        [JsonConfEditor(Label = "Api Key", HelpText = "Seq API key that authenticates the client to the Seq server.", IsRequired = true)]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrator, ViewBy = SecurityAttribute.UserLevel.Administrator)]
        public string ApiKey { get; set; }

        /// <summary>
        /// Optional; may be null after deserialization, which AsNLogTarget checks for.
        /// </summary>
        [DataMember(Order = 3, Name = "Properties")] [JsonConfEditor(
            Label = "Properties",
            HelpText = "List of properties that will be attached to the events.",
            IsRequired = false,
            ChildName = "Property")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrator, ViewBy = SecurityAttribute.UserLevel.Administrator)]
        public IEnumerable<SeqProperty> Properties { get; set; }
        
        /// <summary>
        /// Builds a new SeqTarget and wrapper on every call, so each configuration load gets its
        /// own instances.
        /// </summary>
        public override NLog.Targets.Target AsNLogTarget()
        {
            var nLogTarget = new SeqTarget()
            {
                Name = Name, ServerUrl = ServerUrl, ApiKey = ApiKey
            };

            // Without configured properties the target is created with no extra properties.
            if (Properties != null)
            {
                foreach (var seqProperty in Properties)
                {
                    // Each configured pair becomes a SeqPropertyItem added to the target's
                    // properties, so it is attached to every event. Entries with duplicate keys
                    // are all added.
                    nLogTarget.Properties.Add(new SeqPropertyItem(){Name = seqProperty.Key, Value = seqProperty.Value});
                }
            }

            // Events are buffered before reaching Seq. With the defaults, 100 events trigger a
            // flush, or the buffer is flushed 5000 ms after a write, whichever comes first. A
            // target named "Main" yields a wrapper named "BufferedMain".
            var asyncTarget = new BufferingTargetWrapper()
            {
                Name = "Buffered" + Name,
                WrappedTarget = nLogTarget,
                BufferSize = BufferSize,
                FlushTimeout = BufferFlushTimeout,
            };
            
            // Callers receive the wrapper, not the SeqTarget itself.
            return asyncTarget;
        }

        /// <summary>
        /// The editor enforces a minimum of 50 events, and the default is 100.
        /// </summary>
        [DataMember(Order = 4, Name = "BufferSize")]
        [JsonConfIntegerEditor(Label = "Buffer size", HelpText = "Number of log events to be buffered. When the limit is reached, then a synchronous flush is performed.", DefaultValue = 100, Min = 50)]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrator, ViewBy = SecurityAttribute.UserLevel.Administrator)]
        public int BufferSize { get; set; } = 100;
        
        /// <summary>
        /// Milliseconds, from -1 to 10000, where -1 turns off timed flushing. The value goes to the
        /// wrapper's FlushTimeout.
        /// </summary>
        [DataMember(Order = 4, Name = "FlushTimeout")]
        [JsonConfIntegerEditor(Label = "Flush timeout", HelpText = "Timeout (in milliseconds) after a write, until the entire buffer is asynchronously flushed. Use -1 to disable timed flushes.", DefaultValue = 5000, Min = -1, Max = 10000)]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrator, ViewBy = SecurityAttribute.UserLevel.Administrator)]
        public int BufferFlushTimeout { get; set; } = 5000;

        /// <summary>
        /// Each new instance gets a fresh GUID, which identifies the entry in the editor's array.
        /// ClearOnCopy clears it when an entry is copied, so the copy does not reuse it. It is not
        /// written when it holds its default value.
        /// </summary>
        [DataMember(Name = "arrayElementGuid", EmitDefaultValue = false, Order = 10999)]
        [JsonConfEditor(TypeEditor = "guid", Hidden = true, IsRequired = true, ClearOnCopy = true)]
        public string ArrayElementGuid { get; set; } = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// A single key/value pair attached to Seq events. Both parts are required in the editor.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class SeqProperty
    {
        /// <summary>
        /// Becomes the SeqPropertyItem name.
        /// </summary>
        [DataMember(Order = 1, Name = "Key")]
        [JsonConfEditor(Label = "Key", HelpText = "Property key.", IsRequired = true)]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrator, ViewBy = SecurityAttribute.UserLevel.Administrator)]
        public string Key { get; set; }
        
        /// <summary>
        /// Becomes the SeqPropertyItem value as given.
        /// </summary>
        [DataMember(Order = 1, Name = "Value")]
        [JsonConfEditor(Label = "Value", HelpText = "Property value.", IsRequired = true)]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrator, ViewBy =  SecurityAttribute.UserLevel.Administrator)]
        public string Value { get; set; }
    }
}
