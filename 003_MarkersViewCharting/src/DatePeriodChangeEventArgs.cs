/*
 * Event data for a step on a date range: which part moves (the whole period, its start or its end)
 * and in which direction. Both values are fixed by the constructor; only subclasses can reassign
 * them.
 */
using System;

namespace Markers.View.Charting
{
	public class DatePeriodChangeEventArgs : EventArgs
	{
		#region Properties
		
		public MoveTarget Target { get; protected set; }
		public ChangeDirection Direction { get; protected set; }

		#endregion
		

		#region Constructors

		public DatePeriodChangeEventArgs(MoveTarget target, ChangeDirection direction)
		{
			Target = target;
			Direction = direction;
		}
		
		#endregion


		#region Inner Types

		public enum MoveTarget
		{
			Period,
			Start,
			End
		}

		/// <summary>
		/// ComplexChart turns Left into a step of -1 and Right into +1.
		/// </summary>
		public enum ChangeDirection
		{
			Left,
			Right
		}

		#endregion
	}
}
