using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WPFControls.Templates.CustomizedWindow
{
    /// <summary>
    /// Base window of every dialog: keeps one open instance per dialog type, can take the Outlook
    /// main window as its owner and can bring itself to the front when it loads.
    /// </summary>
    public class CustomizedWindow : Window
    {
        /// <summary>
        /// Window class name of the Outlook main window.
        /// </summary>
        private const string OutlookWindowClass = "rctrl_renwnd32";

        /// <summary>
        /// Dialogs opened through ShowInstance, one per type, until they close.
        /// </summary>
        private static readonly Dictionary<Type, CustomizedWindow> OpenInstances = new Dictionary<Type, CustomizedWindow>();

        /// <summary>
        /// Set by SetToIgnorOutlook for processes that run outside Outlook; no window then takes
        /// Outlook as its owner.
        /// </summary>
        private static bool fIgnoreOutlook;

        /// <summary>
        /// When true, LogExtended writes the window's events to the install log and to the event
        /// log that ExceptionAgregator collects. Off by default.
        /// </summary>
        protected bool fSMLEvents;

        public CustomizedWindow() : this(false)
        {
        }

        /// <summary>
        /// With isWindowOnFront the window activates itself and takes the foreground once loaded.
        /// </summary>
        public CustomizedWindow(bool isWindowOnFront)
        {
            if (isWindowOnFront)
            {
                this.Loaded += (s, e) =>
                {
                    this.Activate();
                    UnmanagedMethods.SetForegroundWindow(new WindowInteropHelper(this).Handle);
                };
            }
        }

        /// <summary>
        /// Shows the dialog of type T. If one is already open it is restored and activated;
        /// otherwise a new one is made from args (null for the parameterless constructor), owned
        /// by Outlook, and shown.
        /// </summary>
        public static void ShowInstance<T>(params object[] args) where T : CustomizedWindow
        {
            CustomizedWindow oWindow;
            if (OpenInstances.TryGetValue(typeof(T), out oWindow))
            {
                if (oWindow.WindowState == WindowState.Minimized)
                    oWindow.WindowState = WindowState.Normal;
                oWindow.Activate();
                return;
            }

            oWindow = (T)Activator.CreateInstance(typeof(T), args);
            OpenInstances[typeof(T)] = oWindow;
            oWindow.Closed += (s, e) => OpenInstances.Remove(typeof(T));
            oWindow.SetOutlookAsOwner();
            oWindow.Show();
        }

        /// <summary>
        /// Makes SetOutlookAsOwner do nothing in this process.
        /// </summary>
        public static void SetToIgnorOutlook()
        {
            fIgnoreOutlook = true;
        }

        /// <summary>
        /// Takes the Outlook main window as owner and centres on it; does nothing when Outlook is
        /// ignored or its window is not found.
        /// </summary>
        public void SetOutlookAsOwner()
        {
            if (fIgnoreOutlook)
                return;

            IntPtr hOutlook = UnmanagedMethods.FindWindow(OutlookWindowClass, null);
            if (hOutlook == IntPtr.Zero)
                return;

            new WindowInteropHelper(this).Owner = hOutlook;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Logs the text with process and thread when fSMLEvents is on.
        /// </summary>
        protected void LogExtended(string sText)
        {
            if (fSMLEvents)
                InstallHelpers.InstallLogger.LogExtended(sText, false);
        }

        /// <summary>
        /// The user32 calls used to find, read and set the foreground window.
        /// </summary>
        public static class UnmanagedMethods
        {
            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

            [DllImport("user32.dll")]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetForegroundWindow(IntPtr hWnd);
        }
    }
}
