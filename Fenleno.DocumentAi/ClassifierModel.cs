/*
 * Base for classifier models, which report their result under two fixed term names: the suggested
 * class and its confidence. These names are exposed through OutputTerms and the FromOutputTerms
 * source.
 */
using System;
using System.Collections.Generic;

namespace Fenleno.DocumentAi;

public abstract class ClassifierModel : IAiModel
{
    public abstract string ServiceKey { get; }
    public abstract string ModelId { get; set; }
    public const string Classification = "AI suggested classification";
    public const string ClassConfidence = "AI classification confidence";
    public abstract string[] SupportedFileExtensions { get; }

    public abstract IEnumerable<AiSuggestion> ClassifyDocument(AiDocument document, string? systemInstructions = null, IEnumerable<AiDocument>? examples = null);

    public virtual string[] CreateOutputTerms(string[] termsTemplate, Dictionary<string, string[]>? subtermsDict = null)
    {
        // OutputTerms is set at construction to the two constant names, so this returns that pair.
        return OutputTerms ?? termsTemplate ?? Array.Empty<string>();
    }

    public string[] OutputTerms { get; } = new[] { Classification, ClassConfidence };

    /// <summary>
    /// A new array is created on each access.
    /// </summary>
    public AiModelTermSource[] SupportedPropertySources => new[] { AiModelTermSource.FromOutputTerms };
    public abstract string[] DocumentTypes { get; set; }
}
