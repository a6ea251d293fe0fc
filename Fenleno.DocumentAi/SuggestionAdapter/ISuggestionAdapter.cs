using System.Collections.Generic;
namespace Fenleno.DocumentAi.SuggestionAdapter
{

    /// <summary>
    /// Same name as the interface in Fenleno.DocumentAi, but a separate type.
    /// </summary>
    public interface ISuggestionAdapter<in T> 
    {
        IEnumerable<AiSuggestion> ParseSuggestion(T aiTermValue, string aiTermLabel = null, bool dictionaryKey = false);
    }
}
