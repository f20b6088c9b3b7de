using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace GaltaVan.Util.Event
{
    /// <summary>
    /// A listener that lets the listener object run on the main thread. This class is thread safe.
    /// </summary>
    public class MainThreadListener : SingleThreadListener
    {

        /// <summary>
        /// MainThreadListener constructor. This constructor should be called on the main thread
        /// (otherwise no events will be forwarded to the listener).
        /// </summary>
        public MainThreadListener(IEventListener listener)
            : base(listener, true, getMainThread()) {
            // Window creation runs only on the thread recorded as the main thread, so constructing
            // on any other thread leaves no window to post to.
            createWindow();
        }

        /// <summary>
        /// This method handles incoming events. 
        /// If the calling thread is the main thread the event is passed directly to the listening object
        /// If not, the events are first queued until the main thread is able to process the event queue.
        /// </summary>
        protected internal override void handleEvent(object e) {            
            // Do not synch when listener runs in main thread
            if (IsListenerThread) {
                // On the listener thread the event is handed straight to the base class, without
                // taking the queue lock or posting a message.
                base.handleEvent(e);
                return;
            }

            bool wouldBlock;
            lock (eventStream.SyncRoot) {
                // The check is taken before queuing and under the same lock as the enqueue, so two
                // producers cannot both see the earlier state.
                wouldBlock = eventStream.wouldBlock();
                base.handleEvent(e);
                // If previous queue is empty, make sure that the main thread will wake up, 
                // if listening. Execution of the method pollThreadEvents will be suspended until
                // the event queue is empty.
                if (wouldBlock && window != null)
                    PostMessage(window.Handle, WM_WANTMAINTHREADCALL, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Method for creating the private listening window.
        /// </summary>
        private static void createWindow() {
            // Locking on the type makes window creation atomic across all instances, so only one
            // window is ever built.
            lock (typeof(MainThreadListener)) {
                if (Thread.CurrentThread != getMainThread())
                    return;

                if (window == null) {
                    window = new MainThreadWindow();
                    CreateParams cp = new CreateParams();
                    
                    // Style 0 leaves out WS_VISIBLE, so the window is never shown; it exists only
                    // to receive posted messages.
                    cp.ClassName = "EDIT";
                    cp.Caption = "MainThread caller window";
                    cp.Style = 0;

                    // Assign the handle to create Event listening window.
                    window.CreateHandle(cp);
                }
            }
        }
        #region native code
        // Definition of the Windows message that is sent to the window when events occur on other threads.
        private const int WM_USER = 0x400;
        /// <summary>
        /// This value lies in the private message range that starts at WM_USER.
        /// </summary>
        private const int WM_WANTMAINTHREADCALL = 0x800;

        [DllImport("User32")]
        private static extern bool PostMessage(IntPtr hWnd, int msg,
            IntPtr wParam, IntPtr lParam);
        #endregion


        /// <summary>
        /// Shared by every listener and raised on the main thread each time the queue has been
        /// drained.
        /// </summary>
        public static event EventHandler QueueEmpty;

        private class MainThreadWindow : NativeWindow
        {
            protected override void WndProc(ref Message msg) {
                if (msg.Msg == WM_WANTMAINTHREADCALL) {
                    // Call method for forwarding any accumulated events
                    // to the listener. This method will be called until
                    // all remaining events in the queue have been sent.
                    pollThreadEvents();
                    OnQueueEmpty(EventArgs.Empty);
                } else base.WndProc(ref msg);
            }
        }

        internal static void OnQueueEmpty(EventArgs e) {
            if (QueueEmpty != null)
                QueueEmpty(null, e);
        }

        /// <summary>
        /// One hidden window serves all instances; events queued before it exists cause no message
        /// to be posted.
        /// </summary>
        private static MainThreadWindow window;
        // The thread that holds the event listener.
        private static Thread mainThread;
        /// <summary>
        /// Whichever thread calls this first is recorded as the main thread for every later call.
        /// </summary>
        private static Thread getMainThread() {
            if (mainThread == null)
                mainThread = Thread.CurrentThread;
            return mainThread;
        }
    }
}
