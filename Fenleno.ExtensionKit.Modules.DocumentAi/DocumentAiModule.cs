/*
 * Runs document AI rules against a triggering object and returns the resulting metadata changes
 * without writing them to the vault. For each rule, ExecuteRuleInMemory calls
 * GetDocumentAiRuleModifications. That method finds the rule's AI service in the static Services
 * map, which the constructor fills. It then takes one file from the trigger (host) object and
 * hands it to GetDocumentAiRuleModificationsByAiService. That method wraps the file once as an
 * AiDocument, runs each configured Extract or Classify action through the matching models, and
 * turns the suggestions into property updates and new objects. Each update or creation then goes
 * into its own UncommittedModification.
 */
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFilesAPI;
using MFilesAPI.Extensions;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Execution.Result;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Ocr;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.MicrosoftFoundry;
using Fenleno.ExtensionKit.Modules.DocumentAi.UserMessages;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Common.DocumentAi;
using Fenleno.VAF.Helpers.Core;
using Fenleno.VAF.Logging;
using Fenleno.VAF.Helpers.Extensions;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;

namespace Fenleno.ExtensionKit.Modules.DocumentAi
{
    /// <summary>
    /// Hybrid trigger-based module typed on the document AI configuration, rule group, rule and
    /// advanced settings. It overrides Validate and ExecuteRuleInMemory and uses the inherited
    /// License and Retry members.
    /// </summary>
    public class DocumentAiModule : TriggerBasedModuleHybrid<Config.Configuration, DocumentAiRuleGroup, DocumentAiRule, AdvancedModuleSettings>
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        public override ushort EventId => 8310;
        public override string Key => "DocumentAi";
        public override string Name => "Document AI";

        public override string Description =>
            "Connect M-Files with external AI models to analyze documents and use the extracted data as metadata.";

        /// <summary>
        /// Static, so every instance of the module shares one map, and each constructor call
        /// replaces it. Keys are service names matched against DocumentAiRule.AiService.
        /// </summary>
        public static Dictionary<string, AiService> Services { get; set; }

        public DocumentAiModule(IApplicationLicense license, Config.Configuration config,
            EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault,
            TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
            // Filled here because GetDocumentAiRuleModifications reads Services without a null
            // check, so it must be set before any rule runs.
            Services = GetAiServices();
        }

        public Dictionary<string, AiService> GetAiServices()
        {
            // The set of available services is derived from the decoded license content.
            var license = License.Content<Common.License>();
            // No application context is supplied; the factory receives the default value of
            // Common.AppContext.
            return DocumentAiServiceFactory.GetAiServices(license, default(Common.AppContext));
        }

        /// <summary>
        /// Adds the custom validation of every Microsoft Foundry action in every rule to the base
        /// findings. A null config, null rule list or null rule contributes nothing extra.
        /// </summary>
        public override IEnumerable<ValidationFinding> Validate(Config.Configuration config)
        {
            // The base result may be null, in which case collection starts from an empty list.
            var findings = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();
            var rules = config?.Rules ?? new List<DocumentAiRule>();
            foreach (var rule in rules)
            {
                var microsoftFoundryActions = rule?.MicrosoftFoundryAiActions ?? new List<MicrosoftFoundryAiAction>();
                foreach (var aiAction in microsoftFoundryActions)
                {
                    findings.AddRange(aiAction.RunCustomValidation());
                }
            }

            return findings;
        }

