/*
 * Decides whether an object built from an Excel row or column joins the list of objects waiting to
 * be created. For Range actions with creation and duplicate checking on and at least one unique
 * property set, the new object is compared with each queued object, property by property, through
 * the equality operator from OperatorsFactory. It is added only when no queued object matches it
 * on all unique properties. Any other action type, or a Range action without these settings, adds
 * it directly. The caller's list is changed in place and also returned.
 */
using System.Collections.Generic; 
using System.Linq;
using MFilesAPI;
using MFPropertyDef = MFiles.VAF.Configuration.MFPropertyDefAttribute;
using MFIdentifier = MFiles.VAF.Configuration.MFIdentifier;
using JsonConfEditor = MFiles.VAF.Configuration.JsonConfEditorAttribute;
using IntegrationActionType = Fenleno.ExtensionKit.Common.Config.Integrations.ActionType;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Conditions.Common;
using Fenleno.ExtensionKit.Common.Operators;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.VAFLogic.VAFExtensions;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles;


namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.DuplicateDetection
{
    public static class DuplicateDetection
    {
        public static List<ObjectForCreation> CheckForDuplicatedItems(Excel2MFilesAction action, ObjectForCreation newObject, List<ObjectForCreation> objectsForCreation)
        {
            switch (action.ActionType)
            {
                case IntegrationActionType.Range:
 
                    if ((bool)action.CreateIfNotExists && action.CheckForDuplicates && action.DuplicateDetectionRule.UniqueProperties?.Any() == true)
                    {
                        // Starts true so that, on an empty list where the loop never runs, it
                        // stays true; the Any() test below adds the object in that case.
                        bool isDuplicate = true;
                        foreach (var createdObj in objectsForCreation)
                        {
                            // Reset for each queued object, so a mismatch found against one object
                            // does not carry over to the next.
                            isDuplicate = true;
                            foreach (var property in action.DuplicateDetectionRule.UniqueProperties)
                            {
                                bool propertyValuesMatch = PropertyValuesAreEqual(createdObj.Properties, newObject.Properties, property);

                                if (!propertyValuesMatch)
                                {
                                    isDuplicate = false;
                                    break;
                                }
                            }

                            // A queued object that matched on every unique property ends the
                            // search with isDuplicate still true, so the new object is dropped.
                            if (isDuplicate)
                            {
                                break;
                            }
                        }

                        // Example: with unique properties A and B, a queued object equal on A but
                        // not on B sets isDuplicate to false; if no later object matches fully,
                        // the new object is added.
                        if (!objectsForCreation.Any() || !isDuplicate)
                        {
                            objectsForCreation.Add(newObject);
                        }
                    }
                    else
                    {
                        objectsForCreation.Add(newObject);
                    }
                    
                    break;
                default:
                    objectsForCreation.Add(newObject);
                    break;
            }

            return objectsForCreation;
        }

        private static bool PropertyValuesAreEqual(PropertyValues createdObj, PropertyValues newObj, MFIdentifier property)
        {
            // A property missing from an object yields null here, and that null is handed to the
            // operator as is.
            var createdObjPropVal = createdObj.Cast<PropertyValue>().FirstOrDefault(pv => pv.PropertyDef == property.ID)?.TypedValue;
            var newObjectPropVal = newObj.Cast<PropertyValue>().FirstOrDefault(pv => pv.PropertyDef == property.ID)?.TypedValue;

            var op = OperatorsFactory.GetOperator(MFConditionTypeExt.MFConditionTypeEqual);
            // Without an equality operator the values count as different, so the new object is
            // treated as unique and gets added.
            return op != null ? op.Compare(createdObjPropVal, newObjectPropVal) : false;
        }
    }

    /// <summary>
    /// Configuration for duplicate detection; when UniqueProperties is empty or null,
    /// CheckForDuplicatedItems adds every object without comparing.
    /// </summary>
    [DataContract] 
    public class ExcelDuplicateDetectionRule
    {
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 1, Name = "UniqueProperties")]
        [JsonConfEditor(Label = "Unique properties",
            HelpText = "Set of properties that must be unique in excel row or column in order for new " +
                       "object to be created in vault. Otherwise, row or column will be ignored.", IsRequired = false)]
        public IEnumerable<MFIdentifier> UniqueProperties { get; set; }
    }
}
