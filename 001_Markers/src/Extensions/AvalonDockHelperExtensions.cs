using System;
using System.Windows;
using System.Windows.Threading;

namespace Markers.Extensions
{
	/// <summary>
	/// Refreshing of UI
	/// </summary>
	public static class AvalonDockHelperExtensions
	{
		/// <summary>
		/// Empty delegate for refresh UI action
		/// </summary>
		private static Action emptyDelegate = delegate { };

		/// <summary>
		/// Refreshes the UI element.
		/// </summary>
		/// <param name="uiElement">The UI element.</param>
		public static void Refresh(this UIElement uiElement)
		{
			uiElement.Dispatcher.Invoke(DispatcherPriority.Render, emptyDelegate);
		}
	}
}
