// Stand-in for MFiles.VAF.Common.EventHandlerEnvironment: what an [EventHandler], [VaultExtensionMethod]
// or [StateAction] method receives. Built by VaultApplicationBase from MFilesAPI.VaultEventArgs.
using System;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public partial class EventHandlerEnvironment
    {
        private ObjVerEx objVerEx;
        private ObjVerEx previous;

        public EventHandlerEnvironment() { }

        public EventHandlerEnvironment(VaultEventArgs args)
        {
            Args = args;
            Vault = args.Vault;
            EventType = args.EventType;
            ObjVer = args.ObjVer ?? args.ObjectVersion?.ObjVer;
            ObjectVersion = args.ObjectVersion;
            PreviousObjectVersion = args.PreviousObjectVersion;
            CurrentUserID = args.CurrentUserID;
            Input = args.Input;
            VaultExtensionMethodName = args.ExtensionMethodName;
        }

        /// <summary>The event arguments raised by the vault (null when built by hand).</summary>
        public VaultEventArgs Args { get; }
        public Vault Vault { get; set; }
        public MFEventHandlerType EventType { get; set; }
        public MFEventHandlerType Type => EventType;
        public ObjVer ObjVer { get; set; }
        public ObjectVersion ObjectVersion { get; set; }
        public ObjectVersion PreviousObjectVersion { get; set; }
        public int CurrentUserID { get; set; }
        public string Input { get; set; }
        public string VaultExtensionMethodName { get; set; }
        public string Output
        {
            get => Args?.Output;
            set { if (Args != null) Args.Output = value; }
        }

        /// <summary>The current transaction's identity (a text value), made from the event.</summary>
        public TypedValue CurrentTransactionID
        {
            get
            {
                var tv = new TypedValue();
                tv.SetValue(MFDataType.MFDatatypeText, TransactionID);
                return tv;
            }
        }
        public string TransactionID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();

        /// <summary>The object of the event (null for events without an object).</summary>
        public ObjVerEx ObjVerEx
        {
            get
            {
                if (objVerEx == null && Vault != null && ObjVer != null && ObjVer.ID > 0)
                    objVerEx = new ObjVerEx(Vault, ObjVer) { EnvironmentPreviousVersion = PreviousObjectVersion, EnvironmentEventType = EventType };
                return objVerEx;
            }
            set => objVerEx = value;
        }

        /// <summary>The version before the change, for change events.</summary>
        public ObjVerEx PreviousObjVerEx
        {
            get
            {
                if (previous == null && Vault != null && PreviousObjectVersion?.ObjVer != null)
                    previous = new ObjVerEx(Vault, PreviousObjectVersion.ObjVer);
                return previous;
            }
        }

        /// <summary>The properties of the event's object version.</summary>
        public PropertyValues PropertyValues => ObjVerEx?.Properties;
        public bool IsCurrentUserSystem => CurrentUserID <= 0;
    }
}
