/*
 * Connects a host window to an Apex sketch client through static entry points that share static
 * state: the window handle, two message IDs, the log folder, the image name, the client and the
 * current sketch. DllApexInitialize should run first so that posted messages reach the right
 * window and logging is enabled. The create and open calls build the client lazily and then attach
 * sketch-level handlers. Those handlers log events and export the current page image. Saving a
 * sketch and the app closing are reported back to the host window with PostMessage.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Apex.Integration.Client;

namespace AscentFunctions
{
    /// <summary>
    /// This class as provided is unofficial and not part of any API
    /// It has been provided here to permit certain support functions to be
    /// provided to Apex from this C# folder as there are some current limitations 
    /// </summary>
    public class ApexSupportClass
    {
        //Platform invoke to PostMessage
        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Public pass-through to the private user32 PostMessage. It queues the message without
        /// waiting for the window to handle it, and returns false when posting fails.
        /// </summary>
        public static bool ApexPostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
        {
            return PostMessage(hWnd, Msg, wParam, lParam);
        }

    }

    /// <summary>
    /// Intergation functions with Native Apex Sketch
    /// </summary>
    public class ApexSketchIntegrationClass
    {
        //Var used for event logging
        static string LogfilePath = null;
        /// <summary>
        /// The handle and both message IDs stay zero until DllApexInitialize stores the host's
        /// values; every later PostMessage uses them.
        /// </summary>
        static IntPtr AppHandle = IntPtr.Zero;
        static uint SketchSavedMsgID = 0;
        static uint AppClosedMsgID = 0;
        /// <summary>
        /// Set by the create and open calls, then used as the export target whenever a sketch is
        /// saved or is closing.
        /// </summary>
        static string ImageName = null;
        /// <summary>
        /// Null means no client exists. The SketchClient property builds it on demand, while
        /// DllApexIsAppRunning and the observing methods read this field directly so they never
        /// create one.
        /// </summary>
        static SketchClient _sketchClient = null;
        static ISketch _sketch = null;

        #region Exported functions called from Apex

        /// <summary>
        /// The log folder is only replaced when a non-empty path is given, so an empty argument
        /// leaves the earlier value, which starts as null and keeps logging off.
        /// </summary>
        public static void DllApexInitialize(IntPtr pHandle, uint pSketchSavedMsgID, uint pAppClosedMsgID, 
                                [Optional, MarshalAs(UnmanagedType.LPWStr)] string pLogfilePath)
        {
            AppHandle = pHandle;
            SketchSavedMsgID = pSketchSavedMsgID;
            AppClosedMsgID = pAppClosedMsgID;

            if (!string.IsNullOrEmpty(pLogfilePath))
                LogfilePath = pLogfilePath;
        }

        /// <summary>
        /// Reads the field rather than the property, so asking whether the app runs never starts a
        /// client.
        /// </summary>
        public static bool DllApexIsAppRunning()
        {
            if (_sketchClient == null)
                return false;
            else 
                return SketchClient.IsAppRunning;
        }

        public static void DllApexClose()
        {
            // The field is checked first, so the property call that follows returns the existing
            // client instead of building a new one.
            if (_sketchClient!= null && SketchClient.Sketch != null)
            {
                SketchClient.Sketch.Close();
            }

            DisconnectFromSketchApp();

            // The app has exited with its application-level handlers detached, so the client is
            // dropped and the next access to SketchClient builds a new one with its handlers.
            if (_sketchClient != null)
            {
                _sketchClient.Dispose();
                _sketchClient = null;
            }
        }

        public static void DllApexStartObservingSketchEvents()
        {
            StartObservingSketchEvents();
        }

        /// <summary>
        /// Returns an empty string on success, or otherwise a message for the caller to show;
        /// exception messages are also appended to ApexErrors.log when a log folder is set.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DllApexCreateNewSketchAs([MarshalAs(UnmanagedType.LPWStr)] string pApexName,  
                                                    [MarshalAs(UnmanagedType.LPWStr)] string pImageName)
        {
            if (pApexName == "" || pImageName == "")
                return "Please specifiy both sketch and image names.";
            else
                try
                {
                    ImageName = pImageName;

                    // Going through the property creates the client if needed.
                    // StartObservingSketchEvents must come after this, because it attaches nothing
                    // while the field is null.
                    _sketch = SketchClient.NewAs(pApexName);

                    StartObservingSketchEvents();
                }
                catch (Exception exc)
                {
                    if (LogfilePath != null)
                        File.AppendAllText(Path.Combine(LogfilePath, "ApexErrors.log"), exc.Message);

                    return exc.Message;
                }

                return "";
        }

        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DllApexOpenSketch([MarshalAs(UnmanagedType.LPWStr)] string pApexName,
                                                [MarshalAs(UnmanagedType.LPWStr)] string pImageName)
        {
            if (pApexName == "" || pImageName == "")
                return "Please specifiy both sketch and image names.";
            else
                try
                {
                    // Sketch handlers are detached while the new sketch opens and are reattached
                    // only if opening succeeds. When an exception is thrown, they stay detached.
                    StopObservingSketchEvents();

                    ImageName = pImageName;
                    
                    // The extension is compared case-insensitively, so "plan.TXT" is read as text
                    // and opened from its Base64 content, while any other extension is opened
                    // directly at page 0.
                    if (Path.GetExtension(pApexName).ToLowerInvariant() == ".txt")
                    {
                        string str = File.ReadAllText(pApexName);
                        _sketch = SketchClient.OpenFromBase64String(str, 0);
                    }
                    else
                    {
                        _sketch = SketchClient.OpenToPage(pApexName, 0);
                    }

                    StartObservingSketchEvents();
                }
                catch (Exception exc)
                {
                    if (LogfilePath != null)
                        File.AppendAllText(Path.Combine(LogfilePath, "ApexErrors.log"), exc.Message);

                    return exc.Message;
                }

            return "";
        }

        #endregion

        #region Handle Sketch events

        /// <summary>
        /// Application-level handlers are attached once, when the client is created. Sketch-level
        /// handlers are attached separately by StartObservingSketchEvents.
        /// </summary>
        private static ISketchClient SketchClient
        {
            get
            {
                if (_sketchClient == null)
                {
                    _sketchClient = new SketchClient();
                    _sketchClient.ApplicationClosing += new System.ComponentModel.CancelEventHandler(_sketchClient_ApplicationClosing);
                    _sketchClient.ApplicationClosed += new System.EventHandler(_sketchClient_ApplicationClosed);
                    _sketchClient.SketchLoaded += new System.EventHandler(_sketchClient_SketchLoaded);
                }
                return _sketchClient;
            }
        }

        private static void _sketchClient_ApplicationClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ApexSketchIntegrationClass.Log("Apex Sketch app closing");
        }

        /// <summary>
        /// Tells the host the app closed, then detaches every handler and drops the client so that
        /// the next property access builds a fresh one.
        /// </summary>
        private static void _sketchClient_ApplicationClosed(object sender, EventArgs e)
        {
            ApexSketchIntegrationClass.Log("Apex Sketch app closed");

            ApexSupportClass.ApexPostMessage(AppHandle, AppClosedMsgID, IntPtr.Zero, IntPtr.Zero);

            DisconnectFromSketchApp();

            _sketchClient.Dispose();
            _sketchClient = null;
        }

        /// <summary>
        /// Handlers are removed before Exit so that exiting does not call back into this class. The
        /// client reference is kept here; its callers, DllApexClose and the closed handler, clear it.
        /// </summary>
        private static void DisconnectFromSketchApp()
        {
            StopObservingSketchEvents();

            _sketch = null;

            if (_sketchClient != null)
            {
                _sketchClient.SketchLoaded -= new System.EventHandler(_sketchClient_SketchLoaded);
                _sketchClient.ApplicationClosing -= new System.ComponentModel.CancelEventHandler(_sketchClient_ApplicationClosing);
                _sketchClient.ApplicationClosed -= new System.EventHandler(_sketchClient_ApplicationClosed);
                _sketchClient.Exit();
            }
        }

        private static void StartObservingSketchEvents()
        {
            // Detaching first keeps each handler attached once, however often observing starts.
            StopObservingSketchEvents();

            // With no client yet, nothing is attached, so a later call is needed once a client
            // exists.
            if (_sketchClient != null)
            {
                _sketchClient.SketchClosing += new System.ComponentModel.CancelEventHandler(_sketchClient_SketchClosing);
                _sketchClient.SketchClosed += new System.EventHandler(_sketchClient_SketchClosed);
                _sketchClient.SketchSaved += new System.EventHandler(_sketchClient_SketchSaved);
            }
        }

        private static void StopObservingSketchEvents()
        {
            if (_sketchClient != null)
            {
                _sketchClient.SketchClosing -= new System.ComponentModel.CancelEventHandler(_sketchClient_SketchClosing);
                _sketchClient.SketchClosed -= new System.EventHandler(_sketchClient_SketchClosed);
                _sketchClient.SketchSaved -= new System.EventHandler(_sketchClient_SketchSaved);
            }
        }

        private static void _sketchClient_SketchLoaded(object sender, System.EventArgs e)
        {
            ApexSketchIntegrationClass.Log("Sketch Loaded");
        }

        /// <summary>
        /// Runs before the sketch closes, so the current page can still be exported to the stored
        /// image name.
        /// </summary>
        private static void _sketchClient_SketchClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ApexSketchIntegrationClass.Log("Sketch closing");

            //Note: Expects only one image file, unable to apply a name per page
            _sketchClient.ExportPageImages(ImageName, "PAGE:CURRENT");
        }

        private static void _sketchClient_SketchClosed(object sender, System.EventArgs e)
        {
            ApexSketchIntegrationClass.Log("Sketch closed");
        }

        /// <summary>
        /// On each save, logs the sketch name, exports the current page image, and posts the saved
        /// message to the host last, after the export call has returned.
        /// </summary>
        private static void _sketchClient_SketchSaved(object sender, System.EventArgs e)
        {
            string newName = _sketchClient.Sketch.Name;

            ApexSketchIntegrationClass.Log("Saved: " + newName);

            _sketchClient.SaveAsBase64String();

            _sketchClient.ExportPageImages(ImageName, "PAGE:CURRENT");

            ApexSupportClass.ApexPostMessage(AppHandle, SketchSavedMsgID, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Adds a line break to each entry and does nothing while no log folder is set.
        /// File.AppendAllText creates ApexLog.txt if it does not exist.
        /// </summary>
        private static void Log(string s)
        {
            if (LogfilePath != null)
            {
                s += Environment.NewLine;
                File.AppendAllText(Path.Combine(LogfilePath, "ApexLog.txt"), s);
            }
        }

        #endregion
    }
}