        /// <summary>
        /// Builds the uncommitted changes for one rule on one trigger object. The two ScopeContext
        /// properties tag every log line written inside this call with the rule name and its
        /// business-critical flag until the method returns.
        /// </summary>
        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj,
            ObjVerEx vaultSearch, DocumentAiRule rule, TriggerMatchType matchType,
            ExecutionContext executionContext, int currentUserID = -1)
        {
            using var attachedRule = NLog.ScopeContext.PushProperty("Rules", new[] { rule?.Name });
            using var attachedRuleIsBusinessCritical =
                NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            using var operation = new Operation(Log, $"Executing rule {rule?.Name}",
                LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations);
            // Created before the guard so that an early return still yields an empty result tied
            // to the rule and both object IDs.
            var ret = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID);
            // A missing trigger object or rule, or a disabled rule, cancels the operation rather
            // than failing it and returns no modifications.
            if (triggerObj == null || rule == null || !rule.Enabled)
            {
                operation.Cancel();
                return ret;
            }

            // Properties go on the trigger object unless the rule names the vault search result.
            // The file is still always read from the trigger object, and a null vaultSearch here
            // means the update helpers produce no changes.
            var target = triggerObj;
            if (rule.SetPropertiesOn == ValueFrom.VaultSearch) target = vaultSearch;

            // Only event-handler execution is wrapped in Retry, keyed by the trigger object's ID.
            // Because AddRange runs only after the inner call returns, an attempt that throws adds
            // nothing to ret.
            if (executionContext == ExecutionContext.EventHandler)
                Retry(triggerObj.ObjID, () =>
                {
                    ret.Modifications?.AddRange(GetDocumentAiRuleModifications(triggerObj, target, vaultSearch, rule));
                });
            else
                ret.Modifications?.AddRange(GetDocumentAiRuleModifications(triggerObj, target, vaultSearch, rule));

            return ret;
        }

        /// <summary>
        /// Checks the rule and its service, picks the source file, and collects updates and
        /// creations. Each ObjectForUpdate and each ObjectForCreation gets its own
        /// UncommittedModification.
        /// </summary>
        private List<UncommittedModification> GetDocumentAiRuleModifications(ObjVerEx host, ObjVerEx target, ObjVerEx vaultSearch, DocumentAiRule rule)
        {
            var changes = new List<UncommittedModification>();
            if (rule == null || !rule.Enabled)
            {
                Log.Debug("No rule or source object matches the specified configuration");
                return changes;
            }

            // A null AiService name is looked up as an empty key. An unknown name logs a warning
            // and returns an empty list.
            if (!Services.TryGetValue(rule.AiService ?? string.Empty, out var service))
            {
                Log.Warn("No AI service found for rule {RuleName} with type {AiServiceType}.", rule?.Name,
                    rule?.AiService);
                return changes;
            }

            // When wildcard config exists but yields no wildcards, the rule stops instead of
            // taking any file. Without wildcard config, the array (possibly null) goes straight to
            // GetFileFromObject.
            var filenameWildcards = rule.FilenameWildcards?.ToArray();
            if (rule.FilenameWildcardsConfig != null && !filenameWildcards.Any())
            {
                Log.Debug(
                    "No valid filename wildcards configured for rule {RuleName} with type {AiServiceType}.",
                    rule?.Name, rule?.AiService);
                return changes;
            }

            // Use Host because that's we get the file from!
            var objFile = host.GetFileFromObject(filenameWildcards);
            // No matching file on the host means no changes for this rule.
            if (objFile == null)
            {
                Log.Debug("No file found for rule {RuleName} with type {AiServiceType}.", rule?.Name,
                    rule?.AiService);
                return changes;
            }

            // Both out lists are always assigned by the callee, even when it returns early.
            GetDocumentAiRuleModificationsByAiService(host, target, vaultSearch, objFile, service, rule,
                out var toModifyObjects, out var toCreateObjects);
            foreach (var updatedObject in toModifyObjects ?? Enumerable.Empty<ObjectForUpdate>())
            {
                // The modification is created with three nulls and then given exactly one object,
                // so callers see one entry per affected object.
                var modifications = new UncommittedModification(null, null, null);
                modifications.ObjectsForUpdate?.Add(updatedObject);
                changes.Add(modifications);
            }

            foreach (var newObject in toCreateObjects ?? Enumerable.Empty<ObjectForCreation>())
            {
                var modifications = new UncommittedModification(null, null, null);
                modifications.ObjectsForCreation?.Add(newObject);
                changes.Add(modifications);
            }

            return changes;
        }

        // returns the IEnumerable of AiSuggestions from the action based on the type of AI action
        private static IEnumerable<AiSuggestion> ExecuteActionByType(ObjVerEx host, AiDocument document, IAiModel model,
            DocumentAiAction documentAiAction, AiActionType aiActionType)
        {
            // The operation is disposed when the method returns, so its timing spans the external
            // model call. If the model is not of the class needed for the action type, the cast
            // yields null and the result is an empty list, not an error.
            using var operation = new Operation(Log, $"Executing AI action {aiActionType} using model {model?.ModelId}",
                LogLevel.Info, TraceActivity.ActivitySource,
                TraceActivity.ExternalRequest);
            switch (aiActionType)
            {
                case AiActionType.Extract:
                    // Extraction passes the action's input terms and system instructions along
                    // with the document.
                    return (model as ExtractionModel)?.ExtractDocumentMetadata(document,
                               documentAiAction?.InputTerms, documentAiAction?.SystemInstructions)?.ToList() ??
                           new List<AiSuggestion>();
                case AiActionType.Classify:
                    // Classification first loads labelled example documents from the vault. A null
                    // result falls back to no examples.
                    var classificationExamples =
                        GetClassificationExamples(host, documentAiAction?.AiClassifyExamples) ??
                        new List<AiDocument>();
                    return (model as ClassifierModel)
                               ?.ClassifyDocument(document, documentAiAction?.SystemInstructions,
                                   classificationExamples)?.ToList() ??
                           new List<AiSuggestion>();
                default:
                    // Any other action type cancels the operation and returns no suggestions.
                    operation.Cancel();
                    return Enumerable.Empty<AiSuggestion>();
            }
        }

        /// <summary>
        /// Builds labelled example documents for classification, one per usable example config.
        /// Each example runs in its own try block, so one failing example is logged and skipped
        /// without dropping the others.
        /// </summary>
        private static IEnumerable<AiDocument> GetClassificationExamples(ObjVerEx host,
            IEnumerable<AiClassifyExampleConfig> aiClassifyExamples)
        {
            var aiDocuments = new List<AiDocument>();
            // Declared outside the loop and passed by ref, so each GetFile call starts with
            // whatever values the previous example left in them.
            string exampleFileName = null, exampleExtension = null;
            foreach (var exampleConfig in aiClassifyExamples ?? Enumerable.Empty<AiClassifyExampleConfig>())
                try
                {
                    // A missing example class becomes -1. A blank class name from the lookup skips
                    // the example with a warning.
                    var exampleClassId = exampleConfig?.ExampleClass?.ID ?? -1;
                    var exampleClassName = host.Vault.TryGetObjectClassName(exampleClassId);
                    if (string.IsNullOrWhiteSpace(exampleClassName))
                    {
                        Log.Warn("Invalid example class ID {ClassId} for classification example.",
                            exampleClassId);
                        continue;
                    }

                    var exampleStream = exampleConfig.GetFile(host, ref exampleFileName, ref exampleExtension);
                    // An example whose file cannot be read is skipped silently.
                    if (exampleStream == null) continue;
                    // The class name becomes the example's label, with the page selection and OCR
                    // languages taken from its config.
                    aiDocuments.Add(new AiDocument(exampleStream.ToByteArray(), exampleFileName, exampleExtension,
                        exampleConfig.Pages, exampleClassName, exampleConfig.OcrLanguages));
                }
                catch (Exception e)
                {
                    Log.Warn(e, $"Failed to get classification example file for {exampleConfig.ExampleClass}.");
                }

            return aiDocuments;
        }

        /// <summary>
        /// Reads the host file once and runs every action of the rule against it. Suggestions from
        /// each model are converted into updates (Extract and Classify) and creations (Extract
        /// only). Both out lists are set first, so every return path leaves them non-null.
        /// </summary>
        private void GetDocumentAiRuleModificationsByAiService(ObjVerEx host, ObjVerEx target, ObjVerEx vaultSearch,
            ObjectFile objFile, AiService aiService, DocumentAiRule rule,
            out List<ObjectForUpdate> objectsForUpdate, out List<ObjectForCreation> objectsForCreation)
        {
            objectsForCreation = new List<ObjectForCreation>();
            objectsForUpdate = new List<ObjectForUpdate>();
            AiDocument document;
            // The stream stays open only for AiDocument.TryCreate. The using block closes it
            // before any action runs.
            using (var fileStream = host?.Vault?.ObjectFileOperations.OpenFileForReading(objFile, host.Vault))
            {
                // If the file cannot be turned into an AiDocument, a warning is logged and no
                // action runs, leaving both lists empty.
                if (!AiDocument.TryCreate(fileStream, objFile.Title, objFile.Extension, out document,
                        ocrLanguages: rule.OcrLanguages))
                {
                    Log.Warn(
                        "Failed to create AI document for file {FileTitle} with extension {FileExtension} for rule {RuleName}.",
                        objFile.Title, objFile.Extension, rule.Name);
                    return;
                }
            }

            foreach (var action in rule.DocumentAiActions ?? Enumerable.Empty<DocumentAiAction>())
            {
                // Each action gets its own operation scope, which the failure and cancel calls
                // below mark.
                using var actionOperation = new Operation(Log,
                    $"Executing AI action {action?.AiActionType} using service {aiService?.ServiceName} for rule {rule?.Name} on object {target.TryGetObjVerString()} (file: {objFile?.Title})",
                    LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations);
                // A null action type becomes an empty string, which fails to parse and is logged
                // as an action with no model type.
                var aiActionType = action?.AiActionType ?? string.Empty;
                // Convert string to AiActionType enum for type-safe comparisons
                if (!Enum.TryParse<AiActionType>(aiActionType, out var aiActionTypeEnum))
                {
                    Log.Warn("No AI model type for action with action type {AiActionType}.", aiActionType);
                    actionOperation.Fail();
                    continue;
                }

                // Models are chosen by the parsed action type and then narrowed to those whose
                // ModelId equals the action's configured model. No match means the action silently
                // does nothing.
                var models = aiService?.Models?[aiActionTypeEnum]?.Where(t => t.ModelId == action?.AiModel);
                foreach (var model in models ?? Enumerable.Empty<IAiModel>())
                {
                    // Leading dots are stripped on both sides and the comparison ignores case. For
                    // example, a file extension "pdf" matches a supported entry ".PDF".
                    var normalizedFileExtension = objFile.Extension.TrimStart(".", StringComparison.CurrentCulture);
                    if (!model.SupportedFileExtensions
                            .Select(e => e.TrimStart(".", StringComparison.CurrentCulture))
                            .Contains(normalizedFileExtension, StringComparer.OrdinalIgnoreCase))
                    {
                        Log.Warn(
                            "File extension {FileExtension} is not supported by AI service {AiService} model {ModelService} for rule {RuleName}. Supported extensions: {@SuportedExtensions}",
                            new object[]
                            {
                                objFile.Extension, aiService.ServiceName, model?.ModelId, rule.Name,
                                model.SupportedFileExtensions
                            });
                        // An unsupported extension cancels the action's operation and moves on to
                        // the next matching model.
                        actionOperation.Cancel();
                        continue;
                    }

                    // Materialized once because the same suggestions feed several property and
                    // file lookups below.
                    var aiSuggestions = ExecuteActionByType(host, document, model, action, aiActionTypeEnum)
                        ?.ToList();
                    switch (aiActionTypeEnum)
                    {
                        // Extraction can both update the target and create new objects.
                        case AiActionType.Extract:
                            GetExtractActionModifications(host, target, vaultSearch, rule, action, aiSuggestions,
                                out var updateableObjects, out var creatableObjects);
                            objectsForUpdate.AddRange(updateableObjects);
                            objectsForCreation.AddRange(creatableObjects);
                            break;
                        // Classification only updates the target, reusing the updateableObjects
                        // variable declared in the Extract case.
                        case AiActionType.Classify:
                            GetClassifyActionModifications(host, target, vaultSearch, action, aiSuggestions,
                                out updateableObjects);
                            objectsForUpdate.AddRange(updateableObjects);
                            break;
                        default:
                            actionOperation.Fail();
                            // Reached only for a parsed value that is neither Extract nor
                            // Classify. It marks the operation failed and aborts the whole rule.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        /// <summary>
        /// Turns classification suggestions into a class change on the target. An update is
        /// produced only when the suggested values differ from the target's current properties, so
        /// a repeated classification adds nothing. A null target adds nothing.
        /// </summary>
        private static void GetClassifyActionModifications(ObjVerEx host, ObjVerEx target, ObjVerEx vaultSearch,
            DocumentAiAction action, List<AiSuggestion> aiSuggestions, out List<ObjectForUpdate> updateObjects)
        {
            using var operation = new Operation(Log,
                $"Getting classify action modifications for object {target?.TryGetObjVerString()} with action {action?.AiActionType} using model {action?.AiModel} and {aiSuggestions?.Count ?? 0} suggestions",
                LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations);
            updateObjects = new List<ObjectForUpdate>();
            var updateablePropertyValues = new List<PropertyValue>();
            // Appends the class property value, derived from the suggestions, into
            // updateablePropertyValues.
            AiSuggestedProperties.SetClassBasedOnResponse(host?.Vault, vaultSearch, action, aiSuggestions,
                updateablePropertyValues, host);
            if (target != null)
                if (ObjectHelpers.WasAnyPropertyModifiedOrDeleted(target.ObjVer, target.Properties,
                        updateablePropertyValues, null))
                    updateObjects.Add(new ObjectForUpdate(target.TryGetObjIDString(), updateablePropertyValues, null,
                        null, null, null, false));
        }

        /// <summary>
        ///     Gets modifications (ObjectForUpdate and ObjectforCreation) for the given DocumentAiAction if the AiActionType is set to Extract
        /// </summary>
        private static void GetExtractActionModifications(ObjVerEx source, ObjVerEx target, ObjVerEx vaultSearch,
        DocumentAiRule rule,
            DocumentAiAction action, List<AiSuggestion> aiSuggestions,
            out List<ObjectForUpdate> objectsForUpdate, out List<ObjectForCreation> objectsForCreation)
        {
            // Runs the update step and then the creation step over the same suggestions. Each
            // callee assigns its own list to the out parameter.
            using var operation = new Operation(Log,
                $"Getting extract action modifications for object {target?.TryGetObjVerString()} with action {action?.AiActionType} using model {action?.AiModel} and {aiSuggestions?.Count ?? 0} suggestions",
                LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations);
            objectsForUpdate = new List<ObjectForUpdate>();
            objectsForCreation = new List<ObjectForCreation>();
            GetUpdateObjectModifications(source, target, vaultSearch, rule, action, aiSuggestions,
                out objectsForUpdate);
            GetCreateObjectModifications(source, target, vaultSearch, rule, action, aiSuggestions,
                out objectsForCreation);
        }

        /// <summary>
        ///     Gets modifications for updating objects by checking on the property and file based on Ai response
        /// </summary>
        private static void GetUpdateObjectModifications(ObjVerEx source, ObjVerEx target, ObjVerEx vaultSearch,
            DocumentAiRule rule,
            DocumentAiAction action, List<AiSuggestion> aiSuggestions,
            out List<ObjectForUpdate> updateObjects)
        {
            // Collects property values for all configured properties, then decides between a
            // property-and-file update, a file-only update, or nothing.
            updateObjects = new List<ObjectForUpdate>();
            var updateablePropertyValues = new List<PropertyValue>();
            foreach (var prop in action?.SetProperties ?? Array.Empty<AiSuggestedProperty>())
            {
                // Only model-set properties with OverwriteExistingValue off are checked. If the
                // target already holds a non-null value for that property, the property is left
                // alone. Static properties are always applied.
                if (prop.SetFromModel && !prop.OverwriteExistingValue && target != null)
                {
                    var existing = prop.Property;
                    if (existing?.IsIDAvailable == true && HasExistingValue(target.Properties, existing.ID))
                    {
                        Log.Debug("Skipping property {Prop} — OverwriteExistingValue is false and property already has a value.",
                            existing);
                        continue;
                    }
                }

                // A property definition is looked up only for model-set properties; static ones
                // pass null.
                var propDef = prop.SetFromModel ? source?.Vault?.GetPropertyDef(prop?.Property) : null;
                // Every suggestion whose name equals the configured property name is passed, so a
                // property may receive several values.
                var suggestions = aiSuggestions?.Where(s => s.SuggestionName == prop.PropertyName);
                AiSuggestedProperties.SetPropertyBasedOnResponse(source?.Vault, vaultSearch, rule, action,
                    suggestions ?? Enumerable.Empty<AiSuggestion>(), updateablePropertyValues, prop, propDef, source);
            }

            // Files come from the action's SetFiles, matched by name against the same suggestions.
            GetFileBasedOnResponse(action?.SetFiles, aiSuggestions, out var toAdd, out var toUpdate);
            if (target != null)
            {
                // Changed properties produce one update carrying both the property values and any
                // files to replace or add.
                if (ObjectHelpers.WasAnyPropertyModifiedOrDeleted(target.ObjVer, target.Properties,
                        updateablePropertyValues, null))
                    updateObjects.Add(new ObjectForUpdate(target.TryGetObjIDString(), updateablePropertyValues, null,
                        toUpdate, toAdd, null, false));
                else
                {
                    // With no property changes, an update is still issued when there are files to
                    // add or replace. It carries null property values.
                    if (!ObjectHelpers.WasAnyPropertyModifiedOrDeleted(target.ObjVer, target.Properties,
                            updateablePropertyValues, null))
                        if (toUpdate.Any() || toAdd.Any())
                            updateObjects.Add(new ObjectForUpdate(target.TryGetObjIDString(), null, null, toUpdate,
                                toAdd, null, false));
                }
            }
        }

        /// <summary>
        ///     Gets modifications for creating new objects based on the AI response
        /// </summary>
        private static void GetCreateObjectModifications(ObjVerEx host, ObjVerEx target, ObjVerEx vaultSearch,
            DocumentAiRule rule,
            DocumentAiAction action, List<AiSuggestion> aiSuggestions,
            out List<ObjectForCreation> objectsForCreation)
        {
            // Entries missing an object type or class are skipped. Single cardinality builds at
            // most one object from SetProperties; any other cardinality takes the array path using
            // SetArrayProperties.
            objectsForCreation = new List<ObjectForCreation>();
            foreach (var createNewObject in action?.CreateNewObject ?? Enumerable.Empty<AiSuggestedNewObject>())
            {
                if (createNewObject?.ObjectType == null) continue;
                if (createNewObject?.ObjectClass == null) continue;
                if (createNewObject.ObjectCardinality == ResultCardinality.Single)
                {
                    GetCreateObjectsSingleModifications(host, target, vaultSearch, rule, action, createNewObject,
                        createNewObject.SetProperties, aiSuggestions, out var creatableObjects);
                    objectsForCreation.AddRange(creatableObjects ?? Enumerable.Empty<ObjectForCreation>());
                }
                else
                {
                    GetCreateObjectsArrayModifications(host, target, vaultSearch, rule, action, createNewObject,
                        aiSuggestions, out var creatableObjects);
                    objectsForCreation.AddRange(creatableObjects ?? Enumerable.Empty<ObjectForCreation>());
                }
            }
        }

        /// <summary>
        ///     Creates a ObjectForCreation for each suggested property that must exist only once (not an array)
        /// </summary>
        private static void GetCreateObjectsSingleModifications(ObjVerEx host, ObjVerEx target, ObjVerEx vaultSearch,
            DocumentAiRule rule, DocumentAiAction action,
            AiSuggestedNewObject createNewObject, IEnumerable<AiSuggestedProperty> suggestedProperties,
            List<AiSuggestion> aiSuggestions,
            out List<ObjectForCreation> objectsForCreation)
        {
            // Builds at most one new object from the given properties plus the configured class.
            // Its values are compared with the target's, and it is created only when a target
            // exists.
            objectsForCreation = new List<ObjectForCreation>();
            if (createNewObject == null) return;
            var propertyValues = new List<PropertyValue>();
            foreach (var prop in suggestedProperties ?? Array.Empty<AiSuggestedProperty>())
            {
                // Same rule as for updates: only model-set properties get a property definition.
                var propDef = prop.SetFromModel ? host?.Vault?.GetPropertyDef(prop?.Property) : null;
                var suggestions = aiSuggestions?.Where(s => s.SuggestionName == prop.PropertyName);
                AiSuggestedProperties.SetPropertyBasedOnResponse(host?.Vault, vaultSearch, rule, action,
                    suggestions ?? Enumerable.Empty<AiSuggestion>(), propertyValues, prop, propDef, host);
            }

            GetFileBasedOnResponse(createNewObject.SetFiles, aiSuggestions, out var toAdd, out var toUpdate);
            // The class is always appended as a lookup value from the configured ObjectClass, so
            // the value list is never empty.
            var propertyValueNotSuggested = new PropertyValueClass { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass };
            propertyValueNotSuggested.TypedValue?.SetValue(MFDataType.MFDatatypeLookup, createNewObject.ObjectClass.ID);
            propertyValues.Add(propertyValueNotSuggested);
            if (target != null)
            {
                // When the values differ from the target's, the object is created with no source
                // files attached.
                if (ObjectHelpers.WasAnyPropertyModifiedOrDeleted(target.ObjVer, target.Properties, propertyValues, null))
                    objectsForCreation.Add(new ObjectForCreation(createNewObject.ObjectType.ID, propertyValues,
                        null, false));
                else
                {
                    // When the values match the target's, the object is still created if files
                    // were suggested. Only the files to add are attached; toUpdate only counts
                    // toward the condition.
                    if (!ObjectHelpers.WasAnyPropertyModifiedOrDeleted(target.ObjVer, target.Properties,
                            propertyValues, null))
                        if (toUpdate.Any() || toAdd.Any())
                            objectsForCreation.Add(new ObjectForCreation(createNewObject.ObjectType.ID, propertyValues,
                                toAdd.ToSourceObjectFiles()));
                }
            }
        }

        /// <summary>
        ///     Creates a ObjectForCreation for each suggested array item that must exist multiple times (an array)
        /// </summary>
        private static void GetCreateObjectsArrayModifications(ObjVerEx host, ObjVerEx target, ObjVerEx vaultSearch,
            DocumentAiRule rule, DocumentAiAction action,
            AiSuggestedNewObject createNewObject, List<AiSuggestion> aiSuggestions,
            out List<ObjectForCreation> objectsForCreation)
        {
            // Builds one new object per array index from the model's suggestions. Static model
            // values and configured static values are repeated on every object.
            objectsForCreation = new List<ObjectForCreation>();
            if (createNewObject == null) return;
            var arrayProperties = new Dictionary<string, List<AiSuggestion>>();
            var staticProperties = new List<List<AiSuggestion>>();
            // Properties not set from the model but carrying a StaticProperty are applied with no
            // suggestions on each created object.
            var staticPropsToSet = createNewObject.SetArrayProperties?.Where(p => !p.SetFromModel && p.StaticProperty != null).ToList() ?? Enumerable.Empty<AiSuggestedProperty>();
            var propsToSet = createNewObject?.SetArrayProperties?.Where(p => p.SetFromModel) ?? Array.Empty<AiSuggestedProperty>();
            foreach (var prop in propsToSet)
            {
                // Get ALL suggestions for this property
                var suggestion = aiSuggestions?.Where(s => s.SuggestionName == prop.PropertyName)?.ToList() ?? new List<AiSuggestion>();
                // A model-set property with no suggestions is left off every created object, with
                // a warning.
                if (!suggestion.Any())
                {
                    Log.Warn(
                        "No AI suggestions found for property {PropertyName} on action {ActionName} for rule {RuleName}. This property will not be set on the created objects.",
                        prop.PropertyName, action?.AiActionType, rule?.Name);
                    continue;
                }

                // A property whose name contains SetArrayPropertyKey is treated as per-item: its
                // nth suggestion goes to the nth object. Other model-set properties go to
                // staticProperties.
                if (prop.PropertyName.Contains(createNewObject.SetArrayPropertyKey))
                {
                    // Add all suggestions for array properties
                    if (arrayProperties.TryGetValue(prop.PropertyName, out var existingSuggestions))
                    {
                        existingSuggestions.AddRange(suggestion);
                        arrayProperties[prop.PropertyName] = existingSuggestions;
                    }
                    else
                    {
                        arrayProperties.Add(prop.PropertyName, suggestion);
                    }
                }
                else
                {
                    // Add all suggestions for non-array properties
                    staticProperties.Add(suggestion);
                }
            }

            // The longest array property's suggestion count sets how many objects are created.
            // Example: with 3 suggestions for one array property and 5 for another, 5 objects are
            // built. ElementAtOrDefault yields null for the shorter lists.
            var maxArrayLength = arrayProperties?.Values?.Select(v => v.Count).DefaultIfEmpty().Max() ?? 0;
            // With no per-item properties, the array config falls back to the single-object path
            // using SetArrayProperties. At most one object results.
            if (arrayProperties.Values.Count == 0)
            {
                GetCreateObjectsSingleModifications(host, target, vaultSearch, rule, action, createNewObject,
                    createNewObject?.SetArrayProperties, aiSuggestions, out objectsForCreation);
                return;
            }

            // Example: per-item lists of 3 and 5 suggestions give i = 0 through 4, so five objects
            // are considered.
            for (var i = 0; i < maxArrayLength; i++)
            {
                var propertyValues = new List<PropertyValue>();

                // Handle array properties
                foreach (var suggestionList in arrayProperties.Values)
                {
                    // Past the end of a shorter list this is null, so for i = 3 and 4 in the
                    // example the shorter list supplies no suggestion.
                    var suggestion = suggestionList.ElementAtOrDefault(i);
                    // The configured property is found by the suggestion's name. If no property or
                    // no definition is found, the property is skipped for this object with a
                    // warning.
                    var prop = createNewObject?.SetArrayProperties.FirstOrDefault(s => s.PropertyName == suggestion?.SuggestionName);
                    var propDef = host?.Vault?.GetPropertyDef(prop?.Property);
                    if (propDef == null)
                    {
                        Log.Warn("No suggestion found for array property {PropertyName}.", prop?.PropertyName);
                        continue;
                    }

                    // A one-element array, so each object receives exactly the suggestion at its
                    // index.
                    AiSuggestedProperties.SetPropertyBasedOnResponse(host?.Vault, vaultSearch, rule, action,
                        new[] { suggestion }, propertyValues, prop, propDef, host);
                }

                // Handle static properties - set each suggestion separately
                foreach (var suggestionList in staticProperties)
                {
                    // The first suggestion's name identifies the property. The full list is then
                    // passed, so every object gets the same values.
                    var suggestion = suggestionList.FirstOrDefault();
                    var prop = createNewObject?.SetArrayProperties.FirstOrDefault(s => s.PropertyName == suggestion?.SuggestionName);
                    var propDef = host?.Vault?.GetPropertyDef(prop?.Property);
                    if (propDef == null)
                    {
                        Log.Warn("No suggestion found for array property {PropertyName}.", prop?.PropertyName);
                        continue;
                    }

                    AiSuggestedProperties.SetPropertyBasedOnResponse(host?.Vault, vaultSearch, rule, action,
                        suggestionList, propertyValues, prop, propDef, host);
                }

                // Handle static properties - static objects for the array
                foreach (var prop in staticPropsToSet)
                {
                    // The definition comes from the static property, and null suggestions tell the
                    // setter to use the configured value.
                    var propDef = host?.Vault?.GetPropertyDef(prop?.StaticProperty.Property);
                    AiSuggestedProperties.SetPropertyBasedOnResponse(host?.Vault, vaultSearch, rule, action,
                        null, propertyValues, prop, propDef, host);
                }

                // Set the object class
                var propertyValueNotSuggested = new PropertyValueClass { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass };
                propertyValueNotSuggested.TypedValue?.SetValue(MFDataType.MFDatatypeLookup, createNewObject?.ObjectClass.ID);
                propertyValues.Add(propertyValueNotSuggested);

                if (target != null)
                {
                    // Each object is created only if its values differ from the target's. No files
                    // are attached in the array path, and a null target creates nothing.
                    if (ObjectHelpers.WasAnyPropertyModifiedOrDeleted(target.ObjVer, target.Properties,
                            propertyValues, null))
                        objectsForCreation.Add(new ObjectForCreation(createNewObject.ObjectType.ID, propertyValues,
                            null, false));
                }
            }
        }

        /// <summary>
        ///     Checks if the target object already has an existing (non-null) value for the given property.
        /// </summary>
        private static bool HasExistingValue(PropertyValues properties, int propertyDefId)
        {
            // PropertyValues is a 1-based collection, hence the loop from 1 through Count
            // inclusive. The first entry with the matching definition decides the result.
            for (var i = 1; i <= properties.Count; i++)
            {
                var prop = properties[i];
                if (prop.PropertyDef == propertyDefId)
                {
                    return !prop.TypedValue.IsNULL();
                }
            }

            return false;
        }

        /// <summary>
        /// Turns file suggestions into files to add or to replace. Configured files with no
        /// suggestion of the same name are skipped, and only the first matching suggestion is used.
        /// </summary>
        private static void GetFileBasedOnResponse(IEnumerable<AiSuggestedFile> setFiles,
            List<AiSuggestion> aiSuggestions,
            out List<ObjectFileToAdd> filesToAdd, out List<ObjectFileForUpdate> filesToUpdate)
        {
            filesToAdd = new List<ObjectFileToAdd>();
            filesToUpdate = new List<ObjectFileForUpdate>();
            foreach (var file in setFiles ?? new List<AiSuggestedFile>())
            {
                var suggestion = aiSuggestions?.Find(s => s.SuggestionName == file.Name);
                if (suggestion == null) continue;
                // The suggestion's value is read as raw bytes. The MemoryStream is handed to the
                // file entry and not disposed here.
                var fileStream = new MemoryStream(suggestion.GetTypedValue<byte[]>());
                var filename = file.Filename.ToRawText();
                // UpdateFile set means replacing an existing file as a new version; otherwise the
                // file is added alongside the existing ones.
                if (file.UpdateFile) // create new version of file
                    filesToUpdate.Add(new ObjectFileForUpdate(filename, suggestion.FileExtension, fileStream));
                else
                    filesToAdd.Add(new ObjectFileToAdd(fileStream, filename, suggestion.FileExtension));
            }
        }
    }
}
