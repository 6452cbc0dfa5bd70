/*
 * Represents a function project on the remote side of the persistent data layer by building on the
 * remote project base class. The constructor passes every argument unchanged to the base, and
 * finishing a function project goes through the base CreateProjectEnd. The finalizer releases
 * through Dispose(false). The members specific to functions return null or do nothing, so this
 * type neither creates functions nor lists them.
 */
using Microsoft.Win32;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Diagnostics.Contracts;

using PRIROLOR.Log;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Environment;
using PRIROLOR.BasicEnv.DataStorage;
using PRIROLOR.SystemInfo;
using PRIROLOR.Parameter;
using PRIROLOR.BasicEnv.Video;
using PRIROLOR.BasicEnv.Video.Backend;
using PRIROLOR.BasicEnv.DisplayImage;
using PRIROLOR.BasicEnv.DisplayImage.Backend;
using PRIROLOR.BasicEnv.DisplayImage.Frontend;
using PRIROLOR.BasicEnv.EvaluationResult;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Examination;
using PRIROLOR.BasicEnv.Constants;
using PRIROLOR.BasicEnv.Filter;
using PRIROLOR.LicenseManager;
using PRIROLOR.BasicEnv.UI;
using PRIROLOR.BasicEnv.Resource;
using PRIROLOR.BasicEnv.Catalogs;
using PRIROLOR.BasicEnv.Specifications;
using PRIROLOR.CalculatedData;
using WERWrapper;
using WERUtilsWrapper;
using WERControlWrapper;
using WERFormWrapper;
using CERemoting.Forms;
using CERemoting.Exceptions;
using CERemoting.Win32API;
using CERemoting;
using CERemotingExtensions;
using PRIROLOR.Calculations.Xml;

namespace PRIROLOR.BasicEnv.Application
{
	public class PersistentDataFunctionProjectRemote : PersistentDataProjectRemote,IPersistentDataFunctionProject
	{
		public PersistentDataFunctionProjectRemote(PersistentDataFacade persistentDataFacade,PersistentDataRemote persistentData,IPersistentDataDevice device,PersistentDataJobRemote parentJob,IParentRemote parent,string name,bool beginEnd) :
			base(persistentDataFacade,persistentData,device,parentJob,parent,name,beginEnd)
		{
		}


		/// <summary>
		/// Calls Dispose with false, which is the finalizer path of the dispose pattern.
		/// </summary>
		~PersistentDataFunctionProjectRemote()
		{
			Dispose(false);
		}

		public IPersistentDataFunction CreateFunctionBegin(string functionName,bool withFolder)
		{
			// Returns null for any name and flag value, so callers must check the result before
			// using it.
			return null;
		}

		public void CreateFunctionProjectEnd()
		{
			// The base project's CreateProjectEnd does all of the completion work; nothing
			// specific to functions runs first.
			CreateProjectEnd();
		}

		public void AddNewFunction(BACalculation.SuppFunc function)
		{        
		}

        public IPersistentDataFunctionCollection Functions
		{
			// This property is null, so callers cannot enumerate functions through it.
			get{return null;}
		}
	}
}
