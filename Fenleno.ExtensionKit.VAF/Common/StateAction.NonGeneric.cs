using System;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Common
{
    /// <summary>
    /// Base for operations run on an object in response to a workflow state change.
    /// </summary>
    public abstract class StateAction
    {
        /// <summary>
        /// Per defined action execute operation on object provided.
        /// </summary>
        /// <param name="objID">Object to operate on.</param>
        /// <param name="vault">Vault used in communications.</param>
        /// <returns>Return ObjVer of operated object.</returns>
        public abstract MFilesAPI.ObjVer ExecuteAction(MFilesAPI.ObjID objID, MFilesAPI.Vault vault);
    }
}
