// Stand-in for the enumerations of the M-Files COM API (MFilesAPI): only the members the parts use.
namespace MFilesAPI
{
    public enum MFDataType
    {
        MFDatatypeUninitialized = 0, MFDatatypeText = 1, MFDatatypeInteger = 2, MFDatatypeFloating = 3, MFDatatypeDate = 5,
        MFDatatypeTime = 6, MFDatatypeTimestamp = 7, MFDatatypeBoolean = 8, MFDatatypeLookup = 9, MFDatatypeMultiSelectLookup = 10,
        MFDatatypeInteger64 = 11, MFDatatypeFILETIME = 12, MFDatatypeMultiLineText = 13, MFDatatypeACL = 14
    }

    public enum MFConditionType
    {
        MFConditionTypeEqual = 1, MFConditionTypeNotEqual = 2, MFConditionTypeGreaterThan = 3, MFConditionTypeLessThan = 4,
        MFConditionTypeGreaterThanOrEqual = 5, MFConditionTypeLessThanOrEqual = 6, MFConditionTypeContains = 7,
        MFConditionTypeDoesNotContain = 8, MFConditionTypeStartsWith = 9, MFConditionTypeDoesNotStartWith = 10,
        MFConditionTypeMatchesWildcardPattern = 11, MFConditionTypeDoesNotMatchWildcardPattern = 12,
        MFConditionTypeIsNull = 13, MFConditionTypeIsNotNull = 14
    }

    public enum MFBuiltInObjectType
    {
        MFBuiltInObjectTypeDocument = 0, MFBuiltInObjectTypeDocumentCollection = 9,
        MFBuiltInObjectTypeAssignment = 10, MFBuiltInObjectTypeUserGroup = 15, MFBuiltInObjectTypeUser = 16
    }

    public enum MFBuiltInPropertyDef
    {
        MFBuiltInPropertyDefNameOrTitle = 0, MFBuiltInPropertyDefCreated = 20, MFBuiltInPropertyDefLastModified = 21,
        MFBuiltInPropertyDefSingleFileObject = 22, MFBuiltInPropertyDefSingleFile = 22, MFBuiltInPropertyDefLastModifiedBy = 23, MFBuiltInPropertyDefCreatedBy = 25,
        MFBuiltInPropertyDefVersionLabel = 29, MFBuiltInPropertyDefComment = 33, MFBuiltInPropertyDefVersionComment = 33,
        MFBuiltInPropertyDefIsTemplate = 37, MFBuiltInPropertyDefWorkflow = 38, MFBuiltInPropertyDefState = 39,
        MFBuiltInPropertyDefAssignedTo = 44, MFBuiltInPropertyDefCompletedBy = 45, MFBuiltInPropertyDefCollectionMemberDocuments = 46,
        MFBuiltInPropertyDefMarkedAsComplete = 97, MFBuiltInPropertyDefClass = 100
    }

    public enum MFBuiltInValueList
    {
        MFBuiltInValueListUsers = 16, MFBuiltInValueListUserGroups = 15, MFBuiltInValueListWorkflowStates = 8,
        MFBuiltInValueListStates = 8, MFBuiltInValueListWorkflows = 7, MFBuiltInValueListClasses = 1
    }

