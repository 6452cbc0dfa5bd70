/*
 * Declares a contract that exposes a parent's path, device Guid and user name, plus two calls
 * about node deletion.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IParentRemote
	{
		string ParentPath
		{
			get;
		}
		
		Guid ParentDevice
		{
			get;
		}
		
		string ParentUserName
		{
			get;
		}
		
		void DeleteNode();

		void IsNodeDeleted();
	}
}
