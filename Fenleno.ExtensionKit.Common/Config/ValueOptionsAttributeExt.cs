/*
 * Configuration attribute that supplies value options through a provider type built with one
 * string argument. The constructor checks that the type implements IStableValueOptionsProvider.
 * Each GetOptions call creates a fresh instance, passing Arg to its constructor, and forwards the
 * request context to it.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonEditor;
using System;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Config
{
    public class ValueOptionsAttributeExt : ValueOptionsAttribute, IStableValueOptionsProvider
    {
        public string Arg { get; set; }

        public ValueOptionsAttributeExt( Type type, string arg )
            : base( type )
        {
            this.Arg = arg;

            if( type == null )
            {
                throw new ArgumentNullException( "type" );
            }

            // The cast in GetOptions relies on this check; without it a wrong type would make
            // GetOptions return null instead of failing here.
            if( !typeof( IStableValueOptionsProvider ).IsAssignableFrom( type ) )
            {
                throw new ArgumentException( "The type must implement IStableValueOptionsProvider." );
            }

            this.Type = type;
        }

        public IEnumerable<ValueOption> GetOptions( IConfigurationRequestContext context )
        {
            // The provider type needs a public constructor taking a single string; a new instance
            // is created on every call, so no state carries over between requests.
            return (Activator.CreateInstance( this.Type, this.Arg ) as IStableValueOptionsProvider)?.GetOptions( context );
        }
    }
}
