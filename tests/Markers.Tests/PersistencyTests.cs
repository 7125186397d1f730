/*
 * Exercises FileDataStorage in a temporary folder made fresh for each test instance and deleted
 * with its contents in Dispose, which xUnit calls after each fact. Backup takes a map from file
 * path to object and returns one state per path. Restore returns a state and hands the object out
 * through an out parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Markers.Persistency;
using Markers.View.Charting.Resources;
using Xunit;

namespace Markers.Tests
{
    /// <summary>
    /// FileDataStorage as the cloud storage uses it for its local copies (the version through the
    /// explicit property provider, the layouts through their own serializer), and its error paths.
    /// </summary>
    public class PersistencyTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps concurrently running instances from sharing files.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "markers-files-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(folder, true);

        string PathOf(string name) => Path.Combine(folder, name);

        [Fact]
        public void TheVersionIsSavedInTheFormTheCloudVersionCheckReads()
        {
            var storage = new FileDataStorage<MarkersVersion> { PropertyProvider = new ExplicitPropertyProvider() };
            var states = storage.Backup(new Dictionary<string, IDataObject> { [PathOf("version.xml")] = new MarkersVersion { VersionString = "2.3.4.5", State = PersistencyState.Changed } });
            Assert.False(states[PathOf("version.xml")].ErrorOccured);

            // CloudDataStorage.DeserializeVersion: the first attribute names the property, the last holds the value;
            // State is no SerializationTarget, so it is not written.
            var simple = Assert.Single(XDocument.Load(PathOf("version.xml")).Root.Descendants("Simple"));
            Assert.Equal("VersionString", simple.FirstAttribute.Value);
            Assert.Equal("2.3.4.5", simple.LastAttribute.Value);

            // The restored State reads SavedFromCurrentVersion although Changed was saved. This
            // bears out that State is not written.
            var state = storage.Restore(PathOf("version.xml"), out MarkersVersion restored);
            Assert.False(state.ErrorOccured, state.ToString());
            Assert.Equal("2.3.4.5", restored.VersionString);
            Assert.Equal(PersistencyState.SavedFromCurrentVersion, restored.State);
        }

        /// <summary>The restore gives a new object and the error in its state.</summary>
        static IDataStorageActionState RestoreFails<T>(string path) where T : IDataObject, new()
        {
            // Every error state's text must be the deserialization error message filled with the
            // path and the exception's message. A non-null object whose State is not
            // SavedFromCurrentVersion is still handed out.
            var state = new FileDataStorage<T>().Restore(path, out T restored);
            Assert.True(state.ErrorOccured, path);
            Assert.Equal(string.Format(PersistencyStrings.DataStorageDeserializationError, path, state.Exception.Message), state.ToString());
            Assert.NotNull(restored);
            Assert.NotEqual(PersistencyState.SavedFromCurrentVersion, restored.State);
            return state;
        }

        [Fact]
        public void AMissingOrCorruptFileIsReportedInTheStateAndANewObjectIsGiven()
        {
            // XML cut off in the middle of an attribute.
            File.WriteAllText(PathOf("corrupt.xml"), "<Complex name=\"Root\" type=\"Markers.Persistency.MarkersVersion, Markers\"><Simple name=");
            // Well-formed XML whose guid attribute is not a GUID, so the layout serializer must
            // fail on its content.
            File.WriteAllText(PathOf("layouts.xml"), "<Layouts><Layout guid=\"nem-guid\"><Window /></Layout></Layouts>");

            Assert.IsType<FileNotFoundException>(RestoreFails<MarkersVersion>(PathOf("missing.xml")).Exception);
            RestoreFails<MarkersVersion>(PathOf("corrupt.xml"));
            RestoreFails<LayoutWrapper>(PathOf("layouts.xml"));
        }

        [Fact]
        public void AnObjectThatCannotBeWrittenIsReportedAndTheOthersAreStillWritten()
        {
            // The folder does not exist, so writing that path fails while the other path in the
            // same Backup call is still written.
            string unwritable = PathOf(Path.Combine("no-such-folder", "version.xml")), good = PathOf("version.xml");
            var states = new FileDataStorage<MarkersVersion>().Backup(new Dictionary<string, IDataObject> { [unwritable] = new MarkersVersion(), [good] = new MarkersVersion() });

            Assert.Equal(PersistencyStrings.DataStorageDataObjectError, states[unwritable].ErrorMessage);
            Assert.NotNull(states[unwritable].Exception);
            Assert.False(states[good].ErrorOccured);
            Assert.True(File.Exists(good));
        }
    }
}
