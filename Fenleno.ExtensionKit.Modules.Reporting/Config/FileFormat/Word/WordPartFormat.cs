/*
 * Empty base type shared by the Word format settings classes, so one property can return any of
 * them.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word
{
    [DataContract]
    public class WordPartFormat
    {
    }
}
