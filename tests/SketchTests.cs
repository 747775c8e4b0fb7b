/*
 * Drives ApexSketchIntegrationClass through the in-memory SketchClient: each test initializes with
 * a new temporary directory, calls the exported functions, uses SketchClient.SaveSketch and
 * ExitApp to act as the user, and then reads ApexLog.txt and ApexErrors.log from that directory to
 * check which events were handled.
 */
using System;
using System.IO;
using System.Reflection;
using Apex.Integration.Client;
using AscentFunctions;
using Xunit;

namespace AscentFunctions.Tests
{
    /// <summary>
    /// Tests in one collection run one at a time; these share static state, the _sketchClient field
    /// and the client SketchClient created last.
    /// </summary>
    [Collection("Sketch")]
    public class SketchTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SketchTests()
        {
            // A test may leave its sketch open; start each test without a client, as a new host process would.
            typeof(ApexSketchIntegrationClass).GetField("_sketchClient", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, null);
            Directory.CreateDirectory(_dir);
            // The directory passed here is where the tests then look for ApexLog.txt and
            // ApexErrors.log.
            ApexSketchIntegrationClass.DllApexInitialize(new IntPtr(7), 100, 101, _dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Reads the whole log again on every use; it throws if no log file has been written yet.
        /// </summary>
        private string Log => File.ReadAllText(Path.Combine(_dir, "ApexLog.txt"));

        /// <summary>
        /// Splitting on the entry gives one more piece than there are matches: "a X b X" split on
        /// "X" gives three pieces, so the count is two.
        /// </summary>
        private int LogCount(string entry) => Log.Split(new[] { entry }, StringSplitOptions.None).Length - 1;

        [Fact]
        public void NewSketchIsSavedWithItsImage()
        {
            var sketch = Path.Combine(_dir, "new.sketch");
            var image = Path.Combine(_dir, "new.png");

            // Creating the same sketch twice must still leave exactly one "Saved:" entry after a
            // single save at 476.
            Assert.Equal("", ApexSketchIntegrationClass.DllApexCreateNewSketchAs(sketch, image));
            Assert.Equal("", ApexSketchIntegrationClass.DllApexCreateNewSketchAs(sketch, image));
            // Saves through the client created last, writing its bytes to the sketch's path; the
            // image is expected to exist afterwards.
            SketchClient.SaveSketch();

            Assert.True(File.Exists(image));
            Assert.Contains("Sketch Loaded", Log);
            Assert.Equal(1, LogCount("Saved: " + sketch));
            Assert.Equal("Please specifiy both sketch and image names.",
                ApexSketchIntegrationClass.DllApexCreateNewSketchAs("", image));
        }

        [Fact]
        public void OpensSketchFilesAndBase64TextAndReportsMissingFiles()
        {
            var image = Path.Combine(_dir, "open.png");
            var sketch = Path.Combine(_dir, "open.sketch");
            var text = Path.Combine(_dir, "open.txt");
            // The same three bytes are stored once as a raw file and once as base64 text, and both
            // are expected to open.
            File.WriteAllBytes(sketch, new byte[] { 1, 2, 3 });
            File.WriteAllText(text, Convert.ToBase64String(new byte[] { 1, 2, 3 }));

            Assert.Equal("", ApexSketchIntegrationClass.DllApexOpenSketch(sketch, image));
            Assert.Equal("", ApexSketchIntegrationClass.DllApexOpenSketch(text, image));
            Assert.Equal(2, LogCount("Sketch Loaded"));

            // For a missing file, the returned message names the file, and ApexErrors.log is
            // expected to hold exactly that message and nothing else.
            var message = ApexSketchIntegrationClass.DllApexOpenSketch(Path.Combine(_dir, "missing.sketch"), image);
            Assert.Contains("missing.sketch", message);
            Assert.Equal(message, File.ReadAllText(Path.Combine(_dir, "ApexErrors.log")));
        }

        [Fact]
        public void ClosingExportsTheImageAndExitingTellsTheHost()
        {
            var image = Path.Combine(_dir, "close.png");
            ApexSketchIntegrationClass.DllApexCreateNewSketchAs(Path.Combine(_dir, "exit.sketch"), image);
            // Closing the program as the user does is expected to log the close and leave the app
            // reported as not running.
            SketchClient.ExitApp();

            Assert.Contains("Apex Sketch app closed", Log);
            Assert.False(ApexSketchIntegrationClass.DllApexIsAppRunning());

            // Creating a sketch after the program exited is expected to start it again.
            ApexSketchIntegrationClass.DllApexCreateNewSketchAs(Path.Combine(_dir, "close.sketch"), image);
            Assert.True(ApexSketchIntegrationClass.DllApexIsAppRunning());
            ApexSketchIntegrationClass.DllApexClose();

            Assert.True(File.Exists(image));
            Assert.Contains("Sketch closing", Log);
            Assert.False(ApexSketchIntegrationClass.DllApexIsAppRunning());

            // Across the three sessions, the log must end up with exactly two "Apex Sketch app
            // closed" entries.
            ApexSketchIntegrationClass.DllApexCreateNewSketchAs(Path.Combine(_dir, "again.sketch"), image);
            SketchClient.ExitApp();
            Assert.Equal(2, LogCount("Apex Sketch app closed"));
        }
    }
}
