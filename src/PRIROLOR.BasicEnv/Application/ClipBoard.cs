using System;
using System.Collections.Generic;
using System.Text;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The clipboard holds either one entry in item, or several in items, together with the
    /// container they came from and whether they were copied or cut.
    /// </summary>
    public class ClipBoard
    {
        public enum ClipBoardActions { Copy, Cut, None }

        private object item;
        private List<object> items = new List<object>();
        private ClipBoardActions clipBoardAction;
        private IPersistentDataAnnotationContainer source;

        #region constructor
        public ClipBoard()
        {
            this.item               = null;
            this.clipBoardAction    = ClipBoardActions.None;
            this.source             = null;
        }
        #endregion

        /// <summary>
        /// Copy one item to the clipboard
        /// </summary>
        /// <param name="item">the item to copy</param>
        /// <param name="source">the source of that item oin order to prevent duplicate names in source</param>
        public void Copy(object item, IPersistentDataAnnotationContainer source)
        {
            this.item = item;
            this.source = source;
            clipBoardAction = ClipBoardActions.Copy;
        }

        /// <summary>
        /// Adds all items given to the list of items on the clipboard
        /// </summary>
        /// <param name="items">the items to copy</param>
        /// <param name="source">the source of that items oin order to prevent duplicate names in source</param>
        public void Copy(IEnumerable<object> items, IPersistentDataAnnotationContainer source)
        {
            // Items are appended to what is already in the list and are not replaced, so callers
            // are expected to Clear first; item is left unchanged.
            foreach (object i in items)
            {
                this.items.Add(i);
            }
            this.source = source;
            clipBoardAction = ClipBoardActions.Copy;
        }

        /// <summary>
        /// Cut one item to the clipboard
        /// </summary>
        /// <param name="item">the item to copy</param>
        /// <param name="source">the source of that item oin order to prevent duplicate names in source</param>
        public void Cut(object item, IPersistentDataAnnotationContainer source)
        {
            this.item = item;
            this.source = source;
            clipBoardAction = ClipBoardActions.Cut;
        }

        /// <summary>
        /// Adds all items given to the list of items on the clipboard
        /// </summary>
        /// <param name="items">the items to copy</param>
        /// <param name="source">the source of that items oin order to prevent duplicate names in source</param>
        public void Cut(IEnumerable<object> items, IPersistentDataAnnotationContainer source)
        {
            this.source = source;
            foreach (object i in items)
            {
                this.items.Add(i);
            }
            clipBoardAction = ClipBoardActions.Cut;
        }

        /// <summary>
        /// Add the given item to the clipboard list
        /// </summary>
        /// <param name="item">the item to add</param>
        /// <param name="source">the source of the item (to prevent multiple sources)</param>
        /// <param name="lm">the language manager for error handling purposes</param>
        public void AddItem(object item, IPersistentDataAnnotationContainer source, PRIROLOR.Platform.Utility.ILocalizationManager lm)
        {
            #region preconditions
            if (this.source == null)
            {
                this.source = source;
            }
            else if (source != this.source)
            {
                // All items on the clipboard must share one source container, because
                // ThrowIfInvalid compares the target against that single source.
                throw new NotSupportedException(lm.GetString("GUI.Explorer.MultipleSourcesNYI"));
            }
            #endregion preconditions

            // The first AddItem after a single-item Copy or Cut moves that item into the list, so
            // the clipboard keeps one representation at a time.
            if (this.item != null)
            {
                //move the only item to the List
                items.Add(this.item);
                this.item = null;
            }
            // Contains uses Equals, so an item that is already on the clipboard is not added a
            // second time.
            if (!items.Contains(item))
            {
                items.Add(item);
            }
        }

        /// <summary>
        /// removes the item specified from the clipboard
        /// </summary>
        /// <param name="item">item to remove</param>
        public void RemoveItem(object item)
        {
            // When exactly one item is held in item, it is cleared whatever the argument is; there
            // is no check that it matches.
            if(this.item != null)
            {
                //there is only 1 item
                this.item = null;
            }
            else if(ItemCount > 0)
            {
                int index = items.FindIndex(o =>
                {
                    // Equals alone is not taken as proof: nodes and annotations must also have the
                    // same FullPath before they count as the same entry.
                    bool result = o.Equals(item); //At least they're equal
                    //make shure they're REALLY equal by checkin their path if IPersistentDataAnnotation
                    if (o is IPersistentDataNode && item is IPersistentDataNode)
                    {
                        result &= ((IPersistentDataNode)o).FullPath == ((IPersistentDataNode)item).FullPath;
                    }
                    else if (o is IPersistentDataAnnotation && item is IPersistentDataAnnotation)
                    {
                        result &= ((IPersistentDataAnnotation)o).FullPath == ((IPersistentDataAnnotation)item).FullPath;
                    }
                    return result;
                });
                if (index > -1)
                {
                    items.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Copies/Cuts and pastes the clipboard item(s)
        /// </summary>
        /// <param name="target">the target to paste to</param>
        public void Paste(object target, PRIROLOR.Platform.Utility.ILocalizationManager lm)
        {
            // A count of 0 means the single-item form is used; the value in item is then
            // validated, and a null item raises NoItem.
            switch (items.Count)
            {
                case 0:
                    //Only ONE item
                    try
                    {
                        ThrowIfInvalid(item, target, lm);
                    }
                    catch
                    {
                        // Validation errors are rethrown unchanged so that their localized message
                        // reaches the user; failures in the action itself are replaced by a
                        // generic message.
                        throw;
                    }
                    try
                    {
                        PerformAction(clipBoardAction, item, target);
                    }
                    catch
                    {
                        throw new Exception(lm.GetString("GUI.Explorer.UnknownPasteError"));
                    }
                    break;
                default:
                    //More than one item
                    foreach (object o in items)
                    {
                        try
                        {
                            ThrowIfInvalid(o, target, lm);
                        }
                        catch
                        {
                            throw;
                        }
                        try
                        {
                            // Items are validated and pasted one by one, so a failure midway
                            // leaves the earlier items already pasted.
                            PerformAction(Action, o, target);
                        }
                        catch
                        {
                            throw new Exception(lm.GetString("GUI.Explorer.UnknownPasteError"));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Throw the appropriate exception if the action to perform on the
        /// (given) item and target is invalid.
        /// </summary>
        /// <param name="item">the item (on the clipboard) to perform the action on</param>
        /// <param name="target">the target of the action</param>
        /// <param name="lm">the language manager for error handling purposes</param>
        private void ThrowIfInvalid(object item, object target, PRIROLOR.Platform.Utility.ILocalizationManager lm)
        {
            if (source == null) { throw new Exception(lm.GetString("GUI.Explorer.NoSource")); }
            if (target == null) { throw new Exception(lm.GetString("GUI.Explorer.NoTarget")); }
            if (item == null) { throw new Exception(lm.GetString("GUI.Explorer.NoItem")); }

            // Relations may be pasted onto another relation or onto a name string, but not onto
            // themselves. Other items may not be pasted back into the container they came from.
            if (item is IPersistentDataRelation)
            {
                if (!(target is IPersistentDataRelation) && !(target is string))
                {
                    throw new Exception(lm.GetString("GUI.Explorer.InvalidTarget"));
                }
                else if (target == item)
                {
                    throw new Exception(lm.GetString("GUI.Explorer.SameJobOrProject"));
                }
            }
            else if (target == source)
            {
                throw new Exception(lm.GetString("GUI.Explorer.SameJobOrProject"));
            }
            
            if (item is IPersistentDataNode)
            {
                if (!(target is IPersistentDataJob))
                {
                    throw new Exception(lm.GetString("GUI.Explorer.InvalidTarget"));
                }
                else if (this.NodeExists((IPersistentDataNode)item, (IPersistentDataJob)target))
                {
                    throw new Exception(lm.GetString("GUI.Explorer.NameExists"));
                }
                else if (item is IPersistentDataJob && this.HasParent((IPersistentDataJob)target, (IPersistentDataJob)item))
                {
                    throw new Exception(lm.GetString("GUI.Explorer.JobIsParentOfTarget"));
                }
            }
            else if (item is IPersistentDataAnnotation && this.AnnotationExists((IPersistentDataAnnotation)item, (IPersistentDataAnnotationContainer)target))
            {
                throw new Exception(lm.GetString("GUI.Explorer.NameExists"));
            }
        }
        /// <summary>
        /// Performs the specified clipboard action
        /// </summary>
        /// <param name="action">the actiom to perform</param>
        private void PerformAction(ClipBoardActions action, object item, object target)
        {
            if (item != target)
            {
                // The switch reads the field and not the action parameter, so both paste paths use
                // the stored action. With None nothing happens, and a copied relation is skipped
                // silently.
                switch (clipBoardAction)
                {
                    case ClipBoardActions.Copy:
                        if (item is IPersistentDataNode)
                        {
                            ((IPersistentDataNode)item).CopyTo((IPersistentDataJob)target);
                        }
                        else if (item is IPersistentDataAnnotation)
                        {
                            ((IPersistentDataAnnotation)item).CopyTo((IPersistentDataAnnotationContainer)target);
                        }
                        break;
                    case ClipBoardActions.Cut:
                        if (item is IPersistentDataNode)
                        {
                            ((IPersistentDataNode)item).MoveTo((IPersistentDataJob)target);
                        }
                        else if (item is IPersistentDataAnnotation)
                        {
                            ((IPersistentDataAnnotation)item).MoveTo((IPersistentDataAnnotationContainer)target);
                        }
                        else if (item is IPersistentDataRelation)
                        {
                            ((IPersistentDataRelation)item).MoveTo(
                                target is IPersistentDataRelation ? ((IPersistentDataRelation)target).Name : (string)target);
                        }
                        break;
                }
            }
            else 
            {
                PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace("Attempted to move parent node to itself");
            }


        }
        /// <summary>
        /// Determines if a job has the specified parents
        /// </summary>
        /// <param name="child">Job whom's parents should be checked</param>
        /// <param name="parent">Job whom should be checked for being parent of child</param>
        /// <return>TRUE if child's parents contain child's parent</return>
        private bool HasParent(IPersistentDataJob child, IPersistentDataJob parent)
        {
            for (IPersistentDataJob job = child; job != null; job = job.ParentJob)
            {
                if (job == parent)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// See if a node exists in the target
        /// </summary>
        /// <param name="node">The node to check</param>
        /// <param name="target">where to check</param>
        /// <returns>TRUE if Exists</returns>
        private bool NodeExists(IPersistentDataNode node, IPersistentDataJob target)
        {
            if (node is IPersistentDataJob)
            {
                return this.JobExists((IPersistentDataJob)node, target);
            }
            else if (node is IPersistentDataProject)
            {
                return this.ProjectExists((IPersistentDataProject)node, target);
            }

            // A node that is neither a job nor a project is reported as existing, so pasting it is
            // always refused with NameExists.
            return true;
        }

        /// <summary>
        /// See if a Job exists in the target
        /// </summary>
        /// <param name="job">The job to check</param>
        /// <param name="target">where to check</param>
        /// <returns>TRUE if Exists</returns>
        private bool JobExists(IPersistentDataJob job, IPersistentDataJob target)
        {
            IPersistentDataJobCollection jobs = target.Jobs;

            int count = jobs.Count;
            for (int i = 0; i < count; i++)
            {
                if (jobs[i].Name == job.Name)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// See if a Project exists in the target
        /// </summary>
        /// <param name="project">The Project to check</param>
        /// <param name="target">where to check</param>
        /// <returns>TRUE if Exists</returns>
        private bool ProjectExists(IPersistentDataProject project, IPersistentDataJob target)
        {
            IPersistentDataProjectCollection projects = target.Projects;

            int count = projects.Count;
            for (int i = 0; i < count; i++)
            {
                if (projects[i].Name == project.Name)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// See if an Annotation exists in the target
        /// </summary>
        /// <param name="annotation">The Annotation to check</param>
        /// <param name="target">where to check</param>
        /// <returns>TRUE if Exists</returns>
        private bool AnnotationExists(IPersistentDataAnnotation annotation, IPersistentDataAnnotationContainer target)
        {
            IPersistentDataAnnotationCollection annotations = target.Annotations;

            int count = annotations.Count;
            for (int i = 0; i < count; i++)
            {
                if (annotations[i].Name == annotation.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns TRUE if the Clipboard is considered empty
        /// </summary>
        /// <return>TRUE if the Clipboard is considered empty, FALSE if it isn't</return>
        public bool Empty
        {
            get
            {
                // This is true only when item is null and the multi-item list holds no entries.
                return (item == null && (ItemCount <= 0));
            }
        }
        /// <summary>
        /// Returns TRUE if the given item is currently on the Clipboard
        /// </summary>
        /// <param name="item">the item that should be checked</param>
        /// <return>TRUE if the given item is currently on the Clipboard</return>
        public bool OnClipboard(object item)
        {
            // Only the single-item slot is checked, so items held in the list report false.
            return this.item == item;
        }
        /// <summary>
        /// Clears the clipboard
        /// </summary>
        public void Clear()
        {
            item = null;
            source = null;
            for (int i = 0; i < items.Count; i++)
            {
                items[i] = null; //free refference
            }
            items.Clear();
            clipBoardAction = ClipBoardActions.None;
        }
        /// <summary>
        /// Retrieves the top item from the clipboard
        /// </summary>
        /// <return>the top item from the clipboard</return>
        public object Top
        {
            get
            {
                return item;
            }
        }

        public IEnumerable<object> Items 
        { 
            get
            {
                return items;
            }
        }

        /// <summary>
        /// Returns the number of items on the clipboard
        /// </summary>
        public int ItemCount
        {
            get
            {
                // When item is set, the list is ignored and the count is 1; AddItem keeps the two
                // from both holding entries.
                if(item == null)
                    return items.Count;
                
                return 1;
            }
        }

        /// <summary>
        /// What action the last occured on this clipboard? Copy or Cut?
        /// </summary>
        public ClipBoardActions Action
        {
            get
            {
                return clipBoardAction;
            }
            set
            {
                clipBoardAction = value;
            }
        }
    }
}
