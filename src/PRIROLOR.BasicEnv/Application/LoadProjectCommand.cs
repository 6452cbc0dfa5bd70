/*
 * Selects a project for the logged-in user by raising the NewProjectSelected transition on the
 * model's state machine. One overload takes the project object directly. The other finds it from a
 * backslash-separated path: user, device, zero or more nested jobs, then the project name. While
 * it walks that chain it builds a short trace of how far the lookup got. On failure it writes that
 * trace to the debug log and adds it to the InvalidOperationException it throws.
 */
using System;
using System.Collections.Generic;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
    internal class LoadProjectCommand : ModelCommand
    {
        #region Constructors

        public LoadProjectCommand(Model model) : base("LoadProjectCommand", model) { }

        #endregion

        #region Methods

        /// <summary>
        /// The caller has already resolved the project, so it is handed straight to the state
        /// machine.
        /// </summary>
        public override void Execute(IPersistentDataProject project)
        {
            if (model.CurrentUser == null)
                return;

            model.StateMachine.DoTransition(ModelStateTransition.NewProjectSelected, project);
        }
        
        public override void Execute(String info)
        {

            if (model.CurrentUser == null)
                return;

            int start = 0;
            int count = 0;

            string LogAux = "\n";

            // Everything up to and including the first backslash is dropped. If there is no
            // backslash, IndexOf gives -1, so Remove(0, 0) keeps the whole string.
            start = info.IndexOf('\\');
        
            String trimmedText = info.Remove(0, start + 1);

            char[] delimInverseSlash = { '\\' };
            String[] texts = trimmedText.Split(delimInverseSlash);
            int i = 0, max = texts.Length;

            // At least user, device and project are needed. Shorter paths return without a
            // transition or an error.
            if (max < 3)
            {
                return;
            }
            
            // The path must name the logged-in user. A path for any other user throws instead of
            // switching accounts.
            if (model.CurrentUser.Name.CompareTo(texts[0]) != 0)
            {
                throw new InvalidOperationException("LoadProjectCommand error(0): Current User (" + model.CurrentUser.Name + ") != Requested User (" + texts[0] + ")");
            }

            // Records every path segment so a failed transition can report exactly what was
            // requested.
            string LogReplyAll = "\n" + max.ToString() + " elements: ";
            for (i = 0; i < max; i++)
            {
                LogReplyAll += texts[i];
                LogReplyAll += "|";
            }

            IPersistentDataJob job = null;
            IPersistentDataProject project = null;
            IPersistentDataUser user = null;
            IPersistentDataUserCollection users = null;

            try
            {
                // LogAux gains one marker per resolved level ("pd", user count, "user", "dev",
                // "top", "job", "proj"). When an exception occurs, the last marker shows how far
                // the lookup got.
                IPersistentData pd = model.PersistentData;
                if (pd != null)
                {
                    LogAux += "pd";
                }

                users = pd.Users;
                if (users != null)
                {
                    count = users.Count;
                    LogAux += "|" + count.ToString() + " users";
                    // This reuses start as the scan position, beginning at the first user.
                    // When no name matches, start ends at count and no user is found.
                    for (start = 0; start < count && (texts[0].CompareTo(users[start].Name) != 0); start++) ;
                    
                    if (start < count)
                    {
                        user = users[start];
                    }
                }

                if (user != null)
                {
                    LogAux += "|user";
                }

                // user, device and job are dereferenced without null checks here. A missing level
                // therefore raises an exception that the catch block below turns into the error(1)
                // report.
                IPersistentDataDevice device = user.GetDeviceByName(texts[1]);
                if (device != null)
                {
                    LogAux += "|dev";
                }

                job = device.TopJob;

                if (job != null)
                {
                    LogAux += "|top";
                }

                // Segments 2 to max-2 are jobs, each looked up inside the previous one. With
                // exactly three segments the loop does not run and the project is read from the
                // device's top job. When the loop ends, start indexes the last segment, the
                // project name.
                for (start = 2; start < max - 1; start++)
                {
                    job = job.GetJob(texts[start]);
                }

                if (job != null)
                {
                    LogAux += "|job";
                }

                // project stays null when the job chain ends in null or the name is not found, and
                // that null is still passed to the transition below.
                if (job != null)
                {
                    project = job.GetProject(texts[start]);
                }

                if (project != null)
                {
                    LogAux += "|proj";
                }

            }
            catch (Exception ex)
            {
                // Lists every known user name next to the requested one, to explain a failed user
                // match. count is still 0 if the user collection was never read.
                string LogReplyUsers = "\n" + count.ToString() + " users: ";
                for (int j = 0; j < count; j++)
                {
                    LogReplyUsers += users[j].Name;
                    LogReplyUsers += "|";
                }
                LogReplyUsers += " - " + texts[0];

                LogAux += "\n";

                DebugPrint.Trace("LoadProjectCommand error(1): " + ex.Message + LogAux + trimmedText + LogReplyUsers);
                throw new InvalidOperationException("LoadProjectCommand error(1): " + ex.Message + LogAux + trimmedText + LogReplyUsers);
            }

            // State-machine failures are reported separately as error(2), together with the full
            // list of path segments.
            try
            {
                model.StateMachine.DoTransition(ModelStateTransition.NewProjectSelected, project);
            }
            catch (Exception e)
            {
                DebugPrint.Trace("LoadProjectCommand error(2): " + e.Message + LogReplyAll);
                throw new InvalidOperationException("LoadProjectCommand error(2): " + e.Message + LogReplyAll);
            }
        }
        #endregion
    }
}
