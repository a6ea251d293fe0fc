/*
 * Same pattern as the single-argument attribute, but the provider type is built with a whole
 * string array. Callers list any number of strings after the type, and these reach the provider's
 * constructor together as one string[] parameter.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonEditor;
using System;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Config
{
    public class ValueOptionsAttributesExt : ValueOptionsAttribute, IStableValueOptionsProvider
    {
        public string[] Args { get; set; }

        /// <summary>
        /// With no extra strings, params yields an empty array, not null, unless null is passed
        /// explicitly.
        /// </summary>
        public ValueOptionsAttributesExt( Type type, params string[] args )
            : base( type )
        {
            this.Args = args;

            if( type == null )
            {
                throw new ArgumentNullException( "type" );
            }

            if( !typeof( IStableValueOptionsProvider ).IsAssignableFrom( type ) )
            {
                throw new ArgumentException( "The type must implement IStableValueOptionsProvider." );
            }

            this.Type = type;
        }

        public IEnumerable<ValueOption> GetOptions( IConfigurationRequestContext context )
        {
            // Args is wrapped in a new object array so it goes in as one string[] constructor
            // argument; since string[] converts to object[], passing it directly would spread each
            // string as a separate argument.
            return (Activator.CreateInstance( this.Type, new object[] { Args } ) as IStableValueOptionsProvider)?.GetOptions( context );
        }
    }
}
