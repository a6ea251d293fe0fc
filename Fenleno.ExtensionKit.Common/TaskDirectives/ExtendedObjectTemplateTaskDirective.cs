using System;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF.AppTasks;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.TaskDirectives
{
	/// <summary>
	/// A task directive to tell the vault application to apply a template to an object.
	/// </summary>
	[DataContract]
	public class ExtendedObjectTemplateTaskDirective : TaskDirective
	{

		/// <summary>
		/// The source object and user are kept as a string and an int so the directive can be
		/// serialized as a data contract.
		/// </summary>
		private string m_sourceObjIDString;
		private int m_userID;

		[DataMember]
		public string SourceObjIDString
		{
			get { return m_sourceObjIDString; }
			set { m_sourceObjIDString = value; }
		}

		[DataMember]
		public int UserID
		{
			get { return m_userID; }
			set { m_userID = value; }
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		public ExtendedObjectTemplateTaskDirective()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public ExtendedObjectTemplateTaskDirective
		(
			ObjID source,
			int user
		)
		{
			// Validate input.
			if (null == source)
				throw new ArgumentNullException("source");

			// The ObjID itself is not serialized; only its string form is stored for the task.
			this.SourceObjIDString = source.TryGetObjIDString();
			this.UserID = user;
		}

	}
}
