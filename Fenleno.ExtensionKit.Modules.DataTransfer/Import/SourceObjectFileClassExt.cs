/*
 * API source file that also records the remote path it came from.
 */
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import
{
    public class SourceObjectFileClassExt : SourceObjectFileClass
    {
        public string RemoteFilePath { get; set; }
    }
}
