// The action members of the file-based module that its modules call or override
// (Fenleno.ExtensionKit.Modules.ExcelWriter ExcelWriterModule.RunActions/CheckIn, Fenleno.ExtensionKit.Modules.XmlProcessing XmlProcessingModule.RunActions/CheckIn), in the manner of
// TriggerBasedModule.ObjectModification (SetModifiedBy) and Fenleno.ExtensionKit.Modules.SqlIntegration SqlIntegrationModule (AddStaticProperties).
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Module.Modules.FileBased
{
  public abstract partial class FileBasedModule<C, R, A>
  {
    /// <summary>
    /// Runs the rule's actions on the trigger object. By default each enabled action runs through RunAction and makes
    /// its own version; a module overrides this to run them together (one version per target object).
    /// </summary>
    protected virtual bool RunActions(FileBasedRule rule, List<FileActionConfig> actions, ObjID objID, Vault vault, List<ObjID> targetIDs, List<ObjVerEx> targetObjs, ObjVerEx vaultSearch)
    {
      var isSuccess = true;
      // Every enabled action runs even after one fails. isSuccess ends true only when all of them
      // returned true, and stays true when there are no actions.
      foreach (var action in actions ?? new List<FileActionConfig>())
      {
        if (action is null || !action.Enabled) continue;
        using var actionOperation = new Operation(_logger, $"Executing file based action", LogLevel.Debug, LogLevel.Trace);
        var result = RunAction(rule, action, objID, vault); 
        isSuccess = isSuccess && result;
        actionOperation?.Complete();
      }
      return isSuccess;
    }

    /// <summary>
    /// The values of the rule's property setters (SetProperties) for the target: Always setters, then OnSuccess ones
    /// when isError is false or OnError ones when it is true. Values come from the trigger object, the vault search
    /// result or a specified search, as each setter says.
    /// </summary>
    protected IEnumerable<PropertyValue> AddStaticProperties(FileBasedRule rule, ObjVerEx triggerObj, ObjVerEx vaultSearch, ObjVerEx targetObj, bool isError)
    {
      // FileBasedRule does not declare SetProperties; the rules that set properties (Excel writer, XML processing)
      // declare it themselves.
      var setters = rule?.GetType().GetProperty("SetProperties")?.GetValue(rule) as IEnumerable<PropertySetterBasedOnErrorHandling>;
      var properties = new List<PropertyValue>();
      foreach (var setter in setters ?? new List<PropertySetterBasedOnErrorHandling>())
      {
        var staticProperty = setter?.StaticProperty;
        if (staticProperty is null || setter.SetPropertyErrorHandling == (isError ? HttpResponseHandling.OnSuccess : HttpResponseHandling.OnError)) continue;
        var objs = staticProperty.ValueFrom.GetObjects(triggerObj, vaultSearch,
          staticProperty.ExcludeSourceFromVaultSearchResults,
          staticProperty.StaticVaultSearchFilters, staticProperty.DynamicSearchFilters,
          staticProperty.SpecifySearchSort);
        var propValue = staticProperty.CreatePropertyValue(objs, targetObj);
        if (propValue != null) properties.Add(propValue);
      }
      return properties;
    }

    /// <summary>
    /// Sets the user who modified an object: the rule's impersonated user, or else the current user when its ID is
    /// positive (-1: nobody, the vault application stays the modifier).
    /// </summary>
    protected static void SetModifiedBy(FileBasedRule rule, ObjVerEx obj, int currUser = -1)
    {
      if (rule?.ActAsUser?.Type != null)
      {
        var user = rule.ActAsUser?.GetUser(obj);

        if (user != null)
          obj.Vault.ObjectPropertyOperations.SetLastModificationInfoAdmin(obj.ObjVer, true, user.Value, false, user.Value);
      }

      if (rule?.ActAsUser?.Type == null || rule.ActAsUser.Type == ImpersonationType.None)
      {
        if (currUser > 0)
          obj.TrySetModifiedBy(currUser);
      }
    }
  }
}
