using System;

using PRIROLOR.Platform.Utility;

using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for UserInterfaceParameterCollection.
	/// </summary>
	public class UserInterfaceParameterCollection:ParameterCollection
	{
		private string name;
		private string localName;
    
		private IModel model;

		public SerializableObject serializor;
    
		///<summary> 
		/// CppControl que utilize ParameterSubscription
		/// </summary>
		private	bool inUse;

		public UserInterfaceParameterCollection(IModel model):base()
		{
			this.model=model;
		}
    
		public string Name
		{
			get{return this.name;}
			set{this.name=value;}
		}
    
		public string LocalName
		{
			get{return this.localName;}
			set{this.localName=value;}
		}

		public bool InUse
		{
			get { return this.inUse; }
			set { this.inUse = value; }
		}

		public override bool Equals(object obj)
		{
			// The cast throws if obj is of another type but base.Equals returned true.
			return base.Equals (obj) && name == ((UserInterfaceParameterCollection)obj).name;			
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Moves newParameter to the front and keeps the rest in their old order, because the first
		/// entry is the one the view controller activates.
		/// </summary>
		public void OnParameterChanged(IParameter oldParameter, IParameter newParameter)
		{
			int count = base.Count;
			IParameter[] locals = new IParameter[count];
			for(int i=0;i<count;i++)
				locals[i] = this[i];
			
			// A new parameter drops the last entry so the count stays the same; e.g. [A,B,C] with
			// D becomes [D,A,B].
			if(!Exist(newParameter))
			{
				base.Clear();
				Add(newParameter);
				//this is very important - take a look at the named user interfaces: The are in
				//ViewsSetup.xml only. The first UI is the one which will be activated by the viewcontroller
				for(int i=0;i<count-1;i++)
					Add(locals[i]);
			}
			else
			{
				// An existing parameter is moved to the front without duplicates; e.g. [A,B,C]
				// with C becomes [C,A,B].
				base.Clear();
				Add(newParameter);
				for(int i=0;i<count;i++)
					if(locals[i] != newParameter)
						Add(locals[i]);
			}
		}

		public void OnParameterChanged(IParameter oldParameter, string newParameter)
		{
			
		}

		/// <summary>
		/// Releases the model reference only once; the base dispose runs even if that fails.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( !this.disposed )
			{
				try
				{ 
					this.model = null;
				}
				finally
				{
					base.Dispose (disposing);
				}
			}
		}
	}
}
