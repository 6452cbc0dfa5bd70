/*
 * Lists the jobs and projects of one job and reacts to clicks on them. OnEnter chooses the job,
 * and UpdateExplorer fills the file list and the entries list in the same order. The click handler
 * maps the clicked row back through entries: a job becomes the new job and the list is rebuilt, a
 * project is locked shared and passed to the Viewer page, and the annotation part opens the
 * Annotations page for that entry. SafeMode only decides whether projects may be opened.
 */
using System;
using System.Collections;
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The view of the Explorer page: the jobs and projects of the current device. A job is
	/// opened by its name, a project opens in the Viewer page, the annotation mark opens the
	/// annotations of the entry. Built like TemplateViewController.
	/// </summary>
	public class ExplorerViewController : ViewController
	{
		private CppFileList fileExplorer;
		private PageController pageController;
		private string type;
		private bool safeMode;
		private IPersistentDataJob job;
		// One entry per line of the list: the parent job, a job or a project.
		private ArrayList entries = new ArrayList();

		public ExplorerViewController(IModel model, DynamicForm parent, PageController pageController, string type)
			: base(model, parent)
		{
			this.pageController = pageController;
			this.type = type;

			theViewPanel.Location = new Point(0, 3 * CppControlStyle.LineHeight);

			fileExplorer = new CppFileList(theViewPanel);
			fileExplorer.Size = new Size(240 - CppControlStyle.ColumnWidth, 220);
			fileExplorer.Location = new Point(0, 0);
			fileExplorer.Row = 3;
			fileExplorer.ElementClass = ElementClass.Form;
			fileExplorer.FileClick += new EventHandler(fileExplorer_FileClick);
			theViewPanel.CppControls.Add(fileExplorer);
			this.Scrollable = fileExplorer;

			this.LocalName = "GUI.EXPLORER";
			// Instrument types not listed leave LocalHelp unchanged.
			switch (model.InstrumentType)
			{
				case InstrumentTypes.Type2270:
					this.LocalHelp = "Help2270.Explorer";
					break;
				case InstrumentTypes.Type2250:
					this.LocalHelp = "Help.Explorer";
					break;
				case InstrumentTypes.Type2250Light:
					this.LocalHelp = "HelpLight.Explorer";
					break;
				case InstrumentTypes.Type2250MatronLight:
					this.LocalHelp = "HelpMatronLight.Explorer";
					break;
			}

			InitActiveElementManager();
			this.TabbedView = false;
			this.Visible = false;
			// Paired with RemoveAutoLocalization in Dispose.
			model.Localization.Localize(this, "");
			Controller.viewName = "";
		}

		/// <summary>
		/// In safe mode (no template loaded) the projects are listed but not opened.
		/// </summary>
		public bool SafeMode
		{
			set { safeMode = value; }
		}

		public override void OnEnter(PageEnterArgs e)
		{
			// The job is chosen in this order: the job of the node passed in (the node itself if
			// it is a job, otherwise its parent job), then the current job, then the top job of
			// the current device. If all of these are missing, the list stays empty.
			job = null;
			if (e is ExplorerPageEnterArgs && ((ExplorerPageEnterArgs)e).ActiveNode != null)
			{
				IPersistentDataNode node = ((ExplorerPageEnterArgs)e).ActiveNode;
				job = (node is IPersistentDataJob) ? (IPersistentDataJob)node : node.ParentJob;
			}
			if (job == null)
				job = model.CurrentJob;
			if (job == null && model.CurrentDevice != null)
				job = model.CurrentDevice.TopJob;

			base.OnEnter(e);
			form.TitlePanel.ChangeApplicationPossible(false, false);
			form.TitlePanel.TitleText = model.Localization.GetString("GUI.EXPLORER");
			form.StatusPanel.Visible = false;
			UpdateExplorer();
		}

		private void UpdateExplorer()
		{
			fileExplorer.Clear();
			entries.Clear();
			if (job != null)
			{
				// The parent row comes first and is shown as "..", so clicking it moves one level
				// up.
				if (job.ParentJob != null)
				{
					entries.Add(job.ParentJob);
					fileExplorer.AddFile("..", "JOB", "", false, null);
				}
				IPersistentDataJobCollection jobs = job.Jobs;
				for (int i = 0; i < jobs.Count; i++)
				{
					// Hidden jobs and projects are skipped in both lists, which keeps the row
					// numbers aligned.
					if (jobs[i].IsHidden)
						continue;
					entries.Add(jobs[i]);
					fileExplorer.AddFile(jobs[i].Name, "JOB", "", jobs[i].HasAnnotations, null);
				}
				IPersistentDataProjectCollection projects = job.Projects;
				for (int i = 0; i < projects.Count; i++)
				{
					if (projects[i].IsHidden)
						continue;
					entries.Add(projects[i]);
					fileExplorer.AddFile(projects[i].Name, "PROJECTUNKNOWN", "", projects[i].HasAnnotations, null);
				}
			}
			// The active elements are rebuilt because the rows have changed.
			InitActiveElementManager();
			activeElementManager.Start();
		}

		private void fileExplorer_FileClick(object sender, EventArgs e)
		{
			CppFileList.FileClickEventArgs args = (CppFileList.FileClickEventArgs)e;
			// Row numbers outside entries, such as negative ones, are ignored.
			if (args.File < 0 || args.File >= entries.Count)
				return;
			object entry = entries[args.File];

			if (args.Part == CppFileList.FileClickParts.Annotation)
			{
				AnnotationPageEnterEventArgs annotationArgs = new AnnotationPageEnterEventArgs();
				// The cast treats every entry, job or project, as an annotation container; the
				// current page stays open beneath the Annotations page.
				annotationArgs.container = (IPersistentDataAnnotationContainer)entry;
				annotationArgs.ExitPreviousPage = false;
				applicationController.EnterAnnotationsPage(annotationArgs);
				return;
			}

			if (entry is IPersistentDataJob)
			{
				job = (IPersistentDataJob)entry;
				UpdateExplorer();
			}
			else if (entry is IPersistentDataProject && !safeMode)
			{
				IPersistentDataProject project = (IPersistentDataProject)entry;
				// A null lock means the shared lock could not be taken, so the user is warned and
				// nothing opens. Otherwise the lock goes to the Viewer page with the project, and
				// this view does not release it.
				IPersistentDataLock projectLock = project.Lock(PersistentDataLockType.Shared);
				if (projectLock == null)
				{
					ShowMessageBox(model.Localization.GetString("GUI.Warning.ProjectLocked"), PopUpSeverity.Warning);
					return;
				}
				ViewerPageEnterArgs viewerArgs = new ViewerPageEnterArgs();
				viewerArgs.ViewerProject = project;
				viewerArgs.lockObject = projectLock;
				viewerArgs.ExitPreviousPage = false;
				applicationController.EnterViewerPage(viewerArgs);
			}
		}

		// The view is built in code; the page writes and reads its own element.
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					if (disposing)
					{
						fileExplorer.FileClick -= new EventHandler(fileExplorer_FileClick);
						theViewPanel.CppControls.Remove(fileExplorer);
						fileExplorer.Dispose();
						model.Localization.RemoveAutoLocalization(this, "");
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}
}
