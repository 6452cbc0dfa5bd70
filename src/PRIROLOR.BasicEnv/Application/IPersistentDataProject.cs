/*
 * A project node carrying template, instrument and version details, name-value application
 * storage, a UI storage file and metadata access. CreateProjectEnd is declared here for projects
 * returned by the job's CreateProjectBegin.
 */
using System.Collections;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataProject : IPersistentDataNode, IPersistentDataAnnotationContainer, IPersistentDataLockableObject
	{
        void CreateProjectEnd();

        /// <summary>
        /// CompatibilityVersion is an int, while EnvVersion and TemplateTypeVersion are strings, so
        /// these are not the same kind of value.
        /// </summary>
        int CompatibilityVersion 
        {
            get; set;
        }

        string EnvVersion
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

        bool IsValid
        {
            get;
            set;
        }

        string TemplateTypeVersion
	    {
		    get; set;
	    }
	    
        string TemplatePath
	    {
		    get; set;
	    }
			    
        string TemplateName
	    {
		    get; set;
        }
		
        string InstrumentType
        {
            get; set;
        }
        
        int InstrumentSerialNumber 
        {
            get; set;
        }

        string ApplicationDescription
	    {
		    get; set; 
        }
	    
        string LastTask
	    {
		    set;    get;
	    }
	    	    
        PRIROLOR.BasicEnv.Storage.IStorageFile UI
	    {
		    get;
	    }
	    
        bool Buffered
        {
            get; set;
        }

        /// <summary>
        /// Values are saved and read back by name as strings; any other type has to be converted by
        /// the caller.
        /// </summary>
        void SaveApplicationValue(string name, string value);
	    string GetApplicationValue(string name);

		ArrayList MetaDataExport();

        IPersistentDataMetadata Metadata
        {
            get;
        }

		bool HasMetadata
		{
			get;
        }

        /// <summary>
        /// Though named like a method, GetMetaDataFile is a read-only property.
        /// </summary>
        PRIROLOR.BasicEnv.Storage.IStorageFile GetMetaDataFile
		{
			get;
		}

        PRIROLOR.BasicEnv.Storage.IStorageAnnotationGroup MetaDataAnnotationGroup
        {
            get;
        }
	}
} // PRIROLOR.BasicEnv.Application
