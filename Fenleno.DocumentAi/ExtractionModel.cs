/*
 * Contract for extraction models: identity, produced terms, supported sources and extensions, and
 * a method that turns a document and optional input terms into suggestions, any of which may be
 * null.
 */
using System.Collections.Generic;

namespace Fenleno.DocumentAi;

public abstract class ExtractionModel : IAiModel
{
    public abstract string ServiceKey { get; }
    public abstract string ModelId { get; }
    public abstract string[] OutputTerms { get; }
    public abstract AiModelTermSource[] SupportedPropertySources { get; }
    public abstract string[] SupportedFileExtensions { get; }

    public abstract IEnumerable<AiSuggestion?> ExtractDocumentMetadata(AiDocument document, IEnumerable<AiInputTerm?>? inputTerms = null, string systemInstructions = "");
    public abstract string[] DocumentTypes { get; }
}
