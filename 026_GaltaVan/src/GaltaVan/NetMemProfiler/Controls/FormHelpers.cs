using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using GaltaVan.WinInterop.User;

namespace GaltaVan.NetMemProfiler.Controls
{
    /// <summary>
    /// This class encapsulates all windows position info which we would
    /// like to serialize
    /// </summary>
    public class WindowPositionInfo
    {
        System.Drawing.Point m_Location = new System.Drawing.Point();
        System.Drawing.Size m_Size = new System.Drawing.Size();
        FormWindowState m_WindowState;
        /// <summary>
        /// Holds every screen's working area when saved; a restore needs the same list in the same
        /// order.
        /// </summary>
        List<System.Drawing.Rectangle> m_WorkingArea = new List<System.Drawing.Rectangle>();

        public WindowPositionInfo()
        {
            
        }

        public System.Drawing.Point Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }

        public System.Drawing.Size Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public FormWindowState WindowState
        {
            get { return m_WindowState; }
            set { m_WindowState = value; }
        }

        public List<System.Drawing.Rectangle> WorkingArea
        {
            get { return m_WorkingArea; }
            set { m_WorkingArea = value; }
        }

    }

    public static class RestoreFormPosition
    {
        /// <summary>
        /// This function restores a forms position from the xml passed in.
        /// This geometry save is tied to the Screen.WorkingArea property,
        /// so if the screen configuration has changed we won't bring up the
        /// application window in a strange place.
        /// </summary>
        public static bool GeometryFromString(string thisWindowGeometry, Form formIn)
        {
            bool retVal = false;
            if (!string.IsNullOrEmpty(thisWindowGeometry))
            {
                try
                {
                    // XmlSerializer.Deserialize takes a stream so we need to build one.
                    MemoryStream memStream = new MemoryStream(System.Text.Encoding.Default.GetBytes(thisWindowGeometry));
                    XmlSerializer pos = new XmlSerializer(typeof(WindowPositionInfo));
                    WindowPositionInfo info = pos.Deserialize(memStream) as WindowPositionInfo;

                    // Do not restore when the form was minimized
                    switch (info.WindowState)
                    {
                        case FormWindowState.Normal:
                        case FormWindowState.Maximized:
                            // and screens haven't changed - don't want a
                            // window put off the display!
                            if (IdenticalScreenConfiguration(info.WorkingArea))
                            {
                                formIn.Location = info.Location;
                                formIn.Size = info.Size;
                                // Manual is needed, or the form's StartPosition would override the
                                // restored Location.
                                formIn.StartPosition = FormStartPosition.Manual;
                                retVal = true;
                            }
                            break;
                    }

                    // Applied, unless minimized, even when the screens differ, so a maximized
                    // window comes back maximized on the default bounds.
                    if (info.WindowState != FormWindowState.Minimized)
                        formIn.WindowState = info.WindowState;
                }
                catch
                {
                    // unable to restore, not a big deal just don't do anything.
                }
            }
            return retVal;
        }


        /// <summary>
        /// This function returns an xml based string of the screen location
        /// and size information for a form.
        /// </summary>
        public static string GeometryToString(Form mainForm)
        {
            try
            {
                // Encapsulate the interesting portions of the location info
                // contained in the form
                WindowPositionInfo info = new WindowPositionInfo();
                WINDOWPLACEMENT p = new WINDOWPLACEMENT();
                // rcNormalPosition gives the restored bounds even when the form is maximized, so a
                // later restore does not use the maximized size.
                if(UnsafeNativeMethods.GetWindowPlacement(mainForm.Handle, p))
                {
                    GaltaVan.WinInterop.Gdi.RECT rect = p.rcNormalPosition;
                    info.Location = new System.Drawing.Point(rect.left, rect.top);
                    info.Size = new System.Drawing.Size(rect.right - rect.left, rect.bottom - rect.top);
                }
                else
                {
                    info.Location = mainForm.Location;
                    info.Size = mainForm.Size;
                }
            
                info.WindowState = mainForm.WindowState;
                foreach(Screen currScreen in Screen.AllScreens)
                {
                    info.WorkingArea.Add(currScreen.WorkingArea);
                }

                MemoryStream memStream = new MemoryStream();
                XmlSerializer pos = new XmlSerializer(typeof(WindowPositionInfo));
                pos.Serialize(memStream, info);
                return Encoding.Default.GetString(memStream.ToArray());
            }
            catch
            {
                // An empty string makes GeometryFromString restore nothing.
                return string.Empty;
            }
        }

        /// <summary>
        /// This function takes the screen working areas stored in the last
        /// geometry save and checks to make sure that the current
        /// configuration is the same.
        /// </summary>
        static bool IdenticalScreenConfiguration(List<System.Drawing.Rectangle> savedScreenInfo)
        {
            // if we're going to start things up in the same place, 
            // we require that the screen configuration hasn't changed
            if (savedScreenInfo.Count != Screen.AllScreens.Length)
                return false;
                
            // Screens are compared by index, so the same monitors listed in a new order count as a
            // change.
            for (int i = 0; i < savedScreenInfo.Count; ++i)
            {
                Screen currScreen = Screen.AllScreens[i];
                if (savedScreenInfo[i] != currScreen.WorkingArea)
                    return false;
            }
            return true;
        }

    }
}
