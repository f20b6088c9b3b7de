/*
 * Creates four or five temporary files, each opened read-write through Win32 CreateFile and
 * wrapped in a FileStream, so their handles can be given to another process or handed out as
 * streams. Callers pick a file by an RRQ value. DuplicateHandleForProcess copies a file's handle
 * into a target process, GetStream lends the stream while this object keeps owning it, and
 * DetachStream moves ownership out and clears the field. Dispose closes whatever streams are still
 * held. Each file is opened delete-on-close, so it disappears once every handle to it is closed,
 * duplicated ones included.
 */
using System;

namespace A
{
    class TempExchangeFiles : IDisposable
    {
        /// <summary>
        /// Opened with the sequential-scan flag; selected by RRQ.Q.
        /// </summary>
        private System.IO.FileStream m_sequentialStream;

        /// <summary>
        /// Selected by RRQ.R.
        /// </summary>
        private System.IO.FileStream m_firstStream;

        /// <summary>
        /// Selected by RRQ.P.
        /// </summary>
        private System.IO.FileStream m_secondStream;

        /// <summary>
        /// Selected by RRQ.K.
        /// </summary>
        private System.IO.FileStream m_thirdStream;

        /// <summary>
        /// Null unless the constructor received true; selected by RRQ.J.
        /// </summary>
        private System.IO.FileStream m_optionalSequentialStream;

        /// <summary>
        /// createOptionalStream decides whether the fifth file is made. Without it, an RRQ.J
        /// request to DuplicateHandleForProcess dereferences a null field and throws
        /// NullReferenceException.
        /// </summary>
        internal TempExchangeFiles(bool createOptionalStream)
        {
            // GetTempFileName already creates an empty file under a unique name, and the
            // create-always disposition reopens and truncates that same path so the
            // delete-on-close flag applies to it. A share mode of 0 makes any second open of the
            // path by name fail while this handle lives, so another process gets access through
            // DuplicateHandleForProcess instead.
            var sequentialHandle = GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.CreateFile(System.IO.Path.GetTempFileName(), 
                -1073741824, // Generic Write | Generic Read
                0, 
                IntPtr.Zero, 
                2, // create always
                201326848, // sequential scan | delete on close | temporary
                IntPtr.Zero);
            // The FileStream takes over the handle, so disposing the stream closes it.
            this.m_sequentialStream = new System.IO.FileStream(sequentialHandle, System.IO.FileAccess.ReadWrite);

            // Same access, sharing and disposition as the first file, but without sequential scan;
            // the next two files repeat these settings.
            var firstHandle = GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.CreateFile(System.IO.Path.GetTempFileName(), 
                -1073741824, // Generic Write | Generic Read
                0, 
                IntPtr.Zero, 
                2, // create always
                67109120, // delete on close | temporary
                IntPtr.Zero);
            this.m_firstStream = new System.IO.FileStream(firstHandle, System.IO.FileAccess.ReadWrite);

            var thirdHandle = GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.CreateFile(System.IO.Path.GetTempFileName(), 
                -1073741824, // Generic Write | Generic Read
                0, // no share
                IntPtr.Zero, 
                2, // create always
                67109120, // delete on close | temporary
                IntPtr.Zero);
            this.m_thirdStream = new System.IO.FileStream(thirdHandle, System.IO.FileAccess.ReadWrite);

            var secondHandle = GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.CreateFile(System.IO.Path.GetTempFileName(), 
                -1073741824, // Generic Write | Generic Read
                0, // no share
                IntPtr.Zero, 
                2, // create always
                67109120, // delete on close | temporary
                IntPtr.Zero);
            this.m_secondStream = new System.IO.FileStream(secondHandle, System.IO.FileAccess.ReadWrite);

            if (createOptionalStream)
            {
                var optionalHandle = GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.CreateFile(System.IO.Path.GetTempFileName(), 
                    -1073741824, // Generic Write | Generic Read
                    0, // no share
                    IntPtr.Zero, 
                    2, // create always
                    201326848, // sequential scan | delete on close | temporary
                    IntPtr.Zero);
                this.m_optionalSequentialStream = new System.IO.FileStream(optionalHandle, System.IO.FileAccess.ReadWrite);
            }
        }

