/*
 * Drives a native camera library through P/Invoke and runs a background thread that keeps
 * recording frames into a caller-supplied bitmap buffer while live grabbing is on. The expected
 * order is InitialiseCamera, then AssignBitmapToCamera, then RecordImage to start live grabbing.
 * FreezeImage stops live grabbing, and CaptureImage stops it and takes a still. Driver calls and
 * the GrabStart flag are shared with the thread under a lock on the instance, and waitStart wakes
 * the thread when it is idle. Dispose stops and joins the thread before freeing the driver.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;


namespace PRIROLOR.BasicEnv.Hardware
{
    public sealed class CameraWrapper
    {
        [DllImport("CameraDriver.DLL", EntryPoint = "Initialise", CharSet = CharSet.Unicode)]
        static extern int DllInitialise();

        [DllImport("CameraDriver.DLL", EntryPoint = "AssignBitmap", CharSet = CharSet.Unicode)]
        static extern int DllAssignBitmap(IntPtr bitmapData);

        [DllImport("CameraDriver.DLL", EntryPoint = "RecordImage", CharSet = CharSet.Unicode)]
        static extern void DllRecordImage();

        [DllImport("CameraDriver.DLL", EntryPoint = "ReInitialise", CharSet = CharSet.Unicode)]
        static extern void DllReInitialseCamera();

        [DllImport("CameraDriver.DLL", EntryPoint = "SetFormat", CharSet = CharSet.Unicode)]
        static extern int DllSetFormat();

        [DllImport("CameraDriver.DLL", EntryPoint = "GrabStill", CharSet = CharSet.Unicode)]
        static extern void DllCaptureImage();

        [DllImport("CameraDriver.DLL", EntryPoint = "GrabberFree", CharSet = CharSet.Unicode)]
        static extern void DllGrabberFree();

        private const string DllName = "CameraDriver.DLL";
#pragma warning disable MA0055
        Thread GrabberThread;
#pragma warning restore MA0055
        bool StopThread;
        bool GrabStart;
        IntPtr bitmapData;

		public EventHandler FrameGrabbed;
		public EventHandler FrameStillGrabbed;

        bool driverInitialized;


        public AutoResetEvent waitStart;


        public CameraWrapper(){
            waitStart=new AutoResetEvent(false);
            // The thread starts at construction, before any driver setup, and blocks on waitStart
            // until RecordImage sets it.
            GrabberThread = new Thread(GrabThread) {
                Name = "Camera Thread"
            };
            StopThread = false;
            GrabStart = false;
            GrabberThread.Start();
        }

        public void InitialiseCamera(){
            lock(this){
                if (DllInitialise() == 0)
                    throw new IOException("Could not initialize camera");
                driverInitialized = true;
            }
        }
        public void AssignBitmapToCamera(IntPtr bitmapData)
        {
            this.bitmapData = bitmapData;
            lock(this){
                if (DllAssignBitmap(bitmapData) == 0)
                    throw new IOException("Could not assign bitmap to camera");
            }
        }


        public void GrabThread(){
            bool GrabStarted=false;
            // After the first frame, sleepTime becomes 200 ms, so each later frame comes after the
            // driver call plus a 200 ms pause.
            int sleepTime = 1;
            try{
                while(!StopThread){
                    lock(this){
                        GrabStarted = GrabStart;
                        if(GrabStarted){
                            DllRecordImage();
                            // FrameGrabbed handlers run on the camera thread while the instance
                            // lock is held.
                            FrameGrabbed(this, null);
                            sleepTime = 200;
                        }
                    }
                    // Waiting and sleeping happen outside the lock, so other methods can change
                    // GrabStart between frames.
                    if(!GrabStarted)
                        waitStart.WaitOne();
                    else
                        Thread.Sleep(sleepTime);

                }
            }catch(Exception ex){
                // Any exception ends the loop, and the thread exits without a report.
                _=ex.Message;}
        }

        public void RecordImage(){
            lock(this){
			    DllReInitialseCamera();
			    DllRecordImage();
			    DllRecordImage();
			    FrameGrabbed(this,null);
			    GrabStart = true;
			    // This wakes the thread blocked in WaitOne so that it sees GrabStart as true.
			    waitStart.Set();
            }
		}

		public void FreezeImage() {
			lock(this) {
				GrabStart = false;
            }
		}

		public void CaptureImage() {
			lock(this) {
				// FrameStillGrabbed is raised only when live grabbing was on. Otherwise the driver
				// is reinitialised before the still is taken.
				if (GrabStart) {
					GrabStart = false;
					DllCaptureImage();
					FrameStillGrabbed(this, null);
				} else {
					DllReInitialseCamera();
					DllCaptureImage();
				}
            }
		}
		
		public void Dispose() {
			Thread grabber = null;
			lock(this) {
				if (GrabberThread != null) {
					StopThread = true;
					GrabStart = false;
					// This wakes a thread that is idle in WaitOne, so it sees StopThread and
					// leaves its loop.
					waitStart.Set();
					grabber = GrabberThread;
					GrabberThread = null;
				}
			}
			// Join runs outside the lock because the thread may need the lock to finish its
			// current pass.
			if (grabber != null)
				grabber.Join();
			lock(this) {
				if (driverInitialized) {
					driverInitialized = false;
					DllGrabberFree();
				}
                waitStart.Close();
                waitStart=null;
            }
		}
    }
}
