/*
 * Adds object-level helpers to the settings-driven file transfer base: they resolve an object's
 * folder, list its files and folders, and build its metadata file name. Every helper asks the
 * typed Settings, so with no Settings the folder and listing helpers return null, while the
 * metadata name helpers throw. Subclasses give FileFormat, which becomes the metadata file's
 * extension. Export folders go through GetDynamicFolder before the settings resolve them.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
	public abstract class ObjectTransferBase<T> : FileTransferBase<T> where T : ObjectTransferSettings, new()
	{

		protected abstract string FileFormat { get; }

		protected ObjectTransferBase( string folder, T fileTransportSettings = null )
			: base( folder, fileTransportSettings ) { }

		protected IEnumerable<string> GetObjectFilesAndFolders( string transferItemIdExpression )
		{
			return Settings?.GetObjectFilesAndFolders( Connection, transferItemIdExpression, Folder );
		}

		protected string GetFolder( ObjVerEx obj, DataTransfer.Config.Export config, ObjVerEx source = null )
		{
			return Settings?.GetObjectFolder( Connection, obj, GetDynamicFolder( config, obj, source ) );
		}

		protected string GetFolder( string transferItemIdExpression )
		{
			return Settings?.GetObjectFolder( Connection, transferItemIdExpression, Folder );
		}

		/// <summary>
		/// Throws when Settings is null or yields no transfer item id for the object, then builds
		/// the name from that id.
		/// </summary>
		protected string GetMetadataFileName( ObjVerEx obj )
		{
			var transferItemId = Settings?.GetTransferItemId( obj );

			if ( transferItemId == null )
				throw new DataTransferException( "Object not set." );

			return GetMetadataFileName( transferItemId );
		}

		/// <summary>
		/// Folder must be set even though the name never includes it.
		/// </summary>
		protected string GetMetadataFileName( string transferItemIdExpression )
		{
			if ( string.IsNullOrWhiteSpace( transferItemIdExpression ) )
				throw new DataTransferException( "Object identifier not set." );

			if ( string.IsNullOrWhiteSpace( Folder ) )
				throw new DataTransferException( "Folder not set." );

			if ( Settings?.FolderStructure == null )
				throw new DataTransferException( "Folder structure not set." );

			// With separator "_", FileFormat "json" and id "123", Hierarchy gives "_metadata.json"
			// and Flat gives "123_metadata.json".
			switch ( Settings.FolderStructure )
			{
				case DataTransferFolderStructure.Hierarchy:
					return $"{Settings.PrefixFileNameSeparator}metadata.{FileFormat}";
				case DataTransferFolderStructure.Flat:
					return $"{transferItemIdExpression}{Settings.PrefixFileNameSeparator}metadata.{FileFormat}";
				default:
					throw new DataTransferException
						( $"Unsupported folder structure {Settings.FolderStructure}." );
			}
		}

		/// <summary>
		/// Expands placeholders in config.Folder from the chosen object. For
		/// DynamicFromSourceObject with no source, it falls back to the unexpanded folder, as
		/// Static does.
		/// </summary>
		public static string GetDynamicFolder( DataTransfer.Config.Export config, ObjVerEx data, ObjVerEx source = null )
		{
			switch ( config.FolderPathType )
			{
				case FolderPathType.DynamicFromSourceObject:
					return source == null ? config.Folder : source.ExpandPlaceholderText( config.Folder, true, false );

				case FolderPathType.DynamicFromObjectsToExport:
					return data.ExpandPlaceholderText( config.Folder, true, false );

				default:
					return config.Folder;
			}
		}
	}
}
