/*
 * A project that holds functions. It extends IPersistentDataProject, so the base interfaces listed
 * after it add no new members. It adds CreateFunctionProjectEnd, function creation and a function
 * collection.
 */
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataFunctionProject : IPersistentDataProject, 
                                                      IPersistentDataNode, 
                                                      IPersistentDataAnnotationContainer, 
                                                      IPersistentDataLockableObject
    {
        void CreateFunctionProjectEnd();
        IPersistentDataFunction CreateFunctionBegin(string functionName, bool withFolder);
        void AddNewFunction(BACalculation.SuppFunc function);
        IPersistentDataFunctionCollection Functions { get; }

    }
}
