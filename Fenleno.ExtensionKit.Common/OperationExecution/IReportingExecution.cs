/*
 * Contract for producing a report both as a CSV stream and as an email body.
 */
using System.IO;

namespace Fenleno.ExtensionKit.Common.OperationExecution
{
    public interface IReportingExecution
    {
        Stream GenerateCsvReportStream();

        string GenerateEmailBody();
    }
}
