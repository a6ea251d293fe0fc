/*
 * Locates the template file stream for a Word writer action. GetTemplateFile first works out the
 * filename wildcard from the configuration for the source object. It then picks the object by
 * template type: the source itself, an object reached through a reference property, a fixed object
 * named in configuration, or the result of a configured search. In each case the file is taken
 * from that object by the wildcard. Reference and static lookups that find no object yield null,
 * and incomplete configuration raises an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Exceptions;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Helpers
{
    public static class TemplateSearch
    {
        public static Stream GetTemplateFile(ObjVerEx source, Template templateConfig)
        {
            if (templateConfig == null) throw new ArgumentException("Invalid template config.");
            string templateFileWildcard = templateConfig.GetTemplateFilenameWildcard(source);

            switch (templateConfig.TemplateType)
            {
                case TemplateType.Source:
                    return source.GetFile(null, new[] { templateFileWildcard });
                case TemplateType.ReferenceOnSource:
                    return GetTemplateFromReference(source, templateConfig.TemplateProperty, templateFileWildcard, templateConfig.Direction, templateConfig.FilterConditions);
                case TemplateType.StaticObject:
                    return GetStaticTemplate(source, templateConfig.TemplateObject, templateFileWildcard);
                case TemplateType.SearchResult:
                    var dynamicSearchTemplate = source.GetObjectUsingSpecifySearch(true, templateConfig.StaticVaultSearchFilters, templateConfig.DynamicSearchFilters, templateConfig.SpecifySearchSort);
                    return dynamicSearchTemplate.GetFile(null, new[] { templateFileWildcard });
                // Any other TemplateType gives no template.
                default: return null;
            }
        }

        /// <summary>
        /// Direct uses the source's direct references through the property, and Indirect uses its
        /// indirect references; any other direction leaves the list empty, so the method returns
        /// null. A null source also leads to null.
        /// </summary>
        public static Stream GetTemplateFromReference(ObjVerEx source, MFIdentifier templateProperty, string filenameWildcard, CopyDirection direction = CopyDirection.Direct, SearchConditionsJA searchFilter = null)
        {
            if (templateProperty == null || templateProperty.IsEmpty) throw new WordWriterException("Template search not configured properly. Template property is not selected.");
            List<ObjVerEx> references = new List<ObjVerEx>();

            switch (direction)
            {
                case CopyDirection.Direct:
                    references = source?.GetDirectReferences(templateProperty, false, true);
                    break;
                case CopyDirection.Indirect:
                    references = source?.GetIndirectReferences(templateProperty, null, null);
                    break;
            }

            if (references == null || !references.Any()) return null;

            // With filter conditions, the first reference that matches them is used, and if none
            // matches the result is null; without conditions, the first reference is taken, so
            // three references and no filter pick references[0].
            ObjVerEx templateObject = (searchFilter != null && searchFilter.Any()) ? references.FirstOrDefault(t => searchFilter.IsMatch(t, true, -100)) : references[0];

            return templateObject == null ? null : templateObject.GetFile(null, new[] { filenameWildcard });
        }

        /// <summary>
        /// A missing picker or source returns null, but a picker without a type or ID is a
        /// configuration error and throws; otherwise the latest version of the picked object is
        /// fetched and its file is selected by the wildcard.
        /// </summary>
        public static Stream GetStaticTemplate(ObjVerEx source, ObjectPicker templateObject, string filenameWildcard)
        {
            if (templateObject == null || source == null) return null;
            if (templateObject.Type == null || templateObject.Type.IsEmpty || templateObject.ID == null) throw new WordWriterException("Static template search not configured properly. Template object is not selected.");

            var obj = source.Vault?.ObjectOperations?.GetLatestObjVerEx(new MFilesAPI.ObjID { ID = templateObject.ID.Value, Type = templateObject.Type }, true, false, false);
            return (new ObjVerEx(source.Vault, obj)).GetFile(null, new[] { filenameWildcard });
        }
    }
}
