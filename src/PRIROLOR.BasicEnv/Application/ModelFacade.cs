/*
 * Serves a remote client through IModelFacade with command execution, parameter names and
 * XML-serialized parameters for three collections, and applies client edits. Parameter changes
 * from the model come back through Enter. Enter stamps each change with a millisecond time and a
 * sequence number and stores it in a 200-event Buffer. GetChanges drains that buffer and encodes
 * the result with ChangeBase.Serialize. Reset drops all parameter subscriptions and buffered
 * changes before its optional credential check, and template loads are queued only after a client
 * has polled for changes.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Communication;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Facade for the TCP and USB channel connection to the remote client.
  /// Gets methods to control the facade from a remote.
  /// </summary>
  public class ModelFacade : IModelFacade, IDisposable
	{
    /// <summary>
    /// Constructor
    /// </summary>
    public ModelFacade(IModel model)
    {
      this.model = model;
      facadeCommand = new FacadeCommand(model.Commands);
      // The array index is the collection number each FacadeParameterCollection stamps on its
      // events: 0 setup, 1 output, 2 system.
      facadeParameterCollections = new FacadeParameterCollection[3];
      facadeParameterCollections[0] = new FacadeParameterCollection(model.SetupParameters, 0, this);
      facadeParameterCollections[1] = new FacadeParameterCollection(model.OutputParameters, 1, this);
      facadeParameterCollections[2] = new FacadeParameterCollection(model.SystemParameters, 2, this);
      sequenceNumber = 0;
      PRIROLOR.Platform.Utility.Win32.Time.QueryPerformanceFrequency(ref frequency);
      buffer = new Buffer(200);
      clientConnected = false;
    }

    /// <summary>
    /// Reset parameters with password checking.
    /// </summary>
    internal void Reset(string name, string passwd)
    {
      foreach (FacadeParameterCollection facadeParameterCollection in facadeParameterCollections)
        facadeParameterCollection.RemoveAllSubscribtions();
      // Subscriptions and the buffer are cleared before the credential check, so even a rejected
      // Reset leaves nothing subscribed or buffered.
      buffer.Clear();
      if (model.PersistentData.PasswordProtectBZ5503)
      {
        if ((name != model.PersistentData.WebServerUserName) || (passwd != model.PersistentData.WebServerPassword))
          throw new System.UnauthorizedAccessException();
      }
    }

		public virtual string GetModelVersion()
		{
			Version v = this.model.Version;
			int i=4;
			if(v.Revision == 0)
			{
				i--;
				if(v.Build == 0)
					i--;
			}
			return v.ToString(i);
		}

		public virtual string GetModelFileVersion()
		{
			// Takes the first file-version attribute of this assembly. If the assembly has none,
			// the index throws.
			Version v = new Version(((AssemblyFileVersionAttribute)(Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)[0])).Version);
			int i=4;
			if(v.Revision == 0)
			{
				i--;
				if(v.Build == 0)
					i--;
			}
			return v.ToString(i);
		}

		public virtual string[] GetVersionInformation()
		{
			Hashtable h = model.VersionInformation;
			string[] versionsAndValues = new string[h.Count];
			int i = 0;
			foreach (DictionaryEntry de in h)
			{
				// Entries come out in hashtable order, and both keys and values must be strings.
				versionsAndValues[i++] = (string)de.Key + "=" + (string)de.Value;
			}
			return versionsAndValues;
		}

    private static byte[] Serialize(object obj, string name)
    {
      MemoryStream ms = new MemoryStream();
      XmlTextWriter xmlw = new XmlTextWriter(ms, System.Text.Encoding.UTF8);
      try
      {
        BKXmlSerializationUtil.WriteElementWithType(xmlw, name, obj);
        xmlw.Flush();
      }
      finally
      {
        xmlw.Close();
      }
      // The array is read after the writer has closed the stream, which MemoryStream allows.
      return ms.ToArray();

    }

    void IModelFacade.Reset(string name, string passwd)
    {
      Reset(name, passwd);
    }

    #region Commands
    void IModelFacade.CommandExecute(string tag)
    {
      facadeCommand.Execute(tag);
    }

    void IModelFacade.CommandExecute(string tag, string param)
    {
      facadeCommand.Execute(tag, param);
    }

    string[] IModelFacade.GetCommandNames()
    {
      return facadeCommand.Commands;
    }
    #endregion

    #region Parameters
    string[] IModelFacade.GetParameterNames(int collection)
    {
      return facadeParameterCollections[collection].GetParameterNames();
    }

    byte[] IModelFacade.GetParameter(int collection, int nameIndex)
    {
      IParameter parameter;
      // Fetching a parameter also subscribes to its changes, so a client receives change events
      // only for parameters it has fetched.
      parameter = facadeParameterCollections[collection].GetParameter(nameIndex);
      return Serialize(parameter, "Parameter");
    }
    #endregion

    byte[] IModelFacade.GetChanges(int max)
    {
      // Marks the client as connected, which NameOfTemplateToLoad requires before it queues
      // anything.
      clientConnected = true;
      ChangeBase[] changes = buffer.Extract(max);
      return ChangeBase.Serialize(changes);
    }

    void IModelFacade.ParameterChanged(int collection, int nameIndex, int part, string val)
    {
      facadeParameterCollections[collection].ParameterChanged(nameIndex, (ParameterChange)part, val);
    }

    void IModelFacade.ParameterChanged(int collection, int nameIndex, int part, bool val)
    {
      facadeParameterCollections[collection].ParameterChanged(nameIndex, (ParameterChange)part, val);
    }

    void IModelFacade.ParameterChanged(int collection, int nameIndex, int part, byte[] val)
    {
      facadeParameterCollections[collection].ParameterChanged(nameIndex, (ParameterChange)part, val);
    }

    internal void Enter(ChangeBase change)
    {
      long l = 0;
      PRIROLOR.Platform.Utility.Win32.Time.QueryPerformanceCounter(ref l);
      // Converts the counter to milliseconds, so a count of 5,000,000 at a frequency of 10,000,000
      // gives 500. Multiplying before dividing keeps sub-second precision.
      change.ticks = 1000 * l / frequency;
      change.sequenceNumber = sequenceNumber++;
      buffer.Insert(change);
    }

    internal void NameOfTemplateToLoad(string templateName)
    {
      if (clientConnected == true)
      {
        try
        {
          // Uses empty credentials. If protection is on, the check throws and is ignored, but
          // subscriptions and the buffer were already cleared.
          Reset(string.Empty, string.Empty);
        }
        catch (System.UnauthorizedAccessException) { }
        TemplateName tn = new TemplateName();
        tn.name = templateName;
        // Template names share one buffer key, so if several overflow the ring only the last one
        // survives.
        Enter(tn);
      }
    }
    #region IDisposable
    // Note that methods defined in IDisposable interface are public since
    // the object derived from IDisposable is expected to publish the Dispose method
    /// <summary>
    /// Destructor
    /// </summary>
    ~ModelFacade()
    {
      Dispose(false);
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public virtual void Dispose()
    {
      GC.SuppressFinalize(this);
      Dispose(true);
    }
    /// <summary>
    /// Dispose
    /// </summary>
    internal void Dispose(bool disposing)
    {
      // Disposes the parameter collections only once. Later calls and the finalizer path do
      // nothing more.
      if (disposed == false)
      {
        if (disposing == true)
        {
          foreach (FacadeParameterCollection facadeParameterCollection in facadeParameterCollections)
            facadeParameterCollection.Dispose();
        }
        disposed = true;
      }
    }

    #endregion

    private IModel model;
    private FacadeCommand facadeCommand;
    private FacadeParameterCollection[] facadeParameterCollections;
    private Buffer buffer;
    private long frequency;
    private int sequenceNumber;
    private bool clientConnected;
    private bool disposed;


  }
}
