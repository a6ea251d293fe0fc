using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonEditor;
using System;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.VAF.Orchestrator.Configuration
{
    /// <summary>
    /// Extended ValueOptionsAttribute that accepts an arbitrary argument
    /// to forward to the options provider constructor.
    /// </summary>
    public class ValueOptionsAttributeExt : ValueOptionsAttribute, IStableValueOptionsProvider
    {
        private string _arg;

        /// <summary>
        /// A string argument passed to the options provider constructor.
        /// </summary>
        public string Arg
        {
            get => this._arg;
            set => this._arg = value;
        }

        /// <summary>
        /// Initializes a new instance that instantiates the specified options
        /// provider type with an arbitrary string argument.
        /// </summary>
        /// <param name="type">Type of the options provider. Must implement <see cref="IStableValueOptionsProvider" />.</param>
        /// <param name="arg">Argument passed to the provider constructor.</param>
        public ValueOptionsAttributeExt(Type type, string arg) : base(type)
        {
            this.Arg = arg;

            // These checks run after base(type) has already received the type, so a null or wrong
            // type reaches the base constructor before being rejected here.
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (!typeof(IStableValueOptionsProvider).IsAssignableFrom(type))
                throw new ArgumentException("The type must implement IStableValueOptionsProvider.");

            // Assigned again after validation so Type holds the checked value.
            this.Type = type;
        }

        public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
        {
            // The provider type needs a public constructor taking one string; a type with only a
            // parameterless constructor throws MissingMethodException here, so Arg is always
            // passed even when null.
            var provider = (IStableValueOptionsProvider)Activator.CreateInstance(this.Type, this.Arg);
            return provider?.GetOptions(context);
        }
    }
}
