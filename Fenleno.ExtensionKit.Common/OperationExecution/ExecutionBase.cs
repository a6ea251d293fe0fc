using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.OperationExecution
{
    /// <summary>
    /// Contains the result and a message in case of a specific object failure.
    /// </summary>
    public class OperationResultObject
    {
        private OperationResult operationResult;
        private string errorMessage;

        /// <summary>
        /// Result of a specific object's execution.
        /// </summary>
        public OperationResult OperationResult { get => this.operationResult; set => this.operationResult = value; }

        /// <summary>
        /// Error message of a specific object's execution.
        /// </summary>
        public string ErrorMessage { get => this.errorMessage; set => this.errorMessage = value; }

        /// <summary>
        /// Constructor, which sets the values accordingly.
        /// </summary>
        /// <param name="operationResult">The result of a specific object's exectuion.</param>
        /// <param name="errorMessage">The error message of a specific object's execution.</param>
        public OperationResultObject(OperationResult operationResult, string errorMessage)
        {
            this.OperationResult = operationResult;
            this.ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Serves as a base for implementing execution classes.
    /// </summary>
    /// <typeparam name="T">Type for an object that needs to store the execution results.</typeparam>
    public abstract class ExecutionBase<T>
    {
        /// <summary>
        /// Shared by all executions, so log lines from every subclass appear under this class's
        /// logger name.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private Dictionary<string, OperationResult> results;
        private readonly List<T> items;
        private readonly string itemType;
        private readonly string operation;

        /// <summary>
        /// Returns a string for the object's key.
        /// </summary>
        /// <param name="item">Specific item.</param>
        /// <returns></returns>
        public abstract string GetKey(T item);

        /// <summary>
        /// Holds the results of the execution.
        /// </summary>
        public Dictionary<string, OperationResult> Results
        {
            get
            {
                // The dictionary is built on first access instead of in the constructor. GetKey is
                // abstract, and calling it from the base constructor would run the override before
                // the derived constructor has finished.
                if (this.results == null)
                {
                    this.results = new Dictionary<string, OperationResult>();
                    if (this.Items != null)
                    {
                        foreach (T item in this.Items)
                        {
                            string key = this.GetKey(item);
                            // Items with a blank key are never tracked. Items with the same key
                            // share one entry, so the result count can be lower than Items.Count.
                            if (!string.IsNullOrWhiteSpace(key))
                            {
                                this.results[key] = OperationResult.NotRun;
                            }
                        }
                    }
                }
                return this.results;
            }
        }

        /// <summary>
        /// Holds the items for an execution.
        /// </summary>
        public List<T> Items => this.items;

        /// <summary>
        /// Holds the type for the items in Items.
        /// </summary>
        public string ItemType => this.itemType;

        /// <summary>
        /// Gets the name for the execution's operation.
        /// </summary>
        public string Operation => this.operation;

        /// <summary>
        /// Constructor. Used for setting the execution's operation and the items that need to be executed. 
        /// </summary>
        /// <param name="items">An enumerable of items.</param>
        /// <param name="operation">The operation for executing the items in <c>items</c>.</param>
        /// <param name="item">The type of a single object.</param>
        protected ExecutionBase(IEnumerable<T> items, string operation, string item)
        {
            // The fallbacks keep the generated log templates and messages well-formed when callers
            // pass null.
            this.operation = operation ?? "Execution";
            this.itemType = item ?? "item";
            // The items are copied into a new list, so later changes to the source enumerable do
            // not change Items. A null source becomes an empty list.
            this.items = items?.ToList() ?? new List<T>();
        }

        /// <summary>
        /// Sets the specific object's execution result.
        /// </summary>
        /// <param name="obj">The specific object.</param>
        /// <param name="operationResult">The operation result.</param>
        public virtual void SetObjectOperationResult(T obj, OperationResult operationResult, string reason = null)
        {
            // A blank key drops the result without any notice. A key not present in Items adds a
            // new entry rather than failing.
            string key = this.GetKey(obj);
            if (!string.IsNullOrWhiteSpace(key))
            {
                // Results is used instead of the field so that the dictionary is seeded with
                // NotRun for every item before this result is written.
                this.Results[key] = operationResult;
            }
        }

        /// <summary>
        /// Logs the execution's number of objects, which the execution needs to be run on.
        /// </summary>
        public void LogObjectOperationDebug()
        {
            // This check only chooses the singular or plural wording of the log message.
            if (this.Items?.Count() == 1)
            {
                // Placeholder names are built from Operation, so Operation must be usable as a
                // structured-logging property name. For example, "Delete" gives
                // {ObjectsForDeleteCount}.
                logger.Trace("There is {ObjectsFor" + Operation + "Count} " + ItemType + " for " + Operation + ": {ObjectsFor" + Operation + "}.", this.Items?.Count() ?? 0, Items);
                return;
            }
            logger.Trace("There are {ObjectsFor" + Operation + "Count} " + ItemType + "s for " + Operation + ": {ObjectsFor" + Operation + "}.", this.Items?.Count() ?? 0, Items);
        }

        /// <summary>
        /// Logs the execution's statistics on how the execution went. 
        /// </summary>
        public virtual void LogObjectOperationResults()
        {
            // The first count is taken from Items, while the other four come from Results. Because
            // of blank or duplicate keys, the five numbers need not add up.
            logger.Info(
            "Out of {ObjectsFor" + Operation + "Count} " + ItemType?.ToLower() + "s that were found, " + Operation?.ToLower() + " succeeded for {Objects" + Operation + "SucceededCount} " + ItemType?.ToLower() + "s, failed for {Objects" + Operation + "FailedCount} " + ItemType?.ToLower() + "s, was skipped for {Objects" + Operation + "SkippedCount} " + ItemType?.ToLower() + "s and was not run for {Objects" + Operation + "NotRunCount} " + ItemType?.ToLower() + "s.",
                Items?.Count() ?? 0,
                Results?.Count(r => r.Value == OperationResult.Succeeded),
                Results?.Count(r => r.Value == OperationResult.Failed),
                Results?.Count(r => r.Value == OperationResult.Skipped),
                Results?.Count(r => r.Value == OperationResult.NotRun));
        }
    }

    /// <summary>
    /// Implements an execution base for a string based execution.
    /// </summary>
    public class StringBasedExecution : ExecutionBase<string>
    {
        /// <summary>
        /// Constructor, which sets the values accordingly.
        /// </summary>
        /// <param name="items">An IEnumerable of items.</param>
        /// <param name="operation">Operation for the items.</param>
        /// <param name="item">Type for the item.</param>
        public StringBasedExecution(IEnumerable<string> items, string operation = "Execution", string item = "item") : base(items, operation, item)
        {

        }

        /// <summary>
        /// Gets the item's key.
        /// </summary>
        /// <param name="item">A specified item.</param>
        /// <returns>The item's key.</returns>
        public override string GetKey(string item)
        {
            // The string itself is the key, so null, empty or whitespace strings are not tracked,
            // and equal strings share one result.
            return item;
        }
    }

    /// <summary>
    /// Implements an execution base for an object based execution.
    /// </summary>
    public class ObjectBasedExecution : ExecutionBase<ObjVerEx>
    {
        /// <summary>
        /// Constructor, which sets the values accordingly.
        /// </summary>
        /// <param name="items">An IEnumerable of objects.</param>
        /// <param name="operation">Operation for the objects.</param>
        /// <param name="item">Type for an object.</param>
        public ObjectBasedExecution(IEnumerable<ObjVerEx> items, string operation = "Execution", string item = "object") : base(items, operation, item)
        {

        }

        /// <summary>
        /// Returns the specific object's key.
        /// </summary>
        /// <param name="item">A specific object.</param>
        /// <returns></returns>
        public override string GetKey(ObjVerEx item)
        {
            // A null object gives a null key, and that object is then ignored by Results and
            // SetObjectOperationResult.
            return item?.TryGetObjVerString();
        }
    }
}
