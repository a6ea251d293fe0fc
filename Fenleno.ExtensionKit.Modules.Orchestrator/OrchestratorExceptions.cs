using System;

namespace Fenleno.ExtensionKit.Modules.Orchestrator
{
    /// <summary>
    /// An orchestrated rule failed (thrown by OrchestratorModuleBase).
    /// </summary>
    public class OrchestratorException : Exception
    {
        public OrchestratorException(string message) : base(message) { }
    }

    /// <summary>
    /// The orchestrated Validator rule refused the object; carries the validator's message.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
