/*
 * Declares an empty abstract base that limits WatermarkFactory to overlay types derived from
 * WordOverlay and adds no members of its own.
 */
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Watermark
{
    public abstract class WordWatermarkFactory<O> : WatermarkFactory<O> where O : WordOverlay
    {
    }
}
