using System;
using System.IO;
using System.Xml;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Represents a template in the persistent data.
    /// </summary>
    internal class PersistentDataTemplate : PersistentDataTemplateNode, IPersistentDataTemplate
    {
        #region Constants

        /// <summary>
        /// Name of the UI.xml file.
        /// </summary>
        internal const string UIFileName = "UI.xml";

        #endregion Constants

        #region Fields
        private string templateTitle;
        private string textID;
        #endregion Fields

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistentDataTemplate"/> class.
        /// </summary>
        /// <param name="persistentData">The parent persistent data.</param>
        /// <param name="user">The user this object belongs to.</param>
        /// <param name="templateFolder">The parent node.</param>
        /// <param name="parentTemplateFolder">The parent <see cref="IPersistentDataTemplateFolder"/>.</param>
        internal PersistentDataTemplate(PersistentData persistentData, PersistentDataUser user, IStorageFolder templateFolder,
            PersistentDataTemplateFolder parentTemplateFolder)
            : base(PersistentDataObjectType.Template, persistentData, user, templateFolder, parentTemplateFolder)
        {
        }

        #endregion Construction

        #region IPersistentDataTemplate Members

        /// <summary>
        /// Creation of template is finished, template will become valid.
        /// </summary>
        public void CreateTemplateEnd()
        {
            ((IStorageNode)storageFolder).Refresh();
            // Setting IsValid renames the storage folder, because validity is part of the folder
            // name. The folder is refreshed first so the rename works on its current state.
            IsValid = true;

            // Listeners get the Created event for the template before the parent folder's
            // TemplateAdded event.
            OnChanged(PersistentDataObjectType.Template, this, PersistentDataTemplateEventType.Created, FullPath, null);
            OnChanged(PersistentDataObjectType.TemplateFolder, ParentTemplateFolder, PersistentDataTemplateFolderEventType.TemplateAdded, FullPath, null);
        }

        /// <summary>
        /// Gets/Sets when this template was created with the environment of the device in its current version
        /// like 2264.
        /// </summary>
        public int CompatibilityVersion
        {
            get
            {
                int res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        // NodeDeleted is called when the storage folder is gone. The lookup below
                        // assumes it does not return normally in that case.
                        NodeDeleted();
                    }
                    IStorageAnnotation annoInstrumentType = internalAnnotationGroup.GetAnnotation("CompatibilityVersion");
                    
                    // A missing or empty annotation reads as 0. Any other non-numeric text makes
                    // int.Parse throw.
                    if (annoInstrumentType==null || annoInstrumentType.Value==null || annoInstrumentType.Value=="")
                    {
                        res = 0;
                    } else
                    
                    {
                        // Parsed with the current culture, in the same way value.ToString() writes
                        // it.
                        res = int.Parse(annoInstrumentType.Value);
                    }
                }

                return res;
            }
            set
            {
                // The value is converted before the lock so the comparison and the write both use
                // the same text.
                string annotationValue = value.ToString();
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoInstrumentType = internalAnnotationGroup.GetAnnotation("CompatibilityVersion");
                    // ---- Annotation does not yet exist
                    if (annoInstrumentType == null)
                    {
                        // ---- Create new annotation
                        annoInstrumentType = internalAnnotationGroup.NewAnnotation("CompatibilityVersion", null, null, annotationValue); 
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        if (annoInstrumentType.Value == annotationValue)
                        {
                            // An unchanged value returns early, so nothing is saved.
                            return;
                        }
                        // ---- Change the annotation
                        annoInstrumentType.Value = annotationValue;
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }
                }
            }
        }
       
        /// <summary>
        /// Retrieves the type of the template.
        /// </summary>
        /// <remarks>
        /// <para>You can check the return value to determine, whether this template supplies the environment 
        /// functionality itself, or wheher it only provides parts of the environment functionality, that using
        /// child templates.</para>
        /// </remarks>
        public string TemplateType
        {
            get
            {
                string res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoInstrumentType = internalAnnotationGroup.GetAnnotation("TemplateType");
                    if (annoInstrumentType == null)
                    {
                        // A template without the annotation reports an empty type, not null.
                        res = "";
                    }
                    else
                    {
                        res = annoInstrumentType.Value;
                    }
                }

                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoInstrumentType = internalAnnotationGroup.GetAnnotation("TemplateType");
                    // ---- Annotation does not yet exist
                    if (annoInstrumentType == null)
                    {
                        // ---- Create new annotation
                        annoInstrumentType = internalAnnotationGroup.NewAnnotation("TemplateType", null, null, value);
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        if (annoInstrumentType.Value == value)
                        {
                            return;
                        }
                        // ---- Change the annotation
                        annoInstrumentType.Value = value;
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the type name of the template.
        /// </summary>
        /// <remarks>
        /// <para>You can check the return value to determine, whether this template supplies the environment 
        /// functionality itself, or wheher it only provides parts of the environment functionality, that using
        /// child templates.</para>
        /// </remarks>
        public string TemplateTypeName
        {
            get
            {
                // ---- Check if object has been deleted
                if (storageFolder == null)
                {
                    NodeDeleted();
                }
                
                // Read without the lock, unlike the annotation-backed properties.
                return templateTypeName;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    // Name unchanged?
                    if (value == templateTypeName)
                    {
                        return;
                    }
                    // Change name.
                    templateTypeName = value;
                    // The type name is part of the folder name, so changing it renames the storage
                    // folder. The change is stored as soon as Rename is called, not held back by
                    // buffering.
                    string folderName = GetFolderName(objectType, templateNodeName, templateTypeName, isValid);
                    ((IStorageNode)storageFolder).Rename(folderName);
                }
            }
        }

        public InstrumentTypes InstrumentType
        {
            get
            {
                InstrumentTypes res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoInstrumentType = internalAnnotationGroup.GetAnnotation("InstrumentType");
                    if (annoInstrumentType == null)
                    {
                        // A template that never had an instrument type stored reports TypeUnknown.
                        // Stored text that is not an enum name fails in BKEnum.Parse.
                        res = InstrumentTypes.TypeUnknown;
                    }
                    else
                    {
                        res = (InstrumentTypes)BKEnum.Parse(typeof(InstrumentTypes), annoInstrumentType.Value);
                    }
                }

                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoInstrumentType = internalAnnotationGroup.GetAnnotation("InstrumentType");
                    // ---- Annotation does not yet exist
                    if (annoInstrumentType == null)
                    {
                        // ---- Create new annotation
                        annoInstrumentType = internalAnnotationGroup.NewAnnotation("InstrumentType", null, null, value.ToString());
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        if (annoInstrumentType.Value == value.ToString())
                        {
                            return;
                        }
                        // ---- Change the annotation
                        annoInstrumentType.Value = value.ToString();
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }
                }
            }
        }

        public string EnvVersion
        {
            get
            {
                string res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoEnvVersion = internalAnnotationGroup.GetAnnotation("EnvVersion");
                    if (annoEnvVersion == null)
                    {
                        // Unlike TemplateType, a missing annotation reads as null here.
                        res = null;
                    }
                    else
                    {
                        res = annoEnvVersion.Value;
                    }
                }

                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoInstrumentType = internalAnnotationGroup.GetAnnotation("EnvVersion");
                    // ---- Annotation does not yet exist
                    if (annoInstrumentType == null)
                    {
                        // ---- Create new annotation
                        annoInstrumentType = internalAnnotationGroup.NewAnnotation("EnvVersion", null, null, value);
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        if (annoInstrumentType.Value == value)
                        {
                            return;
                        }
                        // ---- Change the annotation
                        annoInstrumentType.Value = value;
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }
                }
            }
        }

        public string ApplicationDescription
        {
            get
            {
                string res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoEnvVersion = internalAnnotationGroup.GetAnnotation("ApplicationDescription");
                    if (annoEnvVersion == null)
                    {
                        res = null;
                    }
                    else
                    {
                        res = annoEnvVersion.Value;
                    }
                }

                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoInstrumentType = internalAnnotationGroup.GetAnnotation("ApplicationDescription");
                    // ---- Annotation does not yet exist
                    if (annoInstrumentType == null)
                    {
                        // ---- Create new annotation
                        annoInstrumentType = internalAnnotationGroup.NewAnnotation("ApplicationDescription", null, null, value);
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        if (annoInstrumentType.Value == value)
                        {
                            return;
                        }
                        // ---- Change the annotation
                        annoInstrumentType.Value = value;
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }
                }
            }
        }
        /// <summary>
        /// Retrieves or sets whether the template is valid.
        /// </summary>
        /// <remarks>
        /// <para>If the template is not valid, it is in progress of beeing created.</para>
        /// <para>The value is initially false.</para>
        /// </remarks>
        public bool IsValid
        {
            get
            {
                // ---- Check if object has been deleted
                if (storageFolder == null)
                {
                    NodeDeleted();
                }

                return isValid;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    // Value unchanged?
                    if (value == isValid)
                    {
                        return;
                    }
                    // Change validity and folder name.
                    isValid = value;
                    // Validity is part of the folder name, so a change renames the storage folder
                    // immediately.
                    string folderName = GetFolderName(objectType, templateNodeName, templateTypeName, isValid);
                    ((IStorageNode)storageFolder).Rename(folderName);
                }
            }
        }

        public string TemplatePath
        {
            get
            {
                string res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }

                    IStorageAnnotation annoTemplatePath = internalAnnotationGroup.GetAnnotation("TemplatePath");
                    
                    if (annoTemplatePath == null)
                    {
                        res = null;
                    }
                    else
                    {
                        res = annoTemplatePath.Value;
                    }
                }

                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoTemplatePath = internalAnnotationGroup.GetAnnotation("TemplatePath");
                    
                    // ---- Annotation does not yet exist
                    if (annoTemplatePath == null)
                    {
                        // ---- Create new annotation
                        annoTemplatePath = internalAnnotationGroup.NewAnnotation("TemplatePath", null,
                        null, value);
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        if (annoTemplatePath.Value == value)
                        {
                            return;
                        }
                        // ---- Change the annotation
                        annoTemplatePath.Value = value;
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }                    
                }

                // TemplatePathChanged is raised outside the lock and also when the value was new.
                // An unchanged value has already returned and raises nothing.
                OnChanged(PersistentDataObjectType.Template, this, PersistentDataTemplateEventType.TemplatePathChanged, null, userObject);
            }
        }
        /// <summary>
        /// Retrieves the storage file for this templates user interface XML image.
        /// </summary>
        public IStorageFile UI
        {
            get
            {
                IStorageFile res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    // Reading UI creates an empty UI.xml when none exists, so this getter can
                    // change storage.
                    IStorageFile storageFile = storageFolder.GetFile(UIFileName);
                    if (storageFile == null)
                    {
                        storageFile = storageFolder.CreateFile(UIFileName);
                    }
                    res = storageFile;
                }

                return res;
            }
        }

        /// <summary>
        /// Retrieves the last selected task of this template, or <c>null</c>
        /// if no task was selected.
        /// </summary>
        public string LastTask
        {
            get
            {
                string res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }

                    IStorageAnnotation annoTemplatePath = internalAnnotationGroup.GetAnnotation("LastTask");

                    if (annoTemplatePath == null)
                    {
                        res = null;
                    }
                    else
                    {
                        res = annoTemplatePath.Value;
                    }
                }

                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoTemplatePath = internalAnnotationGroup.GetAnnotation("LastTask");

                    // ---- Annotation does not yet exist
                    if (annoTemplatePath == null)
                    {
                        // ---- Create new annotation
                        annoTemplatePath = internalAnnotationGroup.NewAnnotation("LastTask", null,
                        null, value);
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        if (annoTemplatePath.Value == value)
                        {
                            return;
                        }
                        // ---- Change the annotation
                        annoTemplatePath.Value = value;
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }
                }

                // Raised after the lock is released, so handlers can call back into this object.
                OnChanged(PersistentDataObjectType.Template, this, PersistentDataTemplateEventType.LastTaskChanged, null, userObject);
            }
        }

        /// <summary>
        /// Retrieves or sets if the template is a quick select template.
        /// </summary>
        public bool IsQuickTemplate
        {
            get
            {
                bool res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }

                    IStorageAnnotation annoIsQuickTemplate = internalAnnotationGroup.GetAnnotation("QuickTemplate");

                    if (annoIsQuickTemplate == null)
                    {
                        res = false;
                    }
                    else
                    {
                        // Any stored value other than "0" counts as true, including an empty
                        // string.
                        res = annoIsQuickTemplate.Value != "0";
                    }
                }

                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoIsQuickTemplate = internalAnnotationGroup.GetAnnotation("QuickTemplate");

                    // ---- Annotation does not yet exist
                    if (annoIsQuickTemplate == null)
                    {
                        // ---- Create new annotation
                        annoIsQuickTemplate = internalAnnotationGroup.NewAnnotation("QuickTemplate", null,
                        null, value ? "1" : "0");
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        if (annoIsQuickTemplate.Value == (value ? "1" : "0"))
                        {
                            return;
                        }
                        // ---- Change the annotation
                        annoIsQuickTemplate.Value = value ? "1" : "0";
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }
                }

                // Raised only on an actual change, because an unchanged value returns inside the
                // lock.
                OnChanged(PersistentDataObjectType.Template, this, PersistentDataTemplateEventType.IsQuickSelectChanged, null, userObject);
            }
        }

        /// <summary>
        /// Retrieves or sets a password for this template.
        /// </summary>
        public string PasswordInfo
        {
            get
            {
                string res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }

                    IStorageAnnotation annoTemplatePath = internalAnnotationGroup.GetAnnotation("PasswordInfo");

                    if (annoTemplatePath == null)
                    {
                        // A template without a stored password reports an empty string.
                        res = string.Empty;
                    }
                    else
                    {
                        // The same EncryptDecrypt call is used for reading and writing, so the
                        // stored form is always what that routine produced.
                        res = PersistentDataPreferences.EncryptDecrypt(annoTemplatePath.Value); 
                    }
                }

                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoTemplatePath = internalAnnotationGroup.GetAnnotation("PasswordInfo");

                    // ---- Annotation does not yet exist
                    if (annoTemplatePath == null)
                    {
                        // ---- Create new annotation
                        annoTemplatePath = internalAnnotationGroup.NewAnnotation("PasswordInfo", null,
                        null, PersistentDataPreferences.EncryptDecrypt(value));
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        annoTemplatePath.Value = PersistentDataPreferences.EncryptDecrypt(value);
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves or sets if the template is initialized after installation.
        /// </summary>
        public bool IsTemplateInitializedAfterInstallation
        {
            get
            {
                bool res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }

                    IStorageAnnotation annoIsQuickTemplate = internalAnnotationGroup.GetAnnotation("TemplateInitialized");

                    if (annoIsQuickTemplate == null)
                    {
                        res = false;
                    }
                    else
                    {
                        res = annoIsQuickTemplate.Value != "0";
                    }
                }

                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoIsQuickTemplate = internalAnnotationGroup.GetAnnotation("TemplateInitialized");

                    // ---- Annotation does not yet exist
                    if (annoIsQuickTemplate == null)
                    {
                        // ---- Create new annotation
                        annoIsQuickTemplate = internalAnnotationGroup.NewAnnotation("TemplateInitialized", null,
                        null, value ? "1" : "0");
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        if (annoIsQuickTemplate.Value == (value ? "1" : "0"))
                        {
                            return;
                        }
                        // ---- Change the annotation
                        annoIsQuickTemplate.Value = value ? "1" : "0";
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves or sets if the template is locked.
        /// </summary>
        public bool IsTemplateLocked
        {
            get
            {
                bool res;

                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }

                    IStorageAnnotation annoIsQuickTemplate = internalAnnotationGroup.GetAnnotation("IsTemplateLocked");

                    if (annoIsQuickTemplate == null)
                    {
                        res = false;
                    }
                    else
                    {
                        res = annoIsQuickTemplate.Value != "0";
                    }
                }

                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }
                    IStorageAnnotation annoIsQuickTemplate = internalAnnotationGroup.GetAnnotation("IsTemplateLocked");

                    // ---- Annotation does not yet exist
                    if (annoIsQuickTemplate == null)
                    {
                        // ---- Create new annotation
                        annoIsQuickTemplate = internalAnnotationGroup.NewAnnotation("IsTemplateLocked", null,
                        null, value ? "1" : "0");
                    }
                    else
                    {
                        // ---- Annotation does already exist
                        if (annoIsQuickTemplate.Value == (value ? "1" : "0"))
                        {
                            return;
                        }
                        // ---- Change the annotation
                        annoIsQuickTemplate.Value = value ? "1" : "0";
                    }
                    // check storage buffering
                    if (!isBuffered)
                    {
                        // Save annotations immediately.
                        internalAnnotationGroup.SaveAnnotations((this.persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the title of the template.
        /// </summary>
        public string Title
        {
            get
            {
                string res;
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }

                    res = GetTemplateTitle();
                }
                return res;
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    // ---- Check if object has been deleted
                    if (storageFolder == null)
                    {
                        NodeDeleted();
                    }

                    // UI.xml is updated first, then the folder is renamed. Rename also clears the
                    // cached title so the next read picks up the new value.
                    SetTemplateTitleInUIFile(value);
                    // Renaming to the current name returns early; an invalid name throws after
                    // UI.xml has already been rewritten.
                    Rename(value);
                }
            }
        }

        /// <summary>
        /// Deletes this node without raising an event, only used internally.
        /// </summary>
        internal void DeleteNoEvent()
        {
            // ---- Check if object has been deleted
            if (storageFolder == null)
            {
                NodeDeleted();
            }
            // ---- This is a child node. The parent instrument must exist.
            if (parentTemplateFolder == null)
            {
                throw new InvalidOperationException("Delete: Cannot delete the top templateFolder");
            }
            // if we delete the directly after an event was sent we save it, so tehe user can access it,
            // e.g. to read its full path
            if (topNodeDeleted == null) topNodeDeleted = this;
            ((PersistentDataTemplateCollection)parentTemplateFolder.Templates).Remove(this);
            base.Delete();
        }

        /// <summary>
        /// Deletes this node.
        /// </summary>
        public override void Delete()
        {
            try
            {
                lock (persistentData.lockObject)
                {
                    DeleteNoEvent();
                }
                // TemplateDeleted is raised outside the lock, after the storage has been removed.
                OnChanged(PersistentDataObjectType.TemplateFolder, parentTemplateFolder, PersistentDataTemplateFolderEventType.TemplateDeleted, null, userObject);
                // if we delete the directly after an event we made it undeleted again
                if (topNodeDeleted == this)
                {
                    topNodeDeleted = null;
                    OnChanged(PersistentDataObjectType.TemplateFolder, parentTemplateFolder,
                        PersistentDataTemplateFolderEventType.TemplateDirectlyDeleted, null, userObject);
                }
            }
            catch (Exception)
            {
                // if a storage exception is thrown we have to reset topNodeDeleted
                topNodeDeleted = null;
                throw;
            }
        }
        /// <summary>
        /// Copies this node to the specified folder using the same name.
        /// </summary>
        /// <param name="newParentTemplateFolder">The <see cref="IPersistentDataTemplateFolder"/> that will receive the copy.</param>
        /// <returns>The new <see cref="IPersistentDataTemplateNode"/>.</returns>
        public override IPersistentDataTemplateNode CopyTo(IPersistentDataTemplateFolder newParentTemplateFolder)
        {
            // ---- Create new node
            IPersistentDataTemplateNode node;

            lock (persistentData.lockObject)
            {
                // ---- Test if node already exists
                if (newParentTemplateFolder.Templates[Name] != null)
                {
                    throw new InvalidOperationException("CopyTo: Template with same name does already exist: " + Name);
                }

                IStorageFolder parentNode = newParentTemplateFolder.StorageFolder;

                ((IStorageNode)storageFolder).CopyTo(parentNode);
                // The copy keeps the source folder name, which includes the type name and validity
                // state.
                IStorageFolder templateNode = parentNode.GetFolder(((IStorageNode)StorageFolder).Name);
                // The target folder wraps the copied storage folder as a new template object.
                node = ((PersistentDataTemplateFolder)newParentTemplateFolder).AddExistingTemplate(templateNode);
            }
            OnChanged(PersistentDataObjectType.Template, node, PersistentDataTemplateEventType.Created, null, null);
            OnChanged(PersistentDataObjectType.TemplateFolder, newParentTemplateFolder, PersistentDataTemplateFolderEventType.TemplateAdded, node.FullPath, null);
            return node;
        }

        /// <summary>
        /// Copies this node to the specified folder under the new name.
        /// </summary>
        /// <param name="newParentTemplateFolder">The <see cref="IPersistentDataTemplateFolder"/> that will receive the copy.</param>
        /// <param name="newName">The name of the node in its new folder.</param>
        /// <returns>The new <see cref="IPersistentDataTemplateNode"/>.</returns>
        public override IPersistentDataTemplateNode CopyTo(IPersistentDataTemplateFolder newParentTemplateFolder, string newName)
        {
            return CopyTo(newParentTemplateFolder, newName, true);
        }

        /// <summary>
        /// Copies this node to the specified folder under the new name.
        /// </summary>
        /// <param name="newParentTemplateFolder">The <see cref="IPersistentDataTemplateFolder"/> that will receive the copy.</param>
        /// <param name="newName">The name of the node in its new folder.</param>
        /// <param name="sendEvent">Flag if events should be sent.</param>
        /// <returns>The new <see cref="IPersistentDataTemplateNode"/>.</returns>
        public override IPersistentDataTemplateNode CopyTo(IPersistentDataTemplateFolder newParentTemplateFolder, string newName, bool sendEvent)
        {
            // ---- Create new node

            PersistentDataTemplate node;

            lock (persistentData.lockObject)
            {
                // ---- Test if node already exists
                if (!persistentData.IsValidName(newName))
                {
                    throw new ArgumentOutOfRangeException("CopyTo: Invalid name: '" + newName + "'");
                }

                if (newParentTemplateFolder.Templates[newName] != null)
                {
                    throw new InvalidOperationException("CopyTo: Template with same name does already exist: " + newName);
                }

                // The folder name is built from the new name plus this template's type name and
                // validity, so the copy keeps both.
                string folderName = GetFolderName(objectType, newName, templateTypeName, isValid);
                IStorageFolder parentNode = newParentTemplateFolder.StorageFolder;

                ((IStorageNode)storageFolder).CopyTo(parentNode, folderName);
                IStorageFolder templateNode = parentNode.GetFolder(folderName);
                node = ((PersistentDataTemplateFolder)newParentTemplateFolder).AddExistingTemplate(templateNode);
            }
            // With sendEvent false, callers must raise the Created and TemplateAdded events
            // themselves.
            if (sendEvent)
            {
                OnChanged(PersistentDataObjectType.Template, node, PersistentDataTemplateEventType.Created, null, null);
                OnChanged(PersistentDataObjectType.TemplateFolder, newParentTemplateFolder, PersistentDataTemplateFolderEventType.TemplateAdded, node.FullPath, null);
            }
            return node;
        }

        /// <summary>
        /// Moves this node to the specified folder with the same name.
        /// </summary>
        /// <param name="newParentTemplateFolder">The <see cref="IPersistentDataTemplateFolder"/> that will receive this node.</param>
        /// <returns>The new <see cref="IPersistentDataTemplateNode"/>.</returns>
        public override IPersistentDataTemplateNode MoveTo(IPersistentDataTemplateFolder newParentTemplateFolder)
        {
            return MoveTo(newParentTemplateFolder, Name);
        }

        /// <summary>
        /// Moves this node to the specified folder under the new name.
        /// </summary>
        /// <param name="newParentTemplateFolder">The <see cref="IPersistentDataTemplateFolder"/> that will receive this node.</param>
        /// <param name="newName">The name of the node in its new folder.</param>
        /// <returns>The new <see cref="IPersistentDataTemplateNode"/>.</returns>
        public override IPersistentDataTemplateNode MoveTo(IPersistentDataTemplateFolder newParentTemplateFolder, string newName)
        {
            // ---- Create new node
            PersistentDataTemplate node;

            lock (persistentData.lockObject)
            {
                // ---- Test if node already exists
                if (newParentTemplateFolder.Templates[newName] != null)
                {
                    throw new InvalidOperationException("MoveTo: Template with same name does already exist: " + newName);
                }

                string folderName = GetFolderName(objectType, newName, templateTypeName, isValid);

                ((PersistentDataTemplateCollection)parentTemplateFolder.Templates).Remove(this);
                IStorageFolder parentNode = newParentTemplateFolder.StorageFolder;

                ((IStorageNode)storageFolder).MoveTo(parentNode, folderName);
                IStorageFolder templateNode = parentNode.GetFolder(folderName);
                node = ((PersistentDataTemplateFolder)newParentTemplateFolder).AddExistingTemplate(templateNode);
                // This object now counts as deleted; the returned node stands for the moved
                // template.
                storageFolder = null;
            }

            // The moved template is announced as created in its new folder and then removed from
            // the old one, so listeners can treat a move as an add plus a delete.
            OnChanged(PersistentDataObjectType.Template, node, PersistentDataTemplateEventType.Created, null, null);
            OnChanged(PersistentDataObjectType.TemplateFolder, newParentTemplateFolder, PersistentDataTemplateFolderEventType.TemplateAdded,
                node.FullPath, null);
            OnChanged(PersistentDataObjectType.TemplateFolder, parentTemplateFolder, PersistentDataTemplateFolderEventType.TemplateDeleted, null, userObject);
            OnChanged(PersistentDataObjectType.TemplateFolder, parentTemplateFolder, PersistentDataTemplateFolderEventType.TemplateDirectlyDeleted, null, userObject);
           
            return node;
        }

        /// <summary>
        /// Changes the name of this node.
        /// </summary>
        /// <param name="newName">The new name for this node.</param>
        public override void Rename(string newName)
        {
            Rename(newName, true);
        }

        /// <summary>
        /// Changes the name of this node.
        /// </summary>
        /// <param name="newName">The new name for this node.</param>
        /// <param name="sendEvent">Flag if event should be sent</param>
        public void Rename(string newName, bool sendEvent)
        {
            string oldName;
            string oldFullPath;
            lock (persistentData.lockObject)
            {
                // ---- Name unchanged?
                if (newName == Name)
                {
                    // Compared with the display name, not the folder name, so an unchanged name
                    // skips validation, the rename and the event.
                    return;
                }
                // ---- Check if name is valid
                if (!persistentData.IsValidName(newName))
                {
                    throw new ArgumentOutOfRangeException("Rename: Invalid name: '" + newName + "'");
                }
                // The old values are taken before the rename so the Renamed event can carry the
                // previous full path.
                oldName = ((IStorageNode)storageFolder).Name;
                oldFullPath = FullPath;

                string folderName = GetFolderName(objectType, newName, templateTypeName, isValid);

                ((IStorageNode)storageFolder).Rename(folderName);
                templateNodeName = newName;
                // The cached path and title are cleared so they are rebuilt from the new name.
                templateNodePath = null;
                templateTitle = null; // will be dynamically retrieved from UI.xml
            }
            if (sendEvent)
            {
                // Listeners receive the old full path; the new one is available from this object.
                OnChanged(PersistentDataObjectType.Template, this, PersistentDataTemplateEventType.Renamed, oldFullPath, userObject);
            }
        }

        public virtual void CreationCompleted()
        {
            OnChanged(PersistentDataObjectType.Template, this, PersistentDataTemplateEventType.CreationCompleted, null, userObject);
        }
        #endregion IPersistentDataTemplate Members

        #region private definitions
        /// <summary>
        /// Retrieves the title of the template.
        /// </summary>
        /// <returns>The title. If no title could be localized, the templates name 
        /// is returned.</returns>
        private string GetTemplateTitle()
        {
            string outTextID;
            return GetTemplateTitle(out outTextID);
        }

        public string GetTemplateTitle(out string textID)
        {
            return GetTemplateTitle(out textID, null);
        }

        /// <summary>
        /// Retrieves the title of the template.
        /// </summary>
        /// <returns>The title. If no title could be localized, the templates name 
        /// is returned.</returns>
        public string GetTemplateTitle(out string textID, ILocalizationManager lm)
        {
            // return a cached templateTitle, if already present
            if (templateTitle != null)
            {
                textID = this.textID;
                return templateTitle;
            }
            // Now we have to open the file first
            string path = ((IStorageNode)UI).Device.DevicePath + ((IStorageNode)UI).FullPath;
            Stream fs = null;
            BKXmlTextReader reader = null;

            textID = null;
            // Then find the Step tag and read into its sub node
            try
            {
                fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                    FileShare.Read, 0x1000);
                reader = new BKXmlTextReader(fs);

                // skip till we reached the title stuff
                string tagname = reader.Name;
                // Skips forward until the reader is positioned on the first Title or LocalTitle
                // element. If the file has neither, Read throws at end of file, and the catch
                // below falls back to the node name.
                while (tagname != "Title" && tagname != "LocalTitle")
                {
                    reader.Read();
                    tagname = reader.Name;
                }
                // Advances from the start tag to its content, so reader.Value holds the text ID
                // for LocalTitle.
                reader.Read();
                if (tagname == "Title")
                {
                    // A plain Title is not read from the file; the title becomes the node path
                    // without its first character.
                    templateTitle = Path.Substring(1);
                }
                else // LocalTitle
                {
                    if (lm == null)
                    {
                        // The caller's localization manager takes precedence; the one from
                        // PersistentData is used only when none is passed.
                        lm = ((PersistentData)PersistentData).LocalizationManager;
                    }
                    this.textID = reader.Value;
                    textID = this.textID;
                    // Without a localization manager the raw text ID becomes the title.
                    templateTitle = lm != null ? lm.GetString(reader.Value) : reader.Value;
                }
            }
            catch
            {
                // Any failure while opening or parsing yields the node name and leaves the cache
                // empty, so the next call reads the file again.
                return Name;
            }
            finally
            {
                // The reader is closed before the stream it wraps, and each only if it was
                // created.
                if (reader != null) reader.Close();
                if (fs != null) fs.Close();
            }

            return templateTitle;
        }
        /// <summary>
        /// Return the title of the template in the chosen language.
        /// </summary>
        /// <returns></returns>
        public string LocalizeTitle(ILocalizationManager lm)
        {
            // Only a title that came from LocalTitle has a text ID to re-localize. A plain Title,
            // or no title read yet, is returned unchanged, which may be null.
            if (textID != null)
            {
                templateTitle = lm.GetString(textID);
            }

            return templateTitle;
        }

        /// <summary>
        ///  Sets the title of the template in the UI.xml file of a template.
        /// </summary>
        private void SetTemplateTitleInUIFile(string title)
        {
            // First we have to open the file first
            string inFile = ((IStorageNode)UI).Device.DevicePath + ((IStorageNode)UI).FullPath;
            // The new file is written next to the original and swapped in only after the whole
            // document has been copied.
            string outFile = inFile + "_TEMP";
            // Removes a temporary file left by an earlier run so the writer starts fresh.
            File.Delete(outFile);

            BKXmlTextReader reader = new BKXmlTextReader(inFile);
            // Open the output file
            XmlTextWriter writer = new XmlTextWriter(outFile, System.Text.Encoding.UTF8);
            writer.Formatting = Formatting.Indented;

            bool titleWasChanged = false;
            bool loop = false;

            // The copy stops at the closing Application element, not at end of file, so anything
            // after it is dropped.
            while (!loop)
            {
                reader.Read();
                // Parse node to writer
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // make sure that the title is not used
                    if (reader.Name == "Title")
                    {
                        // Once a Title has been replaced, a later LocalTitle no longer gets an
                        // extra Title written before it.
                        titleWasChanged = true;
                        writer.WriteElementString("Title", title);
                        // skip to the end of the title tag 
                        reader.Read();
                        // the content is not relevant here
                        reader.Read();
                        // The three reads move past the start tag, the text and the end tag. The
                        // following switch then handles whatever node comes next.
                        reader.Read();
                    }
                    else if (reader.Name == "LocalTitle" && !titleWasChanged)
                    {
                        // A Title carrying the new text is written before LocalTitle, and the
                        // LocalTitle element itself is still copied by the switch below.
                        writer.WriteElementString("Title", title);
                    }
                }

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        writer.WriteStartElement(reader.Name);
                        if (reader.IsEmptyElement) writer.WriteEndElement();
                        break;
                    case XmlNodeType.EndElement:
                        writer.WriteEndElement();
                        if (reader.Name == "Application") loop = true;
                        break;
                    case XmlNodeType.Text:
                        // The reader has decoded the entities, so the text is escaped again.
                        writer.WriteString(reader.Value);
                        break;
                    default:
                        // BKXmlTextReader yields only elements, end tags and text; any other
                        // node would be copied unescaped.
                        writer.WriteRaw(reader.Value);
                        break;
                }
            }
            reader.Close();
            writer.Close();
            // The original is deleted before the move because File.Move does not overwrite an
            // existing target.
            File.Delete(inFile);
            File.Move(outFile, inFile);
        }

        #endregion private definitions
    }
}
