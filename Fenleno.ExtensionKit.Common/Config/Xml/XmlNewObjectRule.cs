/*
 * Describes how objects are created from an XML document: the XPath that selects nodes, the object
 * type and class, the properties and files to set, and how duplicates are found and handled.
 * GetTargetObjectBySearch looks for an existing object. It runs each configured duplicate search
 * in turn with the caller-supplied condition group at the same position and returns the first
 * object found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Config.Http.Enums;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Common.Config.Xml
{
    [DataContract]
    [JsonConfEditor(NameMember = "Label")]
    public class XmlNewObjectRule
    {
        /// <summary>
        /// Stored under Label, which the class-level NameMember uses to title each rule in the
        /// editor.
        /// </summary>
        [DataMember(Order = 0, Name = "Label")]
        [TextEditor(IsRequired = false, HelpText = "Unique create action name.")]
        public string Name { get; set; }

        [DataMember(Order = 1, Name = "NewObjectCardinality")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ResultCardinality.Single,
            Label = "Object cardinality",
            HelpText = "Expected object cardinality.")]
        public ResultCardinality ObjectCardinality { get; set; }

        /// <summary>
        /// Unlike ObjectClass, the type may not be left empty.
        /// </summary>
        [DataMember(Order = 2, Name = "NewObjectType")]
        [MFObjType(AllowEmpty = false)]
        [JsonConfEditor(Label = "Object type",
            HelpText = "Type of object that will be referenced on selected lookup.")]
        public MFIdentifier ObjectType { get; set; }

        [DataMember(Order = 3, Name = "NewObjectClass")]
        [MFClass(AllowEmpty = true)]
        [JsonConfEditor(Label = "Object class",
            HelpText = "Class of object that will be referenced on selected lookup.")]
        public MFIdentifier ObjectClass { get; set; }

        [DataMember(Order = 4, Name = "DuplicateObjectBehavior")]
        [JsonConfEditor(
            Label = "Duplicate object behavior",
            IsRequired = false,
            DefaultValue = HttpDuplicateBehavior.Skip,
            HelpText = "Duplicate object behavior controls how duplicate objects from Xml file will be handled. \n" +
            "Skip - Skip existing objects \n" +
            "Overwrite - Overwrite existing objects only \n" +
            "CreateNew - Create new objects \n" +
            "Upsert - Create new objects and overwrite existing")]
        public HttpDuplicateBehavior DuplicateBehaviour { get; set; }

        /// <summary>
        /// Each entry is one search, and searches are combined with OR. Its position pairs it with
        /// the condition group of the same index in GetTargetObjectBySearch, which treats a null
        /// list as having no searches.
        /// </summary>
        [JsonConfEditor(
            IsRequired = false,
            ChildName = "Search",
            Label = "Duplicate search",
            HelpText = "Search filters used to find existing objects. Multiple searches are combined with OR operator. Multiple conditions inside search filter are combined with AND operator.")]
        [DataMember(Order = 5, Name = "TargetSearchFilters")]
        public virtual IEnumerable<XmlDuplicateSearch> TargetSearch { get; set; }

        [DataMember(Order = 7, Name = "ObjectXPath")]
        [JsonConfEditor(
            Label = "XPath expression",
            IsRequired = false,
            HelpText = "Xpath expression returning single or multiple xml nodes.")]
        public EkPlaceholderText XPath { get; set; }

        [DataMember(Order = 8, Name = "NewObjectSetPropertiesAndFiles")]
        [JsonConfEditor(
            Label = "Set properties and files",
            IsRequired = false,
            HelpText = "Set properties and files on newly created object.")]
        public SetPropertiesAndFiles SetPropertiesAndFiles { get; set; }
        #region Methods
        /// <summary>
        /// Returns the first object found by the searches, in order, or null. When host is null the
        /// vault overload of FindFirst is used; otherwise the host overload is used. For example,
        /// three searches and two condition groups run the first search with group 0 and the second
        /// with group 1, and the third is skipped. groupedConditions must be non-null whenever
        /// TargetSearch has entries.
        /// </summary>
        public ObjVerEx GetTargetObjectBySearch(Vault vault, ObjVerEx host, int searchTimeout, List<(List<PropertyValue> conditions, string conjunction, int? indentationLevel)> groupedConditions)
        {
            // With both null there is nothing to search against. If only one is null, the other
            // one is used below.
            if (host == null && vault == null) return null;
            var groupIdx = 0;
            foreach (var targetSearch in TargetSearch ?? new List<XmlDuplicateSearch> { })
            {
                // groupIdx stops increasing once it reaches the count, so every remaining search
                // is skipped as well.
                if (groupIdx >= groupedConditions.Count) continue;
                var conditions = groupedConditions[groupIdx];
                // A null search entry yields null through the null-conditional call, and the loop
                // moves on to the next search.
                var foundObject = host == null
                    ? targetSearch?.FindFirst(vault, conditions.conditions, conditions.conjunction, conditions.indentationLevel,
                        null, searchTimeout, LookIn.LatestObjVersion)
                    : targetSearch?.FindFirst(host, conditions.conditions, conditions.conjunction, conditions.indentationLevel,
                        null, searchTimeout, true, LookIn.LatestObjVersion);
                groupIdx++;
                if (foundObject != null)
                    return foundObject;
            }

            // Reached when no search matched or none could run.
            return null;
        }
        #endregion
    }
}
