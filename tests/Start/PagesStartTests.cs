/*
 * Drives the running instrument from the start through twenty-six steps that open pages by menu
 * command, title-bar and bottom-panel buttons and direct controller calls, and records which page
 * controller is current after each step. OpenPages builds the step list and then polls inside Run:
 * it runs one step, waits a few calls for the page to settle, and records the page's name and
 * whether it or its views listen to any parameter. Choose and Type act on the setup tree and the
 * keyboard panel the way a tap would, and Listening walks controllers by reflection to count their
 * parameters. After the run it reads the saved setup and preferences back from disk and appends
 * those findings after the page names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The pages that the menu, the title bar, the status panel and the page links reach from the start on the sound level meter, each opened on the running form with its controllers listening to the model's parameters; a setup and a preference changed on their pages, saved with the template and the user.</summary>
    public class PagesStartTests : InstrumentTest
    {
        [Fact]
        public void EachPageOpensAndConnectsAndSetupAndPreferencesAreSaved()
        {
            // The 26 page names come first, one per step. Setup stays current for eight steps
            // because locking, typing the password and choosing a value all happen on it. The six
            // findings follow in the order OpenPages appends them.
            Assert.Equal(new[]
            {
                "SetupPageController", "SetupPageController", "SetupPageController", "SetupPageController",
                "SetupPageController", "SetupPageController", "SetupPageController", "SetupPageController",
                "PreferencesPageController", "PreferencesPageController", "ExplorerPageController", "CalibrationPageController",
                "CalibrationHistoryPageController", "TransducersPageController", "TimersPageController", "NotesPageController",
                "AnnotationPageController", "TemplatePageController", "HelpPageController", "MetaDataEditPageController",
                "MeasurementPageController", "MeasurementPageController", "MeasurementPageController", "MeasurementPageController", "ViewerPageController", "MeasurementPageController",
                "locked True", "wrong password True", "unlocked False", "StopMode Preset, in the template's file Preset",
                "HeadphoneOutput InputCWeighted, in the user's file True", "listening Setup Preferences Calibration Template MetaDataEdit Measurement Viewer",
            }, (string[])InInstrument(null, "OpenPages"));
        }

        /// <summary>Opens the pages in turn; each entry names the page that is current (and listening) after the step.</summary>
        public string[] OpenPages(string root)
        {
            PowerOn(root);
            Model model = Model;
            DynamicForm form = DisplayManager.MainView.MainForm;
            ApplicationController app = DisplayManager.MainView.ApplicationController;
            // The first step assigns both, and later steps and the code after the run read them,
            // so they stay null until that step has run.
            IParameter stop = null, lockMode = null;
            // Findings gathered during the steps and after the run; they are appended after the
            // page names in the result.
            var values = new List<string>();
            // The polling callback runs each entry once, in order, and an entry's index equals the
            // number of pages recorded before it. The lock button is clicked three times, each
            // click followed by typed text; each lock state is read at the start of the step after
            // the typing.
            var steps = new List<Action>
            {
                () => { stop = model.SetupParameters["StopMode"]; lockMode = model.SetupParameters["SetupLockedMode"]; Menu("GUI.MainMenu.Setup"); },
                () => Choose(stop, "Preset"),
                () => form.TitlePanel.LockSetupButton.InvokeClick(1, 1),
                () => Type("ab"),
                () => { values.Add("locked " + lockMode.ValueBoolean); form.TitlePanel.LockSetupButton.InvokeClick(1, 1); },
                () => Type("xy"),
                () => { values.Add("wrong password " + lockMode.ValueBoolean); form.TitlePanel.LockSetupButton.InvokeClick(1, 1); },
                () => Type("ab"),
                () => { values.Add("unlocked " + lockMode.ValueBoolean); Menu("GUI.MainMenu.Preferences"); },
                () => Choose(model.SystemParameters["HeadphoneOutput"], "InputCWeighted"),
                () => Menu("GUI.MainMenu.Explorer"),
                () => Menu("GUI.MainMenu.Calibration"),
                () => app.EnterCalibrationHistoryPage(new CalibrationHistoryEventArgs(model.PersistentData.TransducerDatabase.GetTopSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1, false))),
                () => Menu("GUI.MainMenu.Transducers"),
                () => Menu("GUI.MainMenu.TimersSetup"),
                () => Menu("GUI.MainMenu.Note"),
                () => app.AnnotationsImage_Click(null, EventArgs.Empty),
                () => form.TitlePanel.TitleLabel.InvokeClick(1, 1),
                () => form.BottomPanel.HelpButton.InvokeClick(1, 1),
                () => app.EnterMetaDataEditPage(new MetaDataEditPageEnterArgs { project = model.CurrentProject, SinglePageMode = true, ExitPreviousPage = false }),
                () => app.OnEnterMeasurementPage(),
                () => StartBehindLicenceCheck(),
                () => Keys.PutCommand("PauseContinue"),
                () => Keys.PutCommand("Save"),
                () => { IPersistentDataProject project = model.CurrentJob.Projects[0];  // as the explorer opens a project
                        app.EnterViewerPage(new ViewerPageEnterArgs { ViewerProject = project, lockObject = project.Lock(PersistentDataLockType.Shared), ExitPreviousPage = false }); },
                () => form.TitlePanel.ReturnButton.InvokeClick(1, 1),
            };
            var pages = new List<string>();
            var listening = new List<string>();
            // Counts callback calls since the last recorded page.
            int ticks = 0;
            Run(delegate
            {
                PageController page = PageController.CurrentPageController;
                // Because of the short-circuit, ticks is not incremented while the program is not
                // running, no page is current or a template or project is loading, so only idle
                // calls on a page count. The calls with ticks 0 to 4 return here, leaving ticks at
                // 5.
                if (!Running || page == null || model.IsLoadingTemplateOrProject || ticks++ < 5) return false;
                // On the sixth counted call ticks is 6 and the step at index pages.Count runs, the
                // one whose page has not yet been recorded.
                if (pages.Count < steps.Count && ticks == 6) { steps[pages.Count](); return false; }
                // A page is recorded no earlier than tick 12. Up to tick 29 it is held back while
                // it has no view controller or nothing listens. At tick 30 it is recorded whatever
                // its state; a page whose view connects at tick 15 is recorded at tick 15.
                if (ticks < 12 || ticks < 30 && (page.CurrentViewController == null || Listening(page, 3) == 0)) return false;
                pages.Add(page.GetType().Name);
                // For example "SetupPageController" becomes "Setup".
                string name = page.GetType().Name.Replace("PageController", "");
                // Each name is added once, at the first time its page is seen listening, which
                // sets the order of the "listening" finding.
                if (Listening(page, 3) > 0 && !listening.Contains(name)) listening.Add(name);
                Console.Error.WriteLine("PAGE " + pages.Count + " " + pages[pages.Count - 1]);
                // Restarts the count so the next step gets its own settling calls.
                ticks = 0;
                // The run ends once the last step's page has been recorded.
                return pages.Count == steps.Count;
            }, 240);
            ParameterCollection saved = new ParameterCollection();
            // Loads the setup from the template's storage folder into a fresh collection. The
            // StopMode compared next is therefore the value written to disk, not the model's live
            // value.
            PRIROLOR.BasicEnv.Application.BasicEnv.BasicEnvModel.LoadSetup(model.Localization, model.CurrentTemplate.StorageFolder, new ParameterCollection(), saved);
            values.Add("StopMode " + stop.Value + ", in the template's file " + saved["StopMode"].Value);
            // The preference is checked in the model and by searching the text of the user's
            // Preferences.xml under the root for the value as an element's content.
            values.Add("HeadphoneOutput " + model.CurrentUser.Preferences.HeadphoneOutput + ", in the user's file " + File.ReadAllText(Path.Combine(root, "Users", "User", "Preferences.xml")).Contains(">InputCWeighted<"));
            values.Add("listening " + string.Join(" ", listening.ToArray()));
            pages.AddRange(values);
            return pages.ToArray();
        }

        /// <summary>Taps a parameter's line in the tree of the setup (or preferences) page and the value's line in the list it opens.</summary>
        void Choose(IParameter parameter, string value)
        {
            // The cast throws unless the current view is a SetupViewController; the setup step and
            // the preferences step both call this method.
            SetupViewController view = (SetupViewController)PageController.CurrentPageController.CurrentViewController;
            view.SetParameterActive(parameter);
            // Clicks one pixel into the line the tree marks as active, at a y equal to the active
            // line index times the line height. With activeAt 3 and a line height of 20, the click
            // lands at y 61.
            view.TreeView.InvokeClick(1, (int)Field(view.TreeView, "activeAt") * CppControlStyle.LineHeight + 1);
            // Matches the value by its ToString form and picks it by its displayed text. If
            // nothing matches, nothing is picked.
            for (int i = 0; i < parameter.ValueDomain.List.Count; i++)
                if (parameter.ValueDomain.List[i].Value.ToString() == value) Pick(parameter.ValueDomain.List[i].Text);
        }

        /// <summary>Types a text on the keyboard panel and presses its enter key.</summary>
        void Type(string text)
        {
            // Sets the keyboard's input label directly instead of pressing keys, then clicks its
            // enter label.
            CppKeyboardPanel keyboard = DisplayManager.MainView.MainForm.KeyBoardPanel;
            ((CppControl)Field(keyboard, "inputLabel")).Text = text;
            ((CppControl)Field(keyboard, "enterLabel")).InvokeClick(1, 1);
        }

        /// <summary>How many parameters a controller and those it holds (depth levels down) listen to.</summary>
        static int Listening(object controller, int depth)
        {
            // A page with no current view passes null here, which counts as nothing.
            if (controller == null) return 0;
            int count = 0;
            // A missing parameters field is read as an empty array, and null slots are not
            // counted.
            foreach (IParameter p in (IParameter[])Field(controller, "parameters") ?? new IParameter[0]) if (p != null) count++;
            // A page's current view counts as one level down.
            if (controller is PageController) count += Listening(((PageController)controller).CurrentViewController, depth - 1);
            // Walks the class hierarchy up to object and reads each level's own instance fields,
            // following none at depth 0. A field holding one ParameterController, or a list of
            // them, is followed. Page, task and application controllers are skipped, so the walk
            // never climbs back to the page or across the application.
            for (Type t = controller.GetType(); depth > 0 && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(controller);
                    foreach (object c in v is ParameterController ? new[] { v } : v is System.Collections.IList ? (System.Collections.IList)v : new object[0])
                        if (c is ParameterController && !(c is PageController) && !(c is TaskController) && !(c is ApplicationController))
                            count += Listening(c, depth - 1);
                }
            return count;
        }
    }
}
