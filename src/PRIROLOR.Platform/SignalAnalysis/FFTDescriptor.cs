using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.SignalAnalysis
{
    /// <summary>
    /// This class encapsulates the needed functions and Idisposable inherited methods
    /// to be used Ipp FFT functions. No variables of these type will be created externally for persistency projects, 
    /// only access to flags and data members will be made. 
    /// </summary>
    public class FFTDescriptor : IDisposable
    {

        #region Fields

        /// <summary>
        /// Specifies if disposed method has been run
        /// </summary>
        protected bool disposed;
        /// <summary>
        /// Pointer to ipp spec data struct
        /// </summary>
        private IntPtr pFFTSpec;
        /// <summary>
        /// Temporary allocation needed by ipp functions
        /// </summary>
        private IntPtr pBuffer;
        /// <summary>
        /// Number of samples in a record (2^order)
        /// </summary>
        private int recordLength;

        #endregion

        #region Constructor/Destructors

        /// <summary>
        /// Constructor: Initializes a buffer, with 2^order length. 
        /// </summary>
        /// <param name="order"></param>
        public FFTDescriptor(int order)
        {
            int sizeBuffer;

            // Forward results are divided by N unless the other constructor is given a different
            // flag. order fixes the record length at 2^order, so order 10 gives 1024, and the +0.5
            // below guards the double-to-int conversion.
            int res = Factory.FunctionsImpl.FFTInitAlloc_32f(out pFFTSpec, order, FFTNormaliseFlag.DivForwardByN, HintAlgorithm.None);

            // A zero status with a null spec also counts as a failure.
            if (res != 0 || pFFTSpec == IntPtr.Zero)
            {
                string message = "FFTInitAlloc didn't succeed with 'order' set to" + order.ToString();
                // Construction continues past each ReportError unless that call throws.
                Factory.FunctionsImpl.ReportError(message, res);
            }

            // The size is in bytes and covers the work buffer that every transform with this spec
            // receives.
            res = Factory.FunctionsImpl.FFTGetBufSize_R_32f(pFFTSpec, out sizeBuffer);

            if (res != 0)
            {
                string message = "FFTGetBufSize didn't succeed";
                Factory.FunctionsImpl.ReportError(message, res);
            }

            // Rounds the byte count up to whole 16-bit elements. 4097 bytes gives 2049 elements,
            // which is 4098 bytes, so an odd size is never short.
            pBuffer = Factory.FunctionsImpl.Malloc_16s((sizeBuffer + 1) / 2); // convert bytesize to shortsize, 
            // note function has no typesizing, so we go from bytesize.

            if (pBuffer == IntPtr.Zero)
            {
                string message = "Malloc_16s didn't succeed trying to allocate " + sizeBuffer.ToString() + " bytes";
                Factory.FunctionsImpl.ReportError(message, res);
            }

            // Set the record length
            recordLength = (int)(Math.Pow(2, order) + 0.5);
        }

        /// <summary>
        /// Constructor: Initializes a buffer, with 2^order length. 
        /// </summary>
        /// <param name="order"></param>
        /// <param name="normalizeFlag">Normalization flag</param>
        public FFTDescriptor(int order, FFTNormaliseFlag normalizeFlag)
        {
            int sizeBuffer;

            // Same sequence as the other constructor, except the caller chooses the normalization.
            int res = Factory.FunctionsImpl.FFTInitAlloc_32f(out pFFTSpec, order, normalizeFlag, HintAlgorithm.None);

            if (res != 0 || pFFTSpec == IntPtr.Zero)
            {
                string message = "FFTInitAlloc didn't succeed with 'order' set to" + order.ToString();
                Factory.FunctionsImpl.ReportError(message, res);
            }

            res = Factory.FunctionsImpl.FFTGetBufSize_R_32f(pFFTSpec, out sizeBuffer);

            if (res != 0)
            {
                string message = "FFTGetBufSize didn't succeed";
                Factory.FunctionsImpl.ReportError(message, res);
            }

            pBuffer = Factory.FunctionsImpl.Malloc_16s((sizeBuffer + 1) / 2); // convert bytesize to shortsize, 
            // note function has no typesizing, so we go from bytesize.

            if (pBuffer == IntPtr.Zero)
            {
                string message = "Malloc_16s didn't succeed trying to allocate " + sizeBuffer.ToString() + " bytes";
                Factory.FunctionsImpl.ReportError(message, res);
            }

            // Set the record length
            recordLength = (int)(Math.Pow(2, order) + 0.5);
        }
        #endregion

        #region Properties

        /// <summary>
        /// provide read access to spec data pointer
        /// </summary>
        public IntPtr FFTSpec
        {
            get
            {
                // The raw pointers stay valid only until Dispose, and neither property checks the
                // disposed flag.
                return pFFTSpec;
            }
        }

        /// <summary>
        /// provides read access to buffer pointer
        /// </summary>
        public IntPtr Buffer
        {
            get
            {
                return pBuffer;
            }
        }

        /// <summary>
        /// Readonly access to the record length, so better messages can be given when an fft is
        /// attempted with a wrongly sized buffer
        /// </summary>
        public int RecordLength
        {
            get
            {
                return recordLength;
            }

        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The destructor calls the Dispose method and IPP functions to release allocated memory.
        /// The Dispose() method implements the actual Dispose method specified by the IDisposable interface
        /// </summary>
        ~FFTDescriptor()
        {
            // Runs only if Dispose was not called, so native memory is still released for
            // descriptors dropped without disposal.
            Dispose(false);
        }

        /// <summary>
        /// This method is called for releasing memory. The method calls the method that actually implements release
        /// </summary>
        public void Dispose()
        {
            // Unregister object for finalization, it is released manually here
            GC.SuppressFinalize(this);
            // Call the method that performs parameterized release of resources
            Dispose(true);

        }

        /// <summary>
        /// This method releases unmanaged memory and returns allocated memory via IPP functions.
        /// The disposed flag is used to check if release has already been processed.
        /// </summary>
        /// <param name="disposing">false if called by destructor, true if called from Dispose() method</param>
        protected virtual void Dispose(bool disposing)
        {
            // Lock so only one thread at a time performs the release

            lock (this)
            {
                // Only if flag is false Dispose method has not been called. 
                if (!disposed)
                {
                    // Both resources are unmanaged, so they are released whatever disposing says.
                    // The buffer came from Malloc_16s and goes to Free, while the spec goes to
                    // FFTFree_32f. disposed is set after both, so a second call does nothing.
                    Factory.FunctionsImpl.Free(pBuffer);
                    Factory.FunctionsImpl.FFTFree_32f(pFFTSpec);
                    // Set the Boolean value to true. This indicates that resources are cleared and hence destructor need not run
                    disposed = true;
                }

            }
        }
        #endregion

    }// end classdef

}
