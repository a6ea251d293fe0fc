/*
 * Modules that recalculate properties across a vault, periodically or on request, with an optional
 * cancel check.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using System;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    public interface IPropertyBasedModule
    {
        void RecalculatePeriodic(Vault vault);
        void RecalculateProperties(Vault vault, Func<bool> cancelFunction = null);
    }
}
