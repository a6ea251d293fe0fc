/*
 * Groups the configurable approval actions into one serializable block: one list per action kind,
 * plus a single new-version section. Each list starts empty and is edited with child entries named
 * State. Configuration.GetActions reads these properties and merges them, tolerating nulls set
 * through the setters. The DataMember order fixes the serialized order, ConvertToPDF first and
 * CreateNewVersion last. That differs from the order in which GetActions merges them, where
 * RestoreFromPDF comes first.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Config.StateActions;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    [DataContract]
    public class DocumentApprovalStateActionsConfig
	{
		/// <summary>
		/// Typed as IEnumerable, so a setter may supply any sequence. The default is an empty List
		/// rather than null, like the other action lists here.
		/// </summary>
		private IEnumerable<ConvertToPDFStateActionConfig> _convertToPdf = new List<ConvertToPDFStateActionConfig>();
		[JsonConfEditor(Label = "Convert to PDF", ChildName = "State", IsRequired = false)]
		[DataMember(Name = "ConvertToPDF", Order = 1)]
		public IEnumerable<ConvertToPDFStateActionConfig> ConvertToPDF
		{
			get
			{
				return _convertToPdf;
			}
			set
			{
				_convertToPdf = value;
			}
		}

		private IEnumerable<RestoreFromPDFStateActionConfig> _restoreFromPdf = new List<RestoreFromPDFStateActionConfig>();
		[JsonConfEditor(Label = "Restore from PDF", ChildName = "State", IsRequired = false)]
		[DataMember(Name = "RestoreFromPDF", Order = 2)]
		public IEnumerable<RestoreFromPDFStateActionConfig> RestoreFromPDF
		{
			get
			{
				return _restoreFromPdf;
			}
			set
			{
				_restoreFromPdf = value;
			}
		}

		private IEnumerable<AddWatermarkStateActionConfig> _addWatermarks = new List<AddWatermarkStateActionConfig>();
		[JsonConfEditor(Label = "Add watermark", ChildName = "State", IsRequired = false)]
		[DataMember(Name = "AddWatermark", Order = 3)]
		public IEnumerable<AddWatermarkStateActionConfig> AddWatermark
		{
			get
			{
				return _addWatermarks;
			}
			set
			{
				_addWatermarks = value;
			}
		}

		private IEnumerable<AddSignatureStateActionConfig> _addSignatures = new List<AddSignatureStateActionConfig>();
		[JsonConfEditor(Label = "Add signature", ChildName = "State", IsRequired = false)]
		[DataMember(Name = "AddSignature", Order = 4)]
		public IEnumerable<AddSignatureStateActionConfig> AddSignature
		{
			get
			{
				return _addSignatures;
			}
			set
			{
				_addSignatures = value;
			}
		}

		private IEnumerable<RemoveWatermarkAndSignatureStateActionConfig> _removeWatermarkAndSignature = new List<RemoveWatermarkAndSignatureStateActionConfig>();
		[JsonConfEditor(Label = "Remove watermark and signature", ChildName = "State", IsRequired = false)]
		[DataMember(Name = "RemoveWatermarkAndSignature", Order = 5)]
		public IEnumerable<RemoveWatermarkAndSignatureStateActionConfig> RemoveWatermarkAndSignature
		{
			get
			{
				return _removeWatermarkAndSignature;
			}
			set
			{
				_removeWatermarkAndSignature = value;
			}
		}

        /// <summary>
        /// Unlike the other members, this is one object rather than a list.
        /// Configuration.GetActions reads its States collection, and a null value there or here
        /// adds no actions.
        /// </summary>
        private NewVersionConfig _createNewVersion = new NewVersionConfig();
        [JsonConfEditor(Label = "Create new version", IsRequired = false)]
        [DataMember(Name = "CreateNewVersion", Order = 6)]
        public NewVersionConfig CreateNewVersion
        {
            get
            {
                return _createNewVersion;
            }
            set
            {
                _createNewVersion = value;
            }
        }
    }
}
