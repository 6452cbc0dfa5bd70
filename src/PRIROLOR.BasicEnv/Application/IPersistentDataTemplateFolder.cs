/*
 * A template folder that holds both subfolders and templates, each with create, get-by-name and
 * collection members. Templates start with CreateTemplateBegin, and IPersistentDataTemplate
 * declares the matching CreateTemplateEnd.
 */
namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataTemplateFolder : IPersistentDataTemplateNode, 
                                                     IPersistentDataAnnotationContainer, 
                                                     IPersistentDataLockableObject
	{
        IPersistentDataTemplateFolder CreateTemplateFolder(string templateFolderName);
        IPersistentDataTemplateFolder GetTemplateFolder(string templateFolderName);
        IPersistentDataTemplateFolderCollection TemplateFolders { get; }

        IPersistentDataTemplate CreateTemplateBegin(string templateName);
        IPersistentDataTemplate GetTemplate(string templateName);
        IPersistentDataTemplateCollection Templates { get; }
    }
} // PRIROLOR.BasicEnv.Application
