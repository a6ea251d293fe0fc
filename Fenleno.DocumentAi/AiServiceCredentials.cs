/*
 * Contract for a service's endpoint, API key and validity check.
 */
namespace Fenleno.DocumentAi;

public abstract class AiServiceCredentials
{
    public abstract string Endpoint { get; set; }
    public abstract string ApiKey { get; set; }

    public abstract bool IsValid();
}
