using MFiles.VAF.Common;
using System.Collections.Generic;
using System;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Module.Modules.PropertyBased
{
    public interface IAutomaticPropertyModule : IPropertyBasedModule, IEKModule
    {
        /// <summary>
        /// Method for getting all the rules that are based on button clicks
        /// </summary>

        IEnumerable<AutomaticPropertyRule> GetButtonClickRules();

        /// <summary>
        /// Method for getting the objects that the rule applies to
        /// </summary>

        IEnumerable<ObjVerEx> GetObjectsForRule(MFilesAPI.Vault vault, AutomaticPropertyRule rule);

        /// <summary>
        /// Method for recalculating the properties of the selected objects based on the rule execution (click button)
        /// </summary>
        void RecalculateOnButtonClick(MFilesAPI.Vault permanentVault, AutomaticPropertyRule rule, IEnumerable<ObjVerEx> objects, Func<bool> cancelFunction = null);
    }
}
