/*
 * Base for converters that turn one AiSuggestion of data type T into zero or more K values.
 */
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure
{
    public abstract class AzureSuggestionAdapter<T, K> : ISuggestionConverter<T, K>
    {
        public abstract IEnumerable<K> ConvertSuggestion(AiSuggestion aiSuggestion, T dataType, string overrideSuggestionName = "");
    }
}
