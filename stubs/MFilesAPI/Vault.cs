// Stand-in for the Vault class of the M-Files COM API (MFilesAPI): an in-memory vault holding the structure, the
// objects with their versions, properties and files, the named value storage, and raising the server's events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MFilesAPI
{
    /// <summary>The arguments of a server event raised by the in-memory vault (see the stand-in contract).</summary>
    public partial class VaultEventArgs : EventArgs
    {
        public MFEventHandlerType EventType { get; set; }
        public Vault Vault { get; set; }
        public ObjectVersion ObjectVersion { get; set; }
        public ObjectVersion PreviousObjectVersion { get; set; }
        public ObjVer ObjVer { get; set; }
        public int CurrentUserID { get; set; }
        public string Input { get; set; }
        public string Output { get; set; }
        public string ExtensionMethodName { get; set; }
        /// <summary>For state changes: the workflow state (property 39) before and after.</summary>
        public int PreviousStateID { get; set; } = -1;
        public int StateID { get; set; } = -1;
        /// <summary>True when some handler took the event (set by the dispatcher; used for extension methods).</summary>
        public bool Handled { get; set; }
    }

    public partial class SessionInfo
    {
        public int UserID { get; set; }
        public string AccountName { get; set; } = "";
        public string VaultGUID { get; set; } = "";
        public MFAuthType AuthenticationType { get; set; } = MFAuthType.MFAuthTypeSpecificMFilesUser;
        public bool CanManageCommonViews { get; set; } = true;
        public bool CanManageTraditionalFolders { get; set; } = true;
        public string Language { get; set; } = "en";
    }

    public partial class Vault
    {
        internal readonly VaultStore Store;

        /// <summary>
        /// In the real API a Vault comes from logging into a server. This stub instead builds a new
        /// in-memory vault with a fresh random GUID in upper-case brace form, already logged in.
        /// </summary>
        public Vault() : this("Sample Vault", Guid.NewGuid().ToString("B").ToUpperInvariant()) { }

        public Vault(string name, string guid)
        {
            Name = name;
            guidValue = guid;
            Store = new VaultStore(this);
            ObjectOperations = new VaultObjectOperations(this);
            ObjectPropertyOperations = new VaultObjectPropertyOperations(this);
            ObjectFileOperations = new VaultObjectFileOperations(this);
            ObjectSearchOperations = new VaultObjectSearchOperations(this);
            PropertyDefOperations = new VaultPropertyDefOperations(this);
            ClassOperations = new VaultClassOperations(this);
            ObjectTypeOperations = new VaultObjectTypeOperations(this);
            ValueListOperations = new VaultValueListOperations(this);
            ValueListItemOperations = new VaultValueListItemOperations(this);
            WorkflowOperations = new VaultWorkflowOperations(this);
            NamedValueStorageOperations = new VaultNamedValueStorageOperations(this);
            UserOperations = new VaultUserOperations(this);
            UserGroupOperations = new VaultUserGroupOperations(this);
            ExtensionMethodOperations = new VaultExtensionMethodOperations(this);
            ViewOperations = new VaultViewOperations(this);
            ApplicationTaskOperations = new VaultApplicationTaskOperations(this);
            Store.AddBuiltIns();
        }

        private readonly string guidValue;
        public string Name { get; set; }
        public string GetGUID() => guidValue;

        /// <summary>The user on whose behalf operations run (settable by the host).</summary>
        public int CurrentLoggedInUserID { get; set; } = 1;
        public MFAuthType LoginType { get; set; } = MFAuthType.MFAuthTypeSpecificMFilesUser;
        public string LoginSessionID { get; } = Guid.NewGuid().ToString();
        public bool LoggedIn { get; private set; } = true;

        public SessionInfo SessionInfo => new SessionInfo
        {
            UserID = CurrentLoggedInUserID,
            AccountName = Store.Users.TryGetValue(CurrentLoggedInUserID, out var u) ? u.Login.AccountName : "",
            VaultGUID = guidValue,
            AuthenticationType = LoginType
        };

        /// <summary>The vault's languages (the host may add more; "en" by default).</summary>
        public Languages VaultLanguages { get; } = DefaultLanguages();
        private static Languages DefaultLanguages() { var l = new Languages(); l.Add(-1, new Language { ID = 0, Name = "English", LanguageCode = "en" }); return l; }

        /// <summary>
        /// Both logout calls here only set LoggedIn to false, and the in-memory Store is left
        /// untouched. The real API ends the server session.
        /// </summary>
        public void LogOutSilent() => LoggedIn = false;
        public void LogOut() => LoggedIn = false;

        public VaultObjectOperations ObjectOperations { get; }
        public VaultObjectPropertyOperations ObjectPropertyOperations { get; }
        public VaultObjectFileOperations ObjectFileOperations { get; }
        public VaultObjectSearchOperations ObjectSearchOperations { get; }
        public VaultPropertyDefOperations PropertyDefOperations { get; }
        public VaultClassOperations ClassOperations { get; }
        public VaultObjectTypeOperations ObjectTypeOperations { get; }
        public VaultValueListOperations ValueListOperations { get; }
        public VaultValueListItemOperations ValueListItemOperations { get; }
        public VaultWorkflowOperations WorkflowOperations { get; }
        public VaultNamedValueStorageOperations NamedValueStorageOperations { get; }
        public VaultUserOperations UserOperations { get; }
        public VaultUserGroupOperations UserGroupOperations { get; }
        public VaultExtensionMethodOperations ExtensionMethodOperations { get; }
        public VaultViewOperations ViewOperations { get; }
        public VaultApplicationTaskOperations ApplicationTaskOperations { get; }

        /// <summary>The server's events (see the stand-in contract).</summary>
        public event EventHandler<VaultEventArgs> VaultEvent;

        internal VaultEventArgs Raise(MFEventHandlerType type, ObjectVersion version, ObjectVersion previous = null, Action<VaultEventArgs> setup = null)
        {
            var args = new VaultEventArgs
            {
                EventType = type,
                Vault = this,
                ObjectVersion = version,
                PreviousObjectVersion = previous,
                ObjVer = version?.ObjVer?.Clone(),
                CurrentUserID = CurrentLoggedInUserID
            };
            setup?.Invoke(args);
            VaultEvent?.Invoke(this, args);
            return args;
        }

        public override string ToString() => Name;
    }

    public partial class VaultClass : Vault { }
}
