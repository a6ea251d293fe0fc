/*
 * Matches a rule's source object only when it is non-null and flagged as destroyed. Only then does
 * it pass the object to the base ObjTrigger checks.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Extensions;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json.Linq;
using MFiles.VAF.Configuration.JsonAdaptor;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Actions;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Extension;
using Fenleno.ExtensionKit.Common.Rules;
using Fenleno.ExtensionKit.Common.Logging;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Utility;
using NCrontab;
using Fenleno.ExtensionKit.Common.Config.ExtensionConfig.Rules;

namespace Fenleno.ExtensionKit.Common.Triggers
{
  public class ObjDestroyedTrigger : ObjTrigger
  {
    public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
    {
      // A null source returns false before IsDestroyed is read, so the base checks never receive
      // null.
      if (source is null)
      {
        return false;
      }

      // Objects that are not marked destroyed fall through to false, so the base result is used
      // only for destroyed objects.
      if (source.IsDestroyed)
      {
        return base.MatchesSource(rule, source);
      }
      return false;
    }
  }
}
