// Stand-in for the outside sketch program and its client library, which are not on these machines.
// It keeps one sketch in memory as bytes, raises the client's events as the program would, and
// writes a blank placeholder PNG for a page export. SaveSketch and ExitApp play the program's user.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Apex.Integration.Client
{
    public interface ISketch
    {
        string Name { get; }
        void Close();
    }

    public interface ISketchClient : IDisposable
    {
        event CancelEventHandler ApplicationClosing;
        event EventHandler ApplicationClosed;
        event EventHandler SketchLoaded;
        event CancelEventHandler SketchClosing;
        event EventHandler SketchClosed;
        event EventHandler SketchSaved;

        bool IsAppRunning { get; }
        ISketch Sketch { get; }

        ISketch NewAs(string path);
        ISketch OpenToPage(string path, int page);
        ISketch OpenFromBase64String(string text, int page);
        void ExportPageImages(string fileName, string pages);
        string SaveAsBase64String();
        void Exit();
    }

    public class SketchClient : ISketchClient
    {
        private static SketchClient _last;
        private OpenSketch _sketch;

        public event CancelEventHandler ApplicationClosing;
        public event EventHandler ApplicationClosed;
        public event EventHandler SketchLoaded;
        public event CancelEventHandler SketchClosing;
        public event EventHandler SketchClosed;
        public event EventHandler SketchSaved;

        public SketchClient()
        {
            _last = this;
        }

        public bool IsAppRunning { get; private set; }

        public ISketch Sketch
        {
            get { return _sketch; }
        }

        public ISketch NewAs(string path)
        {
            return Load(path, new byte[0]);
        }

        public ISketch OpenToPage(string path, int page)
        {
            return Load(path, File.ReadAllBytes(path));
        }

        /// <summary>
        /// A sketch read from text has no file, so its Name is null.
        /// </summary>
        public ISketch OpenFromBase64String(string text, int page)
        {
            return Load(null, Convert.FromBase64String(text));
        }

        public void ExportPageImages(string fileName, string pages)
        {
            using (var image = new Bitmap(100, 100))
            {
                using (var graphics = Graphics.FromImage(image))
                    graphics.Clear(Color.White);
                image.Save(fileName, ImageFormat.Png);
            }
        }

        public string SaveAsBase64String()
        {
            return Convert.ToBase64String(_sketch.Content);
        }

        public void Exit()
        {
            ApplicationClosing?.Invoke(this, new CancelEventArgs());
            _sketch = null;
            IsAppRunning = false;
            ApplicationClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The user saves the open sketch of the client created last to the file its Name gives.
        /// </summary>
        public static void SaveSketch()
        {
            var sketch = _last._sketch;
            File.WriteAllBytes(sketch.Name, sketch.Content);
            _last.SketchSaved?.Invoke(_last, EventArgs.Empty);
        }

        /// <summary>
        /// The user closes the program of the client created last.
        /// </summary>
        public static void ExitApp()
        {
            _last.Exit();
        }

        private ISketch Load(string name, byte[] content)
        {
            _sketch = new OpenSketch(this, name, content);
            IsAppRunning = true;
            SketchLoaded?.Invoke(this, EventArgs.Empty);
            return _sketch;
        }

        private void CloseSketch()
        {
            var e = new CancelEventArgs();
            SketchClosing?.Invoke(this, e);
            if (e.Cancel)
                return;

            _sketch = null;
            SketchClosed?.Invoke(this, EventArgs.Empty);
        }

        private class OpenSketch : ISketch
        {
            private readonly SketchClient _client;

            public OpenSketch(SketchClient client, string name, byte[] content)
            {
                _client = client;
                Name = name;
                Content = content;
            }

            public string Name { get; }
            public byte[] Content { get; }

            public void Close()
            {
                _client.CloseSketch();
            }
        }
    }
}
