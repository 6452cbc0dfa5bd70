/*
 * Runs the help page, which owns its own help status panel with Contents, About and Back controls
 * and forwards those clicks to the single HelpViewController it creates. Entering the page hides
 * the normal view tabs and status panel, shows the help panel, stores the help text from the enter
 * arguments and tells the view to enter. Exiting hides the help panel and tells the view to exit.
 * Its XML configuration holds only a Type element, which is forced to Standard when read.
 */
using System;
using System.Xml;
using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;
using System.Drawing;
using System.Reflection;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
  public class HelpPageController : PageController
  {
    /// <summary>
    /// The panel starts hidden at y 20, 20 pixels high and as wide as the main panel. ParseObject
    /// runs before the view is created so the view receives the type read from the XML.
    /// </summary>
    public HelpPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader)
      : base(model, parent)
    {
      statusPanel = new CppHelpStatusPanel(parent.mainPanel);
      statusPanel.Location = new Point(0, 20);
      statusPanel.Size = new Size(parent.mainPanel.Width, 20);
      parent.MainPanel.CppControls.Add(statusPanel);
      statusPanel.Visible = false;
      statusPanel.ElementClass = ElementClass.Status;

      statusPanel.ContentsLabelClick += new EventHandler(statusPanel_ContentsClick);
      statusPanel.AboutLabelClick += new EventHandler(statusPanel_AboutClick);
      statusPanel.BackButtonClick += new EventHandler(statusPanel_BackClick);

      if (xmlReader != null)
      {
        ParseObject(xmlReader, "Help");
      }

      viewList.Add(new HelpViewController(model, parent, this, type));

      Enter += new EnterPageHandler(EnterHelpPage);
      Exit +=new EventHandler(ExitHelpPage);
      Visible = false;

      LocalTitle = "GUI.HELP";
      ConnectToLocalization();
      Controller.pageName = "";
    }

    /// <summary>
    /// Handlers are removed with fresh delegates, which works because delegates compare equal by
    /// target and method. The panel is taken off the main panel before it is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!this.disposed)
      {
        try
        {
          lock (this)
          {

            if (disposing)
            {
              statusPanel.ContentsLabelClick -= new EventHandler(statusPanel_ContentsClick);
              statusPanel.AboutLabelClick -= new EventHandler(statusPanel_AboutClick);
              statusPanel.BackButtonClick -= new EventHandler(statusPanel_BackClick);
              ((DynamicForm)parent).MainPanel.CppControls.Remove(statusPanel);
              statusPanel.Dispose();

              Enter -= new EnterPageHandler(EnterHelpPage);
              Exit -= new EventHandler(ExitHelpPage);
            }
          }
        }
        finally
        {
          base.Dispose(disposing);
        }
      }
    }

    /// <summary>
    /// The enter arguments must be HelpPageEnterArgs or the cast throws, and the help text is
    /// stored before the view's OnEnter runs.
    /// </summary>
    private void EnterHelpPage(object sender, PageEnterArgs e)
    {
      form.TitlePanel.ChangeApplicationPossible(false, false);
      form.ViewTabPanel.Visible = false;
      form.StatusPanel.Visible = false;
      statusPanel.Visible = true;      
      statusPanel.BringToFront();
      currentHelpText = ((HelpPageEnterArgs)e).HelpString;
      ((ViewController)viewList[0]).OnEnter();
    }
    private void ExitHelpPage(object sender, EventArgs e)
    {
      statusPanel.Visible = false;
      ((ViewController)viewList[0]).OnExit();
    }

    /// <summary>
    /// Any Type value is replaced by Standard, and every other element is discarded.
    /// </summary>
    protected override void ParseElement(BKXmlTextReader xmlReader)
    {
      string tagName = xmlReader.Name;
      switch (tagName)
      {
        // simple attributes
        case "Type":
          xmlReader.Read();
          type = xmlReader.Value;
          if (type != "Standard")
          {
            type = "Standard";
          }
          break;

        default:
          DiscardTag(xmlReader, tagName);
          break;
      }
    }

    public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
    {
      xmlTextWriter.WriteStartElement("Help");
      xmlTextWriter.WriteElementString("Type", type);
      xmlTextWriter.WriteEndElement();
    }

    /// <summary>
    /// Each click forwards to the view first and then marks the clicked control active.
    /// </summary>
    private void statusPanel_ContentsClick(object sender, EventArgs e)
    {
      ((HelpViewController)viewList[0]).Contents();
      statusPanel.contentsLabel.IsActive = true;
    }

    private void statusPanel_AboutClick(object sender, EventArgs e)
    {
      ((HelpViewController)viewList[0]).About();
      statusPanel.aboutLabel.IsActive = true;
    }

    private void statusPanel_BackClick(object sender, EventArgs e)
    {
      ((HelpViewController)viewList[0]).Back();
      statusPanel.backButton.IsActive = true;
    }

    /// <summary>
    /// Sets the two label texts from the model's localization before the base localizes the rest,
    /// and returns the base result.
    /// </summary>
    public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
    {
      this.statusPanel.contentsLabel.Text = model.Localization.GetString("GUI.Help.Contents");
      this.statusPanel.aboutLabel.Text = model.Localization.GetString("GUI.Help.About");
      return base.Localize(lm, assembly, contextName, componentName);
    }

    internal CppHelpStatusPanel statusPanel;
    internal string currentHelpText;
  }

  /// <summary>
  /// Help page enter arguments
  /// </summary>
  public class HelpPageEnterArgs : PageEnterArgs
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public HelpPageEnterArgs()
    {
    }

    /// <summary>
    /// The help text to be shown.
    /// </summary>
    public string HelpString;

  }
}
