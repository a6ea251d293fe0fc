using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dapper;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Newtonsoft.Json;
using SerilogTimings;
using SerilogTimings.Extensions;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.MParser;
using PropertyValue = MFilesAPI.PropertyValue;


namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    /// <summary>
    /// Base class for modules that work based on property rules.
    /// These modules are module which automatically set/calculate property values.
    /// </summary>
    /// <typeparam name="C">Type of module configuration.</typeparam>
    /// <typeparam name="R">Type of handled property rules.</typeparam>
    public abstract class AutomaticPropertyModule<C, R> : BaseModule<C> where C : EKModuleConfig where R : PropertyBasedRule
    { 
        /// <summary>
        /// This method has to be overridden in descendants.
        /// It has to return a new value for the property.
        /// </summary>
        /// <param name="obj">Object version in which the property value has to be set.</param>
        /// <param name="propertyRule">Property rule with criteria definition.</param>
        /// <returns></returns>
        protected abstract TypedValue CalculateProperty(ObjVerEx obj, R propertyRule);
        /// <summary>
        /// This method has to be overridden in descendants.
        /// It has to return property rules to be used by the module.
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<R> GetEnabledProperties();
        /// <summary>
        /// This method is called in the case of manual recalculation to get rules that should be run in a background action.
        /// Use it if you only want to calculate some of the rules in background, some in event handler.
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<R> GetPropertiesForPeriodicRecalculation();
        
        /// <summary>
        /// Class constructor. Descendants should call this constructor with specifying their module description.
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="name"></param>
        /// <param name="prettyName"></param>
        /// <param name="description"></param>
        protected AutomaticPropertyModule(ushort eventId, string name, string prettyName, string description, IApplicationLicense license, C config)
            : base(eventId, name, prettyName, description, license, config)
        {
            // The command is built once here, so the rules shown in its confirmation and used by
            // its action are the ones GetEnabledProperties returns at construction; later
            // configuration changes do not reach this command.
            Commands.Add(CreateRecalculateCommand());
        }

        /// <summary>
        /// Sets all the empty values for properties that are distinct field in the passed-in object.
        /// </summary>
        /// <param name="obj">Object to set the default values in.</param>
        /// <param name="propertyRules">Property rules.</param>
        /// <param name="currentUserID">Optional value that is used as the user ID to set object user last modifying property value. Use -1 if the user is not defined.</param>
        public void SetDefaultValues(ObjVerEx obj, IEnumerable<R> propertyRules, int currentUserID = -1)
        {
            if (!this.Enabled)
                return;
            IEnumerable<R> rules = propertyRules.Where(r => r.Matches(obj)) ?? new R[0];
            // When no rule matches, nothing is calculated and the object is left untouched.
            if (!rules.Any())
                return;
            // Values are only set on the object; nothing is saved or checked out here, so the
            // caller must save.
            IEnumerable<PropertyValue> values = CalculateProperties(obj, rules) ?? new PropertyValue[0];

            foreach (PropertyValue propertyValue in values)
                obj.SetProperty(propertyValue);
        }

        public void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> propertyRules, int currentUserID)
        {
            using (var op = Operation
                .At(Serilog.Events.LogEventLevel.Debug)
                .Begin("Executing {Module} event handler action for object {Obj}",Name, obj?.UniqueObjectID()).EnrichWith("ModuleName", Name))
            {
                if (!Enabled)
                {
                    op.Cancel();
                    return;
                }

                // Errors are logged as warnings and not rethrown, so a failing rule never stops
                // the event that triggered it; the operation is still completed.
                try
                {
                    Execute(obj, propertyRules.Where(r => r.Matches(obj)), ExecutionContext.EventHandler, currentUserID);
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Error in {Module} module on source object {Obj}.", Name, obj?.UniqueObjectID());
                }

                op.Complete();
            }
        }


        public void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<R> propertyRules)
        {
            using var op = Operation.At(Serilog.Events.LogEventLevel.Debug)
                .Begin("Executing {Module} background action for object {Obj}", Name, objID?.UniqueObjectID()).EnrichWith("ModuleName", Name);

            if (!Enabled)
            {
                op.Cancel();
                return;
            }

            try
            {
                // Always loads the latest version of the object, so a background run sees changes
                // made after it was queued.
                ObjVerEx obj = new(vault, vault.ObjectOperations.GetLatestObjVer(objID, false, false));
                Execute(obj, propertyRules.Where(r => r.Matches(obj)), ExecutionContext.Background);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error in {Module} module on source object {Obj}.", Name, objID?.UniqueObjectID());
            }

            op.Complete();
        }

        /// <summary>
        /// Runs the calculation based on the matched property rules.
        /// </summary>
        /// <param name="obj">Recalculated object.</param>
        /// <param name="executionContext">Type of module execution (EventHandler or Background).</param>
        /// <param name="currentUserID">User ID which should be reported as last modifying user. Use -1 when not needed (e.g. in background action or unknown user).</param>
        /// <param name="propertyRules">List of property rules.</param>
        protected void Execute(ObjVerEx obj,  IEnumerable<R> propertyRules, ExecutionContext executionContext, int currentUserID= -1)
        {
            if (!Enabled)
                return;
            // Rules are filtered by Matches again here, so callers that passed already filtered
            // rules are checked twice; a rule that does not match the object never runs.
            IEnumerable<R> rules = propertyRules.Where(r => r.Matches(obj)) ?? new R[0];
            if (!rules.Any())
                return;
            if (executionContext == ExecutionContext.EventHandler)
            {
                //immediately execute all property changes
                ExecuteMatchedRules(obj, currentUserID, rules);
            }
            else if (executionContext == ExecutionContext.Background)
            {
                //we do not do save of the object in background as multiple modules could run in one background action
                //and therefore we would save object numerous times
                this.ExecuteExtMethod<AutomaticPropertyModuleExtMethodInput>(Key + "Rule", 
                    new(rules?.Select(rule => (rule as PropertyBasedRule)?.Property), obj, currentUserID), obj.ObjID, obj.Vault);
            }
        }

        /// <summary>
        /// Executes the given property rules and changes the properties in the given object.
        /// </summary>
        /// <param name="obj">Object whose properties will be changed.</param>
        /// <param name="currentUserID">Optional value that is used as the user ID to set object user last modifying property value. Use -1 if the user is not defined.</param>
        /// <param name="matchedPropertyRules">List of property rules which match the object.</param>
        public void ExecuteMatchedRules(ObjVerEx obj, int currentUserID, IEnumerable<R> matchedPropertyRules)
        {
            // Check-out, save and modified-by update happen only when at least one property value
            // actually changes, so an unchanged object gets no new version.
            if ((CalculateProperties(obj, matchedPropertyRules) ?? new PropertyValue[0]) is var calculatedProperties && calculatedProperties.Any())
            {
                // The returned flag records whether this call did the check-out;
                // EndRequireCheckedOut gets it so only a check-out started here is ended here.
                bool checkedOut = obj.StartRequireCheckedOut();
                try
                {
                    foreach (PropertyValue propertyValue in calculatedProperties)
                        obj.SetProperty(propertyValue);

                    obj.SaveProperties(null);
                    // Runs after SaveProperties so the last-modified-by value reflects the given user
                    // instead of the account that saved; -1 means no user is set.
                    obj.TrySetModifiedBy(currentUserID);
                    obj.EndRequireCheckedOut(checkedOut, currentUserID);
                }
                catch
                {
                    if (checkedOut)
                        obj.Vault.ObjectOperations.UndoCheckout(obj.ObjVer);
                    throw;
                }
                Log.Verbose("Property rules have changed object {Obj}.", obj?.UniqueObjectID());
            }
            else
            {
                Log.Verbose("Property rules have not changed any properties on object {Obj}.", obj?.UniqueObjectID());
            }
        }


        /// <summary>
        /// Calculates all new values for the properties configured in the specified property rules.
        /// Properties whose new value is the same as the old one are not returned. <br/>
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propertyRules"></param>
        /// <returns></returns>
        private IEnumerable<PropertyValue> CalculateProperties(ObjVerEx obj, IEnumerable<R> propertyRules)
        {
            List<PropertyValue> result = new List<PropertyValue>();

            foreach (R rule in propertyRules ?? new List<R>())
            {
                PropertyValue currentValue = obj.GetProperty(rule.Property);
                TypedValue oldValue = currentValue != null ? currentValue.Value as TypedValue : null;
                TypedValue newValue = CalculateProperty(obj, rule);
                // An empty result is replaced by the rule's default only when the default's mode
                // is AlwaysOverwrite; otherwise the empty value is kept and still compared with
                // the old one.
                if (newValue == null || newValue.IsNULL() || newValue.IsUninitialized())
                {
                    if (rule.DefaultValue != null && rule.DefaultValue.Mode == TypedValueSettingMode.AlwaysOverwrite)
                    {
                        newValue = rule.DefaultValue.CreateStaticPropertyValue(rule.Property.ID, obj.Vault).TypedValue;
                    }
                }

                // Both null, or equal by CompareTo, means no change and the property is skipped; a
                // null on just one side counts as a change.
                if((oldValue == null && newValue == null) || (oldValue != null && newValue != null && oldValue.CompareTo(newValue) == 0))
                    continue;

                Log.Verbose("Old value of property {PropID} on object {Obj} differs from its new value. Old value: {OldValue}, new value: {NewValue}.",
                    rule.Property, obj?.UniqueObjectID(), oldValue?.DisplayValue, newValue?.DisplayValue);
                result.Add(new PropertyValueClass()
                {
                    PropertyDef = rule.Property.ID,
                    TypedValue = newValue,
                    Value = newValue
                });
            }
            return result;
        }

        /// <summary>
        /// Execute the recalculation of the rules for all objects that match them in the specified vault.
        /// </summary>
        /// <param name="vault">Vault where to search.</param>
        /// <param name="rules">Rules for the recalculation.</param>
        public void Recalculate(Vault vault, IEnumerable<R> rules)
        {
            using var op = Operation.At(Serilog.Events.LogEventLevel.Debug)
                .Begin("Property recalculation").EnrichWith("ModuleName", Name);
            if (!Enabled)
            {
                op.Cancel();
                return;
            }

            Log.Verbose("Getting objects for property recalculation.");
            IEnumerable<ObjVerEx> objects = GetObjectsForRecalculation(vault, rules);
            // Count() walks the whole set once before the loop walks it again.
            Log.Verbose("Recalculating properties in {ObjCount} objects.", objects.Count());

            // Each object is handled in its own try block, so one failure is logged and the rest
            // of the objects are still recalculated.
            foreach (var obj in objects)
                try
                {
                    // Recalculation uses the background path, so no object is saved directly from
                    // this loop.
                    this.Execute(obj: obj, rules, ExecutionContext.Background);
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Error recalculationg properties for object {Obj}.", obj.UniqueObjectID());
                }

            op.Complete();                     
        }

        /// <summary>
        /// Returns all objects which they property value might need to be changed.
        /// </summary>
        /// <param name="vault">Vault where to search.</param>
        /// <param name="propertyRules">Rules to recalculate.</param>
        /// <returns></returns>
        protected IEnumerable<ObjVerEx> GetObjectsForRecalculation(Vault vault, IEnumerable<R> propertyRules)
        {
            // A HashSet merges results from several rules so an object found by more than one
            // search is queued once, as far as ObjVerEx equality allows.
            HashSet<ObjVerEx> hash = new HashSet<ObjVerEx>();
            foreach (R rule in propertyRules)
            {
                // Finds every non-deleted object where the rule's property is present; the rule's
                // Matches criteria are applied later, in Execute.
                List<ObjVerEx> list = new MFSearchBuilder(vault)
                    .Deleted(false)
                    .PropertyNotMissing(rule.Property).FindEx(MFSearchFlags.None);
                foreach (ObjVerEx objVerEx in list ?? new List<ObjVerEx>())
                    hash.Add(objVerEx);
            }
            return hash;
        }

        private CustomDomainCommand CreateRecalculateCommand()
        {
            IEnumerable<R> enabledProperties = this.GetEnabledProperties();
            return new CustomDomainCommand()
            {
                ID = "runOnce" + Key + "Cmd",
                DisplayName = "Recalculate properties",
                Blocking = false,
                ConfirmMessage = ConfrmMessage(enabledProperties),
                Execute = (c, o) => this.Recalculate(c.Vault,  enabledProperties)
            };
        }

        private string ConfrmMessage(IEnumerable<R> props)
        {
            // With no configured rules the confirmation only reports that and the command would
            // find no objects.
            if (!props.Any())
                return "No properties configured.";
            else 
                return "Are you sure?\nThe following properties will recalculated:\n"
                     + string.Join("\n", props?.Select(p => (p as PropertyBasedRule)?.Property));
        }
    }
}
