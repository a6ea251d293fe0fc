// Stand-in for MFiles.VAF.Extensions.Configuration (not served here): the interface a configuration class
// implements to hand its logging settings to the application base.
using MFiles.VAF.Configuration.Logging;

namespace MFiles.VAF.Extensions.Configuration
{
    /// <summary>A configuration that carries a logging configuration.</summary>
    public interface IConfigurationWithLoggingConfiguration
    {
        ILoggingConfiguration GetLoggingConfiguration();
    }
}
