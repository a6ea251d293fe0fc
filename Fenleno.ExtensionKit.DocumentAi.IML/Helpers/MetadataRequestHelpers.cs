using System;
using System.Runtime.InteropServices;
using MFiles.Extensibility.IntelligenceServices;
using MFilesAPI;
using NLog;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Helpers
{
	/// <summary>
	/// Helper methods for working with MetadataRequests
	/// </summary>
	public static class MetadataRequestHelpers
	{
		static ILogger Logger { get; } = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Get the class of the current object from the metadata request
		/// </summary>
		/// <param name="request">DataModel request to get the class from</param>
		/// <returns>The class metadata.  -1 if instance is null, metadata is not found or metadata value is not a lookup</returns>
		public static int GetObjectClassId(this MetadataRequest request)
		{
			// A COM error during the property lookup is logged and reported as -1, the same as "no
			// class".
			try
			{
				// Class metadata property has ID 100
				return request?.ExistingMetadata?.SearchForPropertyEx((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, true)?.TypedValue is { } tv && !tv.IsNULL() && !tv.IsEmpty()
					? tv.GetLookupID()
					: -1;
			}
			catch (COMException cex)
			{
				Logger.Warn(cex, "Could not find class for metadata request {FileName}", request.GetObjectFilename());
				return -1;
			}

		}

		/// <summary>
		/// Gets the objver string for a metadata request
		/// </summary>
		/// <param name="request">DataModel request to get the objver string from</param>
		/// <returns>The objver string. Empty if the target object or its class is not found</returns>
		public static string GetObjVerStr(this MetadataRequest request)
		{
			ObjVer? target = request?.TargetObject;
			// Returns empty for objects that have no class yet as well as for objects with no
			// target.
			int classId = request.GetObjectClassId();

			if (target is null || classId == -1)
			{
				return string.Empty;
			}

			return FormatObjVer(target); 

		}

		public static string GetLogMessage(this MetadataRequest request)
		{
			ObjVer? target = request?.TargetObject;
			int classId = request.GetObjectClassId();

			// A request with no target or no class is logged as a newly created file.
			if (target is null || classId == -1)
			{
				return $"Metadata request for newly created file \"{request.GetObjectFilename()}\"";
			}

			return $"Metadata request for file {request.GetObjectFilename()} on object {FormatObjVer(target)}";
		}

		private static string GetObjectFilename(this MetadataRequest request)
		{
			try
			{
				// Name or title metadata property has ID 0
				return request?.ExistingMetadata?.SearchForPropertyEx((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle, true)?.TypedValue?.DisplayValue;
			}
			catch (COMException cex)
			{
				Logger.Warn(cex, "Couldn't find object filename for metadata request");
				return null;
			}
		}

		private static string FormatObjVer(ObjVer target)
		{
			return $"({target.Type}-{target.ID}-{target.Version})";
		}
	}
}
