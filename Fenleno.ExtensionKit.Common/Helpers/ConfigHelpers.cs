namespace Fenleno.ExtensionKit.Common.Helpers
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Runtime.Serialization;

    using MFiles.VAF.Configuration;

    using MFU = MFiles.VAF.Configuration;
    using MFO = MFilesAPI;

    /// <summary>
    /// Class containing helper methods for handling Vault Application Framework configurations.
    /// </summary>
    public static class ConfigHelpers
    {
		/// <summary>
		/// Restore all the insufficiently restored object references with their respective Vault instances.
		/// </summary>
		/// <param name="obj">Object to resolve.</param>
		/// <param name="vault">Vault instance.</param>
		public static void Resolve(
            this object obj,
            MFO.Vault vault)
        {
            // A null vault makes the whole walk a no-op, since every reference needs it to be
            // resolved.
            if (obj == null || vault == null)
            {
                return;
            }

            // Loop over all properties.
            var props = obj.GetType().GetProperties();
            // Properties are walked recursively with no record of visited objects, so a cycle
            // between configuration objects would recurse without end.
            for (var i = 0; i < props.Length; i ++)
            {
                var prop = props[i];

				// Do not do anything for strings, value types
				// or object which are not serialized.
				if (prop.PropertyType == typeof(string) ||
					prop.PropertyType.IsValueType ||
					!prop.IsDataMember())
				{
					continue;
				}

				// Is it a reference to some M-Files object?
				if (prop.PropertyType == typeof(MFIdentifier))
                {
                    ResolveMFIdentifier(obj, vault, prop);
                }
                else if (typeof(IEnumerable).IsAssignableFrom(prop.PropertyType))
                {
                    // Lets also support collections.
                    ResolveEnumerable(obj, vault, prop);
                }
                else
                {
                    // No, so do re-looping for child member.
                    ResolveObject(obj, vault, prop);
                }
            }
        }

		/// <summary>
		/// Resolves the given object.
		/// </summary>
		/// <param name="obj">Object to resolve.</param>
		/// <param name="vault">Vault instance.</param>
		/// <param name="property">Property to use.</param>
		private static void ResolveObject(
			object obj,
			MFO.Vault vault,
			System.Reflection.PropertyInfo property)
        {
            // Getter exceptions and any failure in the nested walk are ignored, so a faulty child
            // member never stops its siblings from being resolved.
            try
            {
                var item = property?.GetValue(obj);
                if (item == null)
                {
                    return;
                }

                Resolve(item, vault);
            }
            catch (Exception)
            {
                // Ignore all exceptions
            }
        }

		/// <summary>
		/// Resolves the given object.
		/// </summary>
		/// <param name="obj">Object to resolve.</param>
		/// <param name="vault">Vault instance.</param>
		/// <param name="property">Property to use.</param>
		private static void ResolveEnumerable(
			object obj,
			MFO.Vault vault,
			System.Reflection.PropertyInfo property)
        {
            var typedCollection = property?.GetValue(obj, null) as IEnumerable;
            if (typedCollection == null)
            {
                return;
            }

            var propType = GetPropertyMfType(property);

			// Resolve child references.
			var enumerator = typedCollection.GetEnumerator();
			// The enumerator is disposed in finally so that an exception while walking still
			// releases it, matching what foreach does.
			try
			{
				while (enumerator.MoveNext())
				{
					var item = enumerator.Current;
					// Without an M-Files attribute the items are walked as complex objects; with
					// one, each item is treated as an identifier, and items that are not
					// MFIdentifier become null and are skipped.
					if (propType == null)
					{
						// Complex type.
						Resolve(item, vault);
					}
					else
					{
						// Aliases.
						ResolveMFIdentifier(item as MFIdentifier, vault, propType);
					}
				}
			}
			finally
			{
				(enumerator as IDisposable)?.Dispose();
			}
        }

		/// <summary>
		/// Resolves the given object.
		/// </summary>
		/// <param name="obj">Object to resolve.</param>
		/// <param name="vault">Vault instance.</param>
		/// <param name="property">Property to use.</param>
		private static void ResolveMFIdentifier(
			object obj,
			MFO.Vault vault,
			System.Reflection.PropertyInfo property)
        {
            var mfType = GetPropertyMfType(property);
            var mfIdentifier = property?.GetValue(obj, null) as MFIdentifier;

            // An MFIdentifier property without an M-Files attribute has no target type and is left
            // as it is.
            if (mfType != null && mfIdentifier != null)
            {
                ResolveMFIdentifier(mfIdentifier, vault, mfType);
            }
        }

		/// <summary>
		/// Resolves the given MFIdentifier instance.
		/// </summary>
		/// <param name="item">MFIdentifier instance.</param>
		/// <param name="vault">Vault instance.</param>
		/// <param name="targetType">Type of the target object.</param>
		/// <param name="forceRefresh">True to support forcing refresh.</param>
		private static void ResolveMFIdentifier(
			MFIdentifier item,
			MFO.Vault vault,
			Type targetType,
			bool forceRefresh = false)
        {
			// If item cannot be resolved, don't do anything.
			if (item == null ||
				item.IsEmpty ||
				item.IsResolved)
			{
				return;
			}

            try
            {
                // Resolution failures are swallowed so that one unresolvable reference leaves the
                // rest of the configuration intact and the item stays unresolved.
                item.Resolve(vault, targetType, forceRefresh);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resolve all the references to given environments by using the given environments configuration.
        /// </summary>
        /// <param name="obj">Object to resolve.</param>
        /// <param name="supportedEnvironments">Supported environments.</param>
        /// <param name="env">Environment to use.</param>
        public static void ResolveEnvironmentAlias(
            this object obj,
            System.Collections.Generic.IEnumerable<EnvironmentAliasAndType> supportedEnvironments,
            Fenleno.ExtensionKit.Common.Config.Environments.EnvironmentsConfiguration env)
        {
            // A null environments configuration stops the whole walk, not only the alias
            // replacement.
            if (obj == null || env == null)
            {
                return;
            }

            // Loop over all properties.
            var props = obj.GetType().GetProperties();
            for (int i = 0; i < props.Length; i ++)
            {
                var prop = props[i];

				// we only need to check these properties...
				if (!prop.IsDataMember())
				{
					continue;
				}

				// Is it an environment alias?
				if (prop.PropertyType == typeof(string))
                {
                    // A null list of supported environments means no alias is replaced, though
                    // nested members are still walked.
                    foreach (var supportedEnvironment in supportedEnvironments ?? Enumerable.Empty<EnvironmentAliasAndType>())
                    {
                        if (supportedEnvironment == null)
                        {
                            continue;
                        }

                        // The alias match is on the property name: a string property named like an
                        // entry's Alias has its sibling property named after the entry's Type.Name
                        // set. Example: with Alias "TargetEnv" and a type named
                        // "EnvironmentSettings", the value of TargetEnv picks the environment
                        // stored into the EnvironmentSettings property.
                        var matchingEnvField = prop?.Name != supportedEnvironment?.Alias
                            ? null
                            : props
                                .FirstOrDefault(f => f.Name == supportedEnvironment.Type.Name);

                        if (matchingEnvField != null)
                        {
                            // The alias name and the current string value together select the
                            // environment; whatever this returns, including null, overwrites the
                            // target property.
                            var retrievedEnv = env.GetByTypeAndAlias(supportedEnvironment?.Alias, (prop?.GetValue(obj) as string));

                            if (matchingEnvField != null)
                            {
                                matchingEnvField.SetValue(obj, retrievedEnv);
                            }
                        }
                    }                        
                }

                // String properties also reach this check, and string implements IEnumerable, so
                // each one goes on to ResolveEnvironmentEnumerable and its characters are visited
                // as items.
                if (typeof(IEnumerable).IsAssignableFrom(prop.PropertyType))
                {
                    // Lets also support collections.
                    ResolveEnvironmentEnumerable(obj, prop, supportedEnvironments, env);
                }
                else
                {
                    // No, so do re-looping for child member.
                    ResolveEnvironmentObject(obj, prop, supportedEnvironments, env);
                }
            }
        }

		/// <summary>
		/// Resolve the given object.
		/// </summary>
		/// <param name="obj">Object to resolve.</param>
		/// <param name="property">Property to use.</param>
		/// <param name="supportedEnvironments">Supported environments.</param>
		/// <param name="env">Environment to use.</param>
        private static void ResolveEnvironmentObject(
			object obj,
            System.Reflection.PropertyInfo property,
			System.Collections.Generic.IEnumerable<EnvironmentAliasAndType> supportedEnvironments,
			Fenleno.ExtensionKit.Common.Config.Environments.EnvironmentsConfiguration env)
        {
            // Exceptions in nested members are ignored so that one failing child does not stop the
            // remaining properties.
            try
            {
                var item = property?.GetValue(obj);
                if (item == null)
                {
                    return;
                }

                ResolveEnvironmentAlias(item, supportedEnvironments, env);
            }
            catch (Exception)
            {
                // Ignore all exceptions
            }
        }

		/// <summary>
		/// Resolve the given enumerable.
		/// </summary>
		/// <param name="obj">Object to resolve.</param>		
		/// <param name="property">Property to use.</param>
		/// <param name="supportedEnvironments">Supported environments.</param>
		/// <param name="env">Environment to use.</param>
		private static void ResolveEnvironmentEnumerable(
			object obj,
			System.Reflection.PropertyInfo property,
			System.Collections.Generic.IEnumerable<EnvironmentAliasAndType> supportedEnvironments,
			Fenleno.ExtensionKit.Common.Config.Environments.EnvironmentsConfiguration env)
        {
            var typedCollection = property?.GetValue(obj, null) as IEnumerable;
            if (typedCollection == null)
            {
                return;
            }
            
			// Resolve child references.
			var enumerator = typedCollection.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					var item = enumerator.Current;
					// Null items are skipped here because the recursive call would return on them
					// anyway.
					if (item == null)
					{
						continue;
					}

					ResolveEnvironmentAlias(item, supportedEnvironments, env);
				}
			}
			finally
			{
				(enumerator as IDisposable)?.Dispose();
			}
		}

		/// <summary>
		/// Checks whether or not given property info instance represents
		/// a field containing a value.
		/// </summary>
		/// <param name="prop">PropertyInfo instance.</param>
		private static bool IsDataMember(
			this System.Reflection.PropertyInfo prop)
        {
            var attribs = prop?.GetCustomAttributes(true);
            if (attribs == null)
            {
                return false;
            }

            // The attributes are read with inheritance, so a DataMember declared on an overridden
            // base property also counts.
            return attribs.Any(a => a is DataMemberAttribute);
        }

		/// <summary>
		/// Returns a type which is used to store the actual object in M-Files.
		/// If the type is not a MFIdentifier type or valuelist item, returns null.
		/// </summary>
		/// <param name="prop">Property type.</param>
		/// <returns>The actual type that is used in M-Files.</returns>
		private static Type GetPropertyMfType(System.Reflection.PropertyInfo prop)
        {
			// Find the MFObjectType-attribute.
			var propertyAttributes = prop?.GetCustomAttributes(true);
			if (propertyAttributes == null)
			{
				return null;
			}

            // The first matching attribute in the returned order wins, so a property carrying
            // several M-Files attributes resolves to one type only.
            for (int j = 0; j < propertyAttributes.Length; j ++)
            {
                var attrib = propertyAttributes[j];
                if (attrib is MFU.MFObjTypeAttribute)
                {
                    return typeof(MFO.ObjType);
                }
                else if (attrib is MFU.MFValueListAttribute)
                {
                    // A value list is resolved as an object type, the same as MFObjTypeAttribute.
                    return typeof(MFO.ObjType);
                }
                else if (attrib is MFU.MFValueListItemAttribute)
                {
                    return typeof(MFO.ValueListItem);
                }
                else if (attrib is MFU.MFClassAttribute)
                {
                    return typeof(MFO.ObjectClass);
                }
                else if (attrib is MFU.MFClassGroupAttribute)
                {
                    return typeof(MFO.ClassGroup);
                }
                else if (attrib is MFU.MFNamedACLAttribute)
                {
                    return typeof(MFO.NamedACL);
                }
                else if (attrib is MFU.MFObjectAttribute)
                {
                    return typeof(MFO.ObjID);
                }
                else if (attrib is MFU.MFPropertyDefAttribute)
                {
                    return typeof(MFO.PropertyDef);
                }
                else if (attrib is MFU.MFWorkflowAttribute)
                {
                    return typeof(MFO.Workflow);
                }
                else if (attrib is MFU.MFStateAttribute)
                {
                    return typeof(MFO.State);
                }
                else if (attrib is MFU.MFStateTransitionAttribute)
                {
                    return typeof(MFO.StateTransition);
                }
                else if (attrib is MFU.MFUserGroupAttribute)
                {
                    return typeof(MFO.UserGroup);
                }
                else if (attrib is MFU.MFViewAttribute)
                {
                    return typeof(MFO.View);
                }
            }

			return null;
        }
    }
}