    public enum MFEventHandlerType
    {
        MFEventHandlerTypeUndefined = 0,
        /// <summary>
        /// These members take the values 1, 2, 3 and onward in the order listed. The dispatcher
        /// matches them by equality and by the MFEventHandlerBefore name prefix, never by their
        /// number.
        /// </summary>
        MFEventHandlerBeforeCheckInChanges, MFEventHandlerAfterCheckInChanges, MFEventHandlerBeforeCheckInChangesFinalize,
        MFEventHandlerAfterCheckInChangesFinalize, MFEventHandlerBeforeCreateNewObjectFinalize, MFEventHandlerAfterCreateNewObjectFinalize,
        MFEventHandlerBeforeCheckOut, MFEventHandlerAfterCheckOut, MFEventHandlerAfterCheckOutFinalize,
        MFEventHandlerBeforeUndoCheckOut, MFEventHandlerAfterUndoCheckOut, MFEventHandlerAfterUndoCheckOutFinalize,
        MFEventHandlerBeforeDeleteObject, MFEventHandlerAfterDeleteObject, MFEventHandlerBeforeDeleteFinalize, MFEventHandlerAfterDeleteFinalize,
        MFEventHandlerBeforeDestroyObject, MFEventHandlerAfterDestroyObject, MFEventHandlerAfterDestroy,
        MFEventHandlerBeforeUndeleteObject, MFEventHandlerAfterUndeleteObject,
        MFEventHandlerBeforeSetProperties, MFEventHandlerAfterSetProperties,
        MFEventHandlerBeforeSetObjectPermissions, MFEventHandlerAfterSetObjectPermissions,
        MFEventHandlerBeforeAddFileFinalize, MFEventHandlerBeforeRemoveFileFinalize, MFEventHandlerAfterAddFile,
        MFEventHandlerAfterAddFolder, MFEventHandlerAfterAddReferencedFolder, MFEventHandlerAfterAddShortcutFile,
        MFEventHandlerBeforeRollbackTransaction,
        MFEventHandlerVaultExtensionMethod,
        /// <summary>Stand-in only: raised during a check-in that changes the workflow state (args carry StateID/PreviousStateID); the VAF stand-in runs [StateAction] from it.</summary>
        MFEventHandlerStateAction = 1000,
        MFEventHandlerAfterGetAccessoryRoles, MFEventHandlerAfterGetEffectiveObjectPermissions, MFEventHandlerAfterGetGlobalUserPermissions,
        MFEventHandlerAfterGetObjectTypeRightStatus, MFEventHandlerAfterGetPowerUserPermissions, MFEventHandlerAfterGetProjectAccessControlList,
        MFEventHandlerAfterGetProjectRoleDescription, MFEventHandlerAfterGetProjectUserRoles, MFEventHandlerAfterGetUserRoleDescription,
        MFEventHandlerAfterGetUserRolePrincipals, MFEventHandlerAfterGetUserRoles, MFEventHandlerAfterIsUserGroupExcludedFromProjectRole,
        MFEventHandlerAfterIsUserGroupMemberOfProjectRole, MFEventHandlerAfterIsUserGroupUsedInProjectRole,
        MFEventHandlerAfterIsUserGroupUsedInUserRole, MFEventHandlerAfterIsVersioningRequired,
        MFAdvancedEventHandlerAssociatedObjectVersionsInsertFinalize, MFAdvancedEventHandlerObjectDef,
        MFAdvancedEventHandlerObjectFileAddNewFileFromExplorer, MFAdvancedEventHandlerObjectTypeOnChange,
        MFAdvancedEventHandlerObjectTypeOnCreate, MFAdvancedEventHandlerObjectTypeOnDelete, MFAdvancedEventHandlerObjectTypeOnDestroy,
        MFAdvancedEventHandlerPropertyDef, MFAdvancedEventHandlerPropertyDefGetRegularOrNameOrTitlePropertyValue,
        MFAdvancedEventHandlerPropertyDefSetRegularOrNameOrTitlePropertyValue
    }

    [System.Flags]
    public enum MFSearchFlags
    {
        MFSearchFlagNone = 0, MFSearchFlagLookInAllVersions = 1, MFSearchFlagReturnLatestVisibleVersion = 2,
        MFSearchFlagDisableRelevancyRanking = 4, MFSearchFlagReturnLatestVersion = 8, MFSearchFlagNoPhantoms = 16,
        MFSearchFlagReturnOnlyTitleProps = 32
    }

    public enum MFStatusType
    {
        MFStatusTypeCheckedOut = 0, MFStatusTypeCheckedOutTo = 1, MFStatusTypeObjectID = 4, MFStatusTypeObjectVersionID = 5,
        MFStatusTypeObjectTypeID = 6, MFStatusTypeObjectType = 6, MFStatusTypeDeleted = 7, MFStatusTypeObjectVersion = 5, MFStatusTypeExtID = 8
    }

