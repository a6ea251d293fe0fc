/*
 * Exposes a service's AI models grouped by action, extract or classify.
 */
using System.Collections.Generic;

namespace Fenleno.DocumentAi
{
    public interface IAiService
    {
        Dictionary<AiActionType, List<IAiModel>> Models { get; }
    }
}
