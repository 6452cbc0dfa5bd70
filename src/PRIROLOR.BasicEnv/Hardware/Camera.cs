using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.Hardware
{
    // native camera capture library which supports UVC class-compliant cameras on CF.NET

    /// <summary>
    /// Defines different streams (from the camera into the framework)
    /// </summary>
    public enum Stream
    {
        /// <summary>
        /// Video (for example streamed to memory or file)
        /// </summary>
        Video = 0,
        /// <summary>
        /// Still (for example taking single non-video images)
        /// </summary>
        Still = 1,
        /// <summary>
        /// Preview (e.g. streamed to a window for visualization)
        /// </summary>
        Preview = 2,
    }

    /// <summary>
    /// Defines various resolutions supported by the camera (and the capture "hardware")
    /// </summary>
    public class Resolution
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public string Name { get; private set; }
        internal int Index { get; private set; }

        /// <summary>
        /// The constructor is internal, so code outside this assembly can only use the seven
        /// predefined instances.
        /// </summary>
        internal Resolution(int index, int width, int height, string name)
        {
            this.Index = index;
            this.Width = width;
            this.Height = height;
            this.Name = name;
        }

        public static readonly Resolution QQVGA160x120 = new Resolution(0, 160, 120, "QQVGA160x120");
        public static readonly Resolution Custom212x160 = new Resolution(1, 212, 160, "Custom212x160");
        public static readonly Resolution QVGA320x240 = new Resolution(2, 320, 240, "QVGA320x240");
        public static readonly Resolution VGA640x480 = new Resolution(3, 640, 480, "VGA640x480");
        public static readonly Resolution XGA1024x768 = new Resolution(4, 1024, 768, "XGA1024x768");
        public static readonly Resolution UXGA1600x1200 = new Resolution(5, 1600, 1200, "UXGA1600x1200");
        public static readonly Resolution QXGA2048x1536 = new Resolution(6, 2048, 1536, "QXGA2048x1536");
    }

    /// <summary>
    /// Provides capture interfaces for a UVC class-compliant camera, including taking pictures, streaming and preview.
    /// </summary>
    public class Camera : IDisposable
    {
        System.Drawing.Point previewUpperLeft;
        CaptureLib captureLib;
        bool previewStarted;
        IntPtr hWindow;
        IntPtr hMessageDrain;

        /// <summary>
        /// Initializes the CaptureLib library (it will create and attach to the default camera on the server)
        /// </summary>
        public Camera()
        {
            // initialize capture library
            this.captureLib = new CaptureLib();

            // All three streams start at 212x160. This fills the resolution cache that
            // GetPreviewRectangle reads.
            Resolution resolution = Resolution.Custom212x160;
            // select resolution for the various streams
            captureLib.SelectStream(Stream.Video, resolution);
            captureLib.SelectStream(Stream.Still, resolution);
            captureLib.SelectStream(Stream.Preview, resolution);

            this.previewStarted = false;
        }

        /// <summary>
        /// Initializes the CaptureLib camera library, and attaches to specified preview window (hWindow of the window)
        /// </summary>
        /// <param name="hWindow">Window which shall provide the preview window. Can be taken from Control.Handle</param>
        public void Initialize(IntPtr hWindow)
        {
            // IntPtr.Zero means no message drain, so the parent window dispatches the preview's
            // messages.
            Initialize(hWindow, IntPtr.Zero);
        }

        /// <summary>
        /// Initializes the CaptureLib camera library, and attaches to specified preview window (hWindow)
        /// Custom message drain may be provided (hMessageDrain).
        /// </summary>
        /// <param name="hWindow">Window which shall provide the preview window. Can be taken from Control.Handle</param>
        /// <param name="hMessageDrain">Custom message drain of previewWindow (can be IntPtr.Zero, typicaly)</param>
        public void Initialize(IntPtr hWindow, IntPtr hMessageDrain)
        {
            // The handles are stored only after the native graph is created. A failure here leaves
            // the earlier handles for SetResolution to use.
            captureLib.CreateGraph(hWindow, hMessageDrain);
            this.hWindow = hWindow;
            this.hMessageDrain = hMessageDrain;
        }

        /// <summary>
        /// Starts preview in the specified preview window
        /// </summary>
        public void StartPreview(System.Drawing.Point upperLeft)
        {
            this.previewUpperLeft = upperLeft;
            System.Drawing.Rectangle rect = GetPreviewRectangle();
            captureLib.StartPreview(rect);
            // previewStarted is set only after the native call returns. A failing StartPreview
            // leaves it false, so CaptureStill will not restart the preview.
            previewStarted = true;
        }

        /// <summary>
        /// Stops preview of the specified preview window
        /// </summary>
        public void StopPreview()
        {
            captureLib.StopPreview();
            // Cleared after the native stop, so later still captures no longer restart the
            // preview.
            previewStarted = false;
        }

        /// <summary>Set the resolution of the preview stream</summary>
        /// <param name="resolution">From Resolution class</param>
        public void SetPreviewResolution(Resolution resolution)
        {
            // Rebuilds the capture graph on the window given to Initialize. If Initialize was not
            // called, IntPtr.Zero is passed for both handles.
            captureLib.SetResolution(hWindow, hMessageDrain, Stream.Preview, resolution);
        }

        /// <summary>Set the resolution of the still stream</summary>
        /// <param name="resolution">From Resolution class</param>
        public void SetStillResolution(Resolution resolution)
        {
            captureLib.SetResolution(hWindow, hMessageDrain, Stream.Still, resolution);
        }

        /// <summary>
        /// Takes a schot of the camera's view and saves it into the the specified file
        /// Format of the destination file is JPEG
        /// </summary>
        /// <param name="fileName">Destination file</param>
        /// <example>CaptureStill(@"\Temp\picture001.jpg");</example>
        public void CaptureStill(string fileName)
        {
            captureLib.StillCapture(fileName);
            // if Preview was already running, restart it
            if (this.previewStarted == true)
            {
                // The rectangle is recomputed from the cached preview resolution, so it follows
                // any SetPreviewResolution made since StartPreview. previewStarted is left as it
                // was.
                System.Drawing.Rectangle rect = GetPreviewRectangle();
                captureLib.StartPreview(rect);
            }
        }

        /// <summary>
        /// Takes a schot of the camera's view and saves it into the the specified file
        /// Uses specified resolution for the capture and leaves the preview stream's resolution untouched
        /// Format of the destination file is JPEG
        /// </summary>
        /// <param name="resolution">Camera and preview resolution to be used while capturing the still image</param>
        /// <param name="fileName">Destination file</param>
        /// <example>CaptureStill(@"\Temp\picture001.jpg");</example>
        public void CaptureStill(Resolution resolution, string fileName)
        {
            // Setting the still resolution rebuilds the graph and changes only the Still entry of
            // the cache. The preview rectangle size stays the same.
            this.SetStillResolution(resolution);
            this.CaptureStill(fileName);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes of the captureLib by calling an appropriate method of the native capture library
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed before disposing. If Dispose(true) throws, the finalizer
            // will not run for this object.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Disposes of the captureLib by calling an appropriate method of the native capture library
        /// </summary>
        /// <param name="disposing">Indicates whether the captureLib was disposed by user's code or by the .NET garbage collector</param>
        protected void Dispose(bool disposing)
        {
            // Only the managed CaptureLib is disposed here. Its own finalizer releases the native
            // handle when this object is finalized instead.
            lock (this)
            {
                if (disposing)
                {
                    // we call into the native capture library only when disposing is true
                    if (this.captureLib != null)
                    {
                        captureLib.Dispose();
                        this.captureLib = null;
                    }
                }
            }
        }

        // destructor invokes Dipose(false), which is much like the protected method Dispose(), but
        // cannot call into native methods
        ~Camera()
        {
            // Dispose(false) does nothing here. The native handle is released by CaptureLib's own
            // finalizer.
            Dispose(false);
        }

        #endregion

        // calculates preview rectangle from previewUpperLeft and the resolution used for preview stream
        System.Drawing.Rectangle GetPreviewRectangle()
        {
            Resolution resolution = this.captureLib.GetResolution(Stream.Preview);
            // The preview area always has the cached preview resolution as its size. With upper
            // left (10, 20) and 212x160 the result is Rectangle(10, 20, 212, 160).
            return new System.Drawing.Rectangle(previewUpperLeft.X, previewUpperLeft.Y, resolution.Width, resolution.Height);
        }
    }

    /// <summary>
    /// Provides C# wrapper for calling machine-wide unmanaged part of the CaptureLib library
    /// </summary>
    internal class CaptureLib : IDisposable
    {
        static readonly Guid MediaSubTypeRGB565;

        Filters filters;
        Dictionary<Stream, Resolution> resolutions;
        IntPtr hCapture;

        /// <summary>
        /// Initializes capture library (video device and the preview window)
        /// </summary>
        public CaptureLib()
        {
            // StillImageSink needs VideoCaptureFilter. Together with the renderer this gives 0x010
            // | 0x200 | 0x800 = 0xA10. No audio or file writer filters are requested.
            this.filters = Filters.VideoCaptureFilter | Filters.VideoRenderer;
            this.filters |= Filters.StillImageSink;

            this.hCapture = IntPtr.Zero;
            // The native side writes the capture handle into hCapture. Every later call passes it
            // back, and Dispose releases it once.
            Lib.CaptureInit(this.filters, ref this.hCapture);
            this.resolutions = new Dictionary<Stream, Resolution>();
        }

        // MarshalAs is used to force the array to be copied into the dll by value rather than as a pointer
        [StructLayout(LayoutKind.Sequential)]
        struct MediaSubTypeGuid
        {
            /// <summary>
            /// Sends exactly 16 bytes inline in the struct. Guid.ToByteArray always returns 16
            /// bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Value;
        }

        /// <summary>
        /// Wrapper for CaptureLib.dll
        /// Each method call maps to specific dll call
        /// </summary>
        private class Lib
        {
            const string dll = "CaptureLib.dll";

            /// <summary>
            /// With PreserveSig false, the native HRESULT is not returned. A failure HRESULT is
            /// raised as an exception instead, which is why every method returns void.
            /// </summary>
            [DllImport(dll, PreserveSig = false)]
            public static extern void CaptureInit(Filters filters, ref IntPtr hCapture);
            [DllImport(dll, PreserveSig = false)]
            public static extern void CaptureDeinit(IntPtr hCapture);


            [DllImport(dll, PreserveSig = false)]
            public static extern void CreateGraphEx(IntPtr hCapture, IntPtr hWnd, IntPtr hMessageDrain, int restart);

            [DllImport(dll, PreserveSig = false)]
            public static extern void StopGraph(IntPtr hCapture);


            [DllImport(dll, PreserveSig = false)]
            public static extern void StartPreview(IntPtr hCapture, ref RECT area);
            [DllImport(dll, PreserveSig = false)]
            public static extern void StopPreview(IntPtr hCapture);


            [DllImport(dll, CharSet = CharSet.Unicode, PreserveSig = false)]
            public static extern void StartCapture(IntPtr hCapture, string filename);

            [DllImport(dll, PreserveSig = false)]
            public static extern void StopCapture(IntPtr hCapture);

            /// <summary>
            /// CharSet.Unicode marshals fileName as a UTF-16 string.
            /// </summary>
            [DllImport(dll, CharSet = CharSet.Unicode, PreserveSig = false)]
            public static extern void StillCapture(IntPtr hCapture, string filename);


            [DllImport(dll, PreserveSig = false)]
            public static extern void SelectStream(IntPtr hCapture, Stream stream, int cx, int cy, ref MediaSubTypeGuid guid);

            [DllImport(dll, PreserveSig = false)]
            public static extern void SelectAudio(IntPtr hCapture, uint samplesPerSecond, short bitsPerSample, short channels);


            [DllImport(dll, PreserveSig = false)]
            public static extern void GetPropertyRange(IntPtr hCapture, CaptureProperty property, out SettingRange range);
            [DllImport(dll, PreserveSig = false)]
            public static extern void GetProperty(IntPtr hCapture, CaptureProperty property, out int value, out int flags);
            [DllImport(dll, PreserveSig = false)]
            public static extern void SetProperty(IntPtr hCapture, CaptureProperty property, int value, int flags);


            [DllImport(dll, PreserveSig = false)]
            public static extern void GetCaptureStats(IntPtr hCapture, ref CaptureStats stats);
        }

        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                this.Left = left;
                this.Top = top;
                this.Right = right;
                this.Bottom = bottom;
            }
        }

        internal struct CaptureStats
        {
            public uint cbStats;
            public int AudioFrames;
            public int AudioDropped;
            public int VideoFrames;
            public int VideoDropped;
            public int fBufferDeliveryError;
            public int fFileWriteError;
            /// <summary>
            /// Stats from VMR
            /// </summary>
            public int Dropped;
            /// <summary>
            /// Stats from VMR
            /// </summary>
            public int NotDropped;
            public int AverageFrameSize;
            public int AverageFrameRate;
            /// <summary>
            /// Stats from VMR
            /// </summary>
            public int AverageRenderRate;
        };

        const string MediaSubTypeRGB565String = "e436eb7b-524f-11ce-9f53-0020af0ba770";
        static CaptureLib()
        {
            // The subtype GUID is parsed once, when the CaptureLib type is first used.
            MediaSubTypeRGB565 = new Guid(MediaSubTypeRGB565String);
        }

        /// <summary>
        /// Sets the resolution of specified stream (e.g. Preview / Still / ...)
        /// </summary>
        /// <param name="stream">Stream which will be affected by the method call</param>
        /// <param name="resolution">Resolution to be used for the specified stream</param>
        public void SelectStream(Stream stream, Resolution resolution)
        {
            MediaSubTypeGuid guid = new MediaSubTypeGuid();
            // Produces the same bytes as MediaSubTypeRGB565.ToByteArray(). Every selected stream
            // is requested in this subtype.
            guid.Value = new Guid(MediaSubTypeRGB565String).ToByteArray();
            // The resolution is cached only after the native call returns, so a failed selection
            // is never recorded.
            Lib.SelectStream(this.hCapture, stream, resolution.Width, resolution.Height, ref guid);
            // cache resolution for this stream
            this.resolutions[stream] = resolution;
        }

        /// <summary>
        /// Creates capture graph and attaches it to specified preview window (hWindow)
        /// Custom message drain may be provided (hMessageDrain).
        /// Windows message dispatching depends on the presence of the message drain.
        /// Without the message drain, parent window is responsible to dispatch the messages (hint: use GetWindowLong/SetWindowLong on Windows)
        /// WITH the message drain, messaging is handled by the preview control window itself (hint: use WndProc to override)
        /// </summary>
        /// <param name="hWindow">Window which shall provide the preview window. Can be taken from Control.Handle</param>
        /// <param name="hMessageDrain">Custom message drain of preview window (can be IntPtr.Zero, typicaly)</param>
        public void CreateGraph(IntPtr hWindow, IntPtr hMessageDrain)
        {
            // 0 marks the first build of the graph. SetResolution rebuilds it with 1.
            int restart = 0;
            Lib.CreateGraphEx(this.hCapture, hWindow, hMessageDrain, restart);
        }

        /// <summary>
        /// Starts video preview from camera at default camera's resolution
        /// </summary>
        /// <param name="rectangle">Rectangle area where video preview will be displayed</param>
        public void StartPreview(System.Drawing.Rectangle rectangle)
        {
            // Win32 RECT holds edges, not a size. Rectangle(10, 20, 212, 160) becomes Left 10, Top
            // 20, Right 222, Bottom 180.
            RECT rect = new RECT();
            rect.Left = rectangle.Left;
            rect.Top = rectangle.Top;
            rect.Right = rectangle.Right;
            rect.Bottom = rectangle.Bottom;
            Lib.StartPreview(this.hCapture, ref rect);
        }

        /// <summary>
        /// Stops live (camera at the hardware resolution) preview
        /// </summary>
        public void StopPreview()
        {
            Lib.StopPreview(this.hCapture);
        }

        /// <summary>
        /// Sets resolution for specified stream (Preview, Still...)
        /// </summary>
        /// <param name="hWnd">Window which shall provide the preview window. Can be taken from Control.Handle</param>
        /// <param name="hMessageDrain">Custom message drain of previewWindow (can be IntPtr.Zero, typicaly)</param>
        /// <param name="stream">Stream to set resolution for (Preview, Still...)</param>
        /// <param name="resolution">Resolution to be used by the specified stream</param>
        public void SetResolution(IntPtr hWnd, IntPtr hMessageDrain, Stream stream, Resolution resolution)
        {
            // The graph is stopped before the stream format changes and rebuilt with restart set
            // to 1 afterwards. The cached resolution is written only after both native calls
            // return, so a failure leaves the old value in the dictionary.
            Lib.StopGraph(this.hCapture);
            MediaSubTypeGuid guid = new MediaSubTypeGuid();
            guid.Value = MediaSubTypeRGB565.ToByteArray();
            Lib.SelectStream(this.hCapture, stream, resolution.Width, resolution.Height, ref guid);
            int restart = 1;
            // hWnd and hMessageDrain are the values Camera stored in Initialize. Before Initialize
            // they are IntPtr.Zero.
            Lib.CreateGraphEx(this.hCapture, hWnd, hMessageDrain, restart);
            // cache resolution for this stream
            this.resolutions[stream] = resolution;
        }

        /// <summary>Retrieve previously cached resolution of given stream</summary>
        /// <param name="stream">Stream whose resoluion setting is of interest</param>
        public Resolution GetResolution(Stream stream)
        {
            // Throws KeyNotFoundException for a stream that was never selected. Camera's
            // constructor selects all three streams, so through Camera every lookup has an entry.
            return this.resolutions[stream];
        }

        /// <summary>
        /// Takes a schot of the camera's view and saves it into the the specified file
        /// Still stream resolution is used for this purpose
        /// </summary>
        /// <param name="fileName">Destination file</param>
        public void StillCapture(string fileName)
        {
            Lib.StillCapture(this.hCapture, fileName);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes of the captureLib by calling an appropriate method of the native capture library
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Disposes of the captureLib by calling an appropriate method of the native capture library
        /// </summary>
        /// <param name="disposing">Indicates whether the captureLib was disposed by user's code or by the .NET garbage collector</param>
        protected void Dispose(bool disposing)
        {
            // The native handle is released whatever the value of disposing, so this also runs on
            // the finalizer thread. Zeroing the handle makes a second call a no-op.
            lock (this)
            {
                if (this.hCapture != IntPtr.Zero)
                {
                    Lib.CaptureDeinit(this.hCapture);
                    this.hCapture = IntPtr.Zero;
                }
            }
        }

        // destructor invokes Dispose(false), which releases the native capture handle
        ~CaptureLib()
        {
            Dispose(false);
        }

        #endregion

        [StructLayout(LayoutKind.Sequential)]
        internal struct SettingRange
        {
            public int Min;
            public int Max;
            public int SteppingDelta;
            public int Default;
            public int CapsFlags;
        };

        /// <summary>
        /// Bit values are combined with | and passed to CaptureInit. New members must use unused
        /// bits.
        /// </summary>
        [Flags]
        enum Filters
        {
            None = 0x000,
            AudioCaptureFilter = 0x001,
            AudioEncoder = 0x002,

            VideoCaptureFilter = 0x010,
            VideoEncoder = 0x040,
            VideoRenderer = 0x200,

            FileWriter = 0x400,

            /// <summary>
            /// Still image sink filter capability (for taking still images)
            /// </summary>
            StillImageSink = 0x800,  // Must be used with VideoCaptureFilter
            /// <summary>
            /// Logs missed key frames
            /// </summary>
            DumpKeyEvents = 0x1000,
            /// <summary>
            /// Logs all frame events
            /// </summary>
            DumpAllEvents = 0x2000,
            /// <summary>
            /// Logs graph-based info
            /// </summary>
            DumpGraphInfo = 0x4000
        }
    }

    /// <summary>
    /// Values are implicit ordinals starting at Pan = 0 and are passed to the native library as is.
    /// Inserting or reordering members changes what each value means there.
    /// </summary>
    public enum CaptureProperty
    {
        Pan,
        Tilt,
        Roll,
        Zoom,
        Exposure,
        Iris,
        Focus,
        Flash,
        Brightness,
        Contrast,
        Hue,
        Saturation,
        Sharpness,
        Gamma,
        ColorEnable,
        WhiteBalance,
        BacklightCompensation,
        Gain
    }
}
