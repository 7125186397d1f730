using System;
using Markers.Base;

namespace Markers.Model.Infrastructure
{
	/// <summary>
	/// Argument from GetData event
	/// </summary>
	public class GetDataEventArgs : EventArgs
	{
		/// <summary>
		/// Ticket name
		/// </summary>
		public string TickerName
		{
			get;
			set;
		}

		/// <summary>
		/// Interval
		/// </summary>
		public Interval Interval
		{
			get;
			set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GetDataEventArgs"/> class.
		/// </summary>
		/// <param name="tickerName">Name of the ticker.</param>
		/// <param name="interval">The interval.</param>
		public GetDataEventArgs(string tickerName, Interval interval)
		{
			TickerName = tickerName;
			Interval = interval;
		}
	}

	/// <summary>
	/// Argument from GetDataAborted event
	/// </summary>
	public class GetDataAbortedEventArgs : EventArgs
	{
		/// <summary>
		/// Ticket name
		/// </summary>
		public string TickerName
		{
			get;
			set;
		}

		/// <summary>
		/// Interval
		/// </summary>
		public Interval Interval
		{
			get;
			set;
		}

		/// <summary>
		/// Warning type
		/// </summary>
		public GetDataWarningType? Type
		{
			get;
			set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GetDataAbortedEventArgs"/> class.
		/// </summary>
		/// <param name="tickerName">Name of the ticker.</param>
		/// <param name="interval">The interval.</param>
		/// <param name="type">The type.</param>
		public GetDataAbortedEventArgs(string tickerName, Interval interval, GetDataWarningType? type)
		{
			TickerName = tickerName;
			Interval = interval;
			Type = type;
		}
	}
}
