/*
 * Shows clickable help markers over the visible elements of the active window that carry an
 * automation help text, and opens a draggable popup with XAML help content when a marker is
 * clicked. One shared instance is reached through Instance. CheckInput switches ActiveWindow when
 * the help key comes from another window and then toggles guidance mode, which walks the window's
 * visual tree and creates or reopens one HelpAdorner per element. Window activation, deactivation,
 * resize and move events hide, reshow or rebuild the markers. The current popup is kept in
 * ActiveHelpItem until the deactivate key, a new click or a reset closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Markers.Help
{
	public class BuiltInHelpManager
	{
		/// <summary>
		/// Created lazily on the first read of Instance; the lock there ensures that concurrent
		/// first reads still create only one object.
		/// </summary>
		protected static volatile BuiltInHelpManager instance = null;
		private static readonly object syncLocker = new object();

		// Für Help-Text-Anzeige.
		private MouseButtonEventHandler mouseHandler;
		/// <summary>
		/// The delegates are created once in the constructor and kept in fields so that the same
		/// instances can later be removed with -=, as SetActiveWindow and ResetHelpItem do.
		/// </summary>
		private MouseButtonEventHandler mouseDownHandler;
		private MouseButtonEventHandler mouseUpHandler;
		private MouseEventHandler mouseMoveHandler;

		// Für Fensterzustandsänderung.
		private EventHandler activationHandler;
		private EventHandler deactivationHandler;
		private SizeChangedEventHandler sizeChangedHandler;
		private EventHandler locationChangedHandler;
		
		// Für Help-Text-Anzeige.
		private List<HelpAdorner> adorners;
		// Für Fensterzustandsänderungen.
		private Window activeWindow;
		// Allgemein: Wiederverwendbare Variablen.
		private readonly string resourceUriMask;
		/// <summary>
		/// The mouse-down handler sets this and the mouse-up handler clears it. oldMousePosition
		/// holds the last screen point, so each move adds only the change since the previous event.
		/// </summary>
		private bool isDragging;
		private Point oldMousePosition;

		public static BuiltInHelpManager Instance
		{
			get
			{
				lock (syncLocker)
				{
					if (instance == null)
					{
						instance = new BuiltInHelpManager();
					}
					return instance;
				}
			}
		}

		public Key HelpKey { get; set; }

		public Key DeactivateActiveItemKey { get; set; }

		/// <summary>
		/// Only ToggleHelpAdorners changes this flag. Resize, move, activation and AddSubTree
		/// rebuild markers only while it is true.
		/// </summary>
		public bool IsGuidanceActive { get; private set; }

		public Popup ActiveHelpItem { get; private set; }

		public Window ActiveWindow
		{
			get
			{
				return activeWindow;
			}
			// Goes through SetActiveWindow so that the window event subscriptions move to the new
			// window.
			private set
			{
				SetActiveWindow(value);
			}
		}

		#region Construction
		private BuiltInHelpManager()
		{
			HelpKey = Key.F1;
			DeactivateActiveItemKey = Key.Back;
			mouseHandler = Adorner_MouseDown;
			activationHandler = Window_Activated;
			deactivationHandler = Window_Deactivated;
			sizeChangedHandler = Window_SizeChanged;
			locationChangedHandler = Window_LocationChanged;
			mouseDownHandler = ActiveHelpItem_MouseLeftButtonDown;
			mouseUpHandler = ActiveHelpItem_MouseLeftButtonUp;
			mouseMoveHandler = ActiveHelpItem_MouseMove;
			adorners = new List<HelpAdorner>();
			// The {0} placeholder receives the element's help text. For example, help text "Start"
			// loads /Markers;component/View/Help/HelpContent/Start.xaml as a relative URI.
			resourceUriMask = @"/Markers;component/View/Help/HelpContent/{0}.xaml";
		}
		#endregion

		#region Eventhandler-Implementierungen.
		private void Window_LocationChanged(object sender, EventArgs e)
		{
			UpdateAdornerPositions();
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateAdornerPositions();
		}

		private void Window_Activated(object sender, EventArgs e)
		{
			SetHelpVisibility(true);
		}

		/// <summary>
		/// Hides markers and the popup but keeps ActiveHelpItem, so Window_Activated can open the
		/// same popup again.
		/// </summary>
		private void Window_Deactivated(object sender, EventArgs e)
		{
			SetHelpVisibility(false);
		}

		private void Adorner_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// The marker's Tag holds the help text stored by AddHelpAdorners and its
			// PlacementTarget holds the element, so the new popup is centred on that element.
			HelpAdorner adorner = sender as HelpAdorner;

			// Closes and detaches the previous popup first, so only one help popup is tracked at a
			// time.
			ResetHelpItem();

			//Das Anzeigen eines neuen Popup-Controls:
			Popup popup = new Popup
			{
				AllowsTransparency = true,
				PopupAnimation = PopupAnimation.Fade,
				PlacementTarget = adorner.PlacementTarget,
				Placement = PlacementMode.Center,
				IsOpen = true,
				Child = new Frame { Source = new Uri(String.Format(resourceUriMask, (string)adorner.Tag), UriKind.Relative) }
			};

			popup.MouseLeftButtonDown += mouseDownHandler;
			popup.MouseMove += mouseMoveHandler;
			popup.MouseLeftButtonUp += mouseUpHandler;

			ActiveHelpItem = popup;
		}
		#endregion

		#region Steurung eines aktiven Popup-HelpItems.

		private void ActiveHelpItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			isDragging = false;
			// Releases the capture taken on mouse-down, which ends the drag even when the button
			// is released outside the popup.
			ActiveHelpItem.Child.ReleaseMouseCapture();
		}

		private void ActiveHelpItem_MouseMove(object sender, MouseEventArgs e)
		{
			if (!isDragging)
			{
				return;
			}
			// Both points are in screen coordinates relative to activeWindow. For example, a move
			// from (100,50) to (110,45) adds 10 to HorizontalOffset and -5 to VerticalOffset.
			Point newPoint = activeWindow.PointToScreen(e.GetPosition(activeWindow));
			Vector diff = newPoint - oldMousePosition;
			oldMousePosition = newPoint;

			ActiveHelpItem.HorizontalOffset += diff.X;
			ActiveHelpItem.VerticalOffset += diff.Y;
		}

		private void ActiveHelpItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			isDragging = true;
			oldMousePosition = activeWindow.PointToScreen(e.GetPosition(activeWindow));
			// Capturing the mouse on the popup's content keeps move events arriving when the
			// pointer briefly leaves the popup during a fast drag.
			ActiveHelpItem.Child.CaptureMouse();
		}
		#endregion

		#region Steuerung von Fluent-MDI-Child-Fenstern.

		/// <summary>
		/// Adds or removes markers for content that is attached or detached while guidance is on;
		/// while guidance is off these calls do nothing.
		/// </summary>
		public void AddSubTree(UIElement element)
		{
			if (IsGuidanceActive)
			{
				AddHelpAdorners(element);
			}
		}

		public void RemoveSubTree(UIElement element)
		{
			if (IsGuidanceActive)
			{
				ResetHelpAdorners((DependencyObject)element);
			}
		}
		#endregion

		#region Adorner-Mechanismen:

		#region HelpAdorner hinzufügen.
		public void ToggleHelpAdorners()
		{
			ToggleHelpAdorners(false);
		}

		/// <summary>
		/// With no active window nothing changes, not even IsGuidanceActive. When guidance is
		/// turned off, the open popup is also detached unless justHide is true.
		/// </summary>
		private void ToggleHelpAdorners(bool justHide)
		{
			if (activeWindow == null)
			{
				return;
			}
			IsGuidanceActive = !IsGuidanceActive;

			if (IsGuidanceActive)
			{
				AddHelpAdorners(activeWindow.Content as DependencyObject);
			}
			else
			{
				ResetHelpAdorners(!justHide);
			}
		}

		/// <summary>
		/// If guidance was on for the old window, it is switched off first, which closes its
		/// markers and popup. The markers are then detached and dropped because they point at the
		/// old window's elements. newWindow must not be null, since its events are subscribed
		/// without a check.
		/// </summary>
		private void SetActiveWindow(Window newWindow)
		{
			if (activeWindow != null)
			{
				if (IsGuidanceActive)
				{
					ToggleHelpAdorners();
				}

				//Clean-Up des alten Fensters.
				adorners.ForEach(a => { a.MouseDown -= mouseHandler; });
				adorners.Clear();

				activeWindow.Activated -= activationHandler;
				activeWindow.Deactivated -= deactivationHandler;
				activeWindow.SizeChanged -= sizeChangedHandler;
				activeWindow.LocationChanged -= locationChangedHandler;
			}

			activeWindow = newWindow;

			activeWindow.Activated += activationHandler;
			activeWindow.Deactivated += deactivationHandler;
			activeWindow.SizeChanged += sizeChangedHandler;
			activeWindow.LocationChanged += locationChangedHandler;
		}

		/// <summary>
		/// Works depth-first, handling children before their parent, and still visits the children
		/// of an element that is not visible. An element that already has a marker gets it
		/// reopened, so repeated calls keep at most one marker per element.
		/// </summary>
		private void AddHelpAdorners(DependencyObject obj)
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				AddHelpAdorners(child);
			}

			//Recursion-Anker: Nur wenn das DependencyObject-Child auch ein UIElement ist, wird ein HelpAdorner hinzugefügt.
			UIElement objUI = obj as UIElement;
			if (objUI != null && objUI.Visibility == Visibility.Visible)
			{
				string helpUri = AutomationProperties.GetHelpText(obj);
				if (!String.IsNullOrEmpty(helpUri))
				{
					HelpAdorner current = adorners.FirstOrDefault(p => p.PlacementTarget == objUI);
					if (current == null)
					{
						HelpAdorner newAdorner = new HelpAdorner
						{
							AllowsTransparency = true,
							PopupAnimation = PopupAnimation.Fade,
							PlacementTarget = objUI,
							Placement = PlacementMode.Center,
							IsOpen = true,
							Tag = helpUri
						};
						adorners.Add(newAdorner);

						//Eventhandler zum Anzeigen von Help-Texten.
						newAdorner.MouseDown += Adorner_MouseDown;
					}
					else
					{
						current.IsOpen = true;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Only closes the markers; they stay in the list, so AddHelpAdorners can reopen them.
		/// </summary>
		private void ResetHelpAdorners(bool removeHelpItem = true)
		{
			adorners.ForEach(p => p.IsOpen = false);
			ResetHelpItem(removeHelpItem);
		}

		/// <summary>
		/// Unlike the overload above, this removes the subtree's markers from the list. It also
		/// closes the popup when that popup belongs to an element in the subtree.
		/// </summary>
		private void ResetHelpAdorners(DependencyObject obj)
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				ResetHelpAdorners(child);
			}

			UIElement objUI = obj as UIElement;
			if (objUI != null)
			{
				HelpAdorner current = adorners.FirstOrDefault(p => p.PlacementTarget == objUI);
				if (current != null)
				{
					current.IsOpen = false;
					adorners.Remove(current);
				}
				if (ActiveHelpItem != null && ActiveHelpItem.PlacementTarget == objUI)
				{
					ResetHelpItem();
				}
			}
		}

		/// <summary>
		/// With remove set to false the popup is only closed; its handlers and reference stay, so
		/// it can be reopened later.
		/// </summary>
		private void ResetHelpItem(bool remove = true)
		{
			if (ActiveHelpItem != null)
			{
				ActiveHelpItem.IsOpen = false;

				if (remove)
				{
					ActiveHelpItem.MouseLeftButtonDown -= mouseDownHandler;
					ActiveHelpItem.MouseMove -= mouseMoveHandler;
					ActiveHelpItem.MouseLeftButtonUp -= mouseUpHandler;

					ActiveHelpItem = null;
				}
			}
		}
		#endregion

		public void CheckInput(Window target, KeyEventArgs e)
		{
			if (e.Key == HelpKey)
			{
				e.Handled = true;

				if (Instance.ActiveWindow != target)
				{
					ActiveWindow = target;
				}
				Instance.ToggleHelpAdorners();
			}
			else if (e.Key == DeactivateActiveItemKey)
			{
				ResetHelpItem();
			}
		}

		public Window TryGetActiveWindow()
		{
			// Returns null when no window reports IsActive. SingleOrDefault throws if more than
			// one does.
			return Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
		}

		private void SetHelpVisibility(bool isOpen)
		{
			if (isOpen)
			{
				if (IsGuidanceActive)
				{
					AddHelpAdorners(activeWindow.Content as DependencyObject);
				}
				if (ActiveHelpItem != null)
				{
					ActiveHelpItem.IsOpen = true;
				}
			}
			else
			{
				ResetHelpAdorners(false);
			}
		}

		/// <summary>
		/// Markers are closed and opened again so that they are placed anew at their targets'
		/// current positions. Elements that have gained help text since the last pass also get
		/// markers.
		/// </summary>
		internal void UpdateAdornerPositions()
		{
			if (IsGuidanceActive)
			{
				ResetHelpAdorners(false);
				AddHelpAdorners(activeWindow.Content as DependencyObject);
				if (ActiveHelpItem != null)
				{
					ActiveHelpItem.IsOpen = true;
				}
			}
		}
	}
}
