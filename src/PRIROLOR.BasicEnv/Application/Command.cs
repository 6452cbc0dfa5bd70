/*
 * Defines commands identified by a string tag, a tag-keyed collection of them, and a base for
 * commands that act on the Model. Command gives every Execute overload a default that throws
 * InvalidOperationException, so a subclass overrides only the overloads it supports and any other
 * overload throws. Its Update delegate turns a parameter change into the Updated event.
 * CloseViewProjectCommand passes a fixed tag and the model to ModelCommand and drives the model's
 * state machine in Execute.
 */
using System;
using System.Collections;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    // ------------------------------------------------
    //                  Commands
    // ------------------------------------------------
    #region Commands

    #region Command
    public class Command
    {
        #region Fields

        /// <summary>
        /// Key under which CommandsList stores the command; changing it after Add does not move the
        /// existing entry.
        /// </summary>
        internal String tag;
        /// <summary>
        /// Bound to ProcessUpdate in the constructor; it has the ParameterEventHandler signature,
        /// so a subclass can attach it to parameter AfterChange events and have them raise Updated.
        /// </summary>
        protected ParameterEventHandler Update;
        public event EventHandler Updated;

        #endregion

        #region Properties
        /// <summary>
        /// Both availability checks default to true; subclasses override them.
        /// </summary>
        public virtual bool Enabled
        {
            get { return true; }
        }

        public virtual bool Applicable
        {
            get { return true; }
        }

        public string Tag
        {
            get { return tag; }
        }


        #endregion

        #region Constructors
        public Command(string tag)
        {
            this.tag = tag;
            Update = new ParameterEventHandler(ProcessUpdate);
        }
        #endregion

        // Single Methods
        #region Execute
        public virtual void Execute()
        {
            // Every Execute overload throws by default, so callers must use only an overload the
            // concrete command overrides.
            throw new System.InvalidOperationException("Execute() is not implemented for command: " + this.GetType().ToString());
        }

        // One string parameter
        public virtual void Execute(String info)
        {
            throw new System.InvalidOperationException("Execute(string) is not implemented for command: " + this.GetType().ToString());
        }

        // One DateTime parameter
        public virtual void Execute(DateTime dateTime)
        {
            throw new System.InvalidOperationException("Execute(DateTime) is not implemented for command: " + this.GetType().ToString());
        }

        public virtual void Execute(IPersistentDataProject project, object obj)
        {
            throw new System.InvalidOperationException("Execute(IPersistentDataProject) is not implemented for command: " + this.GetType().ToString());
        }


        public virtual void Execute(IPersistentDataProject project)
        {
            throw new System.InvalidOperationException("Execute(IPersistentDataProject) is not implemented for command: " + this.GetType().ToString());
        }

        // One IPersistentDataAnnotation parameter
        public virtual void Execute(IPersistentDataAnnotation annotation)
        {
            throw new System.InvalidOperationException("Execute(IPersistentDataAnnotation) is not implemented for command: " + this.GetType().ToString());
        }

        // Two PRIROLOR.Platform.Utility.DateTimeZone parameters
        public virtual void Execute(DateTimeZone time1, DateTimeZone time2)
        {
            throw new System.InvalidOperationException("Execute(IPersistentDataAnnotation) is not implemented for command: " + this.GetType().ToString());
        }

        // One string parameter, one int value.
        public virtual void Execute(String paramName, int paramValue)
        {
            throw new System.InvalidOperationException("Execute(IPersistentDataAnnotation) is not implemented for command: " + this.GetType().ToString());
        }

        // One string parameter, one bool value.
        public virtual void Execute(String paramName, bool paramValue)
        {
            throw new System.InvalidOperationException("Execute(IPersistentDataAnnotation) is not implemented for command: " + this.GetType().ToString());
        }

        // One string parameter, one double value.
        public virtual void Execute(String paramName, double paramValue)
        {
            throw new System.InvalidOperationException("Execute(IPersistentDataAnnotation) is not implemented for command: " + this.GetType().ToString());
        }

        // One Object value.
        public virtual void Execute(Object obj)
        {
            throw new System.InvalidOperationException("Execute(IPersistentDataAnnotation) is not implemented for command: " + this.GetType().ToString());
        }

        public virtual void Execute(IntPtr bitmapData)
        {
            throw new System.InvalidOperationException("Execute(IPersistentDataAnnotation) is not implemented for command: " + this.GetType().ToString());
        }

        // Two int parameters.
        public virtual void Execute(int int1, int int2)
        {
            throw new System.InvalidOperationException("Execute command is not implemented for command: " + this.GetType().ToString());
        }

        #endregion

        /// <summary>
        /// Returns the tag, so a command is displayed by its tag.
        /// </summary>
        public override string ToString()
        {
            return Tag;
        }

        /// <summary>
        /// Raises Updated with empty arguments; does nothing when there are no subscribers.
        /// </summary>
        protected void OnUpdated()
        {
            if (Updated != null)
            {
                Updated(this, EventArgs.Empty);
            }
        }

        protected void ProcessUpdate(Object sender, ParameterEventArgs eventArgs)
        {
            OnUpdated();
        }
    }
    #endregion

    // CommandsList
    // -------------------
    public class CommandsList : ICollection
    {
        /// <summary>
        /// Keyed by tag, so enumeration yields DictionaryEntry items ordered by tag rather than
        /// Command objects.
        /// </summary>
        private SortedList commands;

        public int Count
        {
            get { return commands.Count; }
        }

        public bool IsSynchronized
        {
            get { return commands.IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return commands.SyncRoot; }
        }

        public void CopyTo(Array array, int index)
        {
            commands.CopyTo(array, index);
        }
        public IEnumerator GetEnumerator()
        {
            return commands.GetEnumerator();
        }

        public void Clear()
        {
            commands.Clear();
        }

        public bool Contains(string cmdTag)
        {
            return commands.Contains(cmdTag);
        }

        /// <summary>
        /// Throws ArgumentException when a command with the same tag is already present.
        /// </summary>
        public void Add(Command command) // throws System.ArgumentException
        {
            commands.Add(command.Tag, command);
        }

        /// <summary>
        /// Removing an unknown tag does nothing.
        /// </summary>
        public void Remove(string cmdTag)
        {
            commands.Remove(cmdTag);
        }

        /// <summary>
        /// Returns null for an unknown tag.
        /// </summary>
        public Command this[string cmdTag]
        {
            get { return commands[cmdTag] as Command; }
        }

        public CommandsList()
        {
            commands = new SortedList();
        }

    } // CommandsList
    // -------------------


    #region ModelCommand
    public class ModelCommand : Command
    {
        protected Model model;

        /// <summary>
        /// Rejects a null model, so subclasses can use the model field without checking it.
        /// </summary>
        public ModelCommand(String Tag, Model model)
            : base(Tag)
        {
            // model cannot be 'null'.
            if (model == null)
            {
                throw new ArgumentNullException("model", "The Model reference cannot be 'null'");
            }
            this.model = model;
        }
    }
    #endregion

    #region CloseViewProjectCommand
    internal class CloseViewProjectCommand : ModelCommand
    {
        public override void Execute()
        {
            // Delegates to the model's state machine, which decides whether the transition takes
            // place.
            model.StateMachine.DoTransition(ModelStateTransition.CloseViewProject);
        }

        public CloseViewProjectCommand(Model model) : base("CloseViewProjectCommand", model) { }
    }
    #endregion

    #endregion
    // -------------------------------------------------

} // namespace PRIROLOR.BasicEnv.Application