        /// <summary>
        /// Returns a handle value that is valid only inside the process behind targetProcessHandle,
        /// or IntPtr.Zero when DuplicateHandle fails. The file is deleted only after that duplicate
        /// is also closed, so the target process must close it. The source handle stays open and
        /// owned by its FileStream.
        /// </summary>
        internal IntPtr DuplicateHandleForProcess(IntPtr targetProcessHandle, RRQ streamType)
        {
            Microsoft.Win32.SafeHandles.SafeFileHandle fileHandle;
            // A detached stream leaves its field null, so asking again for the same RRQ value
            // throws NullReferenceException. RRQ.J does the same when the optional file was never
            // created.
            switch (streamType)
            {
                case RRQ.R:
                    fileHandle = this.m_firstStream.SafeFileHandle;
                    break;
                case RRQ.Q:
                    fileHandle = this.m_sequentialStream.SafeFileHandle;
                    break;
                case RRQ.J:
                    fileHandle = this.m_optionalSequentialStream.SafeFileHandle;
                    break;
                case RRQ.P:
                    fileHandle = this.m_secondStream.SafeFileHandle;
                    break;
                case RRQ.K:
                    fileHandle = this.m_thirdStream.SafeFileHandle;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("streamType");
            }

            // GetCurrentProcess returns a pseudo-handle for this process, which does not need
            // closing.
            var unsafeHandle = GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.GetCurrentProcess(); 
            IntPtr handle; 

            // The duplicate is not inheritable, and an options value of 0 leaves the source handle
            // open.
            if (GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.DuplicateHandle(unsafeHandle, fileHandle.DangerousGetHandle(), 
                targetProcessHandle, out handle, 1073741824, false, 0))
            {
                return handle;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Gives the stream to the caller and nulls the field, so Dispose skips it and the caller
        /// must dispose it. A second call for the same value returns null, and RRQ.J returns null
        /// if the optional file was never created.
        /// </summary>
        internal System.IO.FileStream DetachStream(RRQ streamType)
        {
            System.IO.FileStream stream;
            switch (streamType)
            {
                case RRQ.R:
                    stream = this.m_firstStream;
                    this.m_firstStream = null;
                    break;
                case RRQ.Q:
                    stream = this.m_sequentialStream;
                    this.m_sequentialStream = null;
                    break;
                case RRQ.J:
                    stream = this.m_optionalSequentialStream;
                    this.m_optionalSequentialStream = null;
                    break;
                case RRQ.P:
                    stream = this.m_secondStream;
                    this.m_secondStream = null;
                    break;
                case RRQ.K:
                    stream = this.m_thirdStream;
                    this.m_thirdStream = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("streamType");
            }
            return stream;
        }

        /// <summary>
        /// Lends a stream without giving up ownership. Only R, Q and J are served; P and K throw
        /// ArgumentOutOfRangeException like unknown values. A detached or never-created stream
        /// comes back as null.
        /// </summary>
        internal System.IO.FileStream GetStream(RRQ streamType)
        {
            switch (streamType)
            {
                case RRQ.R:
                    return this.m_firstStream;
                case RRQ.Q:
                    return this.m_sequentialStream;
                case RRQ.J:
                    return this.m_optionalSequentialStream;
                default:
                    throw new ArgumentOutOfRangeException("streamType");
            }
        }

        /// <summary>
        /// The null checks let Dispose run more than once and skip detached or never-created
        /// streams. Nulling each field after disposing makes later GetStream calls return null
        /// rather than a closed stream.
        /// </summary>
        public void Dispose()
        {
            if (this.m_sequentialStream != null)
            {
                this.m_sequentialStream.Dispose();
                this.m_sequentialStream = null;
            }

            if (this.m_firstStream != null)
            {
                this.m_firstStream.Dispose();
                this.m_firstStream = null;
            }

            if (this.m_secondStream != null)
            {
                this.m_secondStream.Dispose();
                this.m_secondStream = null;
            }

            if (this.m_thirdStream != null)
            {
                this.m_thirdStream.Dispose();
                this.m_thirdStream = null;
            }

            if (this.m_optionalSequentialStream != null)
            {
                this.m_optionalSequentialStream.Dispose();
                this.m_optionalSequentialStream = null;
            }
        }
    }
}
