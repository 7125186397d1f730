/*
 * Runs the main charting window. On load it wires the view model's events and starts a version
 * check. It then logs in from three command-line arguments or shows a login dialog, and the window
 * stays hidden until one of them succeeds. A cloud or file restore refills a
 * PendingLayoutItemCache, hands its main layout to the workbook docker, and the docker calls
 * Docker_LoadWindow for each saved Guid to get a sheet or finder window. Selection handlers keep
 * lastActiveWorksheet, activeWindow and lastActiveContent current and push the selected chart's
 * ChartGroup into ActiveChartGroup, whose change callback rebinds the chart toolbar. Closing
 * gathers every layout into a Guid-keyed dictionary and saves it to the server or a local file
 * before the window is allowed to close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Divelements.SandDock;
using Markers.Base;
using Markers.Base.Enums;
using Markers.Communication;
using Markers.Extensions;
using Markers.Help;
using Markers.Model;
using Markers.View.Charting;
using Markers.View.Charting.Core.Trading;
using Markers.View.Charting.Panels;
using Markers.View.Charting.UserControls;
using Markers.View.Charting.UserControls.Windows;
using Markers.View.Charting.Compatibility;
using Markers.View.Windows;
using Microsoft.Win32;
using MarkersModel = Markers.Model.Infrastructure.ModelResources;
using Markers.ViewModel;
using Markers.Communication.Infrastructure;
using Screen = System.Windows.Forms.Screen;
using Logger = Markers.Logger;
using PersistencyAdapter = Markers.View.Charting.Core.Trading.Strategy.PersistencyAdapter;
using Markers.Persistency;
using Markers.View.Charting.Resources;
using Markers.ViewModel.Infrastructure.Resources;
using Markers.Communication.Infrastructure.Resources;
using Markers.Communication.Infrastructure.Workers;
using System.Xml;

namespace Markers.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Dependency properties

        /// <summary>
        /// Defaults to false. UpdateChartGroupSettings sets it to true only while a chart group is
        /// bound to the toolbar, and back to false when the group is cleared; as a dependency
        /// property it can serve as a binding source.
        /// </summary>
        public static readonly DependencyProperty IsChartGroupActiveProperty = DependencyProperty.Register("IsChartGroupActive", typeof(bool), typeof(MainWindow), new UIPropertyMetadata(false));

        [System.ComponentModel.Category("Markers Settings")]
        public bool IsChartGroupActive
        {
          get { return (bool)GetValue(IsChartGroupActiveProperty); }
          set { SetValue(IsChartGroupActiveProperty, value); }
        }

        /// <summary>
        /// Defaults to null. Every assignment that changes the stored group runs
        /// OnActiveChartGroupPropertyChanged, which moves the toolbar's event subscriptions from
        /// the previous group to the new one.
        /// </summary>
        public static readonly DependencyProperty ActiveChartGroupProperty = DependencyProperty.Register("ActiveChartGroup", typeof(ChartGroup), typeof(MainWindow), new UIPropertyMetadata(null, OnActiveChartGroupPropertyChanged));

        [System.ComponentModel.Category("Markers Settings")]
        public ChartGroup ActiveChartGroup
        {
          get { return (ChartGroup)GetValue(ActiveChartGroupProperty); }
          set { SetValue(ActiveChartGroupProperty, value); }
        }

        /// <summary>
        /// Static callback required by the dependency property registration; it only forwards the
        /// old and new values to the instance that owns the property.
        /// </summary>
        private static void OnActiveChartGroupPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
          // The property is registered with MainWindow as owner, so the source handed to this
          // callback is a MainWindow instance.
          MainWindow theControl = source as MainWindow;
          theControl.OnActiveChartGroupChanged((ChartGroup)e.OldValue, (ChartGroup)e.NewValue);
        }

        private void OnActiveChartGroupChanged(ChartGroup old, ChartGroup value)
        {
          // WPF raises the callback only when the stored value changes, so this check is a second
          // guard against rebinding the same group twice.
          if (old != value)
          {
            UpdateChartGroupSettings(old, value);
          }
        }

        #endregion

        #region Members

        /// <summary>
        /// True from the start of a save-on-close until that save finishes or is cancelled. While
        /// it is set, Window_Closing cancels any further close at its first step;
        /// TerminatedOnUserRequest clears it just before its own Close so the final close can pass.
        /// </summary>
        protected bool isClosing = false;
        /// <summary>
        /// Screen chosen in SetScreen by the view model's ActiveScreenId; its working area offsets
        /// the window position.
        /// </summary>
        protected Screen mainScreen;

        /// <summary>
        /// Holds the layout strings of the last restore, keyed by Guid, together with the fixed
        /// Guids of the main docker and of the finder windows. The same instance is handed by ref
        /// to every SheetDocument built in Docker_LoadWindow.
        /// </summary>
        protected PendingLayoutItemCache pendingLayoutCache = new PendingLayoutItemCache();

        /// <summary>
        /// Read from DataContext in MainWindow_Loaded and null before that, so every handler that
        /// uses it expects the window to have loaded already.
        /// </summary>
        internal protected MainViewModel viewModel;

        /// <summary>
        /// Sheet last selected in the workbook docker. GetActiveWorksheet returns it, and the
        /// selection handlers replace it when another sheet is selected.
        /// </summary>
        protected SheetDocument lastActiveWorksheet;
        /// <summary>
        /// Content window last active inside lastActiveWorksheet; its help registration is removed
        /// when another window inside the sheet becomes active.
        /// </summary>
        protected DockableWindow lastActiveContent;
        /// <summary>
        /// Window whose chart was last marked active by UpdateActiveChart. Each handler compares it
        /// with the newly active window, so a chart is switched only when the selection really
        /// moves.
        /// </summary>
        protected DockableWindow activeWindow;

        /// <summary>
        /// Set when a cloud restore reports a backup made by a newer program version.
        /// Window_Closing and SaveLocal then ask with Yes/No before a save could replace that
        /// backup.
        /// </summary>
        protected bool isVersionLower;
        /// <summary>
        /// Set by a failed cloud restore or a failed chart restore, and cleared when the user asks
        /// for a new restore. It selects the same warning dialogs on close as isVersionLower.
        /// </summary>
        protected bool isCloudRestoreError;
        /// <summary>
        /// Makes the market drop-downs be built only once, even when UserAuthorized is raised
        /// again.
        /// </summary>
        private bool isMarketListsFilled;
        /// <summary>
        /// Starts true and is cleared only when the save-on-close throws. While it is false,
        /// closing without a logged-in user offers a local save.
        /// </summary>
        private bool isSaveSuccessful = true;
        /// <summary>
        /// Pivot indicator item found in InitToolbarLists. It stays null when the indicator menu
        /// has no Pivot entry, so every use checks for null first.
        /// </summary>
        private MenuItem pivotMenu;

        #endregion

        #region Contructor

        public MainWindow()
        {
            // Creates the named controls from XAML; everything below, InitToolbarLists included,
            // uses them.
            InitializeComponent();

            // Sets 20 frames per second as the default frame rate of every WPF timeline animation.
            // Metadata can be overridden only once for a given type, so this constructor is
            // expected to run once per process.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 20 });

            // Work that needs the view model waits for Loaded, where DataContext is read; the
            // constructor does only UI setup.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            
            // The window listens to the shared error provider for its whole life.
            // Instance_ErrorReported shows only unauthorized-access errors.
            Model.ErrorDataProvider.Instance.ErrorReported += new EventHandler<ErrorEventArgs>(Instance_ErrorReported);

            InitToolbarLists();

            // The notification window is created once and placed 50 units below the top of the
            // primary work area and 380 units left of its right edge. For a work area at 0,0 that
            // is 1920 wide, it ends up at Top 50 and Left 1540.
            notifiactionsWindow = new NotifiactionsWindow();
            notifiactionsWindow.Top = SystemParameters.WorkArea.Top + TopOffset;
            notifiactionsWindow.Left = SystemParameters.WorkArea.Left + SystemParameters.WorkArea.Width - LeftOffset;
        }

        /// <summary>
        /// Placement offsets of the notification window, in device-independent units.
        /// </summary>
        private const double TopOffset = 50;

        private const double LeftOffset = 380;

        /// <summary>
        /// Lives beside the main window rather than inside it; Window_Closed closes it.
        /// </summary>
        private readonly NotifiactionsWindow notifiactionsWindow;

        #endregion

        #region Event handlers

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The finder windows receive the cache's fixed Guids, so that Docker_LoadWindow can
            // match them when a saved layout names them.
            this.currencyFinderWindow.Guid = pendingLayoutCache.CurrencyFinderId;
            this.indexShareFinderWindow.Guid = pendingLayoutCache.IndexShareFinderId;
            this.expiredShareFinderWindow.Guid = pendingLayoutCache.ExpiredShareFinderId;
            this.rawMaterialFinderWindow.Guid = pendingLayoutCache.RawMaterialFinderId;
            this.strategyFinderWindow.Guid = pendingLayoutCache.StrategyFinderId;

            // DataContext must already be a MainViewModel at this point, because the subscriptions
            // below and most handlers dereference viewModel.
            this.viewModel = this.DataContext as MainViewModel;

            // View-model events drive the restore and login flow: initialization starts a restore,
            // and the restore events rebuild the layout.
            this.viewModel.CloudRestoreCompleted += CloudRestoreCompleted;
            this.viewModel.CloudRestoreVersionLowerCompleted += CloudRestoreVersionLowerCompleted;
            this.viewModel.CloudRestoreErrorCompleted += CloudRestoreErrorCompleted;
            this.viewModel.LocalRestoreCompleted += LocalRestoreCompleted;
            this.viewModel.ModelInitialized += ModelInitialized;
            this.viewModel.TickerChanged += TickerChanged;
            this.viewModel.UserAuthorized += UserAuthorized;
            // All four ticker trees share one double-click handler, which opens a chart for the
            // clicked ticker in the active sheet.
            this.currencyTickerTree.TickerTreeMouseDoubleClick += TickerTree_TickerTreeMouseDoubleClick;
            this.indexShareTickerTree.TickerTreeMouseDoubleClick += TickerTree_TickerTreeMouseDoubleClick;
            this.expiredShareTickerTree.TickerTreeMouseDoubleClick += TickerTree_TickerTreeMouseDoubleClick;
            this.rawMaterialTickerTree.TickerTreeMouseDoubleClick += TickerTree_TickerTreeMouseDoubleClick;
            this.workbookDocker.LastActiveWindowChanged += Workbook_LastActiveWindowChanged;
            // LoadWindow is how SetLayout turns each window Guid found in a saved layout into a
            // real window.
            this.workbookDocker.LoadWindow += Docker_LoadWindow;

            // The window stays hidden until the login succeeds or the command-line path makes it
            // visible.
            this.SetMainVisibility(false);

            // SetScreen needs viewModel, so it runs after the cast above. EvaluateStartupType runs
            // last because its paths can close the window.
            SetScreen();
            EvaluateStartupType();
        }

        private void UserAuthorized(object sender, EventArgs e)
        {
          // The flag keeps repeated authorization events from rebuilding the four drop-downs.
          if (!isMarketListsFilled)
          {
            FillMarketLists();
            isMarketListsFilled = true;
          }
        }

        /// <summary>
        /// Builds four drop-down menus from the markets of the logged-in user. Each MenuItem
        /// carries the market prefix in Tag, and its click handler passes that prefix on as the
        /// default filter of the new list. When GetLoginMarkets returns null, the buttons keep
        /// whatever drop-down content they had.
        /// </summary>
        private void FillMarketLists()
        {
          List<LoginMarket> markets = viewModel.GetLoginMarkets();

          if (markets != null)
          {
            StackPanel tradeItems = new StackPanel();
            StackPanel summaryItems = new StackPanel();
            StackPanel topItems = new StackPanel();
            StackPanel worstItems = new StackPanel();

            foreach (LoginMarket market in markets)
            {
              // The FX market is left out of the trades menu only; it still appears in the
              // summary, top and worst menus.
              if (market.Prefix != MarkersModel.StockExchange_FX_Name)
              {
                MenuItem tradeItem = new MenuItem();
                tradeItem.Tag = market.Prefix;
                tradeItem.Header = market.Name;
                tradeItem.Click += new RoutedEventHandler(AddTradesPresenter_Click);
                tradeItems.Children.Add(tradeItem);
              }

              MenuItem summaryItem = new MenuItem();
              summaryItem.Tag = market.Prefix;
              summaryItem.Header = market.Name;
              summaryItem.Click += new RoutedEventHandler(AddSummaryPresenter_Click);        
              summaryItems.Children.Add(summaryItem);

              MenuItem topItem = new MenuItem();
              topItem.Tag = market.Prefix;
              topItem.Header = market.Name;
              topItem.Click += new RoutedEventHandler(AddSummaryTop10Presenter_Click);
              topItems.Children.Add(topItem);

              MenuItem worstItem = new MenuItem();
              worstItem.Tag = market.Prefix;
              worstItem.Header = market.Name;
              worstItem.Click += new RoutedEventHandler(AddSummaryWorst10Presenter_Click);
              worstItems.Children.Add(worstItem);
            }

            // Assigning DropDownContent replaces any earlier menu, so the lists always reflect
            // this market set.
            addTradesPresenterBtn.DropDownContent = tradeItems;
            addSummaryPresenterBtn.DropDownContent = summaryItems;
            addSummaryTop10PresenterBtn.DropDownContent = topItems;
            addSummaryWorst10PresenterBtn.DropDownContent = worstItems;
          }
        }

        private void EvaluateStartupType()
        {
          // The version check starts before the login and reports through
          // VersionDownloadCompleted, whichever login path is taken below.
          VersionChecker checker = new VersionChecker();
          checker.VersionDownloadCompleted += VersionChecker_VersionDownloadCompleted;
          checker.CheckVersion();

          string[] args = App.StartupArgs;

          string code = string.Empty;
          string login = string.Empty;
          string password = string.Empty;

          // Exactly three arguments are read as login, password and code in that order; no
          // arguments lead to the interactive login, and any other count shows an error and closes
          // the window.
          if (args.Length == 3)
          {
            login = args[0];
            password = args[1];
            code = args[2];

            // On this path the window is made visible at once, instead of after a dialog as in
            // OpenLogin.
            SetMainVisibility(true);

            if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(password))
            {
              // Attached only on the command-line path and never detached, so from here on any
              // communication error shows its message and closes the window.
              CommunicationManager.Instance.CommunicationError += new EventHandler<CommunicationErrorEventArgs>(Instance_CommunicationError);
              LoginViewModel viewModel = new LoginViewModel() { AccountName = login, Password = password, RememberMe = false,};
              // int.Parse throws for a code that is not a whole number, for example "12a"; the
              // three empty-string checks above do not cover that.
              viewModel.Proceed(int.Parse(code));
            }
            else
            {
              MessageBox.Show(UIMessages.Error_CommandLineArgumentMismatch, UIMessages.ErrorWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
              this.Close();
            }
          }
          else if (args.Length == 0)
          {
            // OpenLogin queues the dialog on the dispatcher, so MainWindow_Loaded returns before
            // the modal login appears.
            OpenLogin();
          }
          else
          {
              SetMainVisibility(true);
              MessageBox.Show(UIMessages.Error_CommandLineArgumentMismatch, UIMessages.ErrorWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
              this.Close();
          }
        }

        private void Instance_CommunicationError(object sender, CommunicationErrorEventArgs e)
        {
          // Reached only from the automatic command-line login set up in EvaluateStartupType.
          MessageBox.Show(e.ExceptionInfo.Message, UIMessages.ErrorWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
          this.Close();
        }

        private void Instance_ErrorReported(object sender, Model.ErrorEventArgs e)
        {
          // Only unauthorized-access errors are shown; every other reported error is ignored by
          // this window.
          if (e.Exception is UnauthorizedAccessException)
          {
            MessageBox.Show(e.Exception.Message, UIMessages.ErrorWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }

        /// <summary>
        /// Forwards the key to a focused BasePanel, clears the shared Shift and Ctrl flags that
        /// MainWindow_KeyDown sets, and sends Enter to a login dialog when exactly three
        /// application windows are open.
        /// </summary>
        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
          IInputElement focusedElement = FocusManager.GetFocusedElement(this);

          if ((focusedElement != null) && (focusedElement is BasePanel))
          {
            (focusedElement as BasePanel).BasePanelKeyUp(e);
          }

          if ((e.Key == Key.LeftShift) || (e.Key == Key.RightShift))
          {
            KeyboardHelper.IsShiftDown = false;
          }

          if ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))
          {
            KeyboardHelper.IsCtrlDown = false;
          }

          // With any other count of open windows, Enter is not forwarded; when the count matches,
          // each LoginWindow found is asked to proceed.
          if ((Application.Current.Windows.Count == 3) && (e.Key == Key.Enter))
          {
            foreach (Window window in Application.Current.Windows)
            {
              if (window is LoginWindow)
              {
                (window as LoginWindow).Proceed();
              }
            }
          }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
          // KeyboardHelper flags are set here and cleared in MainWindow_KeyUp, so they reflect
          // modifier keys held while this window has keyboard input.
          if ((e.Key == Key.LeftShift) || (e.Key == Key.RightShift))
          {
            KeyboardHelper.IsShiftDown = true;
          }

          if ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))
          {
            KeyboardHelper.IsCtrlDown = true;
          }

          IInputElement focusedElement = FocusManager.GetFocusedElement(this);
          
          // Unlike MainWindow_KeyUp, the null check is left to the is test, which is false for
          // null.
          if (focusedElement is BasePanel)
          {
            (focusedElement as BasePanel).BasePanelKeyDown(e);
          }

          // The built-in help manager sees every key after the panel has handled it.
          BuiltInHelpManager.Instance.CheckInput(this, e);
        }

       private void SetMainVisibility(bool isVisible)
        {
            // Hidden keeps the window and its loaded content alive; only its display is switched.
            this.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
        }

        private void SetScreen()
        {
            // ActiveScreenId indexes Screen.AllScreens, so it must be below the number of
            // connected screens or the indexer throws.
            mainScreen = Screen.AllScreens[viewModel.ActiveScreenId];

            // The XAML position is shifted by the chosen screen's working-area origin. With Left
            // 100 and a second screen whose area starts at 1920, the window ends up at Left 2020.
            this.Top += mainScreen.WorkingArea.Top;
            this.Left += mainScreen.WorkingArea.Left;
        }

        private void OpenLogin()
        {
            // BeginInvoke queues the modal dialog after the current Loaded handling. A result of
            // false closes the main window, while true or null shows it.
            Dispatcher.BeginInvoke(new Action(() =>
              {
                LoginWindow loginWindow = new LoginWindow { Owner = this, };
                
                if (loginWindow.ShowDialog() == false)
                {
                  this.Close();
                }
                else
                {
                  SetMainVisibility(true);
                }
              }));
        }

        private void VersionChecker_VersionDownloadCompleted(object sender, VersionDownloadCompletedEventArgs e)
        {
          Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

          string[] versions = e.Version.Split('.');

          if (versions.Length == 4)
          {
            // int.Parse throws when any of the four parts is not a whole number.
            Version downloadedVersion = new Version(int.Parse(versions[0]), int.Parse(versions[1]), int.Parse(versions[2]), int.Parse(versions[3]));

            if (version < downloadedVersion)
            {
              NewVersionWindow newVersionDialog = new NewVersionWindow();
              newVersionDialog.Owner = this;
              newVersionDialog.Version = e.Version;
              newVersionDialog.DownloadVersion = int.Parse(versions[0]) + "_" + int.Parse(versions[1]) + "_" + int.Parse(versions[2]);
              // Accepting the update closes the first open LoginWindow found and then this window;
              // declining leaves everything running.
              if (newVersionDialog.ShowDialog() == true)
              {
                foreach (Window window in Application.Current.Windows)
                {
                  if (window is LoginWindow)
                  {
                    (window as LoginWindow).Close();
                    break;
                  }
                }

                this.Close();
              }
            }
          }
        }

      private void Window_Closing(object sender, CancelEventArgs e)
      {
        // A close that arrives while a save is already running is cancelled, so the save is not
        // started twice.
        if (isClosing)
        {
          e.Cancel = true;
          return;
        }

        // The save flow runs only for a logged-in user. Without one, a local save is offered only
        // after an earlier save has failed.
        if (viewModel.IsUserLoggedIn)
        {
          try
          {
            this.isClosing = true;

            if (viewModel.IsServerAvailable())
            {
              // The close is cancelled at this point. The window closes later, when the backup
              // reports completion: CloudBackupCompleted asks for termination and
              // TerminatedOnUserRequest calls Close.
              e.Cancel = true;
              bool cloudBackup = true;

              Dictionary<Guid, string> newView = GatherLayoutInfo();

              // A layout identical to the one in viewConfig still goes through Backup, with the
              // cloud upload turned off and no question asked.
              if (!viewModel.viewConfig.ViewContent.IsLayoutIdentical(newView))
              {
                MessageBoxResult result;
                // After a failed or newer-version restore only Yes and No are offered, so these
                // two dialogs cannot cancel the close; the ordinary case adds Cancel.
                if (isVersionLower)
                {
                    result = MessageBox.Show("Az előző munkaterület visszaállítása nem sikerült, mert a program újabb verziójában készült." + Environment.NewLine + "Ha ennek ellenére szeretné elmenteni a munkaterület aktuális állapotát és felülírni az előző mentést, akkor kattintson az Igen gombra!", "Verzióeltérés!", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                }
                else if (isCloudRestoreError)
                {
                    result = MessageBox.Show("Az előző munkaterület visszaállítása egy hiba miatt nem sikerült." 
                        + Environment.NewLine + Environment.NewLine + "Ha ennek ellenére szeretné elmenteni a munkaterület aktuális állapotát és felülírni az előző mentést, akkor kattintson az Igen gombra!", "Sikertelen munkaterület visszaállítás!", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                }
                else
                {
                    result = MessageBox.Show("Menti a szerverre a munkaterület változásait?", "A munkaterület mentése", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                }
                
                // Cancel leaves e.Cancel set from above and clears isClosing, so the window stays
                // open and can be closed again later.
                if (result == MessageBoxResult.Cancel)
                {
                    this.isClosing = false;
                  return;
                }

                // No still calls Backup, only with the cloud upload turned off.
                if (result == MessageBoxResult.No)
                {
                  cloudBackup = false;
                }

                Backup(newView, cloudBackup);
              }
              else
              {
                Backup(newView, false);
              }
            }
            else
            {
              // With the server unreachable, the user's answer decides through SaveLocal whether
              // the close goes ahead and whether a local file is written.
              MessageBoxResult result = MessageBox.Show("Jelenleg a szerver nem elérhető." + Environment.NewLine + "Készít egy helyi mentést az aktuális munkaterületről?" + Environment.NewLine + Environment.NewLine + "Következő bejelentkezés után betöltheti ezt a fájlt.", "A szerver nem elérhető", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);

              SaveLocal(e, result);
            }
          }
          catch (Exception)
          {
            // Any exception in the save flow marks the save as failed, shows an error and asks the
            // view model to terminate. If the next close finds no logged-in user, the cleared flag
            // makes it offer a local save.
            isSaveSuccessful = false;
            this.isClosing = false;
            MessageBox.Show("A mentés sikertelen!", "Mentési hiba", MessageBoxButton.OK, MessageBoxImage.Error);
            viewModel.RequestTermination();
          }
        }
        else if (!isSaveSuccessful)
        {
          // Reached when no user is logged in and the last save-on-close failed; otherwise a
          // logged-out close goes through without any dialog.
          MessageBoxResult result = MessageBox.Show("Jelenleg nincs bejelentkezve, vagy nem sikerült a mentés a szerverre." + Environment.NewLine + "Készít egy helyi mentést az aktuális munkaterületről?" + Environment.NewLine + Environment.NewLine + "Következő bejelentkezés után betöltheti ezt a fájlt.", "Nincs bejelentkezve", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);

          SaveLocal(e, result);
        }
      }

    /// <summary>
    /// Decides e.Cancel for a close that does not go through the server. Cancel keeps the window
    /// open; No lets it close without saving; Yes may ask a second warning question and then opens
    /// a save dialog. The window closes after that dialog whether or not a file was chosen.
    /// </summary>
    private void SaveLocal(CancelEventArgs e, MessageBoxResult result)
    {
        // Resets the cancel set by an earlier step, so only a Cancel answer below keeps the window
        // open.
        e.Cancel = false;

        if (result == MessageBoxResult.Cancel)
        {
            e.Cancel = true;
            this.isClosing = false;
            return;
        }

        if (result == MessageBoxResult.Yes)
        {
            MessageBoxResult secondresult;
            if (isVersionLower)
            {
                secondresult = MessageBox.Show("Az előző munkaterület visszaállítása nem sikerült, mert a program újabb verziójában készült." + Environment.NewLine + "Ha ennek ellenére szeretné elmenteni a munkaterület aktuális állapotát, akkor kattintson az Igen gombra!", "Verzióeltérés!", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            }
            else if (isCloudRestoreError)
            {
                secondresult = MessageBox.Show("Az előző munkaterület visszaállítása egy hiba miatt nem sikerült."
                    + Environment.NewLine + Environment.NewLine + "Ha ennek ellenére szeretné elmenteni a munkaterület aktuális állapotát, akkor kattintson az Igen gombra!", "Sikertelen munkaterület visszaállítás!", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            }
            else
            {
                // Without an earlier restore problem the first Yes is reused, so the user is asked
                // only once.
                secondresult = result;
            }

            if (secondresult == MessageBoxResult.Yes)
            {
                SaveFileDialog openDialog = new SaveFileDialog();
                openDialog.FileName = "";
                openDialog.DefaultExt = PersistencyStrings.LocalSecurityCopyExtension;
                openDialog.Filter = String.Format(UIMessages.WorksheetDefaultExtensionFilters, openDialog.DefaultExt);
                openDialog.InitialDirectory = LocalRestorePoint.WorkingDir;

                if (openDialog.ShowDialog() == true)
                {
                    string fileName = openDialog.FileName;

                    if (fileName != string.Empty)
                    {
                        // Writes the complete Guid-keyed layout dictionary from GatherLayoutInfo
                        // to the chosen file.
                        viewModel.ManualSecurityBackup(GatherLayoutInfo(), fileName);
                    }
                }
            }
        }

        // Cleared on every path that is not cancelled, so a later close does not hit the guard in
        // Window_Closing.
        this.isClosing = false;
    }

    private void TerminatedOnUserRequest(object sender, EventArgs e)
    {
      // Clearing the flag first lets this Close pass the first check in Window_Closing.
      this.isClosing = false;
      this.Close();
    }

    public void Backup(Dictionary<Guid, string> newView, bool isCloudBackup)
    {
      // The completion handler is attached before the backup starts, so a completion raised during
      // viewModel.Backup is still received.
      viewModel.CloudBackupCompleted += CloudBackupCompleted;
      viewModel.Backup(newView, isCloudBackup);
    }

    private void CloudBackupCompleted(object sender, EventArgs e)
    {
      // Backup completion chains into termination; the view model reports back through
      // TerminatedOnUserRequest, which finally closes the window.
      viewModel.TerminatedOnUserRequest += TerminatedOnUserRequest;
      viewModel.RequestTermination();
    }

        private void ModelInitialized(object sender, EventArgs e)
        {
            // Restoring the saved view waits until the model reports that it is initialized.
            viewModel.RestoreView();
        }

        /// <summary>
        /// A restore with no view content leaves the current layout unchanged and only logs. The
        /// LoadWindow handler, attached once in MainWindow_Loaded, is asked by SetLayout for every
        /// window Guid found in the layout.
        /// </summary>
        private void CloudRestoreCompleted(object sender, CloudRestoreEventArgs e)
        {
          if (e.ViewContent.Count > 0)
          {
            // Resetting the cache means Docker_LoadWindow and the sheets built during SetLayout
            // read the layouts of this restore only.
            pendingLayoutCache.ResetCache(e.ViewContent);

            string mainWindowData = pendingLayoutCache.TryGetPendingLayout(pendingLayoutCache.MainWindowId);
            // Only the cloud path runs AddStrategyListWindow, which adds the fixed strategy window
            // Guid when the layout lacks it, so that window appears in the restored layout.
            mainWindowData = this.AddStrategyListWindow(mainWindowData);
            
            Logger.Instance.Log(MarkersModel.Logger_Group_Cloud + "Felület visszaállítása...", Logger.LogType.Information);

            this.workbookDocker.SetLayout(mainWindowData);
            this.workbookDocker.ActivatePrimaryDocument();

            // The restored layouts are copied into viewConfig; Window_Closing later compares the
            // current layout against them to decide whether to ask about saving.
            viewModel.viewConfig.ViewContent.CopyLayout(e.ViewContent, false);

            // The toolbar follows the last active chart of the selected sheet; selecting any other
            // kind of window unbinds the toolbar.
            DockableWindow selectedWindow = this.workbookDocker.LastActiveWindow;

            if (selectedWindow is SheetDocument)
            {
              SheetDocument sheet = selectedWindow as SheetDocument;
              DockableWindow activeWindow = sheet.contentDocker.LastActiveWindow;

              
              this.lastActiveWorksheet = sheet;

                UpdateChartToolbarSource(activeWindow is ChartDocument ? activeWindow as ChartDocument : null);
            }
            else
            {
                UpdateChartToolbarSource(null);
            }
          }

          // Logged even when the restore held no content and the layout was left unchanged.
          Logger.Instance.Log(MarkersModel.Logger_Group_Cloud + " Felület visszaállítva.", Logger.LogType.Information);
        }

      /// <summary>
      /// Parses the layout as XML only when the fixed Guid text appears nowhere in it. It then
      /// appends an empty Window element carrying that Guid to the first WindowGroup element in
      /// document order and returns the re-serialized document. A layout without any WindowGroup
      /// comes back unchanged, and text that is not well-formed XML makes LoadXml throw.
      /// </summary>
      private string AddStrategyListWindow(string layout)
      {
        if (!layout.Contains("00000005-0000-0000-0000-000000000005"))
        {
          XmlDocument document = new XmlDocument();
          // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
          // layout text.
          document.XmlResolver = null;
          document.LoadXml(layout);

          if (document.DocumentElement != null)
          {
            XmlNodeList windowGroup = document.GetElementsByTagName("WindowGroup");

            if (windowGroup.Count > 0)
            {
              XmlNode group = windowGroup[0];

              XmlElement window = document.CreateElement("Window");
              window.SetAttribute("Guid", "00000005-0000-0000-0000-000000000005");

              group.AppendChild(window);

              // InnerXml serializes the whole document again, so the original string's whitespace
              // and formatting are not kept.
              layout = document.InnerXml;
            }
          }
        }
        
        return layout;
      }

      private void CloudRestoreVersionLowerCompleted(object sender, EventArgs e)
      {
        // Remembered so that the close dialogs warn before a save replaces the backup made by the
        // newer version.
        isVersionLower = true;
        MessageBox.Show("A munkaterület mentése a program újabb verziójában készült." + Environment.NewLine + "Kérjük töltse le a program legfrisebb verzióját!", "Verzióeltérés!", MessageBoxButton.OK, MessageBoxImage.Warning);
      }

      private void CloudRestoreErrorCompleted(object sender, EventArgs e)
      {
        // Stays set unless the user retries below, which makes the close dialogs warn before
        // overwriting the earlier backup.
        isCloudRestoreError = true;

        string message;
        MessageBoxButton button;

        // A Cancel button, which sends a technical report, is offered only when server-related
        // issues have been logged; otherwise the dialog has only Yes and No.
        if (Logger.Instance.ServerRelatedIssues.Count > 0)
        {
            message = "A munkaterület visszaállítása nem sikerült." + Environment.NewLine + Environment.NewLine + "Ha megpróbája újra letölteni a szerverről a munkaterület mentését, akkor kattintson az Igen gombra!" + Environment.NewLine + Environment.NewLine + "Ha nem először látja ezt a hiabüzenetet, akkor a Mégse gomb lenyomásával jelezheti az üzemeltetőknek a hibát.";
            button = MessageBoxButton.YesNoCancel;
        }
        else
        {
            message = "A munkaterület visszaállítása nem sikerült." + Environment.NewLine + Environment.NewLine + "Ha megpróbája újra letölteni a szerverről a munkaterület mentését, akkor kattintson az Igen gombra!";
            button = MessageBoxButton.YesNo;
        }
        
        MessageBoxResult result = MessageBox.Show(message, "Hiba a munkaterület visszaállításakor.", button, MessageBoxImage.Error);
        
        // Yes clears the error flag and the logged issues, shows the busy indicator with the UI
        // disabled, and runs RestoreView again; No leaves the error flag set.
        if (result == MessageBoxResult.Yes)
        {
            Logger.Instance.Log("A felhasználó kérésére a munkaterület újratöltése.");

            viewModel.BusyIndicatorContent = UIMessages.IndicatorMessage_Cloud;
            isCloudRestoreError = false;
            viewModel.DisableUI = true;
            Logger.Instance.ServerRelatedIssues.Clear();
            viewModel.RestoreView();
        }
        else if (result == MessageBoxResult.Cancel)
        {
            SendTechnicalReport();
        }
      }

      /// <summary>
      /// Joins all logged server issues, each followed by a newline, so two issues "a" and "b" give
      /// "a", newline, "b", newline, and sends them with the Test subject. The UI stays disabled
      /// until IssueReported runs.
      /// </summary>
      private void SendTechnicalReport()
      {
          CommunicationManager manager = CommunicationManager.Instance;
          manager.IssueReported += IssueReported;

          string errorMessage = string.Empty;
          foreach (string message in Logger.Instance.ServerRelatedIssues)
          {
              errorMessage += message + Environment.NewLine;
          }

          manager.ReportIssue(errorMessage, ReportSubject.Test);
          viewModel.BusyIndicatorContent = "Üzenet küldés folyamatban...";
          viewModel.DisableUI = true;
      }

      private void IssueReported(object sender, EventArgs e)
      {
          viewModel.DisableUI = false;
          MessageBox.Show("Az üzenet kézbesítését a szerver visszaigazolta.", "Információ", MessageBoxButton.OK, MessageBoxImage.Information);
          // The handler detaches itself after the first confirmation, and the issues are cleared
          // so they are not reported twice.
          CommunicationManager.Instance.IssueReported -= IssueReported; 
          Logger.Instance.ServerRelatedIssues.Clear();
      }

      /// <summary>
      /// Accepts a ChartDocument or a ChartGroup as sender and names the group's ticker and
      /// interval in the message; senders of other types are ignored.
      /// </summary>
      private void ChartGroupAdapterRestoreError(object sender, EventArgs e)
      {
        if (sender is ChartDocument || sender is ChartGroup)
        {
          ChartGroup group = null;
          if (sender is ChartDocument)
          {
            group = (sender as ChartDocument).ChartGroup;
          }
          else if (sender is ChartGroup)
          {
            group = sender as ChartGroup;
          }

          if (group != null)
          {
            // ActiveTicker is dereferenced directly, so the group must already have a ticker when
            // its restore fails.
            MessageBox.Show(string.Format("A(z) {0} {1} grafikont nem sikerült visszaállítani.", group.ActiveTicker.FullName, Markers.View.Charting.Extensions.FriendlyNameExtension.FriendlyName(group.CurrentInterval)) +
              Environment.NewLine + Environment.NewLine + "Az alsó állapotsoron megjelenő hibagombbal tudja jelezni a szolgáltató felé a hibát, amennyiben kéri a javítást", "Hiba a munkaterület visszaállításakor.", MessageBoxButton.OK, MessageBoxImage.Error);
          }
          // Set even when the document has no group, so the close dialogs warn whenever a chart
          // restore has failed.
          isCloudRestoreError = true;
        }
      }

      /// <summary>
      /// Unlike the cloud restore, the strategy window is not added to the layout. Streaming is
      /// restarted only when some content was restored.
      /// </summary>
      private void LocalRestoreCompleted(object sender, CloudRestoreEventArgs e)
        {
          if (e.ViewContent.Count > 0)
          {
            // Resetting the cache means the sheets built during SetLayout read only this file's
            // layouts.
            pendingLayoutCache.ResetCache(e.ViewContent);

            string mainWindowData = pendingLayoutCache.TryGetPendingLayout(pendingLayoutCache.MainWindowId);

            this.workbookDocker.SetLayout(mainWindowData);
            this.workbookDocker.ActivatePrimaryDocument();

            DockableWindow selectedWindow = this.workbookDocker.LastActiveWindow;

            if (selectedWindow is SheetDocument)
            {
              SheetDocument sheet = selectedWindow as SheetDocument;
              DockableWindow activeWindow = sheet.contentDocker.LastActiveWindow;

              this.lastActiveWorksheet = sheet;

                UpdateChartToolbarSource(activeWindow is ChartDocument ? activeWindow as ChartDocument : null);
            }
            else
            {
                UpdateChartToolbarSource(null);
            }

            // Streaming restarts only after content was restored; an empty file leaves streaming
            // as it was.
            viewModel.RestartStreaming();
          }

          Logger.Instance.Log(MarkersModel.Logger_Group_File + "Felület visszaállítva.", Logger.LogType.Information);
        }

        /// <summary>
        /// SetLayout calls this for each Guid it meets. A Guid the view model knows as a worksheet
        /// gets a new SheetDocument, wired with the four handlers AddWorksheet attaches plus
        /// restore-error, Loaded and Unloaded handlers. Otherwise the Guid is matched against the
        /// five fixed finder Guids, and an unmatched Guid leaves e.Window unset.
        /// </summary>
        private void Docker_LoadWindow(object sender, LoadWindowEventArgs e)
        {
            WorksheetViewModel worksheetVM = viewModel.TryGetWorksheet(e.Guid);

            if (worksheetVM != null)
            {
                // The shared cache is passed by ref, the same instance this window keeps and
                // resets on each restore.
                SheetDocument sheetDoc = new SheetDocument(this.workbookDocker, worksheetVM, ref pendingLayoutCache);
                sheetDoc.ChartGroupAdapterRestoreError += ChartGroupAdapterRestoreError;
                sheetDoc.contentDocker.LastActiveWindowChanged += Worksheet_LastActiveWindowChanged;
                sheetDoc.Loaded += Worksheet_Loaded;
                sheetDoc.Unloaded += Worksheet_Unloaded;
                sheetDoc.Closing += Worksheet_Closing;
                sheetDoc.ChartStrategySaveRequested += Worksheet_ChartStrategySaveRequested;
                sheetDoc.StrategyTradeAdded += Worksheet_StrategyTradeAdded;
                e.Window = sheetDoc;
            }
            else
            {
              if (e.Guid == pendingLayoutCache.CurrencyFinderId)
              {
                e.Window = this.currencyFinderWindow;
              }
              else if (e.Guid == pendingLayoutCache.IndexShareFinderId)
              {
                e.Window = this.indexShareFinderWindow;
              }
              else if (e.Guid == pendingLayoutCache.ExpiredShareFinderId)
              {
                e.Window = this.expiredShareFinderWindow;
              }
              else if (e.Guid == pendingLayoutCache.RawMaterialFinderId)
              {
                e.Window = this.rawMaterialFinderWindow;
              }
              else if (e.Guid == pendingLayoutCache.StrategyFinderId)
              {
                e.Window = this.strategyFinderWindow;
              }
            }

        }

        /// <summary>
        /// Removes the sheet from the built-in help manager, and the chart toolbar too when a chart
        /// was active in it; Worksheet_Loaded adds them back.
        /// </summary>
        private void Worksheet_Unloaded(object sender, RoutedEventArgs e)
        {
            SheetDocument sheetDoc = sender as SheetDocument;
            DeactivateHelpTarget(sheetDoc);

            if (sheetDoc.contentDocker.LastActiveWindow is ChartDocument)
            {
                DeactivateHelpTarget(this.chartToolbar);
            }
        }

        /// <summary>
        /// Every loaded sheet is registered with the help manager, but only a selected sheet
        /// becomes lastActiveWorksheet. When its active window is a chart, the toolbar is bound in
        /// Worksheet_SelectedChart_LayoutRestored once that chart's layout is restored; otherwise
        /// the toolbar is unbound at once. The charts shown in the sheet's split container are then
        /// made visible.
        /// </summary>
        private void Worksheet_Loaded(object sender, RoutedEventArgs e)
        {
            SheetDocument sheetDoc = sender as SheetDocument;
          
            ActivateHelpTarget(sheetDoc);

            if (sheetDoc.IsSelected)
            {
                this.lastActiveWorksheet = sheetDoc;
                DockableWindow activeWindow = sheetDoc.contentDocker.LastActiveWindow;

                if ((activeWindow != null) && (activeWindow is ChartDocument))
                {
                    (activeWindow as ChartDocument).LayoutRestored += Worksheet_SelectedChart_LayoutRestored;
                    ActivateHelpTarget(this.chartToolbar);
                }
                else
                {
                    this.ActiveChartGroup = null;
                }

                ActivateCharts(sheetDoc.splitContainer);
            }
        }

        /// <summary>
        /// Runs once the selected chart has restored its layout: binds the toolbar to it, records
        /// it as the current content and moves the active-chart marking onto it.
        /// </summary>
        private void Worksheet_SelectedChart_LayoutRestored(object sender, EventArgs e)
        {
            UpdateChartToolbarSource(sender as ChartDocument);
            this.lastActiveContent = sender as ChartDocument;

            if (this.activeWindow != this.lastActiveContent)
            {
                UpdateActiveChart(this.activeWindow, this.lastActiveContent);
            }
            this.activeWindow = this.lastActiveContent;
        }

        /// <summary>
        /// Puts the main docker layout under MainWindowId, then adds each sheet's own Guid-keyed
        /// layouts. Dictionary.Add throws ArgumentException if a Guid repeats across sheets.
        /// Backup, ManualSecurityBackup and IsLayoutIdentical all receive this dictionary.
        /// </summary>
        private Dictionary<Guid, string> GatherLayoutInfo()
        {
            Dictionary<Guid, string> layouts = new Dictionary<Guid, string>();

            layouts.Add(pendingLayoutCache.MainWindowId, this.workbookDocker.GetLayout(true));

            List<DockableWindow> sheets = this.workbookDocker.GetAllWindows().Where((w) => w is SheetDocument).ToList();

            sheets.ForEach((w) =>
            {
                Dictionary<Guid, string> childLayouts = (w as SheetDocument).GetLayout();

                foreach (KeyValuePair<Guid, string> item in childLayouts)
                {
                    layouts.Add(item.Key, item.Value);
                }
            });

            return layouts;
        }

      /// <summary>
      /// Changes the ticker of the active sheet's last active chart; when that window is not a
      /// chart, the change is dropped. GetActiveWorksheet creates a sheet first when the workbook
      /// is empty.
      /// </summary>
      private void TickerChanged(object sender, DataEventArgs<Markers.Compatibility.Charting.TickerItem> e)
      {
        SheetDocument activeSheet = GetActiveWorksheet();

        if (activeSheet.contentDocker.LastActiveWindow is ChartDocument)
            (activeSheet.contentDocker.LastActiveWindow as ChartDocument).ChartGroup.ActiveTicker = e.Data;
      }

        /// <summary>
        /// Creates a sheet with a new Guid and names it with the worksheet token plus WorkbookSize,
        /// read before viewModel.AddWorksheet registers the new sheet.
        /// </summary>
        private void AddWorksheet()
        {
            SheetDocument sheet = new SheetDocument(this.workbookDocker);
            sheet.Guid = Guid.NewGuid();
            sheet.Name = Communication.Infrastructure.Resources.CloudTokens.WorksheetToken + viewModel.WorkbookSize;

            // The SheetDocument constructor is expected to provide a WorksheetViewModel as
            // DataContext. Its PersistencyId gets the sheet's Guid, so saved layouts and view
            // models share one key.
            WorksheetViewModel sheetViewModel = sheet.DataContext as WorksheetViewModel;
            sheetViewModel.PersistencyId = sheet.Guid;
            
            // Same four handlers as Docker_LoadWindow attaches to restored sheets, but without the
            // Loaded, Unloaded and restore-error handlers.
            sheet.Closing += Worksheet_Closing;
            sheet.contentDocker.LastActiveWindowChanged += Worksheet_LastActiveWindowChanged;
            sheet.ChartStrategySaveRequested += Worksheet_ChartStrategySaveRequested;
            sheet.StrategyTradeAdded += Worksheet_StrategyTradeAdded;
            sheet.Open();

            viewModel.AddWorksheet(sheetViewModel);
        }

        private void AddChart()
        {
          // The new chart is subscribed to the main view model. Worksheet_Closing and
          // CloseAllSheet undo this through IListenerViewModel.Unsubscribe when the chart's
          // DataContext implements it.
          SheetDocument sheet = GetActiveWorksheet();
          ChartingViewModel chartingViewModel = sheet.AddChart();

          chartingViewModel.Subscribe(viewModel);
        }

      /// <summary>
      /// filter is a market prefix from a drop-down item, or null from the main button. It becomes
      /// the new list's default filter before the list is subscribed; the three methods below
      /// follow the same order.
      /// </summary>
      private void AddSummary(string filter)
      {
          var summaryVm = GetActiveWorksheet().AddSummaryList();
          summaryVm.DefaultFilter = filter;
          summaryVm.Subscribe(viewModel);
      }

      private void AddSummaryTop10(string filter)
      {
          var summaryVm = GetActiveWorksheet().AddSummaryTop10List();
          summaryVm.DefaultFilter = filter;
          summaryVm.Subscribe(viewModel);
      }

      private void AddSummaryWorst10(string filter)
      {
          var summaryVm = GetActiveWorksheet().AddSummaryWorst10List();
          summaryVm.DefaultFilter = filter;
          summaryVm.Subscribe(viewModel);
      }

      private void AddTradesList(string filter)
      {
          var tradesVm = GetActiveWorksheet().AddTradesList();
          tradesVm.DefaultFilter = filter;
          tradesVm.Subscribe(viewModel);
      }

      /// <summary>
      /// The RSS reader is added without subscribing to the main view model, unlike the charts and
      /// lists.
      /// </summary>
      private void AddRSS()
      {
        SheetDocument sheet = GetActiveWorksheet();
        sheet.AddRSSReader();
      }
        
      /// <summary>
      /// After a Yes, each document window in the sheet is unsubscribed when its DataContext
      /// implements IListenerViewModel, and removed from the sheet's view model according to its
      /// type; charts also run Cleanup. A No cancels the close and leaves every window untouched.
      /// </summary>
      private void Worksheet_Closing(object sender, CancelEventArgs e)
      {
        SheetDocument sheet = sender as SheetDocument;

        MessageBoxResult result = MessageBox.Show(String.Format(UIMessages.WorksheetClosingWarningText, sheet.Title), String.Format(UIMessages.WorksheetClosingWarningHeader, sheet.Title), MessageBoxButton.YesNo, MessageBoxImage.Warning);

        if (result == MessageBoxResult.No)
        {
          e.Cancel = true;
          return;
        }

        foreach (DockableWindow window in sheet.contentDocker.GetAllWindows())
        {
          if (window is DocumentWindow)
          {
            DocumentWindow documentWindow = window as DocumentWindow;

            if (documentWindow.DataContext is IListenerViewModel)
            {
              (documentWindow.DataContext as IListenerViewModel).Unsubscribe();
            }

            if (documentWindow is ChartDocument)
            {
              (documentWindow as ChartDocument).Cleanup();
              sheet.viewModel.RemoveCharting(documentWindow.Guid);
            }
            else if (documentWindow is TradesDocument)
            {
              sheet.viewModel.RemoveTrades(documentWindow.Guid);
            }
            else if (documentWindow is OffersDocument)
            {
              sheet.viewModel.RemoveOffers(documentWindow.Guid);
            }
            else if (documentWindow is SummaryDocument)
            {
              sheet.viewModel.RemoveSummary(documentWindow.Guid);
            }
            else if (documentWindow is SummaryTop10Document)
            {
              sheet.viewModel.RemoveSummaryTop10(documentWindow.Guid);
            }
            else if (documentWindow is SummaryWorst10Document)
            {
              sheet.viewModel.RemoveSummaryWorst10(documentWindow.Guid);
            }
          }
        }

        // Detached before sheet.Close, so that Close does not raise this confirmation again. The
        // sheet is then removed from the workbook view model, closed and removed from the docker.
        sheet.Closing -= Worksheet_Closing;
        this.viewModel.RemoveWorksheet(sheet.DataContext as WorksheetViewModel);
        sheet.Close();
        sheet.Remove();
      }

        private SheetDocument GetActiveWorksheet()
        {
            // An empty workbook gets a sheet first. The value returned is whichever sheet the
            // selection handlers last recorded in lastActiveWorksheet.
            if (viewModel.WorkbookSize == 0)
            {
                AddWorksheet();
            }

            return this.lastActiveWorksheet;
        }

        /// <summary>
        /// params lets callers pass one or several elements, and each subtree is removed from the
        /// built-in help manager.
        /// </summary>
        private void DeactivateHelpTarget(params UIElement[] targets)
        {
            foreach (UIElement target in targets)
            {
                BuiltInHelpManager.Instance.RemoveSubTree(target);
            }
        }

        /// <summary>
        /// Counterpart of DeactivateHelpTarget: each element's subtree is added to the built-in
        /// help manager.
        /// </summary>
        private void ActivateHelpTarget(params UIElement[] targets)
        {
            foreach (UIElement target in targets)
            {
                BuiltInHelpManager.Instance.AddSubTree(target);
            }
        }

        /// <summary>
        /// Switching sheets hides the previous sheet's charts, activates the new sheet's primary
        /// document and shows its selected charts. The active-chart marking then moves to the new
        /// sheet's last active window, and the toolbar is rebound to it. Selecting anything that is
        /// not a sheet changes nothing.
        /// </summary>
        private void Workbook_LastActiveWindowChanged(object sender, EventArgs e)
        {
            DockableWindow selectedWindow = this.workbookDocker.LastActiveWindow;
            
            if ((selectedWindow != null) && (selectedWindow is SheetDocument))
            {
                // DeactivateCharts accepts null, which covers the first selection, before any
                // sheet has been recorded.
                DeactivateCharts(this.lastActiveWorksheet);

                this.lastActiveWorksheet = selectedWindow as SheetDocument;
                this.lastActiveWorksheet.contentDocker.ActivatePrimaryDocument();

                DockableWindow activeWindow = this.lastActiveWorksheet.contentDocker.LastActiveWindow;

                ActivateCharts(this.lastActiveWorksheet.splitContainer);

                if (this.activeWindow != activeWindow)
                {
                    UpdateActiveChart(this.activeWindow, activeWindow);
                }
                this.activeWindow = activeWindow;  
                UpdateChartToolbarSource(activeWindow is ChartDocument ? activeWindow as ChartDocument : null);
            }
        }

        /// <summary>
        /// Hides every chart in the sheet, whether selected in its group or not.
        /// </summary>
        private void DeactivateCharts(SheetDocument sheet)
        {
            if (sheet != null)
            {
                foreach (DockableWindow window in sheet.contentDocker.GetAllWindows())
                {
                    if (window is ChartDocument)
                    {
                        (window as ChartDocument).ChartGroup.IsVisibleChart = false;
                    }
                }
            }
        }

        /// <summary>
        /// Walks nested split containers depth-first and shows only the chart selected in each
        /// WindowGroup, so charts on background tabs stay hidden.
        /// </summary>
        private void ActivateCharts(SplitContainer splitContainer)
        {
            foreach (object child in splitContainer.Children)
            {
                if (child is SplitContainer)
                {
                    ActivateCharts(child as SplitContainer);
                }
                else if (child is WindowGroup)
                {
                    WindowGroup group = child as WindowGroup;

                    if (group.SelectedWindow is ChartDocument)
                    {
                        (group.SelectedWindow as ChartDocument).ChartGroup.IsVisibleChart = true;
                    }
                }
            }
        }

      private void Worksheet_ChartStrategySaveRequested(object sender, StrategySaveRequestEventArgs e)
      {
        // Strategy saving is handled centrally here, so restored and newly created sheets behave
        // the same way.
        SaveStrategyToList(e);
      }

      /// <summary>
      /// With markers enabled, turns a strategy trade event into a popup notification and,
      /// optionally, an email. Close events report the exit price and open events the entry price,
      /// both with four decimals in the current culture, so 1.23456 shows as 1.2346. A missing stop
      /// level shows "-", and a status outside the four cases leaves status, price and image empty.
      /// </summary>
      private void Worksheet_StrategyTradeAdded(object sender, StrategyTradeAddedEventArgs e)
      {
        if (DefaultSettings.Instance.IsEnabledMarkers)
        {
          string status = string.Empty;
          string price = string.Empty;
          string imageString = string.Empty;
          string stopPrice = "-";

          switch (e.Status)
          {
            case StrategyStatus.CloseLong:
              {
                status = "Long zárás";
                price = e.SummaryItem.ExitPrice.ToString("F4");
                imageString = @"/Markers;component/Resources/Long-Close.png";
                break;
              }
            case StrategyStatus.CloseShort:
              {
                status = "Short zárás";
                price = e.SummaryItem.ExitPrice.ToString("F4");
                imageString = @"/Markers;component/Resources/Short-Close.png";
                break;
              }
            case StrategyStatus.OpenLong:
              {
                status = "Long nyitás";
                price = e.SummaryItem.EntryPrice.ToString("F4");
                imageString = @"/Markers;component/Resources/Long-Open.png";
                break;
              }
            case StrategyStatus.OpenShort:
              {
                status = "Short nyitás";
                price = e.SummaryItem.EntryPrice.ToString("F4");
                imageString = @"/Markers;component/Resources/Short-Open.png";
                break;
              }
          }

          if (e.SummaryItem.StopLevel != null)
          {
            stopPrice = e.SummaryItem.StopLevel.Value.ToString("F4");
          }
          
          // Argument {4} is the newline, so the message has four lines: status and time, price,
          // stop level and volume.
          notifiactionsWindow.AddNotification(new Notification
          {
            Title = e.TickerName + "(" + e.Interval + ")",
            StrategyName = "Stratégia: " + e.StrategyName,
            ImageUrl = imageString,
            Message = String.Format("{0}  {1}{4}Árfolyam: {2}{4}Stopszint: {3}{4}Mennyiség: {5}", status, e.DateTime.ToString("g"), price, stopPrice, Environment.NewLine, e.SummaryItem.Volume)
          });

          // Email goes out only with the setting on, a non-empty address and one accepted by
          // GetValidEmail. The body uses <br> instead of newlines, and the subject drops "/" from
          // the ticker, so "EUR/USD" becomes "EURUSD".
          if (DefaultSettings.Instance.IsEnabledSendMarkerToEmail && !string.IsNullOrEmpty(DefaultSettings.Instance.EmailAddress) && GetValidEmail())
          {
            string ticker = e.TickerName.Replace("/", "");
            string subject = ticker + "(" + e.Interval + ") " + status;
            string message = String.Format("{0}  {1}<br>Árfolyam: {2}<br>Stopszint: {3}<br>Mennyiség: {4}", status, e.DateTime.ToString("g"), price, stopPrice, e.SummaryItem.Volume);

            CommunicationManager.Instance.MarkerMailSend(DefaultSettings.Instance.EmailAddress, subject, message);
          }
        }
      }

      private void mailSender_MailSendCompleted(object sender, MailSendCompletedEventArgs e)
      {
        // Only the exact response NO is logged as an error; any other response is ignored.
        if(e.Response=="NO")
          Logger.Instance.Log("Az üzenet elküldését a szerver nem igazolta vissza.", Logger.LogType.Error);
      }
        
      private bool GetValidEmail()
      {
        // Local part of letters, digits, ".", "_", "%" or "-", then "@", a domain of letters,
        // digits, "." or "-", and a final dot with two to four letters. An ending of "info"
        // passes, "museum" (six letters) fails, and a "+" in the local part fails.
        return System.Text.RegularExpressions.Regex.IsMatch(DefaultSettings.Instance.EmailAddress, @"^[a-zA-Z0-9._%-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,4}$");
      }

      /// <summary>
      /// After the dialog is confirmed, saving is refused once StrategyCount is above 29, so 30
      /// saved strategies is the limit. A name that IsAlreadyStrategy reports as taken shows a
      /// warning and opens the dialog again; otherwise the adapter is updated, passed to
      /// PersistencyAdapter.Copy, and the result is named and added to the chosen group while the
      /// live strategy takes the same name.
      /// </summary>
      private void SaveStrategyToList(StrategySaveRequestEventArgs e)
      {
        SaveStrategyDialog dialog = new SaveStrategyDialog(viewModel.StrategyGroups);
        bool? result = dialog.ShowDialog();

        if (result.HasValue && result.Value)
        {
          if (viewModel.StrategyCount > 29)
          {
            MessageBox.Show("Maximum 30 elmentett stratégia lehetséges." + Environment.NewLine + "Új stratégia elmentéséhez töröljön az elmentett stratégiák listájából!", "Stratégia mentése", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
          }

          if (!viewModel.IsAlreadyStrategy(dialog.StrategyName, dialog.StrategyGroup))
          {
            // UpdateAdapter runs before PersistencyAdapter.Copy, so Copy receives the adapter as
            // refreshed from the strategy.
            e.Strategy.UpdateAdapter();
            PersistencyAdapter adapter = PersistencyAdapter.Copy(e.Strategy.Adapter);
            adapter.Name = dialog.StrategyName;
            e.Strategy.Name = dialog.StrategyName;
            dialog.StrategyGroup.Add(adapter);
          }
          else
          {
            MessageBox.Show("A megadott név már létezik!", "Névazonosság", MessageBoxButton.OK, MessageBoxImage.Warning);
            this.SaveStrategyToList(e);
          }
        }
      }

      /// <summary>
      /// Raised by a sheet's inner docker; the sender's Parent must be the current
      /// lastActiveWorksheet, so changes inside background sheets are ignored. Help registration
      /// moves from the previous content, and from the chart toolbar when that content was a chart,
      /// to the new content; then the active chart is switched and the toolbar rebound.
      /// </summary>
      private void Worksheet_LastActiveWindowChanged(object sender, EventArgs e)
      {
        DockSite dockSite = sender as DockSite;
        DependencyObject parent = dockSite != null ? dockSite.Parent : null;
        SheetDocument selectedSheet = parent as SheetDocument;

        if (selectedSheet != this.lastActiveWorksheet)
        {
          return;
        }

        DeactivateHelpTarget(this.lastActiveContent);

        if (this.lastActiveContent is ChartDocument)
          DeactivateHelpTarget(this.chartToolbar);

        this.lastActiveContent = selectedSheet.contentDocker.LastActiveWindow;

        if (this.activeWindow != this.lastActiveContent)
        {
          UpdateActiveChart(this.activeWindow, this.lastActiveContent);
        }
        this.activeWindow = this.lastActiveContent;
       
        UpdateChartToolbarSource(this.lastActiveContent is ChartDocument ? this.lastActiveContent as ChartDocument : null);

        ActivateHelpTarget(this.lastActiveContent);

        if (this.lastActiveContent is ChartDocument)
          ActivateHelpTarget(this.chartToolbar);
      }

      /// <summary>
      /// The old chart's view model and group are marked inactive, and the chart is hidden only
      /// when it is not selected in its group. The new chart takes its view model from DataContext
      /// if none is set yet, then is marked active and visible. A window that is not a chart is
      /// skipped on either side.
      /// </summary>
      private void UpdateActiveChart(DockableWindow oldWindow, DockableWindow newWindow)
      {
          ChartDocument oldValue = null, newValue = null;

          if (oldWindow is ChartDocument)
          {
              oldValue = oldWindow as ChartDocument;
          }
          if (newWindow is ChartDocument)
          {
              newValue = newWindow as ChartDocument;
          }

          if (oldValue != null)
          {
              oldValue.viewModel.IsActive = false;
              oldValue.ChartGroup.IsActive = false;
              if (!oldValue.IsSelected)
              {
                  oldValue.ChartGroup.IsVisibleChart = false;
              }
          }
          if (newValue != null)
          {
              if (newValue.viewModel == null)
              {
                  newValue.viewModel = newValue.DataContext as ChartingViewModel;
              }
              if (newValue.viewModel != null)
              {
                  newValue.viewModel.IsActive = true;
              }
              newValue.ChartGroup.IsActive = true;
              newValue.ChartGroup.IsVisibleChart = true;
          }
      }

      /// <summary>
      /// Assigning ActiveChartGroup triggers UpdateChartGroupSettings only when the group differs.
      /// The pointer list is refreshed here as well, which also covers selecting a chart of the
      /// group that is already bound.
      /// </summary>
      private void UpdateChartToolbarSource(ChartDocument cd)
      {
          if (cd != null)
          {
            this.ActiveChartGroup = cd.ChartGroup;
            RefreshPointerTypeListSelection((cd.ChartGroup).PointerType);
          }
          else
          {
            this.ActiveChartGroup = null;
          }
      }

        /// <summary>
        /// Fills the interval, symbol, drawing and indicator lists, preselects Daily, and keeps the
        /// Pivot item for later enabling. Every MenuItem in the indicator root must carry an
        /// IndicatorType in Tag, because the cast below is unchecked.
        /// </summary>
        private void InitToolbarLists()
        {            
            this.intervalsList.ItemsSource = Markers.View.Charting.Extensions.FriendlyNameExtension.GetIntervalsFriendlyName();
            
            this.intervalsList.SelectedValue = Interval.Daily;

            this.symbolsMenu.ItemsSource = Markers.View.Charting.Extensions.FriendlyNameExtension.GetSymbolsMarkersMenu();
            this.drawingsMenu.ItemsSource = Markers.View.Charting.Extensions.FriendlyNameExtension.GetDrawingsMarkersMenu();
            this.indicatorsMenu.ItemsSource = Markers.View.Charting.Extensions.FriendlyNameExtension.GetIndicatorsMarkersMenu();

            foreach (var item in indicatorsMenu.RootItem.Items)
            {
                if (item is MenuItem && (IndicatorType)(item as MenuItem).Tag == IndicatorType.Pivot)
                {
                    this.pivotMenu = item as MenuItem;
                    break;
                }
            }
        }

        void ChartGroup_CurrentIntervalChanged(object sender, EventArgs e)
        {
            // Interval changes of a group that is no longer bound are ignored, although the old
            // group's handler is detached in UpdateChartGroupSettings anyway.
            if (this.ActiveChartGroup == null)
                return;

            // Pivot stays enabled only while the interval compares below Interval.Daily in the
            // enum's order; Daily itself and later values disable it.
            if (this.pivotMenu != null)
                this.pivotMenu.IsEnabled = ActiveChartGroup.CurrentInterval < Interval.Daily;
        }

        private void UpdateChartGroupSettings(ChartGroup old, ChartGroup newValue)
        {
          // old comes from the callback: ActiveChartGroup already holds the new group here.
          if (old != null)
          {
            // Detaching from the old group first keeps its events from changing the toolbar after
            // another chart has been selected.
            old.ChartActionChanged -= ChartGroup_CurrentActionChanged;
            old.UndoRedoChanged -= ChartGroup_UndoRedoChanged;
            old.CurrentIntervalChanged -= ChartGroup_CurrentIntervalChanged;
          }

          // The value is already stored, so this assignment does not run the property callback
          // again.
          this.ActiveChartGroup = newValue;

          if (newValue == null)
          {
            // Without a group the toolbar is marked inactive and nothing is subscribed.
            IsChartGroupActive = false;
            return;
          }

          IsChartGroupActive = true;

          this.ActiveChartGroup.ChartActionChanged += ChartGroup_CurrentActionChanged;
          this.ActiveChartGroup.UndoRedoChanged += ChartGroup_UndoRedoChanged;
          this.ActiveChartGroup.CurrentIntervalChanged += ChartGroup_CurrentIntervalChanged;

          if (this.pivotMenu != null)
              this.pivotMenu.IsEnabled = ActiveChartGroup.CurrentInterval < Interval.Daily;

          // The pointer list and zoom toggle are brought in line with the new group's state.
          RefreshPointerTypeListSelection(ActiveChartGroup.PointerType);
          SetDefaultZoomingStatus();

          // While the group is drawing, its current type marks the symbols menu when it is a
          // symbol, and the drawings menu otherwise, and the other menu is cleared; outside
          // drawing mode both menus are cleared.
          if (ActiveChartGroup.GetActiveChartAction() == ChartPanelAction.Drawing)
          {
            Markers.Base.DrawingType currentType = ActiveChartGroup.GetActiveDrawingType();

            if (IsSymbol(currentType))
            {
              this.symbolsMenu.SetChoice(currentType);
              this.drawingsMenu.ResetChoice();
            }
            else
            {
              this.drawingsMenu.SetChoice(currentType);
              this.symbolsMenu.ResetChoice();
            }
          }
          else
          {
            this.drawingsMenu.ResetChoice();
            this.symbolsMenu.ResetChoice();
          }
        }

        private void ChartGroup_UndoRedoChanged(object sender, UndoRedoEventArgs e)
        {
            // Each button is enabled only while its stack has entries, so a drawing-undo count of
            // 0 disables the drawing undo button.
            this.undoDrawingBtn.IsEnabled = e.ChartDrawingUndoListCount > 0;
            this.redoDrawingBtn.IsEnabled = e.ChartDrawingRedoListCount > 0;
            this.undoInstrumentBtn.IsEnabled = e.InstrumentumUndoListCount > 0;
            this.redoInstrumentBtn.IsEnabled = e.InstrumentumRedoListCount > 0;
        }

        private void ChartGroup_CurrentActionChanged(object sender, ChartActionEventArgs e)
        {
            // Leaving drawing mode clears both drawing menus so they do not show a stale choice.
            if (e.Action != ChartPanelAction.Drawing)
            {
                this.drawingsMenu.ResetChoice();
                this.symbolsMenu.ResetChoice();
            }

            // Any action other than the two zooming actions unchecks the zoom toggle, so it
            // follows the chart's actual mode.
            if (e.Action != ChartPanelAction.Zooming && e.Action != ChartPanelAction.ZoomingAnimation)
            {
                this.zoomingToggleBtn.IsChecked = false;
            }
        }

        /// <summary>
        /// Drawing types ordered after HVTA (the symbols, from 100 on) count as symbols; this
        /// depends on the enum's declaration order.
        /// </summary>
        private bool IsSymbol(Markers.Base.DrawingType dt)
        {
            return dt > Markers.Base.DrawingType.HVTA ? true : false;
        }

        /// <summary>
        /// Indicator tags add an indicator to the active group and drawing tags set its drawing
        /// tool; other tags, or no bound group, do nothing.
        /// </summary>
        private void Menu_MenuItemClick(object sender, object tag)
        {
            if (this.ActiveChartGroup == null)
                return;

            if (tag is IndicatorType)
            {
              IndicatorType type = (IndicatorType)tag;
              this.ActiveChartGroup.AddIndicator(type);

              return;
            }

            if (tag is DrawingType)
            {
                SetDrawing((DrawingType)tag);
            }
        }

        /// <summary>
        /// Cursor clears both menus; a symbol clears only the drawings menu, and any other type
        /// only the symbols menu, so at most one menu shows a choice.
        /// </summary>
        private void SetDrawing(Markers.Base.DrawingType type)
        {
            this.ActiveChartGroup.SetDrawing(type);

            if (type == Markers.Base.DrawingType.Cursor)
            {
                this.drawingsMenu.ResetChoice();
                this.symbolsMenu.ResetChoice();
                return;
            }

            if (IsSymbol(type))
            {
                this.drawingsMenu.ResetChoice();
            }
            else
            {
                this.symbolsMenu.ResetChoice();
            }
        }

        private void ToggleZooming_Click(object sender, RoutedEventArgs e)
        {
            if (this.ActiveChartGroup == null)
                return;

            // IsChecked is a nullable bool and is passed through unchanged.
            this.ActiveChartGroup.ToggleZooming(zoomingToggleBtn.IsChecked);
        }

        private void ResetZooming_Click(object sender, RoutedEventArgs e)
        {
            if (this.ActiveChartGroup == null)
                return;

            // Invalidating the axes is how the active group's zoom is reset.
            this.ActiveChartGroup.InvalidateAxes();
        }

        private void SetDefaultZoomingStatus()
        {
            if (this.ActiveChartGroup != null)
            {
                // Called whenever a new group is bound, so the toggle shows that group's zooming
                // mode.
                this.zoomingToggleBtn.IsChecked = this.ActiveChartGroup.IsInZoomingMode;
            }
        }

        private void PointerType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.ActiveChartGroup == null)
                return;

            // A newly selected item's Tag sets the pointer type. A change that only removes an
            // item reselects the removed one, so the list always keeps a selection.
            if (e.AddedItems.Count > 0)
            {
                this.ActiveChartGroup.SetPointer((PointerType)(e.AddedItems[0] as Control).Tag);
            }
            else
            {
                (sender as ListBox).SelectedItem = e.RemovedItems[0];
            }
        }

        /// <summary>
        /// Selects the first item whose Tag equals pointerType. When no item matches, the loop ends
        /// with the index equal to the number of items.
        /// </summary>
        internal void RefreshPointerTypeListSelection(PointerType pointerType)
        {
            if (this.pointerTypesList.HasItems)
            {
                int selectedIndex = 0;
                foreach (Object item in pointerTypesList.Items)
                {
                    if ((PointerType)(item as Control).Tag == pointerType)
                    {
                        break;
                    }
                    selectedIndex++;
                }
                pointerTypesList.SelectedIndex = selectedIndex;
            }
        }

        private void ResetDrawings_Click(object sender, RoutedEventArgs e)
        {
            // Resetting means switching to the cursor, which also clears both drawing menus in
            // SetDrawing.
            this.SetDrawing(Markers.Base.DrawingType.Cursor);
        }

        private void UndoDrawing_Click(object sender, RoutedEventArgs e)
        {
            // Drawing and instrument changes have separate undo and redo stacks, matching the four
            // counts in ChartGroup_UndoRedoChanged.
            this.ActiveChartGroup.ChartDrawingUndo();
        }

        private void RedoDrawing_Click(object sender, RoutedEventArgs e)
        {
            this.ActiveChartGroup.ChartDrawingRedo();
        }

        private void UndoInstrument_Click(object sender, RoutedEventArgs e)
        {
            this.ActiveChartGroup.InstrumentUndo();
        }

        private void RedoInstrument_Click(object sender, RoutedEventArgs e)
        {
            this.ActiveChartGroup.InstrumentRedo();
        }

        /// <summary>
        /// One click handler for the whole toolbar, dispatching on the sender. The main list
        /// buttons add unfiltered lists with a null filter, while their drop-down items go through
        /// the *Presenter_Click handlers with a market prefix.
        /// </summary>
        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender == this.addChartBtn)
            {
                AddChart();
            }
            else if (sender == this.addSheetBtn)
            {
                AddWorksheet();
            }
            else if (sender == this.addTradesPresenterBtn)
            {
                AddTradesList(null);
            }
            else if (sender == this.addSummaryPresenterBtn)
            {
                AddSummary(null);
            }
            else if (sender == this.addSummaryTop10PresenterBtn)
            {
                AddSummaryTop10(null);
            }
            else if (sender == this.addSummaryWorst10PresenterBtn)
            {
                AddSummaryWorst10(null);
            }
            else if (sender == this.addRSSBtn)
            {
                AddRSS();
            }
            else if (sender == this.closeAllSheet)
            {
                CloseAllSheet();
            }
            else if (sender == this.defaultSettingsButton)
            {
              DefaultSettingsWindow settingsWindow = new DefaultSettingsWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen };
              settingsWindow.ShowDialog();
              settingsWindow.Owner = this;
              // After the modal settings dialog returns, every sheet reapplies the default
              // settings.
              RefreshByDefaultSettings();
            }
            else if (sender == this.aboutBtn)
            {
              About aboutWindow = new About(this);
              aboutWindow.ShowDialog();
            }

            else if (sender == this.worksheetOptionLoadBtn)
            {
                // Loading a file first closes all sheets without asking and refreshes the docker,
                // then restores from the chosen file; the UI is disabled around the restore.
                OpenFileDialog openDialog = new OpenFileDialog();
                openDialog.InitialDirectory = LocalRestorePoint.WorkingDir;
                openDialog.FileName = "";
                openDialog.DefaultExt = PersistencyStrings.LocalSecurityCopyExtension;
                openDialog.Filter = String.Format(UIMessages.WorksheetDefaultExtensionFilters, openDialog.DefaultExt);
                openDialog.Multiselect = false;

                if (openDialog.ShowDialog() == true)
                {
                    viewModel.BusyIndicatorContent = UIMessages.IndicatorMessage_RestorePoint_Restore;
                    viewModel.DisableUI = true;
                    CloseAllSheet(true);
                    workbookDocker.Refresh();

                    string fileName = openDialog.FileName;
                    if (fileName != string.Empty)
                    {
                        viewModel.ManualSecurityRestore(fileName);
                    }

                    viewModel.DisableUI = false;
                }
            }
            else if (sender == this.worksheetOptionsSaveBtn)
            {
                // Quick save writes to the working directory under a name built from the current
                // UTC file time in 100-nanosecond ticks, so each save gets a new file name.
                string fileName = LocalRestorePoint.WorkingDir + @"\restorePoint_" + DateTime.Now.ToFileTimeUtc() + PersistencyStrings.LocalSecurityCopyExtension;
                viewModel.ManualSecurityBackup(GatherLayoutInfo(), fileName);
            }
            else if (sender == this.worksheetOptionSaveAsBtn)
            {
                // Save As writes the same layout dictionary as the quick save, to a path the user
                // chooses.
                SaveFileDialog openDialog = new SaveFileDialog();
                openDialog.FileName = "";
                openDialog.DefaultExt = PersistencyStrings.LocalSecurityCopyExtension;
                openDialog.Filter = String.Format(UIMessages.WorksheetDefaultExtensionFilters, openDialog.DefaultExt);
                openDialog.InitialDirectory = LocalRestorePoint.WorkingDir;

                if (openDialog.ShowDialog() == true)
                {
                    string fileName = openDialog.FileName;

                    if (fileName != string.Empty)
                    {
                        viewModel.ManualSecurityBackup(GatherLayoutInfo(), fileName);
                    }
                }
            }
        }

        private void RefreshByDefaultSettings()
        {
            // Only sheets docked as documents are refreshed.
            foreach (DockableWindow rootWindow in workbookDocker.GetAllWindows(DockSituation.Document))
            {
                if (rootWindow is SheetDocument)
                {
                    SheetDocument sheet = rootWindow as SheetDocument;
                    sheet.RefreshAllTradesList();
                    sheet.RefreshAllZoomAnimated();
                    sheet.RefreshAllIndicatorgroupHeightProprotion();
                    sheet.RefreshAllBadge();
                }
            }
        }

        /// <summary>
        /// Applies the same per-window teardown as Worksheet_Closing to every document-docked
        /// sheet, after one confirmation that suppressMessage skips. Afterwards, whatever the
        /// answer, a document container without a SplitContainer gets a new one holding
        /// workbookGroup.
        /// </summary>
        private void CloseAllSheet(bool suppressMessage = false)
        {
            MessageBoxResult result = MessageBoxResult.Yes;

            if (!suppressMessage)
            {
                result = MessageBox.Show(UIMessages.AllWorksheetClosingWarningText, UIMessages.AllWorksheetClosingWarningHeader, MessageBoxButton.YesNo);
            }
            
            if (result == MessageBoxResult.Yes)
            {
                foreach (DockableWindow rootWindow in workbookDocker.GetAllWindows(DockSituation.Document))
                {
                    if (rootWindow is SheetDocument)
                    {
                        SheetDocument sheet = rootWindow as SheetDocument;

                        foreach (DockableWindow window in sheet.contentDocker.GetAllWindows())
                        {
                            if (window is DocumentWindow)
                            {
                                DocumentWindow documentWindow = window as DocumentWindow;

                                if (documentWindow.DataContext is IListenerViewModel)
                                {
                                    (documentWindow.DataContext as IListenerViewModel).Unsubscribe();
                                }

                                if (documentWindow is ChartDocument)
                                {
                                    (documentWindow as ChartDocument).Cleanup();
                                    sheet.viewModel.RemoveCharting(documentWindow.Guid);
                                }
                                else if (documentWindow is TradesDocument)
                                {
                                    sheet.viewModel.RemoveTrades(documentWindow.Guid);
                                }
                                else if (documentWindow is OffersDocument)
                                {
                                    sheet.viewModel.RemoveOffers(documentWindow.Guid);
                                }
                                else if (documentWindow is SummaryDocument)
                                {
                                    sheet.viewModel.RemoveSummary(documentWindow.Guid);
                                }
                                else if (documentWindow is SummaryTop10Document)
                                {
                                    sheet.viewModel.RemoveSummaryTop10(documentWindow.Guid);
                                }
                                else if (documentWindow is SummaryWorst10Document)
                                {
                                    sheet.viewModel.RemoveSummaryWorst10(documentWindow.Guid);
                                }
                            }
                        }

                        // Detached before Close, so closing does not ask again for each sheet.
                        sheet.Closing -= Worksheet_Closing;
                        viewModel.RemoveWorksheet(sheet.DataContext as WorksheetViewModel);
                        sheet.Close();
                        sheet.Remove();
                        sheet = null;
                    }
                }
            }

            // Runs even when the user answered No, restoring the container's structure if its
            // content is not a SplitContainer.
            SplitContainer sc = this.workbookDocker.DocumentContainer.Content as SplitContainer;
            if (sc == null)
            {
                sc = new SplitContainer();
                this.workbookDocker.DocumentContainer.Content = sc;
                if (!sc.Children.Contains(this.workbookGroup))
                {
                    sc.Children.Add(this.workbookGroup);
                }
            }
        }

      private void AddTradesPresenter_Click(object sender, RoutedEventArgs e)
      {
          // Tag holds the market prefix set in FillMarketLists; the drop-down is closed after the
          // list has been added. The three handlers below follow the same pattern.
          MenuItem item = sender as MenuItem;
          if (item != null)
          {
              AddTradesList(item.Tag as string);
          }
          addTradesPresenterBtn.IsOpen = false;
      }

      private void AddSummaryPresenter_Click(object sender, RoutedEventArgs e)
      {
          MenuItem item = sender as MenuItem;
          if (item != null)
          {
              AddSummary(item.Tag as string);
          }
          addSummaryPresenterBtn.IsOpen = false;
      }

      private void AddSummaryTop10Presenter_Click(object sender, RoutedEventArgs e)
      {
          MenuItem item = sender as MenuItem;
          if (item != null)
          {
              AddSummaryTop10(item.Tag as string);
          }
          addSummaryTop10PresenterBtn.IsOpen = false;
      }

      private void AddSummaryWorst10Presenter_Click(object sender, RoutedEventArgs e)
      {
          MenuItem item = sender as MenuItem;
          if (item != null)
          {
              AddSummaryWorst10(item.Tag as string);
          }
          addSummaryWorst10PresenterBtn.IsOpen = false;
      }

      private void TickerTree_TickerTreeMouseDoubleClick(object sender, TickerTreeEventArgs e)
      {
        // Double-clicking a ticker always opens a new chart for it in the active sheet; the ticker
        // is looked up by id through the view model.
        Markers.Compatibility.Charting.TickerItem selectedTickerItem = viewModel.GetTickerItemById(e.SelectedTicker.Id);
        SheetDocument activeSheet = GetActiveWorksheet();
        ChartingViewModel chartingViewModel = activeSheet.AddChart(selectedTickerItem);
        chartingViewModel.Subscribe(viewModel);
      }

      /// <summary>
      /// Drops act only on the last active chart of the active sheet. A ticker dropped on a chart
      /// that already has one asks first: Continue adds a new chart and targets it, Cancel ignores
      /// the drop, and any other result replaces the existing chart's ticker. A dropped strategy
      /// adapter builds a new Strategy on the chart and restores it from PersistencyAdapter.Copy of
      /// that adapter.
      /// </summary>
      private void DocumentContainer_Drop(object sender, DragEventArgs e)
      {
        SheetDocument activeSheet = GetActiveWorksheet();

        if (activeSheet.contentDocker.LastActiveWindow is ChartDocument)
        {
          ChartDocument cd = activeSheet.contentDocker.LastActiveWindow as ChartDocument;

          if (e.Data.GetData(typeof(Markers.Compatibility.Charting.TickerTreeItem)) is Markers.Compatibility.Charting.TickerTreeItem)
          {
            if (cd.ChartGroup.ActiveTicker != null)
            {
              TickerConfirmDialog dialog = new TickerConfirmDialog { WindowStartupLocation = WindowStartupLocation.CenterScreen };
              dialog.ShowDialog();

              switch (dialog.TickerConfirmDialogResult)
              {
                case TickerConfirmDialogResult.Continue:
                  activeSheet.AddChart().Subscribe(viewModel);
                  // The drop target is read again from the sheet's last active window after the
                  // new chart has been added.
                  cd = activeSheet.contentDocker.LastActiveWindow as ChartDocument;
                  break;
                case TickerConfirmDialogResult.Cancel:
                  return;
              }
            }

            Markers.Compatibility.Charting.TickerTreeItem ticker = (Markers.Compatibility.Charting.TickerTreeItem)e.Data.GetData(typeof(Markers.Compatibility.Charting.TickerTreeItem));
            Markers.Compatibility.Charting.TickerItem selectedTickerItem = viewModel.GetTickerItemById(ticker.Id);
            cd.ChartGroup.ActiveTicker = selectedTickerItem;
          }
          else if (e.Data.GetData(typeof(PersistencyAdapter)) is PersistencyAdapter)
          {
            // The strategy, its indicators and series, and the strategy control are initialized
            // before the adapter is assigned and restored.
            cd.ChartGroup.Strategy = new Strategy(cd.ChartGroup);
            cd.ChartGroup.Strategy.CreateIndicatorsAndSeries();            
            cd.strategyControl.StrategyInitialize();
            PersistencyAdapter adapter = (PersistencyAdapter)e.Data.GetData(typeof(PersistencyAdapter));
            cd.ChartGroup.Strategy.Adapter = PersistencyAdapter.Copy(adapter);
            cd.ChartGroup.Strategy.RestoreFromAdapter();
          }
        }
      }

      /// <summary>
      /// A drag with the left button pressed starts a move only when a saved strategy, not a group,
      /// is selected; DocumentContainer_Drop receives it as PersistencyAdapter data.
      /// </summary>
      private void TreeView_MouseMove(object sender, MouseEventArgs e)
      {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
          if (this.strategyTreeView.SelectedItem != null)
          {
            if (this.strategyTreeView.SelectedItem is PersistencyAdapter)
            {
              DragDrop.DoDragDrop(this, this.strategyTreeView.SelectedItem, DragDropEffects.Move);
            }
          }
        }
      }

      /// <summary>
      /// After confirmation, Delete removes the selected strategy from the first group that holds
      /// it, or removes the selected group from StrategyGroups.
      /// </summary>
      private void strategyTreeView_KeyDown(object sender, KeyEventArgs e)
      {
        if (e.Key == Key.Delete)
        {
          if (this.strategyTreeView.SelectedItem != null)
          {
            if (this.strategyTreeView.SelectedItem is PersistencyAdapter)
            {
              PersistencyAdapter selectedStrategy = this.strategyTreeView.SelectedItem as PersistencyAdapter;
              
              if (MessageBox.Show("Törli a kijelölt stratégiát?", "Stratégia törlése", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
              {
                bool success = false;

                foreach (var item in viewModel.StrategyGroups)
                {
                  foreach (var child in item.Children)
                  {
                    if (selectedStrategy == child)
                    {
                      item.Children.Remove(child);
                      success = true;
                      // Leaving the inner loop right after Remove keeps the modified collection
                      // from being enumerated again, which would throw.
                      break;
                    }
                  }

                  if (success)
                  {
                      return;
                  }
                }
              }
            }
            else if (this.strategyTreeView.SelectedItem is StrategyTreeItemGroup)
            {
              if (MessageBox.Show("Törli a kijelölt csoportot?", "Csoport törlése", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
              {
                StrategyTreeItemGroup selectedGroup = this.strategyTreeView.SelectedItem as StrategyTreeItemGroup;
                viewModel.StrategyGroups.Remove(selectedGroup);
              }
            }
          }
        }
      }

      private void Window_Closed(object sender, EventArgs e)
      {
        // The notification window is separate from the main window and is closed explicitly here;
        // its flag is set before Close runs.
        this.notifiactionsWindow.IsApplicationClosing = true;
        this.notifiactionsWindow.Close();
      }
        #endregion
    }
}
