/*
 * Two contravariant contracts: one turns a source field into AI suggestions, the other converts a
 * suggestion into output items for a given data type.
 */
using System.Collections.Generic;

namespace Fenleno.DocumentAi
{
    public interface ISuggestionAdapter<in T>
    {
        IEnumerable<AiSuggestion> ParseSuggestion(T documentField, string label = null, bool dictionaryKey = false);
    }

    public interface ISuggestionConverter<in T, out K>
    {
        IEnumerable<K> ConvertSuggestion(AiSuggestion aiSuggestion, T dataType, string overrideSuggestionName = "");
    }
}
