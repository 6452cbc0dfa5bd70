/*
 * Runs the sound level meter through scripted key presses inside the instrument and checks what it
 * reports. Each fact names a method that InInstrument runs. That method powers on, then hands Run
 * a delegate that is called again and again. The delegate does nothing until Running, advances a
 * step counter and returns true to stop. Waits are either wall-clock deadlines kept in t or the
 * model's ElapsedTime.
 */
using System;
using System.Collections;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The sound level meter's keys from the program's start: an empty save, the event key, back-erase, save, Explorer and Viewer.</summary>
    public class SlmJobsStartTests : InstrumentTest
    {
        [Fact]
        public void RefusesAnEmptySaveBackErasesAndOpensTheSavedProjectFromTheExplorer()
        {
            string[] r = (string[])InInstrument(null, "Jobs");
            Assert.Equal(new[] { "NoFunction", "0" }, new[] { r[0], r[1] });    // the status line tells "no function", nothing saved
            Assert.Equal(new[] { "Running", "0" }, new[] { r[2], r[3] });       // F9 without sound recording: measuring goes on, no annotation
            Assert.Equal("5", r[4]);                                            // back-erase while paused: five seconds back
            // r[6] is the saved project's name; a "not listed" from the Explorer or a "none" from
            // the Viewer fails here.
            Assert.Equal(new[] { "1", r[6], r[6] }, new[] { r[5], r[7], r[8] }); // one project, listed in the Explorer, opened in the Viewer
        }

        /// <summary>Save with nothing measured, F9 while measuring, back-erase while paused, save, Explorer, Viewer.</summary>
        public string[] Jobs(string root)
        {
            PowerOn(root);
            CommandDispatcher keys = Keys;
            Model model = Model;
            ApplicationController app = DisplayManager.MainView.ApplicationController;
            ArrayList r = new ArrayList(), texts = new ArrayList();
            int step = 0;
            TimeSpan paused = TimeSpan.Zero;
            // DateTime.Now can never exceed MaxValue, so `after` stays false until a step sets a
            // real deadline.
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    TimeSpan elapsed = (TimeSpan)model.OutputParameters["ElapsedTime"].Value;
                    bool after = DateTime.Now > t;
                    switch (step)
                    {
                        case 0:
                            // Subscribed before Save, so every status text shown while that save
                            // is refused is captured; the label is reached by reflection.
                            model.OutputParameters["FeedBack"].AfterChange += delegate { texts.Add(((CppLabel)Field(DisplayManager.MainView.MainForm.StatusPanel, "timeLabel")).Text); };
                            keys.PutCommand("Save"); t = DateTime.Now.AddSeconds(2); step++; break;
                        // r[0] is "NoFunction" if that text appeared, otherwise all captured texts
                        // joined so a failure shows them; r[1] is the project count; measuring
                        // starts only now.
                        case 1: if (after) { r.Add(texts.Contains("NoFunction") ? "NoFunction" : string.Join(",", (string[])texts.ToArray(typeof(string)))); r.Add(model.CurrentJob.Projects.Count.ToString()); StartBehindLicenceCheck(); step++; } break;
                        // The annotation count before Event is kept at r[2] for now.
                        case 2: if (elapsed.TotalSeconds >= 2) { r.Add(model.CurrentAnnotationContainer.Annotations.Count.ToString()); keys.PutCommand("Event", (string)null, false, true); t = DateTime.Now.AddSeconds(1); step++; } break;
                        // The Insert must come first: it puts the state at r[2] and shifts the
                        // count to r[3], which then becomes the growth, e.g. 3 before and 3 after
                        // gives "0".
                        case 3: if (after) { r.Insert(2, ((MeasurementStateMachine)Field(Machine, "stateMachine")).CurrentState.ToString()); r[3] = (model.CurrentAnnotationContainer.Annotations.Count - int.Parse((string)r[3])).ToString(); step++; } break;
                        case 4: if (elapsed.TotalSeconds >= 8) { keys.PutCommand("PauseContinue"); t = DateTime.Now.AddSeconds(2); step++; } break;
                        case 5: if (after) { paused = elapsed; keys.PutCommand("BackErase", (string)null, false, true); t = DateTime.Now.AddSeconds(1); step++; } break;
                        // r[4] is how far back-erase moved ElapsedTime: paused at 8.0 s and 3.0 s
                        // one second later gives "5".
                        case 6: if (after) { r.Add((paused - elapsed).TotalSeconds.ToString()); keys.PutCommand("Save"); t = DateTime.Now.AddSeconds(3); step++; } break;
                        case 7: if (after) { r.Add(model.CurrentJob.Projects.Count.ToString()); r.Add(model.CurrentJob.Projects[0].Name); app.OnEnterExplorerPage(); t = DateTime.Now.AddSeconds(1); step++; } break;
                        case 8:
                            if (!after) break;
                            CppFileList list = (CppFileList)Field(((ArrayList)Field(Field(app, "explorerPageController"), "viewList"))[0], "fileExplorer");
                            // Finds the file row whose name is the saved project's.
                            int line = Array.IndexOf((string[])Field(list, "fileNames"), r[6]);
                            r.Add(line < 0 ? "not listed" : list.GetTextLine(line, 0));
                            // Clicks that row; its y is the row index times the line height.
                            list.InvokeClick(30, line * CppControlStyle.LineHeight);
                            t = DateTime.Now.AddSeconds(20); step++; break;
                        case 9:
                            ViewerPageController viewer = (ViewerPageController)Field(app, "viewerPageController");
                            // Ends once the Viewer holds a model, or at the 20-second deadline
                            // with "none".
                            if (viewer.currentModel != null || after) { r.Add(viewer.currentModel == null ? "none" : viewer.project.Name); return true; }
                            break;
                    }
                    return false;
                });
            return (string[])r.ToArray(typeof(string));
        }

        [Fact]
        public void SwitchingTheSoundFileWithoutANewAnnotationClosesTheRecording()
        {
            Assert.Equal("switched closed", (string)InInstrument(null, "SwitchSound"));
        }

        /// <summary>While measuring: the sound recording thread's open, a switch to the annotation that the machine gives (none), and the close.</summary>
        public string SwitchSound(string root)
        {
            PowerOn(root);
            string r = null;
            Run(delegate
                {
                    if (!Running) return false;
                    // The first running call only starts measuring; r turning non-null marks that
                    // done.
                    if (r == null) { r = ""; StartBehindLicenceCheck(); return false; }
                    if (((TimeSpan)Model.OutputParameters["ElapsedTime"].Value).TotalSeconds < 1) return false;
                    SoundRecordingCommand sound = (SoundRecordingCommand)Field(Field(Machine, "soundRecordingBlock"), "recordingCommandInstance");
                    DateTimeZone now = new DateTimeZone(DateTime.Now);
                    sound.DoAction(new SoundRecordingCommandRecord(SoundRecordingCommands.openRecording, now, 0));
                    // An exception's type name replaces "switched" or follows it in place of
                    // "closed", so any failure changes "switched closed".
                    try { sound.DoAction(new SoundRecordingCommandRecord(SoundRecordingCommands.switchRecording, now, 0)); r = "switched"; }
                    catch (Exception e) { r = e.GetType().Name; }
                    try { sound.DoAction(new SoundRecordingCommandRecord(SoundRecordingCommands.closeRecording, now, 0)); r += " closed"; }
                    catch (Exception e) { r += " " + e.GetType().Name; }
                    return true;
                });
            return r;
        }
    }
}
