/*
 * Extends the restore-from-PDF action: it runs the inherited restore on the object, then a PDF
 * conversion, and returns the object version that the conversion produces.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.AutoWatermark;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Config;
using Fenleno.ExtensionKit.VAF.Logging;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Actions
{
    public class RemoveWatermarkAndSignatureAction : RestoreFromPdfAction
    {
        public RemoveWatermarkAndSignatureAction(Configuration config, Log log )
            : base(config, log)
        {

        }

        public override ObjVer ExecuteAction(ObjID objID, Vault vault)
        {
            // The version returned by the restore step is discarded, so callers only see the
            // result of the conversion below.
            base.ExecuteAction(objID, vault);
            // The conversion is built with the "*.*" pattern and this action's configuration and
            // log.
            var convert = new ConvertToPdfAction("*.*", this.Config, Log);
            return convert.ExecuteAction(objID, vault);
        }
    }
}
