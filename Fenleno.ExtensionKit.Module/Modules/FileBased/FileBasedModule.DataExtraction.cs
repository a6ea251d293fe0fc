// The per-target action and the data-extraction step of the file-based module that
// Fenleno.ExtensionKit.Modules.XmlProcessing XmlProcessingModule overrides (RunAction with targets, ExecuteDataExtraction).
using System.Collections.Generic;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Module.Modules.FileBased
{
  public abstract partial class FileBasedModule<C, R, A>
  {
    /// <summary>
    /// Runs one action for the rule's target objects; by default the action runs on the trigger object alone.
    /// </summary>
    protected virtual bool RunAction(FileBasedRule rule, FileActionConfig action, ObjID objID, Vault vault, List<ObjID> targetIDs, List<ObjVerEx> targetObjs, ObjVerEx vaultSearch)
      => RunAction(rule, action, objID, vault);

    /// <summary>
    /// Reads the rule's data extraction settings into the target objects (a rule in Extract mode); a module that
    /// extracts nothing has nothing to do, which counts as success.
    /// </summary>
    protected virtual bool ExecuteDataExtraction(FileBasedRule rule, DataExtractionConfig extract, ObjID objID, Vault vault, List<ObjID> targetIDs, List<ObjVerEx> targetObjs, ObjVerEx vaultSearch)
      => true;
  }
}
