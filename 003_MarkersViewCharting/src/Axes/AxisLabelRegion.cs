/*
 * Holds the run of axis positions from StartPos to EndPos that one DateTime label covers, along
 * with the axis scale it needs. The pixel properties convert those positions to screen x through
 * ChartConversions, after shifting them by axisMin. The + operator joins neighbouring regions into
 * one wider region.
 */
using System;
using System.Windows;
using Markers.View.Charting.Extensions;

namespace Markers.View.Charting.Axes
{
	internal class AxisLabelRegion
	{
		private float axisValueLength;

		private float drawAreaWidth;

		private float axisMin;

		public DateTime Value { get; set; }

        public int StartPos { get; private set; }

        public float EndPos { get; private set; }

		public AxisLabelRegion(DateTime value, int startPos, float endPos, float axisValueLength, float drawAreaWidth, float axisMin)
		{
			this.Value = value;
			this.StartPos = startPos;
			this.EndPos = endPos;
			this.axisValueLength = axisValueLength;
			this.drawAreaWidth = drawAreaWidth;
			this.axisMin = axisMin;
		}

		//ширина в пикселах
	    public float PixelWidth
		{
			get
			{
                // Measures from StartPos - 1 to EndPos, so a region whose start equals its end
                // still covers one position step instead of zero.
                return ConvertToScreenX(EndPos) - ConvertToScreenX(StartPos - 1);
			}
		}

		float ConvertToScreenX(float x)
		{
			return ChartConversions.ConvertToScreenX(x - axisMin, axisValueLength, drawAreaWidth);
		}

		//положение левой границы метки в пикселях
		public float PixelPos
		{
			get
			{
				return ConvertToScreenX(StartPos);
			}
		}

		//положение правой границы метки в пикселах
		public float PixelEndPos
		{
			get
			{
				// Built from PixelPos and PixelWidth rather than by converting EndPos on its own.
				return PixelPos + PixelWidth;
			}
		}

		/// <summary>
		/// The result keeps the left operand's Value, StartPos and scale and takes EndPos from the
		/// right one: (start 3, end 5) + (start 6, end 9) gives start 3, end 9. A null left operand
		/// yields a copy of the right one.
		/// </summary>
		public static AxisLabelRegion operator+(AxisLabelRegion xLabelRect1, AxisLabelRegion xLabelRect2)
		{
			if (xLabelRect1 == null)
				return new AxisLabelRegion(xLabelRect2.Value, xLabelRect2.StartPos, xLabelRect2.EndPos, xLabelRect2.axisValueLength, xLabelRect2.drawAreaWidth, xLabelRect2.axisMin);
			return new AxisLabelRegion(xLabelRect1.Value, xLabelRect1.StartPos, xLabelRect2.EndPos, xLabelRect1.axisValueLength, xLabelRect1.drawAreaWidth, xLabelRect1.axisMin);
		}
	}
}
