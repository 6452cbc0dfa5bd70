/*
 * Reads a "Notes" XML block that only keeps a Type value, builds a single notes view, and drives
 * that view as the page is entered and left. On entry, NotesPageEnterArgs supply the annotation,
 * its container and a lock. Plain forward entries clear them, and back entries keep the previous
 * ones. On exit, the view is told first and then any held lock is released. BKXmlSerialize writes
 * the same block that ParseElement reads.
 */
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    
    /// <summary>
    /// NotePage enter args
    /// </summary>
    public class NotesPageEnterArgs : PageEnterArgs
    {
        /// <summary>
        /// Values handed to the page by the caller, copied into the controller's fields on entry.
        /// </summary>
        public IPersistentDataAnnotation annotation;
        public IPersistentDataAnnotationContainer container;
        public IPersistentDataLock lockObject;
    }
    
    
    /// <summary>
    /// NotePageController
    /// </summary>
    public class NotesPageController : PageController
    {
        private IPersistentDataAnnotation annotation;
        public IPersistentDataAnnotationContainer container;
        private bool singlePageMode;
        private IPersistentDataLock lockObject;
        
        public NotesPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader)
        : base(model, parent)
        {
            // Parsing runs before the view is built so the view receives the parsed type.
            if (xmlReader != null) ParseObject(xmlReader, "Notes");

            viewList.Add(new NotesViewController(model, parent, this, type));

            Enter += new EnterPageHandler(EnterNotesPage);
            Exit += new EventHandler(ExitNotesPage);

            Visible = false;
            LocalTitle = "GUI.NOTES";
            ConnectToLocalization();

            Controller.pageName = "";
        }


        /// <summary>
        /// Destructor (but not really)
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The disposed guard stops handlers from being removed twice, and the finally block
            // makes base cleanup run even if unsubscribing throws.
            if (!disposed)
            {
                try 
                {
                    lock(this)
                    {
                        if (disposing)
                        {
                            // Clean up timers, events, and other stuff here...
                            Enter -= new EnterPageHandler(EnterNotesPage);
                            Exit -= new EventHandler(ExitNotesPage);
                        }
                    }
                }
                finally
                {
                    base.Dispose (disposing);
                }
            }
        }


        /// <summary>
        /// Get/set the annotation shown on the page
        /// </summary>
        public IPersistentDataAnnotation Annotation
        {
            get
            {
                return annotation;
            }
            set
            {
                annotation = value;
            }
        }


        private void EnterNotesPage(object sender, PageEnterArgs e)
        {
            form.TitlePanel.ChangeApplicationPossible(false, false);

            form.ViewTabPanel.Visible = false;
            form.StatusPanel.Visible = false;

            // Typed args always replace all three fields, even with nulls.
            if (e is NotesPageEnterArgs)
            {
                annotation = ((NotesPageEnterArgs) e).annotation;
                container = ((NotesPageEnterArgs) e).container;
                lockObject = ((NotesPageEnterArgs) e).lockObject;
            }
            else if (!e.BackPage)
            {
                annotation = null;
                container = null;
                lockObject = null;
            }
            singlePageMode = e.SinglePageMode;

            ((ViewController)viewList[0]).OnEnter(e);
        }


        private void ExitNotesPage(object sender, EventArgs e)
        {
            ((ViewController)viewList[0]).OnExit();
            // This releases the lock taken from the entry args. The field keeps its reference
            // afterwards until the next forward entry clears or replaces it.
            if (lockObject != null)
            {
                 lockObject.Unlock();
            }
        }
        
        public IPersistentDataAnnotationContainer Container
        {
            get
            {
                return container;
            }
        }


        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            string tag = xmlReader.Name;

            switch (tag)
            {
                case "Type":
                    xmlReader.Read();
                    type = xmlReader.Value;
                    // Any other value, for example "Custom", is replaced by "Standard", so a
                    // parsed Type is always "Standard".
                    if (type != "Standard")
                    {
                        type = "Standard";
                    }
                    break;
                default:
                    // Unknown tags are skipped rather than failing the parse.
                    DiscardTag(xmlReader, tag);
                    break;
            }
        }


        public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
            // The element name matches the "Notes" tag the constructor passes to ParseObject, so
            // the output can be read back.
            xmlTextWriter.WriteStartElement("Notes");
            
            xmlTextWriter.WriteElementString("Type", type);

            xmlTextWriter.WriteEndElement();
        }
    }
}
