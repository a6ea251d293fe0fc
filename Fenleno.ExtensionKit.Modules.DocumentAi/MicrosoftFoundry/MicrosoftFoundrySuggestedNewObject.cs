/*
 * Configures one object to be created from a Microsoft Foundry extraction result. It is either a
 * single object filled from scalar fields or, when the sibling NewObjectCardinality is Array, one
 * object per element of the array named by SetArrayPropertyKey. The editor switches between the
 * single-object and array mapping lists on that key. InputTermsCache gathers the query fields of
 * both lists for the action's InputTerms.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.DocumentAi;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.MicrosoftFoundry
{
    [DataContract]
    [JsonConfEditor(NameMember = "Label")]
    public class MicrosoftFoundrySuggestedNewObject : AiSuggestedNewObject
    {

        /// <summary>
        /// Hidden when NewObjectCardinality is Array, which is the reverse of the condition on the
        /// array fields below.
        /// </summary>
        [JsonConfEditor(Label = "Set properties on new object",
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent{._children{ .key == 'NewObjectCardinality' && .value == 'Array' }}",
            HelpText = "Map scalar model fields to properties on the single newly created object.")]
        [DataMember(Order = 4, Name = "MicrosoftFoundryNewObjectSetProperties")]
        public virtual IEnumerable<MicrosoftFoundrySuggestedPropertyLlmNewObject>? MicrosoftFoundrySetProperties { get; set; }

        /// <summary>
        /// The mask rejects any whitespace, so LineItems passes but Line Items does not; the []
        /// suffix is left off here.
        /// </summary>
        [DataMember(Order = 4, Name = "NewObjectSetArrayProperty")]
        [JsonConfEditor(Label = "Array query field",
            IsRequired = false,
            Hidden = true,
            RegExMask = @"^[^\s]+$",
            ShowWhen = ".parent._children{ .key == 'NewObjectCardinality' && .value == 'Array' }",
            HelpText = "The query field name (without []) whose array value drives object creation. \nThe model must return this field as an array — one new M-Files object is created per element. For example, enter 'LineItems' when the model returns a 'LineItems[]' array.")]
        public override string? SetArrayPropertyKey { get; set; }

        [JsonConfEditor(Label = "Set properties on new objects (array)",
            IsRequired = false, Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'NewObjectCardinality' && .value == 'Array' }}",
            HelpText = "Map fields from each array element to properties on the corresponding newly created object. \nUse the query field in the format 'ArrayField[].SubField' (e.g. 'LineItems[].Description') to address a specific sub-field of each item.")]
        [DataMember(Order = 5, Name = "MicrosoftFoundryNewObjectSetArrayProperties")]
        public virtual IEnumerable<MicrosoftFoundrySuggestedPropertyLlmObjectKey>? MicrosoftFoundrySetPropertiesArray { get; set; }

        /// <summary>
        /// Builds a new list on each read rather than keeping one: single-object mappings come
        /// first, then array mappings, and each entry with IsInputTerm true becomes QueryField plus
        /// its description. The property pattern also drops null entries, and a null list adds
        /// nothing.
        /// </summary>
        [IgnoreDataMember]
        public List<AiInputTerm> InputTermsCache
        {
            get
            {
                var result = new List<AiInputTerm>();
                result.AddRange((MicrosoftFoundrySetProperties?.Where(t => t is { IsInputTerm: true })
                    .Select(t => new AiInputTerm(t.QueryField, t?.QueryFieldAdditionalDescription)) ??
                                 []));
                result.AddRange((MicrosoftFoundrySetPropertiesArray?.Where(t => t is { IsInputTerm: true })
                    .Select(t => new AiInputTerm(t.QueryField, t?.QueryFieldAdditionalDescription)) ??
                                 []));
                return result;
            }
        }

        [IgnoreDataMember]
        public override IEnumerable<AiSuggestedProperty>? SetArrayProperties => MicrosoftFoundrySetPropertiesArray;
        [IgnoreDataMember]
        public override IEnumerable<AiSuggestedPropertyCreate>? SetProperties => MicrosoftFoundrySetProperties;
        /// <summary>
        /// A new empty list each time; new objects get no files from this configuration.
        /// </summary>
        [IgnoreDataMember]
        public override IEnumerable<AiSuggestedFile>? SetFiles => new List<AiSuggestedFile>();
    }
}
