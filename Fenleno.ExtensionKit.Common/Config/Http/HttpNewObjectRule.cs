/*
 * Configures how vault objects are found, matched or created from an HTTP response. It holds the
 * object type and class, an optional JsonPath or XPath transformation, the properties to set, and
 * whether missing objects may be created. GetPath returns the expression string for the selected
 * transformation. GetTargetObjectsBySearch gathers candidate objects by running every configured
 * search against a host object. Matches then checks one candidate against each FilterConditions
 * entry through IsMatchedFieldOrProperty, using property values taken from the response. The class
 * keeps no state beyond its configured values.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
    [DataContract]
    public class HttpNewObjectRule
    {
        [DataMember(Order = 1, Name = "NewObjectCardinality")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ResultCardinality.Single, Label = "Object cardinality",
            HelpText = "Expected object cardinality.")]
        public ResultCardinality ObjectCardinality { get; set; }

        [DataMember(Order = 2, Name = "NewObjectType")]
        [MFObjType(AllowEmpty = false)]
        [JsonConfEditor(Label = "Mapping object type",
            HelpText = "Type of object that will be referenced on selected lookup.")]
        public MFIdentifier ObjectType { get; set; }

        [DataMember(Order = 3, Name = "NewObjectClass")]
        [MFClass(AllowEmpty = true)]
        [JsonConfEditor(Label = "Mapping object class",
            HelpText = "Class of object that will be referenced on selected lookup.")]
        public MFIdentifier ObjectClass { get; set; }

        [DataMember(Order = 4, Name = "ObjectResponseTransformation")]
        [JsonConfEditor(Label = "Response transformation", DefaultValue = Transformation.None,
            HelpText = "Optional response transformation can be applied to HTTP response in order to extract or modify data that will be used for creating object(s).")]
        public Transformation ResponseTransformation { get; set; }

        /// <summary>
        /// JsonPath and XPath share Order 5 and are shown one at a time, depending on
        /// ResponseTransformation. GetPath reads whichever one is selected.
        /// </summary>
        [DataMember(Order = 5, Name = "ObjectJsonPath")]
        [JsonConfEditor(Label = "JsonPath expression", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ObjectResponseTransformation' && .value == 'JsonPath' }",
            HelpText = "JsonPath expression returning single or multiple json tokens.")]
        public string JsonPath { get; set; }

        [DataMember(Order = 5, Name = "ObjectXPath")]
        [JsonConfEditor(Label = "XPath expression", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ObjectResponseTransformation' && .value == 'XPath' }",
            HelpText = "Xpath expression returning single or multiple xml nodes.")]
        public string XPath { get; set; }

        /// <summary>
        /// Set to an empty list so that a rule built in code starts with no properties instead of
        /// null.
        /// </summary>
        [DataMember(Order = 6, Name = "NewObjectSetProperties")]
        [JsonConfEditor(Label = "Set properties", HelpText = "Set properties from HTTP response on newly created object.")]
        public IEnumerable<TargetProperty> ResultProperties { get; set; } = new List<TargetProperty>();

        /// <summary>
        /// Nullable, so an unset value is null, which is distinct from false.
        /// </summary>
        [DataMember(Order = 7, Name = "CreateIfNotExists")]
        [JsonConfEditor(Label = "Create if doesn't exist", 
                        HelpText = "Create object or value list item if it does not exist in vault. For value lists, make sure that 'Allow users to add new values to this list' item is enabled. Only objects without any required properties can be created this way, because only name and class will be set upon creation.", 
                        IsRequired = false, 
                        DefaultValue = false)]
        public bool? CreateIfNotExists { get; set; }

        /// <summary>
        /// Virtual, so a derived rule can override it. GetTargetObjectsBySearch treats a null value
        /// as having no searches.
        /// </summary>
        [DataMember(Order = 8, Name = "TargetSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Search", Label = "Target search", 
                        HelpText = "Search filters used to find targets. Multiple searches are combined with OR operator. Multiple conditions inside search filter are combined with AND operator.")]
        public virtual IEnumerable<Common.Search.Search> TargetSearch { get; set; }

        [DataMember(Order = 9, Name = "FilterConditions")]
        [JsonConfEditor(Label = "Target search match conditions", IsRequired = false, ChildName = "Filter condition",
                        HelpText = "Search by properties from HTTP response.")]
        public IEnumerable<StatusFieldProperty> FilterConditions { get; set; }

        /// <summary>
        /// Get path of the selected transformation type.
        /// </summary>
        /// <returns>Path of transformation.</returns>
        /// <exception cref="InvalidEnumArgumentException">When unknown transformation is set.</exception>
        public string GetPath()
        {
            // Example: with ResponseTransformation set to XPath, the method returns the XPath
            // string even if JsonPath is also filled. None yields an empty string, never null,
            // while a selected JsonPath or XPath value may itself be null when unset.
            switch (ResponseTransformation)
            {
                case Transformation.JsonPath:
                    return JsonPath;
                
                case Transformation.XPath:
                    return XPath;
                
                case Transformation.None:
                    return string.Empty;
                
                default:
                    // Reached for any value not handled above, including an integer cast to the
                    // enum that names no member.
                    throw new InvalidEnumArgumentException(string.Format("Invalid Transformation value: {0}", ResponseTransformation));
            }
        }

        /// <summary>
        /// Find objects for processing using configured search filters and value of extracted target property.
        /// </summary>
        /// <param name="host">Object with property used in search filters.</param>
        /// <param name="searchTimeout">Search timeout in ms.</param>
        /// <returns>List of found objects.</returns>
        public List<ObjVerEx> GetTargetObjectsBySearch(ObjVerEx host, int searchTimeout)
        {
            var searchResults = new List<ObjVerEx>();

            // A null host gives an empty list rather than null, so the result can be iterated
            // without a check.
            if (host == null)
            {
                return searchResults;
            }

            // The results of all searches are appended in order with no de-duplication, so an
            // object found by two searches appears twice. A null TargetSearch, or a null entry in
            // it, adds nothing.
            foreach (var searchFilter in TargetSearch ?? new List<Common.Search.Search>())
            {
                // Casting null to VaultSearchSort selects that overload of Find. The timeout and
                // the trailing true are passed through unchanged.
                var res = searchFilter?.Find(host, (VaultSearchSort)null, searchTimeout, true);
                if (res != null)
                {
                    searchResults.AddRange(res);
                }
            }

            return searchResults;
        }

        /// <summary>
        /// Check if target object matches http search conditions.
        /// </summary>
        /// <param name="target">Search target.</param>
        /// <param name="properties">Property values for search.</param>
        public bool Matches(ObjVerEx target, List<PropertyValue> properties)
        {
            // A missing target or a null FilterConditions never matches. An empty FilterConditions
            // list skips the loop and so matches any target.
            if (target is null || FilterConditions is null)
            {
                return false;
            }

            // Conditions combine with AND: the first failing one returns false without checking
            // the rest.
            foreach (var filter in FilterConditions)
            {
                if (!IsMatchedFieldOrProperty(target, filter, properties))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check if target matches given filter condition.
        /// </summary>
        /// <param name="target">Target to match.</param>
        /// <param name="statusFieldProperty">Status field or property to match on.</param>
        /// <param name="filterProperties">Http response based properties.</param>
        /// <returns>True when filter condition is met.</returns>
        public bool IsMatchedFieldOrProperty(ObjVerEx target, StatusFieldProperty statusFieldProperty, IEnumerable<PropertyValue> filterProperties)
        {
            // Each case reads the response value through SingleOrDefault, which throws
            // InvalidOperationException when the response holds more than one value for the same
            // property.
            switch (statusFieldProperty.Field)
            {
                case StatusFieldTypeExt.ID:
                    // Example: a target with ID 42 matches when the response property for this
                    // condition has the display value "42". The comparison is an exact string
                    // match, and a missing response property gives null, which never equals the ID
                    // string.
                    int id = target.ID;
                    string objectValue = id.ToString();
                    string httpResponseValue = filterProperties.SingleOrDefault(s => s.PropertyDef == (int)statusFieldProperty.Property)?.Value?.DisplayValue;
                    return objectValue == httpResponseValue;

                case StatusFieldTypeExt.ExternalID:
                    // Compares the object's display ID with the response value as exact strings.
                    string extId = target.Info.DisplayID;
                    string responseValue = filterProperties.SingleOrDefault(s => s.PropertyDef == (int)statusFieldProperty.Property)?.Value?.DisplayValue;
                    return extId == responseValue;

                case StatusFieldTypeExt.Property:
                    // The condition's Property is used both to find the response value and to find
                    // the target's own property, and their display values are compared.
                    var filter = filterProperties.SingleOrDefault(p => p.PropertyDef == statusFieldProperty.Property.ID);
                    string val = filter == null ? null : filter.Value.DisplayValue;
                    var targetProperty = target.Properties.GetProperty(statusFieldProperty.Property.ID);
                    // A target without the property fails, while an absent response property
                    // leaves val null.
                    return targetProperty != null && targetProperty.Value.DisplayValue == val;

                default:
                    // Any other field kind counts as a failed condition, which makes Matches
                    // return false.
                    return false;
            }
        }
    }
}
