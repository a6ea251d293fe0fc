using System.Diagnostics;

namespace Fenleno.ExtensionKit.Common.Constants;

/// <summary>
/// Names and kinds for distributed tracing through System.Diagnostics.
/// </summary>
public static class TraceActivity
{
    private const string GeneralActivitySourceNameVaf = "Fenleno.ExtensionKit.VAF";
    private const string GeneralActivitySourceNameIml = "Fenleno.ExtensionKit.DocumentAi.IML";
    
    //__Activity kind
    public static readonly ActivityKind InternalOperations = ActivityKind.Internal;//  (default) Represents internal operations within an application, as opposed to operations that cross process boundaries.
    public static readonly ActivityKind ExternalRequest = ActivityKind.Client; // Synchronous outbound request (e.g., HTTP call, database operation).

    public static readonly ActivityKind ExternalProducer = ActivityKind.Producer;
    // Asynchronous request that does not expect an immediate response. The message is typically placed in a queue or topic for further processing.
    // Example: Sending a message to a queue or publishing an event in a pub/sub system.

    public static readonly ActivityKind ExternalConsumer = ActivityKind.Consumer;
    // A message consumer: A service that processes messages asynchronously from a queue or pub/sub system.
    // Example: Consuming a message from a queue or subscribing to an event in a pub/sub system.

    //__Activity source
    public static readonly ActivitySource ActivitySource = new (GeneralActivitySourceNameVaf);
    /// <summary>
    /// Source-name arrays for listeners; each holds the same name as the matching ActivitySource.
    /// </summary>
    public static readonly string[] ActivitySourcesVaf = { GeneralActivitySourceNameVaf };
    public static readonly ActivitySource ActivitySourceIml = new (GeneralActivitySourceNameIml);
    public static readonly string[] ActivitySourcesIml = { GeneralActivitySourceNameIml };
}
