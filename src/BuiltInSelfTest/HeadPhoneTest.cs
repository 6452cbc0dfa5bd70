/*
 * Runs an interactive headphone self-test. A modal form lets the operator hear a sine tone and
 * change its volume, balance and source, while a worker thread drives the hardware.
 * HeadPhoneTest.Run creates the form and blocks in ShowDialog. OnLoad starts TestHeadphone, which
 * sets up the AC97 codec and WaveOut, then polls flags written by the form's event handlers every
 * 100 ms until Done is clicked. The worker never touches controls itself: it sets the visibility
 * fields and testStatus, then marshals UpdateHeadPhoneForm through Invoke. Its finally block
 * restores the volume, releases the codec and the DSP frontend, logs Finished and closes the form,
 * which ends ShowDialog.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PInvokeLibrary;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Tools
{
    /// <summary>
    /// Summary description for HeadPhoneTestForm.
    /// </summary>
    public class HeadPhoneTestForm : Form
    {

        private Button HeadPhoneTestDoneButton;

        private string name;
        /// <summary>
        /// Last trackBalance value, from -10 up to the TrackBar default maximum of 10. It is
        /// divided by 10.0 to give the -1.0 to 1.0 balance passed to SetVolumeBalance.
        /// </summary>
        private int HTBalance;
        /// <summary>
        /// Set by either track bar handler on the UI thread, and cleared by the worker once it has
        /// applied HTVolume and HTBalance.
        /// </summary>
        private bool HTVolumeChanged; 
        /// <summary>
        /// Set by the Done button. The worker loop sees it at the end of its current pass, so
        /// shutdown starts at most about 100 ms later.
        /// </summary>
        private bool ButtonClicked;
        /// <summary>
        /// Set by radioCodec_CheckedChanged and cleared by the worker before it switches the tone
        /// source.
        /// </summary>
        private bool GeneratorSourceChanged;
        /// <summary>
        /// True while WaveOut on the codec is the tone source, false while the DSP generator is
        /// selected. It starts true to match radioCodec being checked.
        /// </summary>
        private bool CodecGenerator;
        // Initilize is true if the DSP generator has been initailized, to avoid
        // unnecessary reinitilizations
        private bool DSPGeneratorInitilized;
        /// <summary>
        /// Created only in Initfe, and used only while DSPGeneratorInitilized is true.
        /// </summary>
        private IFrontendWrapper fe;

        private Label lblHTVolume;
        private TrackBar trackVolume;
        private Label lblHTBalance;
        private TrackBar trackBalance;
        private RadioButton radioCodec;
        private RadioButton radioDSPGen;
        private Panel panel1;
        private Label labelInstruction;
        private ITestReport testReport;
        private System.Threading.Thread TestHeadphoneThread;
        /// <summary>
        /// These flags and testStatus are written by the worker thread and copied onto the controls
        /// by UpdateHeadPhoneForm on the UI thread.
        /// </summary>
        private bool lblHTBalanceVisible;
        private bool lblHTVolumeVisible;
        private bool panel1Visible;
        private bool radioCodecVisible;
        private bool radioDSPGenVisible;
        private bool trackBalanceVisible;
        private bool trackVolumeVisible;
        private string testStatus;

        /// <summary>
        /// Built once in the constructor and handed to Invoke by the parameterless
        /// UpdateHeadPhoneForm and CloseHeadPhoneForm.
        /// </summary>
        private EventHandler updateHeadPhoneForm;
        private EventHandler closeHeadPhoneForm;

        /// <summary>
        /// Created at the end of InitializeComponent. The worker plays, pauses and resumes it, then
        /// restores its volume and disposes it in its finally block.
        /// </summary>
        private WaveOut wo;

        /// <summary>
        /// Starts at 7 to match trackVolume's initial Value; the track bar range is 0 to 15.
        /// </summary>
        private int HTVolume = 7;

        /// <summary>
        /// Constructor for headphone test form
        /// </summary>
        /// <param name="testReport"> Test report interface reference </param>
        public HeadPhoneTestForm(ITestReport testReport, string Name)
        {
            InitializeComponent();

            CodecGenerator = true;
            GeneratorSourceChanged = false;
            DSPGeneratorInitilized = false;

            labelInstruction.Text = "Connect HeadPhone.\r\nOutput is sine wave";

            this.name = Name;
            this.testReport = testReport;
            this.updateHeadPhoneForm = new EventHandler(this.UpdateHeadPhoneForm);
            this.closeHeadPhoneForm = new EventHandler(this.CloseHeadPhoneForm);
                
            // The thread is only created here; OnLoad starts it.
            this.TestHeadphoneThread = new System.Threading.Thread(
                new System.Threading.ThreadStart(this.TestHeadphone));

            // The thread updates this form through Invoke, which needs the window handle.
            CreateHandle();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Starting the worker here rather than in the constructor means it runs only once the
            // form is being shown.
            this.TestHeadphoneThread.Start();
        }

        protected override void Dispose( bool disposing )
        {
            // Only forwards to the base class; wo is disposed by the worker thread, not here.
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.HeadPhoneTestDoneButton = new System.Windows.Forms.Button();
            this.lblHTVolume = new System.Windows.Forms.Label();
            this.trackVolume = new System.Windows.Forms.TrackBar();
            this.labelInstruction = new System.Windows.Forms.Label();
            this.lblHTBalance = new System.Windows.Forms.Label();
            this.trackBalance = new System.Windows.Forms.TrackBar();
            this.radioCodec = new System.Windows.Forms.RadioButton();
            this.radioDSPGen = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // HeadPhoneTestDoneButton
            // 
            this.HeadPhoneTestDoneButton.Location = new System.Drawing.Point(112, 240);
            this.HeadPhoneTestDoneButton.Name = "HeadPhoneTestDoneButton";
            this.HeadPhoneTestDoneButton.Size = new System.Drawing.Size(72, 20);
            this.HeadPhoneTestDoneButton.TabIndex = 7;
            this.HeadPhoneTestDoneButton.Text = "Done";
            this.HeadPhoneTestDoneButton.Click += new System.EventHandler(this.HeadPhoneTestDoneButton_Click);
            // 
            // lblHTVolume
            // 
            this.lblHTVolume.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.lblHTVolume.Location = new System.Drawing.Point(8, 128);
            this.lblHTVolume.Name = "lblHTVolume";
            this.lblHTVolume.Size = new System.Drawing.Size(144, 16);
            this.lblHTVolume.Text = "Headphone Test Volume";
            this.lblHTVolume.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblHTVolume.Visible = false;
            // 
            // trackVolume
            // 
            this.trackVolume.Location = new System.Drawing.Point(8, 144);
            this.trackVolume.Maximum = 15;
            this.trackVolume.Name = "trackVolume";
            this.trackVolume.Size = new System.Drawing.Size(144, 45);
            this.trackVolume.TabIndex = 6;
            this.trackVolume.Value = 7;
            this.trackVolume.Visible = false;
            this.trackVolume.ValueChanged += new System.EventHandler(this.trackVolume_ValueChanged);
            // 
            // labelInstruction
            // 
            this.labelInstruction.Location = new System.Drawing.Point(8, 72);
            this.labelInstruction.Name = "labelInstruction";
            this.labelInstruction.Size = new System.Drawing.Size(176, 48);
            this.labelInstruction.Text = "Connect HeadPhone. Output is sine wave in one seconds bursts";
            // 
            // lblHTBalance
            // 
            this.lblHTBalance.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.lblHTBalance.Location = new System.Drawing.Point(8, 176);
            this.lblHTBalance.Name = "lblHTBalance";
            this.lblHTBalance.Size = new System.Drawing.Size(144, 16);
            this.lblHTBalance.Text = "Left         Balance        Right";
            this.lblHTBalance.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblHTBalance.Visible = false;
            // 
            // trackBalance
            // 
            this.trackBalance.Location = new System.Drawing.Point(8, 192);
            this.trackBalance.Minimum = -10;
            this.trackBalance.Name = "trackBalance";
            this.trackBalance.Size = new System.Drawing.Size(144, 45);
            this.trackBalance.TabIndex = 3;
            this.trackBalance.Visible = false;
            this.trackBalance.ValueChanged += new System.EventHandler(this.trackBalance_ValueChanged);
            // 
            // radioCodec
            // 
            this.radioCodec.Checked = true;
            this.radioCodec.Location = new System.Drawing.Point(16, 16);
            this.radioCodec.Name = "radioCodec";
            this.radioCodec.Size = new System.Drawing.Size(120, 20);
            this.radioCodec.TabIndex = 1;
            this.radioCodec.Text = "Codec generator";
            this.radioCodec.Visible = false;
            this.radioCodec.CheckedChanged += new System.EventHandler(this.radioCodec_CheckedChanged);
            // 
            // radioDSPGen
            // 
            this.radioDSPGen.Location = new System.Drawing.Point(16, 40);
            this.radioDSPGen.Name = "radioDSPGen";
            this.radioDSPGen.Size = new System.Drawing.Size(112, 20);
            this.radioDSPGen.TabIndex = 0;
            this.radioDSPGen.Text = "DSP generator";
            this.radioDSPGen.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(8, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(144, 56);
            this.panel1.Visible = false;
            // 
            // HeadPhoneTestForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(194, 264);
            this.ControlBox = false;
            this.Controls.Add(this.radioDSPGen);
            this.Controls.Add(this.radioCodec);
            this.Controls.Add(this.lblHTBalance);
            this.Controls.Add(this.trackBalance);
            this.Controls.Add(this.labelInstruction);
            this.Controls.Add(this.lblHTVolume);
            this.Controls.Add(this.trackVolume);
            this.Controls.Add(this.HeadPhoneTestDoneButton);
            this.Controls.Add(this.panel1);
            this.Location = new System.Drawing.Point(20, 20);
            this.Name = "HeadPhoneTestForm";
            this.Text = "HeadPhoneTest";
            this.ResumeLayout(false);
            
            wo = new WaveOut();
        }
        #endregion

        private void UpdateHeadPhoneForm()
        {
            // Invoke blocks the worker until the UI thread has applied the fields, so any values
            // set before this call are on screen when it returns.
            Invoke(this.updateHeadPhoneForm);
        }
        private void UpdateHeadPhoneForm(object o, EventArgs e)
        {
            // Layout is suspended so the seven visibility flags and the status text are applied as
            // one change.
            SuspendLayout();
            lblHTBalance.Visible = lblHTBalanceVisible;
            lblHTVolume.Visible = lblHTVolumeVisible;
            panel1.Visible = panel1Visible;
            radioCodec.Visible = radioCodecVisible;
            radioDSPGen.Visible = radioDSPGenVisible;
            trackBalance.Visible = trackBalanceVisible;
            trackVolume.Visible = trackVolumeVisible;
            labelInstruction.Text = testStatus;
            ResumeLayout(false);
        }

        private void CloseHeadPhoneForm()
        {
            Invoke(this.closeHeadPhoneForm);
        }
        private void CloseHeadPhoneForm(object o, EventArgs e)
        {
            Close();
        }
        private void HeadPhoneTestDoneButton_Click(object sender, EventArgs e)
        {
            // Only sets a flag. The worker loop notices it and does the shutdown, including
            // closing the form.
            ButtonClicked = true;
        }

        private void TestHeadphone()
        {
            // Filled by GetVolume and written back in finally, so the test volume is not left on
            // the device.
            ushort LeftChannelOriginalVolume = 0, RightChannelOriginalVolume = 0;

            try {
                testStatus = "Connect HeadPhone.\r\nInitialising Codec";
                this.UpdateHeadPhoneForm();

                // Start
                testReport.Log(TestResult.Started, name);
                
                // Wave here is PRIROLOR.BasicEnv.Tools.Wave. Types of the enclosing namespace take
                // precedence over those imported by using PInvokeLibrary, which also defines a
                // Wave.
                Wave.AC97Init();
                Wave.AC97RegisterWriteDll(Wave.AC97RecordGain, 0x8000, Wave.DEV_AUDIO);
                wo.PlaySine();
                // Read before the first SetVolumeBalance call, so the saved pair is not the test
                // volume.
                wo.GetVolume(ref LeftChannelOriginalVolume, ref RightChannelOriginalVolume);
                // Starts with HTVolume 7 and balance 0, i.e. centred.
                wo.SetVolumeBalance((ushort)HTVolume, 0d);
                wo.Resume();

                testStatus = "Connect HeadPhone.\r\nOutput is sine wave";

                
                // All controls stay hidden until the codec is running; this reveals them in one
                // UpdateHeadPhoneForm call.
                lblHTBalanceVisible = true;
                lblHTVolumeVisible = true;
                panel1Visible = true;
                radioCodecVisible = true;
                radioDSPGenVisible = true;
                trackBalanceVisible = true;
                trackVolumeVisible = true;
                this.UpdateHeadPhoneForm();

                // Don't connect path from codec to phone out
                int val;
                Wave.AC97RegisterReadDll(Wave.AC97MasterVolume, out val, Wave.DEV_AUDIO);
                // Clears only bit 15 of the master volume register and writes the other bits back
                // unchanged; e.g. 0x8808 becomes 0x0808.
                val = val & ~(0x8000);
                Wave.AC97RegisterWriteDll(Wave.AC97MasterVolume, val, Wave.DEV_AUDIO);
                
                Wave.AC97Dump(testReport);

                do
                {
                    if(HTVolumeChanged)
                    {
                        testReport.Log(TestResult.Information, "- Testvolume:  " + Convert.ToString(HTVolume));
                        // The codec path gets both volume and balance. The DSP path gets only the
                        // volume, shifted left 17 bits (7 << 17 = 917504), and is skipped if the
                        // frontend failed to initialise.
                        if(CodecGenerator) 
                        {
                            // e.g. HTBalance -5 is logged and applied as -0.5.
                            testReport.Log(TestResult.Information, "- Testbalance: " + Convert.ToString(HTBalance/10.0));
                            wo.SetVolumeBalance((ushort)HTVolume, (HTBalance/10.0));
                        } 
                        else if(DSPGeneratorInitilized) 
                        {
                            fe.SetDspPar("Par_GaiOR1", HTVolume << 17);
                        }
                        HTVolumeChanged = false;
                    }
                    
                    if(GeneratorSourceChanged)
                    {
                        // Cleared before handling, so another radio change made during the switch
                        // sets it again for the next pass.
                        GeneratorSourceChanged = false;
                        if(CodecGenerator) 
                        {
                            // Switching back to the codec routes NodZero to the DSP output to
                            // silence the generator, resumes WaveOut and reapplies the current
                            // volume and balance.
                            if(DSPGeneratorInitilized) 
                            {
                                fe.SetDspSwi("Swi_AnaOR1", "NodZero");
                            }
                            // Turn Codec out on
                            wo.Resume();
                            Wave.AC97RegisterWriteDll(Wave.AC97PowerDownCtrl, 0, Wave.DEV_AUDIO);
                            wo.SetVolumeBalance((ushort)HTVolume, HTBalance/10.0);
                            trackBalanceVisible = true;
                            lblHTBalanceVisible = true;
                            this.UpdateHeadPhoneForm();
                        } 
                        else 
                        {
                            // Turn Codec out off
                            wo.Pause();
                            // Balance is applied only on the codec path, so its controls are
                            // hidden in DSP mode.
                            trackBalanceVisible = false;
                            lblHTBalanceVisible = false;
                            this.UpdateHeadPhoneForm();

                            // If an earlier Initfe failed, the flag is still false, so each switch
                            // to DSP tries the initialisation again.
                            if(DSPGeneratorInitilized == false)
                            {
                                this.Initfe();
                            }

                            // Checked again because Initfe may have failed just now.
                            if(DSPGeneratorInitilized) 
                            {
                                // Select generator and volume
                                fe.SetDspSwi("Swi_AnaOR1", "NodGenCos");
                                fe.SetDspPar("Par_GaiOR1", HTVolume << 17);
                            }
                        }
                        Wave.AC97Dump(testReport);
                    }
                    System.Threading.Thread.Sleep(100);
                }
                while(ButtonClicked == false);
                
                // Silences whichever source was active when Done was clicked.
                if(CodecGenerator) 
                {
                    // Turn Codec out off
                    wo.Pause();
                } 
                else if(DSPGeneratorInitilized) 
                {
                    fe.SetDspSwi("Swi_AnaOR1", "NodZero");
                }
	        } 
            catch(Exception e) 
            {
                testReport.Log(TestResult.Failed, "- Exception:");
                testReport.Log(TestResult.Failed, "   Error: " + e.Message);
                // The return still runs the finally block, so cleanup, the Finished log and
                // closing the form also happen after a failure.
                return;
	        }
            finally 
            {
                if(wo != null) 
                {
                    // Puts back the per-channel volumes saved by GetVolume at the start.
                    wo.SetVolume(LeftChannelOriginalVolume, RightChannelOriginalVolume);
                    wo.Dispose();
                }
                // Releases the codec opened by AC97Init at the start of the test.
                Wave.AC97Deinit();
                // Deinitilize the frontend if active
                if(DSPGeneratorInitilized) 
                {
                    try 
                    {
                        // Wrapped in its own try/catch so a frontend failure cannot skip the
                        // Finished log and CloseHeadPhoneForm below.
                        fe.KillSetup();
                        testReport.Log(TestResult.Passed, "Frontend deinitialized successfully");
                    } catch(Exception e) 
                    {
                        testReport.Log(TestResult.Failed, "Could not deinitialize frontend: " + e.Message);
                    } catch {
                        testReport.Log(TestResult.Failed, "Could not deinitialize frontend. Non-CLS compliant exception");
                    }
                }

                testReport.Log(TestResult.Finished, name);
                // Closing the form ends ShowDialog in HeadPhoneTest.Run, which then returns.
                CloseHeadPhoneForm();
            }
        }

        // Try to initialize the frontend
        private void Initfe() 
        {
            // Runs on the worker thread, so the status is shown through UpdateHeadPhoneForm before
            // the possibly slow setup.
            testStatus = "Connect HeadPhone.\r\nInitialising DSP";
            this.UpdateHeadPhoneForm();

            fe = FrontendWrapperFactory.CreateWrapper();

            try 
            {
                fe.InitSetup(@"\Flash Disk\BKAPPS\BasicEnv\Dsp\");
                testReport.Log(TestResult.Passed, "Frontend initialized successfully");
                // Set right after InitSetup succeeds, so KillSetup runs in the finally block of
                // TestHeadphone even if a power-off call below throws.
                DSPGeneratorInitilized = true;
                // Disconnect all other sources
                fe.SetChPower(TChannels.Ch1, TOnOff.EOff);
                fe.SetChPower(TChannels.Ch2, TOnOff.EOff);
                fe.ADCPower = TOnOff.EOff;
                fe.DACPower = TOnOff.EOff;
                fe.AuxOut = TOnOff.EOff;
                // Select generator and volume
                fe.SetDspPar("Par_GaiOR1", HTVolume << 17);
                testStatus = "Connect HeadPhone.\r\nOutput is sine wave";
            } 
            catch(Exception e) 
            {
                testStatus = "Could not initialize frontend";
                testReport.Log(TestResult.Failed, "Could not initialize frontend: " + e.Message);
            } 
            catch {
                testStatus = "Could not initialize frontend";
                testReport.Log(TestResult.Failed, "Could not initialize frontend. Non-CLS compliant exception");
            } finally {
                // Shows either the sine-wave text or the failure text set above, whichever branch
                // ran.
                this.UpdateHeadPhoneForm();
            }
        }

        private void trackVolume_ValueChanged(object sender, EventArgs e)
        {
            // Both handlers read both bars, so whichever one moved, the worker gets a matching
            // volume and balance pair.
            HTVolume = trackVolume.Value;
            HTBalance = trackBalance.Value;
            HTVolumeChanged = true;
        }

        private void trackBalance_ValueChanged(object sender, EventArgs e)
        {
            HTVolume = trackVolume.Value;
            HTBalance = trackBalance.Value;
            HTVolumeChanged = true;
        }

        private void radioCodec_CheckedChanged(object sender, EventArgs e)
        {
            // Fires on both check and uncheck of radioCodec. Selecting radioDSPGen unchecks
            // radioCodec, so each switch toggles CodecGenerator exactly once.
            CodecGenerator = !CodecGenerator;
            GeneratorSourceChanged = true;
        }
    }

    /// <summary>
    /// Summary description for HeadPhoneTest.
    /// </summary>
    sealed internal class HeadPhoneTest : ITestCaseImpl
    {
        /// <summary>
        /// Test case name
        /// </summary>
        public string Name {
            get {
                // Passed to the form and logged with the Started and Finished results.
                return "HeadPhone";
            }
        }
        #region ITestGui implementation
        public void Run(ITestReport testReport, AbortCallback abortCallback)
        {
            // ShowDialog blocks until the worker thread closes the form.
            HeadPhoneTestForm f = new HeadPhoneTestForm(testReport, Name);
            f.ShowDialog();
        }
        #endregion
    }
}