    public enum MFExpressionType { MFExpressionTypePropertyValue = 1, MFExpressionTypeStatusValue = 2, MFExpressionTypeTypedValue = 3, MFExpressionTypeFileValue = 4 }

    public enum MFApplicationLicenseStatus
    {
        MFApplicationLicenseStatusNotNeeded = 0, MFApplicationLicenseStatusNotInstalled, MFApplicationLicenseStatusInstalled,
        MFApplicationLicenseStatusValid, MFApplicationLicenseStatusInvalid, MFApplicationLicenseStatusFormatError,
        MFApplicationLicenseStatusInvalidFormat, MFApplicationLicenseStatusGracePeriod, MFApplicationLicenseStatusInGracePeriod,
        MFApplicationLicenseStatusTrial, MFApplicationLicenseStatusEnabled, MFApplicationLicenseStatusLicensedValid,
        MFApplicationLicenseStatusNotLicensedDemo
    }

    public enum MFAuthType { MFAuthTypeUnknown = 0, MFAuthTypeLoggedOnWindowsUser = 1, MFAuthTypeSpecificWindowsUser = 2, MFAuthTypeSpecificMFilesUser = 3 }

    public enum MFAutomaticValueType { MFNoAutomaticValue = 0, MFSimpleConcatenation = 1, MFCalculatedWithVBSScript = 2 }

    /// <summary>
    /// This stub declares only the None member, whereas the M-Files API also defines real refresh
    /// kinds for external databases.
    /// </summary>
    public enum MFExternalDBRefreshType { MFExternalDBRefreshTypeNone = 0 }

    public enum MFFileFormat { MFFileFormatNone = 0, MFFileFormatNative = 1, MFFileFormatNativeFormat = 1, MFFileFormatPDF = 2 }

    public enum MFNamedValueType
    {
        MFUserDefinedValue = 0, MFConfigurationValue = 1, MFSystemAdminConfiguration = 2, MFAdminConfiguration = 3,
        MFTransactionScopeValue = 4, MFSettingNamedValue = 5, MFSystemIndependentData = 6, MFSystemManagedNamedValueType = 7,
        MFSystemNamedValueStore = 8, MFWindowsNamedValueType = 9, MFEncryptedValue = 10, MFModifiableNoExternal = 11,
        MFValueTypeCombinedXML = 12, MFNotDefinedType = 13, MFNamedValueTypeText = 14, MFSystemUserRegistration = 15
    }

    public enum MFPermission { MFPermissionNotSet = 0, MFPermissionAllow = 1, MFPermissionDeny = 2 }

    public enum MFProtectionOverride { MFProtectionOverrideNone = 0 }

    public enum MFRelationshipsMode { MFRelationshipsModeFromThisObject = 1, MFRelationshipsModeToThisObject = 2, MFRelationshipsModeAll = 3 }

    public enum MFTaskState { MFTaskStateNone = 0, MFTaskStateWaiting = 1, MFTaskStateInProgress = 2, MFTaskStateCompleted = 3, MFTaskStateFailed = 4, MFTaskStateCanceled = 5 }

    public enum MFUserOrUserGroupType { MFUserOrUserGroupTypeUser = 1, MFUserOrUserGroupTypeUserGroup = 2, MFUserOrUserGroupTypePseudoUser = 3 }

    /// <summary>
    /// This stub declares only MFVaultAccessNone, whereas the M-Files API defines a set of
    /// combinable vault access rights. A cast from any other number compiles here but names no
    /// member.
    /// </summary>
    public enum MFVaultAccess { MFVaultAccessNone = 0 }

    /// <summary>
    /// This stub declares only MFViewCategoryNone, fewer members than the M-Files API defines for
    /// view categories.
    /// </summary>
    public enum MFViewCategory { MFViewCategoryNone = 0 }




    public enum MFObjectWindowMode { MFObjectWindowModeEdit = 0, MFObjectWindowModeInsert = 1, MFObjectWindowModeInsertSaveAsType = 2 }
}
