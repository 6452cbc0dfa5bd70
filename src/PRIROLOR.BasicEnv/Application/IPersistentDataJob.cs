/*
 * A job node that holds both child jobs and projects, with counters and prefix settings alongside
 * its name generators. Child jobs, projects and function projects are started with Begin-style
 * calls on the parent that return the child. CreateProjectEnd and CreateFunctionProjectEnd are
 * declared on the returned project types. CreateJobEnd sits on this interface and takes no
 * argument, so the call does not name the job it completes.
 */
namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataJob : IPersistentDataNode, IPersistentDataAnnotationContainer, IPersistentDataLockableObject
	{
	    int ProjectCounter
	    {
            get; set;
	    }

        ProjectPrefixSelectorType ProjectPrefixSelector
        {
            get; set;
        }

        string ProjectPrefix
        {
            get; set;
        }

        string ProjectPrefixFromDate
        {
            get; set;
        }

        /// <summary>
        /// Takes no arguments, so the caller cannot pass anything that shapes the generated name at
        /// the call.
        /// </summary>
        string GenerateProjectName();

	    int JobCounter
	    {
            get; set;
	    }

	    bool IsValid
	    {
		    get;
		    set;
	    }

	    string GenerateJobName();
	    IPersistentDataJob CreateJob(string jobName);
	    IPersistentDataJob CreateJob(string jobName, bool hidden);
	    IPersistentDataJob CreateJobBegin(string jobName, bool hidden, bool sendEvents);

	    void CreateJobEnd();
	    IPersistentDataJob GetJob(string jobName);

	    IPersistentDataJobCollection Jobs { get; }

	    IPersistentDataProject CreateProjectBegin(string projectName);
	    IPersistentDataProject CreateProjectBegin(string projectName, bool hidden);
	    
        void SuspendCreateProject(IPersistentDataProject project, string taskGuid);
	    void ResumeCreateProject(IPersistentDataProject project, string taskGuid);


        IPersistentDataProject GetProject(string projectName);
	    IPersistentDataProjectCollection Projects { get; }

        /// <summary>
        /// There are four overloads: name only; name and hidden flag; name with template type name,
        /// task type and function type; and all five arguments.
        /// </summary>
        IPersistentDataFunctionProject CreateFunctionProjectBegin(string projectName,
                                                                    string templateTypeName,
                                                                    string taskType,
                                                                    string functionType);
        IPersistentDataFunctionProject CreateFunctionProjectBegin(string projectName);
        IPersistentDataFunctionProject CreateFunctionProjectBegin(string projectName, bool hidden);
        IPersistentDataFunctionProject CreateFunctionProjectBegin(string projectName, string templateTypeName, 
                                                                    string taskType, string functionType, bool hidden);
	}
} // PRIROLOR.BasicEnv.Application
