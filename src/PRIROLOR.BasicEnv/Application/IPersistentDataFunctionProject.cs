/*
 * Extends a persistent project with a function list and a way to add a function, naming the
 * function by a BACalculation.SuppFunc value.
 */
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for IPersistentDataFunctionProject.
	/// </summary>
	public interface IPersistentDataFunctionProject : IPersistentDataProject
	{
		void AddNewFunction(BACalculation.SuppFunc function);
		
		IPersistentDataFunctionCollection Functions{ get;}
	}

}
