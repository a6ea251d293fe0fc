namespace Fenleno.ExtensionKit.Common.OperationExecution
{
    /// <summary> Represents the result of an action that's executed</summary>
    public enum OperationResult
    {
        /// <summary>
        /// NotRun is zero, so an unset result reads as NotRun.
        /// </summary>
        NotRun,
        Succeeded,
        Failed,
        Skipped,
        PartiallySucceeded

    }
}
