/*
 * A template node with version, instrument, UI file and title details. It is started through
 * IPersistentDataTemplateFolder.CreateTemplateBegin and completed with CreateTemplateEnd. Its
 * title can be read together with a text id, or localized through an ILocalizationManager.
 */
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataTemplate : IPersistentDataTemplateNode, 
                                               IPersistentDataAnnotationContainer, 
                                               IPersistentDataLockableObject
    {
        void CreateTemplateEnd();

        int CompatibilityVersion
        {
            get; set;
        }

        string TemplateType
        {
            get; set;
        }

        string TemplateTypeName
        {
            get; set;
        }

        /// <summary>
        /// Here InstrumentType is the InstrumentTypes enum, while IPersistentDataProject keeps it
        /// as a string.
        /// </summary>
        InstrumentTypes InstrumentType 
        {
            get; set;
        }
		
        string EnvVersion
        {
            get; set;
        }

        string ApplicationDescription
        {
            get; set;
        }
		
        bool IsValid
        {
            get; set;
        }
		
        string TemplatePath        
		{
			get; set;
		}
		
        PRIROLOR.BasicEnv.Storage.IStorageFile UI
		{
			get;
		}

        string LastTask
        {
            get; set;
        }

        bool IsQuickTemplate
        {
            get;
            set;
        }

        string PasswordInfo
        {
            get;
            set;
        }

		bool IsTemplateLocked
		{
			get;
			set;
		}

        bool IsTemplateInitializedAfterInstallation
        {
            get;
            set;
        }

        void CreationCompleted();

		string Title
        {
            get; 
            set;
        }

        /// <summary>
        /// Adds a sendEvent flag to the Rename inherited from IPersistentDataTemplateNode; both
        /// overloads stay callable.
        /// </summary>
        void Rename( string newName, bool sendEvent);
        /// <summary>
        /// Returns the title and also hands back a text id through the out parameter; the second
        /// overload adds a localization manager.
        /// </summary>
        string GetTemplateTitle(out string textID);
        string GetTemplateTitle(out string textID, ILocalizationManager lm);

		string LocalizeTitle(ILocalizationManager lm);

    }
} // PRIROLOR.BasicEnv.Application
