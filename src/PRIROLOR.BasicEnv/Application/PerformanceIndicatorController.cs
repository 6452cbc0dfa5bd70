/*
 * Shows a periodic performance readout in a label of a dynamic form. On construction it makes the
 * form's performance label visible, starts an idle sampler and a GC counter, and arms a
 * thread-pool timer. Each tick reads the idle load and the native memory status, writes a short
 * string into the parent control, and then resets the idle counter. Dispose stops the timer, the
 * sampler and the counter under a lock before the base cleanup. The controller has no parameters
 * and reads or writes nothing in XML.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Timer = System.Threading.Timer;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Controller for displaying performance indicator
    /// </summary>
    public class PerformanceIndicatorController : ParameterController
    {
        /// <summary>
        /// Created last in the constructor, so no tick can run before idle and GCCount are started;
        /// cleared to null in Dispose.
        /// </summary>
        private Timer timer;
        private Idle  idle;

        public PerformanceIndicatorController (IModel model, CppLabel parent, DynamicForm form) : base(model, parent, form)
        {
            // An empty array rather than null, so the controller exposes no parameters.
            parameters = new IParameter[0];
            form.PerformanceLabel.Visible = true;
            idle = new Idle();
            idle.Start();
            GCCount.Start();
            // Callbacks run on thread-pool threads, so a tick can run while Dispose is in
            // progress; TimerTick checks disposed for this reason.
            timer = new Timer(TimerTick,null,5000,5000); // wait 5 secs, then tick every 5 secs
            Connect();
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    // The lock serialises the teardown of the timer, idle and GCCount, and
                    // base.Dispose in the finally runs even if stopping them throws.
                    lock (this)
                    {
                        if (disposing)
                        {
                            if(timer != null)
                            {
                                timer.Dispose();
                                timer = null;
                            }
                            if (idle != null)
                            {
                                idle.Stop();
                            }
                            GCCount.Stop();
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
        /// Any exception in a tick is caught and discarded, so later ticks still run.
        /// </summary>
        private void TimerTick (object state)
        {
            try
            {
                if (disposed == false)
                {
                    ITemplateModel iTemplateModel = model.TemplateModel;
                    if (iTemplateModel != null)
                    {
                        float[] cpuLoad = iTemplateModel.CpuInstantaneousLoad();
                        // The idle share as a percent: if idle.CpuInstantaneousLoad is 0.25, then
                        // (1 - 0.25) * 100 = 75, and the cast truncates any fraction.
                        var totalIdle    = (int)((1f - idle.CpuInstantaneousLoad) * 100 );
                        var totalUi      = (int)(cpuLoad[1]                * 100 );
                        var totalThread  = (int)(cpuLoad[0]                * 100 );
                        var totalDriver  = (int)(cpuLoad[2]                * 100 );
                        var gcCount      = GCCount.m_Count;

                        Memory.MemoryStatus msce = new Memory.MemoryStatus();
                        Memory.GlobalMemoryStatusCE(out msce);
                        // Each value is divided by 1024 with integer division to give kilobytes,
                        // so 8388608 bytes of available physical memory becomes 8192.
                        var memoryTotal     = System.GC.GetTotalMemory(false)/1024;
                        var memoryFree      = msce.AvailablePhysical/1024;
                        var memoryVirtual   = msce.AvailableVirtual/1024;

                        // The result has the form "I:75 T:2048 F:8192 V:30000".
                        var performanceString =  "I:"+totalIdle.ToString()+" T:"+memoryTotal.ToString()+" F:"+memoryFree 
                            +" V:"+memoryVirtual.ToString(); 
                        ((CppControl)parent).Text = performanceString;
                        ((CppControl)parent).BringToFront();
                        // Called last, after the text is shown; if any step above throws, the
                        // catch skips this reset.
                        idle.ResetInstantaneousCounter();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Empty, so nothing is written for this controller.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
        }

        /// <summary>
        /// Empty, so any element passed in is ignored.
        /// </summary>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
        }


        /// <summary>
        /// Two imports of the same native GlobalMemoryStatus from different libraries; TimerTick
        /// calls only the coredll one.
        /// </summary>
        public class Memory
        {
            [DllImport("coredll.dll", EntryPoint = "GlobalMemoryStatus")]
            public static extern void GlobalMemoryStatusCE(out MemoryStatus msce);

            [DllImport("kernel32.dll", EntryPoint = "GlobalMemoryStatus")]
            public static extern void GlobalMemoryStatusNT(out MemoryStatus msce);

            //ref: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/memorystatus_str.asp
            public struct MemoryStatus { // typedef struct _MEMORYSTATUS  
                /// <summary>
                /// The fields follow the native structure's order, and a struct's default
                /// sequential layout maps them in that order, so they must not be reordered;
                /// dwLength is not set before the call.
                /// </summary>
                internal UInt32 dwLength; //DWORD  unsigned long, 32 bit unsigned integer
                public Int32 MemoryLoad; //DWORD  unsigned long, 32 bit unsigned integer
                public Int32 TotalPhysical; //SIZE_T DWORD_PTR  unsigned long
                public Int32 AvailablePhysical; //SIZE_T DWORD_PTR  unsigned long
                public Int32 TotalPageFile; //SIZE_T DWORD_PTR  unsigned long
                public Int32 AvailablePageFile; //SIZE_T DWORD_PTR  unsigned long
                public Int32 TotalVirtual; //SIZE_T DWORD_PTR  unsigned long
                public Int32 AvailableVirtual; //SIZE_T DWORD_PTR  unsigned long
            }
        }
    }

}
