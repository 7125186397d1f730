/*
 * Holds the persisted application settings, and each public setter stores its value and sets State
 * to PersistencyState.Changed. The password is kept only in encrypted form: StringPassword
 * encrypts plain text into Password on set and decrypts the stored field on get. Password itself
 * reads as empty unless RememberPassword is true. Token builds the token file path under the local
 * application data folder on first use and caches it. GetMainWindowState copies the main window's
 * state, monitor index, size and offsets into MainWindowState.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Markers.Extensions;
using Markers.Persistency;
using Markers.View;
using Markers.View.Charting.Resources;
using Application = System.Windows.Application;
using DataObject = Markers.Persistency.DataObject;
using Point = System.Drawing.Point;

namespace Markers.Model
{
	public class AppConfig : DataObject
	{
		/// <summary>
		/// pass phrase for encrypting/decrypting the stored password
		/// </summary>
		private const string PasswordKey = "<password-key>";

		/// <summary>
		/// application data directory path
		/// </summary>
		private static string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

		/// <summary>
		/// store  token
		/// </summary>
		private static string token = String.Empty;

		private int selectedPort;
		private string userName;
		private string stringPassword;
		private string password;
		private bool rememberPassword;
		private MainWindowState mainWindowState;

		/// <summary>
		/// Gets the path of the token file, creating its directory when missing.
		/// </summary>
		/// <value>The token file path.</value>
		internal static string Token
		{
			get
			{
				// The first call builds the path, creates the storage directory if needed and
				// appends the file name. Later calls return the cached path.
				if(token.Equals(string.Empty))
				{
					token = Path.Combine(appDataPath, PersistencyStrings.FileStorageDir);

					if(!Directory.Exists(token))
					{
						Directory.CreateDirectory(token);
					}

					token = Path.Combine(token, PersistencyStrings.FileStorageToken);
				}

				return token;
			}
		}

		public int SelectedPort
		{
			get { return selectedPort; }
			set
			{
				selectedPort = value;
				State = PersistencyState.Changed;
			}
		}
		public string UserName
		{
			get { return userName; }
			set
			{
				userName = value;
				State = PersistencyState.Changed;
			}
		}

		/// <summary>
		/// string buffer for encrypting/decrypting   
		/// </summary>
		internal string StringPassword
		{
			set
			{
				stringPassword = value;
				// The value goes through the Password setter, so this also marks State Changed and
				// stores the Base64 ciphertext.
				Password = stringPassword.Encrypt(PasswordKey);
			}

			get
			{
				// This reads the private field rather than Password, so it decrypts even when
				// RememberPassword is false. A null or empty stored value returns empty without
				// calling Decrypt.
				stringPassword = password == null || password == string.Empty ? string.Empty : password.Decrypt(PasswordKey);
				return stringPassword;
			}
		}

		public string Password
		{
			get
			{
				// With RememberPassword off, readers get an empty string while the encrypted value
				// stays in the field.
				if(!RememberPassword)
				{
					return string.Empty;
				}

				return password;
			}

			set
			{
				password = value;
				State = PersistencyState.Changed;
			}
		}

		public bool RememberPassword
		{
			get { return rememberPassword; }
			set
			{
				rememberPassword = value;
				State = PersistencyState.Changed;
			}
		}

		public MainWindowState MainWindowState
		{
			get { return mainWindowState; }
			set
			{
				mainWindowState = value;
				State = PersistencyState.Changed;
			}
		}

	    public AppConfig()
		{
			// Assigning through the property already marks State Changed during construction.
			MainWindowState = new MainWindowState();
		}

		private void GetMainWindowState()
		{
            var window = (Application.Current.MainWindow as MainWindow);
            
            MainWindowState.WindowState = window.WindowState;

            var intPtr = new WindowInteropHelper(window).Handle;
            var currScreen = Screen.FromHandle(intPtr);
            
            // This finds the position of the window's screen in Screen.AllScreens. If no screen
            // matches, MonitorNumber keeps its previous value.
            for (var i = 0; i < Screen.AllScreens.Count(); i++)
            {
                if (currScreen.Equals(Screen.AllScreens[i]))
                {
                    MainWindowState.MonitorNumber = i;
                    break;
                }
            }

            // These write to the MainWindowState object directly, not through AppConfig's setter,
            // so State is not marked Changed.
            MainWindowState.Width = window.Width;
            MainWindowState.Height = window.Height;
            // Offsets are measured from the screen's working area and made positive by Math.Abs.
            // For example, a working-area Left of 1920 and a window Left of 2020 give Left 100.
            MainWindowState.Top = Math.Abs(currScreen.WorkingArea.Top - window.Top);
            MainWindowState.Left = Math.Abs(currScreen.WorkingArea.Left - window.Left);
		}
	}
}
