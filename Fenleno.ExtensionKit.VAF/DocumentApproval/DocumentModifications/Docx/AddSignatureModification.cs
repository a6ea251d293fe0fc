/*
 * Adds signatures to a Word file in place. Modify asks the factory to build signature objects for
 * the object from SignaturesConfig, then has the factory write them into the file, passing the
 * same path as both source and target, and returns that path. Any failure is rethrown wrapped with
 * the file name and the object ID.
 */
namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Docx
{
	using System;
	using System.Collections.Generic;
	using MFilesAPI;
	using Serilog;
	using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
	using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Common;
	using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;
	using Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Signature;
	using Fenleno.VAF.Helpers.Extensions;

	public class AddSignatureModification<D, O> : BaseModification
		where D : class
		where O : AsposeWordOverlay
	{
		private readonly WordSignatureFactory<D, O> factory;

		/// <summary>
		/// Overlays of the modification.
		/// </summary>
		public IEnumerable<SignatureConfig> SignaturesConfig
		{
			get;
			set;
		}

		/// <summary>
		/// Initializes an Signature modification.
		/// </summary>
		/// <param name="factory"></param>
		/// <param name="signaturesConfig">Overlays of the modification</param>
		/// <param name="config"></param>
		public AddSignatureModification(WordSignatureFactory<D, O> factory, IEnumerable<SignatureConfig> signaturesConfig, Configuration config) : base(config)
		{
			SignaturesConfig = signaturesConfig;
			this.factory = factory;
		}

		protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file)
		{
			try
			{
				// The signatures are built from SignaturesConfig as it is at call time, so
				// changing the property after construction affects the next call.
				var signatures = factory.CreateSignatures(obj.ObjID, vault, SignaturesConfig);

				factory.CreateFile(file, file, signatures);
				
				Log.Verbose("Added signatures to file {Filename} on object {Obj}.", file, obj.UniqueObjectID());
				
				return file;
			}
			catch (Exception ex)
			{
				// Wrapping keeps the first exception as InnerException and adds the file and the
				// object to the message.
				throw new Exception("Error adding signatures to file " + file + " on object " + obj.UniqueObjectID() + ".", ex);
			}
		}
	}
}
