/*
 * Writes a parameter collection to a storage recording and reads it back into that collection. The
 * constructor either opens an existing recording for reading, or creates a new one with one signal
 * group per parameter. The order in which the groups are created fixes their indexes. Write stamps
 * each parameter's descriptors with its collection position, and Read maps each group index back
 * to a parameter through a table it builds while reading the groups. An optional extension suffix
 * is stripped from parameter names on creation and appended again on read when a group name
 * matches no parameter. The open recording is held until Close or Dispose; the finalizer does not
 * close it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Contains the necessary means to write parameters to recordings.
    /// </summary>
    public class ParameterRecording : IDisposable
    {
        /// <summary>
        /// Used only by Read, to localize each restored parameter with the signal name stored in
        /// the recording.
        /// </summary>
        ILocalizationManager lm = null;
        /// <summary>
        /// The active recording.
        /// </summary>
        IStorageOpenRecording openRecording = null;
               
        /// <summary>
        /// Source of the signal groups at creation and target of every read; its order at creation
        /// defines the group indexes that Write puts into parameter descriptors.
        /// </summary>
        IParameterCollection parameterCollection = null;
        
        /// <summary>
        /// May be null, because the localization-manager constructor passes null; Write then skips
        /// the template-type check entirely.
        /// </summary>
        ITemplateModelSupport model = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterRecording"/> class.
        /// </summary>
        /// <param name="recall">if set to <c>true</c> [recall].</param>
        /// <param name="recording">The recording.</param>
        /// <param name="parameterCollection">The parameter collection.</param>
        public ParameterRecording(ITemplateModelSupport model, bool recall, IStorageRecording recording, IParameterCollection parameterCollection) :
            this(model, model.Localization, recall, recording, parameterCollection, "")
        {
            
        }
        /// <summary>
        /// Same as the four-argument model constructor but with an extension suffix; model must be
        /// non-null because its Localization is read before the body runs.
        /// </summary>
        public ParameterRecording(ITemplateModelSupport model, bool recall, IStorageRecording recording, IParameterCollection parameterCollection, string extension) :
            this(model, model.Localization, recall, recording, parameterCollection, extension)
        {

        }
        /// <summary>
        /// Builds an instance without a model, so Write never runs its template-type check for it.
        /// </summary>
        public ParameterRecording(ILocalizationManager lm, bool recall, IStorageRecording recording, IParameterCollection parameterCollection) :
           this(null, lm, recall, recording, parameterCollection, "")
        {
            
        }
        /// <summary>
        /// Either opens the recording for reading, or creates all signal groups in one
        /// CreateBegin/CreateEnd pass; any failure on either path closes what was opened and is
        /// rethrown wrapped.
        /// </summary>
        public ParameterRecording(ITemplateModelSupport model, ILocalizationManager lm, bool recall, 
            IStorageRecording recording, IParameterCollection parameterCollection, string extension)
        {
            if(recording == null)
            {
                throw new ArgumentNullException("recording", "Must specify a recording to ParameterRecording constructor");
            }
            this.lm = lm;
            this.parameterCollection = parameterCollection;
            this.model = model;
            try
            {
                if (recall)
                {
                    // Reading needs no setup here, because Read discovers the groups from the
                    // recording itself.
                    openRecording = (IStorageOpenRecording)recording.Open(FileAccess.Read);
                }
                else
                {
                    
                    openRecording = recording.CreateBegin();
                    for (int
                        i = 0,
                        n = parameterCollection.Count;
                        i < n;
                        i++)
                    {
                        IParameter parameter = parameterCollection[i];
                        string name = parameter.Name;
                        // Example: with extension "_L", a parameter named "Gain_L" gets the group
                        // "Gain"; a name not ending in the suffix, or any name when the extension
                        // is empty, is kept whole.
                        int extLen = extension.Length;
                        if (extLen > 0 && name.EndsWith(extension))
                        {
                            name = name.Remove(name.Length - extLen, extLen);
                        }
                        IStorageSignalGroup signalGroup =
                            openRecording.CreateSignalGroup(name);
                        
                        // Set inside the loop, so it is 1 whenever the collection has at least one
                        // parameter; with an empty collection it is left untouched.
                        openRecording.BlockSize = 1;
                        signalGroup.DataType = parameter.DataFormatDataType;
                        // Scalars (rank 0) get an empty dimension array, while any other rank
                        // becomes a single dimension.
                        if (parameter.Rank == 0)
                        {
                            signalGroup.Dimensions = new int[0];
                        }
                        else
                        {
                            signalGroup.Dimensions = new int[1];
                            // A parameter of nonzero rank is stored as one dimension whose length
                            // is the element count of its array Value.
                            signalGroup.Dimensions[0] = ((Array)parameter.Value).Length;
                        }

                        // A signal is created only when the parameter carries a specific user
                        // object; its BaseLocalName becomes the signal name, which Read later
                        // writes back into the same field.
                        if ((UserObject)parameter.UserObject != null && ((UserObject)parameter.UserObject).SpecificUserObject != null)
                            signalGroup.CreateSignal(((BasicEnvUserObject)((UserObject)parameter.UserObject).SpecificUserObject).BaseLocalName);
                        
                    }

                    openRecording.CreateEnd();
                }
            }
            catch (Exception ex)
            {
                // Releases any recording already opened or half-created before wrapping the
                // failure, keeping the original exception as the inner exception.
                Close();
                DebugPrint.Trace(String.Format("Could not open/create recording: {0}", recording.Name));
                throw new InvalidOperationException(
                    String.Format("Could not open/create recording: {0}", recording.Name), ex);
            }

        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~ParameterRecording()
        {
            // With disposing false nothing is done, so an instance that is never disposed leaves
            // its recording open.
            Dispose(false);
        }

        /// <summary>
        /// Public version of Dispose.
        /// </summary>
        public virtual void Dispose()
        {
            // Supress finalization.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing">If true, the call is from Dispose();
        /// otherwise it is from the destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Clean up
            if (disposing)
            {
                Close();
            }
        }

        /// <summary>
        /// Closes the open recording.
        /// </summary>
        public void Close()
        {
            // The null check and reset make repeated Close calls do nothing.
            if (openRecording != null)
            {
                openRecording.Close();
                openRecording = null;
            }
        }

        /// <summary>
        /// Writes the specified recording descriptors.
        /// </summary>
        /// <param name="recordingDescriptors">The recording descriptors.</param>
        public void Write(IDataDescriptorCollection recordingDescriptors)
        {
            // Recording-level descriptors are written first, each pinned to group 0 and index 0;
            // the instances passed in are changed in place.
            if(recordingDescriptors != null)
            {
                for (int
                    i = 0,
                    n = recordingDescriptors.Count;
                    i < n;
                    i++)
                {
                    IDataDescriptor recordingDescriptor = recordingDescriptors[i];
                    recordingDescriptor.GroupIndex = 0;
                    recordingDescriptor.Index = 0;
                    openRecording.WriteDescriptor(recordingDescriptor, 0, 0);
                }
            }
            
            int cnt = parameterCollection.Count;

            if (model != null)
            {
                string testType = model.TemplateModel.TemplateTypeName;
                // Example: for a BA or DUALCHBA template whose collection holds exactly three
                // parameters led by ElapsedTime, written on a thread named BADoStore or
                // Dispatcher, the user sees an error pop-up and a trace is logged; the write still
                // goes on afterwards.
                if (cnt == 3 && parameterCollection[0].Name == "ElapsedTime")
                {
                    if (testType == "BA" || testType == "DUALCHBA")
                    {
                        if (PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.Name == "BADoStore" ||
                            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.Name == "Dispatcher")
                        {
                            model.QueryUser("Internal error. Please repeat the measurement",
                                            PopUpButtons.Ok, PopUpSeverity.Error);
                            DebugPrint.Trace("BA recording: ParameterCollection count incorrect: " + cnt.ToString());
                        }
                    }
                }
            }

            // Parameter values are written in collection order before any parameter descriptor.
            for (int
                i = 0;
                i < cnt;
                i++)
            {
                IParameter parameter = parameterCollection[i];
                
                openRecording.WriteParameter(parameter);
            }
            
            // GroupIndex is set to the parameter's position j, so Read can attach each descriptor
            // to the parameter it filled from group j. Entries that are not IDataDescriptor are
            // skipped.
            for (int j = 0;
                 j < cnt;
                 j++)
            {
                IParameter parameter = parameterCollection[j];
                IDescriptorCollection descriptors = parameter.Descriptors;
                for (int
                    i = 0,
                    n = descriptors.Count;
                    i < n;
                    i++)
                {
                    IDataDescriptor descriptor = descriptors[i] as IDataDescriptor;
                    if (descriptor != null)
                    {
                        descriptor.GroupIndex = j;
                        descriptor.Index = 0;
                        openRecording.WriteDescriptor(descriptor, 0, 0);
                    }
                }
            }
        }


        /// <summary>
        /// Reads the specified recording descriptors.
        /// </summary>
        /// <param name="recordingDescriptors">The recording descriptors.</param>
        public void Read(IDataDescriptorCollection recordingDescriptors)
        {
            Read(recordingDescriptors, "");
            
        }
        /// <summary>
        /// Fills matched parameters from the signal groups in recording order, then routes every
        /// stored descriptor either to recordingDescriptors or to the parameter of its group.
        /// </summary>
        public void Read(IDataDescriptorCollection recordingDescriptors, string extension)
        {
            // Maps a signal group position (a boxed int) to the parameter filled from it. Skipped
            // groups get no entry, so the Hashtable indexer yields null for them in the descriptor
            // phase.
            Hashtable hashtable = new Hashtable();
            IStorageSignalGroupCollection signalGroupCollection = openRecording.SignalGroups;
            int signalGroupIndex;

            for (int
                    i = 0,
                    n = openRecording.SignalGroups.Count;
                    i < n;
                    i++)
            {
                IStorageSignalGroup signalGroup = signalGroupCollection[i];
                ISignalCollection signalCollection = signalGroup.Signals;
                IParameter parameter = parameterCollection[signalGroup.Name];


                // Reverses the suffix stripping done at creation: with extension "_L", group
                // "Gain" matches parameter "Gain_L".
                if (extension.Length > 0 && parameter == null)
                {
                    parameter = parameterCollection[signalGroup.Name + extension];
                }
                if (parameter != null)
                {
                    
                    // Any signal count other than one, including zero, throws for a matched group.
                    if (signalCollection.Count == 1)
                    {
                        openRecording.ReadParameter((IStorageSignal)signalCollection[0], parameter);

                        hashtable[i] = parameter;
                        string signalName =
                            Application.Model.RemoveChannelName(signalCollection[0].Name);
                        if ((UserObject)parameter.UserObject != null && ((UserObject)parameter.UserObject).SpecificUserObject != null)
                            ((BasicEnvUserObject)((UserObject)parameter.UserObject).SpecificUserObject).BaseLocalName = signalName;
                        // The replacement comes after BaseLocalName is set, so only the
                        // localization key uses "-SPL"; for example "Level(SPL)" is stored as is
                        // and localized as "Level-SPL".
                        if (signalName.IndexOf("(SPL)") != -1)
                            signalName = signalName.Replace("(SPL)", "-SPL");
                        lm.Localize(parameter, signalName);
                        
                    }
                    else
                    {
                        throw new InvalidOperationException(
                            String.Format("ParameterRecording.Read - more than one signal for parameter: {0}",
                                          signalGroup.Name));
                    }
                }
                else
                {
                    // A group with no matching parameter is passed over through SkipSignalGroup
                    // and leaves no table entry.
                    openRecording.SkipSignalGroup(signalGroup);
                }
            }
            
            IDataDescriptor descriptor;

            long index;

            long time;
    
            // The loop runs while ReadDescriptor returns false, so a true return ends it.
            while (!openRecording.ReadDescriptor(out descriptor, out index, out time))
            {

                // First the general descriptors
                if(descriptor.Category == DataDescriptorCategory.Other ||
                    descriptor.Category == DataDescriptorCategory.Recording)
                {
                    // With a null collection these descriptors are dropped. Otherwise an existing
                    // descriptor with the same Type and Category is replaced, so the recording's
                    // copy wins.
                    if (recordingDescriptors != null)
                    {
                        IDataDescriptor old = recordingDescriptors[descriptor.Type, descriptor.Category];
                        if (old != null)
                        {
                            recordingDescriptors.Remove(old);
                        }
                        recordingDescriptors.Add(descriptor);                        
                    }
                    continue;
                }
                // Then the parameter descriptors
                signalGroupIndex = descriptor.GroupIndex;
                // Descriptors whose group was skipped find null here and are dropped.
                IParameter parameter = (IParameter)hashtable[signalGroupIndex];
               
                if(parameter != null)
                {                     
                    IDescriptorCollection descriptors = parameter.Descriptors;
                    // As with recording descriptors, the stored descriptor replaces any existing
                    // one with the same Type and Category.
                    IDataDescriptor descriptor2 = descriptors[descriptor.Type, descriptor.Category];
                    if (descriptor2 != null)
                    {
                        descriptors.Remove(descriptor2);                        
                    }
                    descriptors.Add(descriptor);                    
                }
             }
        }

        
          /// <summary>
          /// Reads one parameter from the group named name, using only that group's first signal. A
          /// true result from SkipToSignalGroupName is treated as the name not being found, and
          /// throws.
          /// </summary>
          public void ReadParameter(IParameter parameter, string name)
          {
              IStorageSignalGroupCollection signalGroupCollection = openRecording.SignalGroups;
              IStorageSignalGroup signalGroup;

              bool bFoundIParameter = openRecording.SkipToSignalGroupName(signalGroupCollection, name, out signalGroup);

              if (bFoundIParameter == true)
              {
                  throw new InvalidOperationException(
                      String.Format("The name {0} does not exist in the signal groups", name));
              }
              ISignalCollection signalCollection = signalGroup.Signals;                  
              openRecording.ReadParameter((IStorageSignal)signalCollection[0], parameter);      
            
          }

          /// <summary>
          /// The located group itself is not used; the parameter is written to the open recording
          /// after the name lookup, and a true lookup result throws as in ReadParameter.
          /// </summary>
          public void WriteParameter(IParameter parameter, string name)
          {
              IStorageSignalGroupCollection signalGroupCollection = openRecording.SignalGroups;
              IStorageSignalGroup signalGroup;

              bool bFoundIParameter = openRecording.SkipToSignalGroupName(signalGroupCollection, name, out signalGroup);

              if (bFoundIParameter == true)
              {
                  throw new InvalidOperationException(
                      String.Format("The name {0} does not exist in the signal groups", name));
              }
              openRecording.WriteParameter(parameter);
          }

        /// <summary>
        /// Exposes the underlying handle; it becomes null after Close.
        /// </summary>
        public IStorageOpenRecording OpenRecording
        {
            get { return openRecording; }
        }
    }
}
