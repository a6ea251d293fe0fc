using Fenleno.DocumentAi.Constants;
using Newtonsoft.Json.Linq;

namespace Fenleno.DocumentAi
{
    /// <summary>
    /// Kind of work a model performs on a document.
    /// </summary>
    public enum AiActionType
    {
        Extract,
        Classify,
    }

    /// <summary>
    /// Where a model takes the property names it fills.
    /// </summary>
    public enum AiModelTermSource
    {
        FromPrebuiltTerms,
        FromOutputTerms,
        FromInputTerms,
    }

    /// <summary>
    /// Represents an AI model that can be used for document processing tasks
    /// such as extraction or classification.
    /// </summary>
    public interface IAiModel
    {
        /// <summary>Service or provider key of the AI model (e.g., Azure, OpenAI).</summary>
        string ServiceKey { get; }

        /// <summary>Unique identifier of the model (e.g., "greek-invoice-v2.1.0").</summary>
        string ModelId { get; }

        /// <summary>What this model produces (e.g., invoice, prescription, form).</summary>
        string[] OutputTerms { get; }

        /// <summary>Source of properties used by the model (prebuilt terms, output terms, or input terms).</summary>
        AiModelTermSource[] SupportedPropertySources { get; }

        /// <summary>
        /// Extensions the model accepts.
        /// </summary>
        string[] SupportedFileExtensions { get; }

        /// <summary>
        /// Document types the model handles.
        /// </summary>
        string [] DocumentTypes { get; }
    }
}
