/*
 * Holds the settings for merging an object's files with files picked by merge rules, and derives
 * from them the merged file's name and what to delete afterward. GetMergedFilename uses MergeMode
 * and MergedFileName. GetFilesForDelete builds a map from object ID string to file IDs.
 * GetObjectsForDelete lists whole objects to remove. Both delete methods read MergeMode,
 * DeleteOriginalFile, DeleteSourceObject and each rule's DeleteFileOnMerge and DeleteObjOnMerge
 * flags. A rule or a source object that lands in the object list is kept out of the file map, so a
 * caller needs both results to act on one merge.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    /// <summary>
    /// Setting for MergeDocuments action.
    /// </summary>
    public class MergeDocumentsSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Filename wildcards [*].
        /// </summary>
        /// <example>
        /// <list type="bullet">
        /// <item>
        /// <c>*.pdf</c>
        /// </item>
        /// <item>
        /// <c>file-0?.docx</c>
        /// </item>
        /// <item>
        /// <c>[abc]*[abc].xlsx</c>
        /// </item>
        /// </list>
        /// </example>
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false, ChildTypeEditor = "placeholderText", HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<string> FilenameWildcardsConfig
        {
            get;
            set;
        }

        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards
        {
            get
            {
                // When FilenameWildcardsConfig is null, a new one-item list holding "*" is
                // returned, so every file is selected. An empty configured list is returned as it
                // is and is not replaced.
                return FilenameWildcardsConfig ?? new List<string> { "*" };
            }
        }

        /// <summary>
        /// Where merged file should be created.
        /// </summary>
        [DataMember(Order = 4, Name = "MergeMode")]
        [JsonConfEditor(Label = "Merged file action", IsRequired = false, DefaultValue = MergeMode.AddToSourceFile, HelpText = "Action that will be executed with merged file.")]
        public MergeMode MergeMode
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the merged file.
        /// </summary>
        [DataMember(Order = 5, Name = "MergedFileName", IsRequired = false)]
        [JsonConfEditor(Label = "Merged file name", TypeEditor = "placeholderText", IsRequired = false, ShowWhen = ".parent{ ._children{ .key == 'MergeMode' && .value == 'CreateNewFileOnSource' } || ._children{ .key == 'MergeMode' && .value == 'CreateNewObject' } }", HelpText = "Name of the merged file.")]
        public string MergedFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Whether original file should be deleted after merge or not.
        /// </summary>
        [DataMember(Order = 6, Name = "DeleteOriginalFile")]
        [JsonConfEditor(Label = "Delete original file", DefaultValue = false, IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'MergeMode' && .value == 'CreateNewFileOnSource' } || ._children{ .key == 'MergeMode' && .value == 'CreateNewObject' } }", HelpText = "Delete original file that is going to be merged.")]
        public bool DeleteOriginalFile
        {
            get;
            set;
        }

        /// <summary>
        /// Whether source object should be deleted after merge or not.
        /// </summary>
        [DataMember(Order = 7, Name = "DeleteSourceObject", IsRequired = false)]
        [JsonConfEditor(Label = "Delete source object on merge", DefaultValue = false, HelpText = "Whether source object should be deleted after merge or not.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'MergeMode' && .value == 'CreateNewObject' } && ._children{ .key == 'DeleteOriginalFile' && .value == true } }")]
        public bool DeleteSourceObject
        {
            get;
            set;
        }

        [DataMember(Order = 8, Name = "NewObject")]
        [JsonConfEditor(Label = "New object", IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'MergeMode' && .value == 'CreateNewObject' } }", HelpText = "New object that will be created with merged file.")]
        public ObjectSetter NewObject { get; set; }

        [DataMember(Order = 11, Name = "MergeFiles")]
        [JsonConfEditor(Label = "Merge files", ChildName = "Merge file", HelpText = "Files to merge with selected object files.")]
        public IEnumerable<MergeConfig> Merge
        {
            get;
            set;
        }

        /// <summary>
        /// Get filename.
        /// 
        /// Or generate filename.
        /// </summary>
        public string GetMergedFilename(ObjVerEx obj, string originalFilename)
        {
            // In AddToSourceFile mode the merged content keeps the original file's name, and
            // MergedFileName is ignored.
            if (MergeMode == MergeMode.AddToSourceFile)
            {
                return originalFilename;
            }


            // In the other modes a configured name has its placeholders expanded on obj. If obj is
            // null the result is null, not the raw configured name.
            if (!string.IsNullOrEmpty(MergedFileName))
            {
                return obj?.ExpandPlaceholderText(MergedFileName);
            }
            else
            {
                // With no configured name the original name gets a prefix, so "invoice.pdf"
                // becomes "merged-invoice.pdf".
                return $"merged-{originalFilename}";
            }
        }

        /// <summary>
        /// Get Dictionary collection of files for delete.
        /// </summary>
        public Dictionary<string, List<int>> GetFilesForDelete(ObjVerEx committedObj,  ObjVerEx newObject = null, IEnumerable<ObjectFile> merged = null)
        {
            Dictionary<string, List<int>> objFileDictionary = new Dictionary<string, List<int>>();
            // The original file is the file on the source object that matches FilenameWildcards.
            // It may be null, and then neither the original-file step below nor the skip in the
            // rule helper applies.
            ObjectFile originalFile = ObjectHelpers.GetFileFromObject(committedObj, FilenameWildcards.ToArray());
            if (newObject != null)
            {
                // The new-object step runs only when both newObject and merged are passed.
                if (merged != null)
                {
                    var mergedFilenames = merged.Select(t => t.Title).ToList();
                    // On the new object, every file whose title is not among the merged titles is
                    // queued for deletion, so only the merged files remain. Matching is by title,
                    // so files that share a title are treated alike.
                    var unmergedFileIds = ObjectHelpers.GetFilesFromObject(newObject, "*").Where(s => !mergedFilenames.Contains(s.Title)).Select(s => s.ID).ToList();
                    objFileDictionary[newObject.TryGetObjIDString()] = unmergedFileIds;

                    // On the source object, the files whose titles match a merged file are queued.
                    // The indexer assignment replaces any list already stored under that key.
                    var list = ObjectHelpers.GetFilesFromObject(committedObj, "*").Where(s => mergedFilenames.Contains(s.Title)).Select(s => s.ID).ToList();
                    objFileDictionary[committedObj.TryGetObjIDString()] = list;
                }
            }

            // The original file is deleted in CreateNewFileOnSource mode with DeleteOriginalFile,
            // or in CreateNewObject mode with DeleteOriginalFile when the source object itself is
            // kept. When the source object is deleted, GetObjectsForDelete covers it instead.
            if (((MergeMode == MergeMode.CreateNewFileOnSource && DeleteOriginalFile) || (MergeMode == MergeMode.CreateNewObject && DeleteOriginalFile && DeleteSourceObject == false)) && originalFile != null)
            {
                string sourceObjectID = committedObj.TryGetObjIDString();
                // The key may already exist from the new-object step. The list is then extended,
                // so the original file's ID can appear twice if its title was also among the
                // merged titles.
                if (!objFileDictionary.ContainsKey(sourceObjectID))
                {
                    objFileDictionary[sourceObjectID] = new List<int>();
                }

                objFileDictionary[sourceObjectID].Add(originalFile.ID);
            }


            // Merge has no default, so an unset MergeFiles setting is treated as no rules.
            foreach (var item in Merge ?? Enumerable.Empty<MergeConfig>())
            {
                // Only rules that delete files but keep their objects are handled here. Rules that
                // delete the whole object are listed by GetObjectsForDelete.
                if (item.DeleteFileOnMerge == true && item.DeleteObjOnMerge == false)
                {
                    // The helper adds to the same dictionary and returns it.
                    objFileDictionary = GetFilesForDeleteFromMergeRules(committedObj, objFileDictionary, originalFile, item);
                }
            }

            return objFileDictionary;
        }

        private static Dictionary<string, List<int>> GetFilesForDeleteFromMergeRules(ObjVerEx committedObj, Dictionary<string, List<int>> objFileDictionary, ObjectFile originalFile, MergeConfig mergeRule)
        {
            // Each object the rule's selector picks relative to the committed source object is
            // visited, and the rule's file is taken from it.
            foreach (var o in mergeRule.File.GetSelectedObjects(committedObj))
            {
                ObjectFile file = mergeRule.File.GetFileFromObject(o);
                if (file == null)
                {
                    continue;
                }

                // Skips the source's original file, which DeleteOriginalFile already governs. Only
                // file IDs are compared, not the objects that own the files.
                if (originalFile?.ID == file.ID)
                {
                    continue;
                }

                string key = o.TryGetObjIDString();
                if (!objFileDictionary.ContainsKey(key))
                {
                    objFileDictionary[key] = new List<int>();
                }

                // No duplicate check is made, so two rules that select the same file add its ID
                // twice.
                objFileDictionary[key].Add(file.ID);
            }

            return objFileDictionary;
        }

        /// <summary>
        /// Get objects that should be deleted.
        /// </summary>
        public List<ObjVerEx> GetObjectsForDelete(ObjVerEx committedObj)
        {
            List<ObjVerEx> objectToDelete = new List<ObjVerEx>();
            switch (MergeMode)
            {
                case MergeMode.CreateNewObject:
                    {
                        // The source object is deleted only in CreateNewObject mode, and only when
                        // both DeleteOriginalFile and DeleteSourceObject are set.
                        if (DeleteOriginalFile && DeleteSourceObject)
                        {
                            objectToDelete.Add(committedObj);
                        }
                        break;
                    }
            }

            foreach (var mergeRule in Merge ?? Enumerable.Empty<MergeConfig>())
            {
                // Outside CreateNewObject mode, a rule whose selector mode is AllObjectsInView
                // never causes objects to be deleted.
                if (MergeMode != MergeMode.CreateNewObject && mergeRule.File.Mode == Mode.AllObjectsInView)
                {
                    continue;
                }

                if (mergeRule.DeleteFileOnMerge == true && mergeRule.DeleteObjOnMerge == true)
                {
                    foreach (var o in mergeRule.File.GetSelectedObjects(committedObj))
                    {
                        // Skips objects already in the list, as judged by ObjVerEx equality, so
                        // several rules, or a rule and the source object, do not add the same
                        // entry twice.
                        if (!objectToDelete.Contains(o))
                        {
                            objectToDelete.Add(o);
                        }
                    }
                }
            }

            // The list is empty when no rule and no source-object setting asks for deletion.
            return objectToDelete;
        }

        /// <summary>
        /// The wildcards with their placeholders expanded on the given object.
        /// </summary>
        public IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx obj)
            => System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(FilenameWildcards, w => obj?.ExpandPlaceholderText(w) ?? w));
    }
}
