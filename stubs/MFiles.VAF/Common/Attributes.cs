// Stand-in for the MFiles.VAF attributes that mark event handlers, vault extension methods and
// state actions ([EventHandler], [VaultExtensionMethod], [StateAction], [PropertyCustomValue]).
// VaultApplicationBase reads them by reflection and dispatches the in-memory vault's events to them.
using System;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    /// <summary>Marks a method (void or string, taking EventHandlerEnvironment) as a handler of a vault event.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public partial class EventHandlerAttribute : Attribute
    {
        public EventHandlerAttribute(MFEventHandlerType eventType) { EventType = eventType; }
        public MFEventHandlerType EventType { get; }
        /// <summary>Object type ID (-1 = any); callers pass the ID.</summary>
        public int ObjectType { get; set; } = -1;
        /// <summary>Class alias or ID ("" = any).</summary>
        public string Class { get; set; }
        /// <summary>Free event name (advanced handlers).</summary>
        public string Event { get; set; }
        public int Priority { get; set; }
    }

    /// <summary>Marks a method as the handler of a vault extension method.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public partial class VaultExtensionMethodAttribute : Attribute
    {
        public VaultExtensionMethodAttribute(string methodName) { MethodName = methodName; }
        public string MethodName { get; }
        public MFVaultAccess RequiredVaultAccess { get; set; } = MFVaultAccess.MFVaultAccessNone;
        public bool HideFromDashboard { get; set; }
    }

    /// <summary>Marks a method as a workflow state action: run when an object enters a state whose alias matches.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public partial class StateActionAttribute : Attribute
    {
        public StateActionAttribute(string alias) { Alias = alias; }
        public StateActionAttribute(string alias, Type configurationType) { Alias = alias; ConfigurationType = configurationType; }
        public string Alias { get; }
        public Type ConfigurationType { get; }
    }

    /// <summary>Marks a method as the calculator of a property's value on check-in (by property alias).</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public partial class PropertyCustomValueAttribute : Attribute
    {
        public PropertyCustomValueAttribute(string propertyAlias) { PropertyAlias = propertyAlias; }
        public string PropertyAlias { get; }
    }
}
