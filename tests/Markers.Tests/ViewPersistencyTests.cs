/*
 * Saves a view model with a worksheet, a strategy group and two docking layouts, then checks that
 * restoring it gives the same content back. Backup and Restore turn the storages' callback-based
 * async calls into TaskCompletionSource tasks, run the calls through the shared fixture and block
 * until the callback fires. The cloud tests call SignIn first because the outcome depends on the
 * account's status. The offline test signs back in from its finally block so that the shared state
 * is left authorized. The last test writes a restore point file and does not use sign-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Markers.Communication;
using Markers.Communication.Infrastructure.Resources;
using Markers.Model;
using Markers.Persistency;
using Markers.View.Charting.Compatibility;
using Markers.View.Charting.Core.Trading;
using Markers.View.Charting.Resources;
using Markers.ViewModel;
using Xunit;

namespace Markers.Tests
{
    /// <summary>
    /// The view as MainViewModel saves it: to the cloud store on close (CloudDataStorage against the server
    /// stand-in, signed in as the tests' account) and to a restore point file (FileDataStorage), in the order
    /// written (the cloud store and the manager carry over).
    /// </summary>
    [Collection("Persistency")]
    [TestCaseOrderer("Markers.Tests.DeclarationOrderer", "Markers.Tests")]
    public class ViewPersistencyTests
    {
        /// <summary>
        /// Static, so each instance of the class sees the same three ids. Because the layouts embed
        /// SheetId and ChartId, every call to TwoWindowLayouts builds identical strings, and a
        /// saved copy can be compared with a freshly built one.
        /// </summary>
        static readonly Guid MainWindowId = Guid.NewGuid(), SheetId = Guid.NewGuid(), ChartId = Guid.NewGuid();
        /// <summary>
        /// One fixture instance holds the shared state; its Run, Get and Wait carry every call made
        /// to the manager and the storages.
        /// </summary>
        readonly ServerFixture f = ServerFixture.Instance;
        readonly string folder;

        public ViewPersistencyTests()
        {
            // The folder is created in the constructor, and xUnit builds a new class instance for
            // each test, so each test gets its own empty folder. The "N" format gives 32 hex
            // digits with no dashes, so the local-copy checks only see files written by the
            // current test.
            folder = Directory.CreateDirectory(Path.Combine(f.DataFolder, "local-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>The cloud storage with its local copies in the test's folder.</summary>
        sealed class CloudStorage : CloudDataStorage<ViewConfig>
        {
            /// <summary>
            /// The base class's token is set to the test folder. LocalCopy joins that folder with
            /// the LocalCopyStorageToken pattern filled in with a key, and the tests check for a
            /// file at that path.
            /// </summary>
            public CloudStorage(string folder) { token = folder; }
            public string LocalCopy(string key) => Path.Combine(token, string.Format(PersistencyStrings.LocalCopyStorageToken, key));
        }

        /// <summary>The layouts alone, with their custom serializer, in the cloud storage.</summary>
        sealed class LayoutStorage : CloudDataStorage<LayoutWrapper>
        {
            public LayoutStorage(string folder) { token = folder; }
        }

        static CommunicationManager CM => CommunicationManager.Instance;

        /// <summary>
        /// The status read is compared with the wanted state, so no login or logout is issued when
        /// nothing would change.
        /// </summary>
        void SignIn(bool signedIn)
        {
            if ((f.Get(() => CM.Status) == AuthorizationStatus.Authorized) == signedIn)
                return;
            // The handler is attached before the action runs and the wait ends only once
            // IsAuthorized equals the wanted state. A StatusChanged event that still reports the
            // old state therefore keeps the wait going.
            f.Wait<EventArgs>(h => User.Instance.StatusChanged += h, h => User.Instance.StatusChanged -= h, () =>
            {
                if (!signedIn)
                {
                    User.Instance.Logout();
                    return;
                }
                User.Instance.UserName = ServerFixture.User;
                User.Instance.Password = ServerFixture.Password;
                User.Instance.Login(0);
            }, e => User.Instance.IsAuthorized == signedIn);
        }

        /// <summary>Two window layouts as the docking windows give them: the main window holding a sheet, and the sheet holding a chart.</summary>
        static Dictionary<Guid, string> TwoWindowLayouts() => new Dictionary<Guid, string>
        {
            [MainWindowId] = "<?xml version=\"1.0\" encoding=\"utf-16\"?><DockingLayout><Split orientation=\"Horizontal\"><Document guid=\"" + SheetId + "\" title=\"Munkalap 1\" /></Split></DockingLayout>",
            [SheetId] = "<?xml version=\"1.0\" encoding=\"utf-16\"?><DockingLayout><Split orientation=\"Vertical\" size=\"0.6\"><Document guid=\"" + ChartId + "\" title=\"ALFA napi\" /></Split></DockingLayout>",
        };

        /// <summary>
        /// The view model as MainViewModel's backups build it: a worksheet with one document of each kind (charts
        /// and order books with their ticker, lists with their filtered tickers), and a strategy group holding a
        /// strategy, its adapter updated as there.
        /// </summary>
        static ViewConfig View(Dictionary<Guid, string> layouts)
        {
            // The sheet's PersistencyId becomes ActiveWorkbookPersistencyId, so AssertView can
            // check that the link to the active workbook survives the round trip.
            var sheet = SavedValues.Filled<WorksheetViewModel.PersistencyAdapter>();
            var view = new ViewConfig { State = PersistencyState.SavedFromCurrentVersion, ViewContent = new LayoutWrapper(layouts), ActiveWorkbookPersistencyId = sheet.PersistencyId };
            view.WorkbookAdapters.Add(sheet);
            var group = new StrategyTreeItemGroup { Name = "Saját stratégiák" };
            group.Add(SavedValues.Filled<Strategy.PersistencyAdapter>());
            // The adapter is refreshed after the strategy is added, so the group adapter stored in
            // the view holds that strategy.
            group.UpdateAdapter();
            view.StrategyGroups.Add(group.Adapter);
            return view;
        }

        /// <summary>The items of a cloud backup, keyed as MainViewModel keys them.</summary>
        static Dictionary<string, IDataObject> Keyed(ViewConfig view, MarkersVersion version) => new Dictionary<string, IDataObject>
        {
            [CloudTokens.VersionToken] = version, [CloudTokens.ViewTokenWPF] = view.ViewContent, [CloudTokens.ViewModelToken] = view
        };

        Dictionary<string, IDataStorageActionState> Backup<T>(CloudDataStorage<T> storage, Dictionary<string, IDataObject> items) where T : IDataObject, new()
        {
            var done = new TaskCompletionSource<Dictionary<string, IDataStorageActionState>>();
            // The states are copied into a new dictionary inside the callback. TrySetResult keeps
            // only the first result if the callback fires more than once.
            f.Run(() => storage.AsyncBackup(items, states => done.TrySetResult(new Dictionary<string, IDataStorageActionState>(states))));
            return f.Wait(done.Task);
        }

        /// <summary>Restores as MainViewModel does: every key through the empty token; then its error handler is detached, as there.</summary>
        AsyncRestoreResult<ViewConfig> Restore()
        {
            var storage = new CloudStorage(folder);
            var done = new TaskCompletionSource<AsyncRestoreResult<ViewConfig>>();
            f.Run(() => storage.AsyncRestore(string.Empty, result => done.TrySetResult(result)));
            var restored = f.Wait(done.Task);
            // The storage's handler is removed from CommunicationError once the restore has
            // finished. CM is a single instance shared by every test, so a handler left attached
            // would outlive this storage.
            f.Run(() => CM.CommunicationError -= storage.Restore_CommunicationError);
            return restored;
        }

        static void AssertView(ViewConfig saved, ViewConfig restored)
        {
            Assert.Equal(saved.ActiveWorkbookPersistencyId, restored.ActiveWorkbookPersistencyId);
            SavedValues.AssertEqual(saved.WorkbookAdapters, restored.WorkbookAdapters);
            SavedValues.AssertEqual(saved.StrategyGroups, restored.StrategyGroups);
        }

        static void AssertLayouts(Dictionary<Guid, string> saved, LayoutWrapper restored)
        {
            // Both key sets are sorted before comparing because dictionary order is not part of
            // the contract.
            Assert.Equal(saved.Keys.OrderBy(k => k), restored.Layouts.Keys.OrderBy(k => k));
            // The layouts are compared as parsed elements rather than as strings, so differences
            // in the XML declaration or in text formatting do not count. On a failure the message
            // shows the saved XML.
            Assert.All(saved, l => Assert.True(XNode.DeepEquals(XElement.Parse(l.Value), XElement.Parse(restored.Layouts[l.Key])), l.Value));
            Assert.True(restored.IsLayoutIdentical(saved));
        }

        [Fact]
        public void CloudBackupThenRestoreGivesBackTheView()
        {
            SignIn(true);
            var saved = View(TwoWindowLayouts());
            var storage = new CloudStorage(folder);
            var states = Backup(storage, Keyed(saved, new MarkersVersion()));
            // Keyed is called with a null version only to get the expected key set: the version,
            // layout and view model keys.
            Assert.Equal(Keyed(saved, null).Keys.OrderBy(k => k), states.Keys.OrderBy(k => k));
            Assert.All(states.Values, s => Assert.False(s.ErrorOccured, s.ToString()));
            // the server confirmed every key, so no local copy is left
            Assert.All(states.Keys, k => Assert.False(File.Exists(storage.LocalCopy(k)), k));

            // Restore reads every key through the empty token, so the view model and its layouts
            // come back as one ViewConfig.
            var restored = Restore();
            Assert.All(restored.ErrorState.Values, s => Assert.False(s.ErrorOccured, s.ToString()));
            Assert.Equal(PersistencyState.SavedFromCurrentVersion, restored.DataObject.State);
            AssertView(saved, restored.DataObject);
            AssertLayouts(TwoWindowLayouts(), restored.DataObject.ViewContent);
        }

        [Fact]
        public void LayoutsBackedUpAloneAreRestoredByTheirKey()
        {
            SignIn(true);
            var storage = new LayoutStorage(folder);
            // Only the layout key is written, so exactly one state is expected.
            var states = Backup(storage, new Dictionary<string, IDataObject> { [CloudTokens.ViewTokenWPF] = new LayoutWrapper(TwoWindowLayouts()) });
            Assert.False(Assert.Single(states).Value.ErrorOccured);

            var done = new TaskCompletionSource<AsyncRestoreResult<LayoutWrapper>>();
            f.Run(() => storage.AsyncRestore(CloudTokens.ViewTokenWPF, result => done.TrySetResult(result)));
            var restored = f.Wait(done.Task);
            f.Run(() => CM.CommunicationError -= storage.Restore_CommunicationError);
            Assert.All(restored.ErrorState.Values, s => Assert.False(s.ErrorOccured, s.ToString()));
            AssertLayouts(TwoWindowLayouts(), restored.DataObject);
        }

        [Fact]
        public void AViewSavedByANewerVersionIsNotRead()
        {
            SignIn(true);
            Version app = typeof(MarkersVersion).Assembly.GetName().Version;
            var newer = new MarkersVersion { VersionString = new Version(app.Major, app.Minor, app.Build, app.Revision + 1).ToString() };
            Backup(new CloudStorage(folder), Keyed(View(TwoWindowLayouts()), newer));

            var restored = Restore();
            // A newer version is reported through State, not as an error. The restored object
            // keeps no active workbook and no layouts, so nothing from the unreadable save is
            // used.
            Assert.Empty(restored.ErrorState);
            Assert.Equal(PersistencyState.SavedFromNewerVersion, restored.DataObject.State);
            Assert.Null(restored.DataObject.ActiveWorkbookPersistencyId);
            Assert.Empty(restored.DataObject.ViewContent.Layouts);
        }

        [Fact]
        public void WithoutTheServerTheLocalCopiesStayAndBackupAndRestoreReportTheError()
        {
            SignIn(false);
            try
            {
                var storage = new CloudStorage(folder);
                var states = Backup(storage, Keyed(View(TwoWindowLayouts()), new MarkersVersion()));
                // The expected message is the generic communication error filled in with the
                // missing-credentials text. All three keys must report exactly this message.
                string message = string.Format(LegacyErrors.GenericLegacyCommunicationException, LegacyErrors.NullCredentials);
                Assert.Equal(3, states.Count);
                Assert.All(states.Values, s => Assert.Equal(message, s.ErrorMessage));
                // After a failed backup a local copy stays for each key. Reading the layout copy
                // back shows that it holds the full layouts.
                Assert.All(states.Keys, k => Assert.True(File.Exists(storage.LocalCopy(k)), k));
                var copy = new LayoutWrapper();
                copy.CustomDeserializeFromPath(storage.LocalCopy(CloudTokens.ViewTokenWPF));
                AssertLayouts(TwoWindowLayouts(), copy);

                var restored = Restore();
                // The restore failure is recorded once, under the empty token that was requested.
                // The exception it carries is a NullReferenceException.
                var error = Assert.Single(restored.ErrorState);
                Assert.Equal(string.Empty, error.Key);
                Assert.Equal(message, error.Value.ErrorMessage);
                Assert.IsType<NullReferenceException>(error.Value.Exception);
            }
            finally
            {
                // The test signs in again even when an assertion has failed, so the account is not
                // left signed out for the tests that follow.
                SignIn(true);
            }
        }

        [Fact]
        public void RestorePointSavedToAFileIsRestored()
        {
            var layouts = TwoWindowLayouts();
            var saved = View(layouts);
            // as MainViewModel's security backup: the view model and the layouts as the wrapper's own XML
            var point = new LocalRestorePoint { ViewConfig = saved, ViewContent = new LayoutWrapper(layouts).CustomSerialize().ToString() };
            string path = Path.Combine(folder, "restorePoint" + PersistencyStrings.LocalSecurityCopyExtension);
            var store = new FileDataStorage<LocalRestorePoint>();
            // The file path is used as the key, so both Backup and Restore address the restore
            // point by that path.
            Assert.False(store.Backup(new Dictionary<string, IDataObject> { [path] = point })[path].ErrorOccured);

            var state = store.Restore(path, out LocalRestorePoint restored);
            Assert.False(state.ErrorOccured, state.ToString());
            Assert.Equal(PersistencyState.SavedFromCurrentVersion, restored.ViewConfig.State);
            AssertView(saved, restored.ViewConfig);
            // as MainViewModel's restore: the strategy tree is rebuilt from the group adapters
            var group = new StrategyTreeItemGroup { Adapter = restored.ViewConfig.StrategyGroups.Single() };
            group.RestoreFromAdapter();
            Assert.Equal("Saját stratégiák", group.Name);
            SavedValues.AssertEqual(saved.StrategyGroups.Single().SavedStrategyAdapters, group.Children.ToList());
            var view = new LayoutWrapper();
            view.CustomDeserialize(restored.ViewContent);
            AssertLayouts(layouts, view);
        }
    }
}
