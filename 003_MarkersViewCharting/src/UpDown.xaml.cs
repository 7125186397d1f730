/*
 * Numeric spinner control: a text box edits a double Value that is kept between Min and Max. Each
 * typed character is checked against the mask and spliced into the text, replacing any selection.
 * The text is then clamped, reformatted and written back with the caret moved to match. The
 * resulting TextChanged parses the text into Value and raises ValueChanged. Up_Click and
 * Down_Click step Value by Increment and raise the same event, and leaving the box empty or below
 * Min resets it to Min.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace Markers.View.Charting
{
	public partial class UpDown : UserControl
	{
		public delegate void ValueChangedEvenetHandler(object sender);
		public event ValueChangedEvenetHandler ValueChanged;

		#region DependencyProperties

		public static readonly DependencyProperty IncrementProperty =
			DependencyProperty.Register("Increment",
										  typeof(double),
										  typeof(UpDown),
										  new UIPropertyMetadata(1.0));

		[Category("Markers Settings")]
		public double Increment {
			get { return (double)GetValue(IncrementProperty); }
			set { SetValue(IncrementProperty, value); }
		}

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value",
										typeof(double),
										typeof(UpDown),
										new UIPropertyMetadata(1.0));

		[Category("Markers Settings")]
		public double Value {
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public static readonly DependencyProperty MaxProperty =
			DependencyProperty.Register("Max",
										  typeof(double),
										  typeof(UpDown),
										  new UIPropertyMetadata(100.0));

		[Category("Markers Settings")]
		public double Max {
			get { return (double)GetValue(MaxProperty); }
			set { SetValue(MaxProperty, value); }
		}

		public static readonly DependencyProperty MinProperty =
			DependencyProperty.Register("Min",
										typeof(double),
										typeof(UpDown),
										new UIPropertyMetadata(1.0));

		[Category("Markers Settings")]
		public double Min {
			get { return (double)GetValue(MinProperty); }
			set { SetValue(MinProperty, value); }
		}

		public static readonly DependencyProperty DigitsProperty =
			DependencyProperty.Register("Digits",
										typeof(int),
										typeof(UpDown),
										new UIPropertyMetadata(0));

		[Category("Markers Settings")]
		public int Digits {
			get { return (int)GetValue(DigitsProperty); }
			set { SetValue(DigitsProperty, value); }
		}

		public static readonly DependencyProperty ValueMaskTypeProperty =
			DependencyProperty.Register("ValueMaskType",
										typeof(MaskType),
										typeof(UpDown),
										new UIPropertyMetadata(MaskType.Integer, OnValueMaskTypePropertyChanged));

		[Category("Markers Settings")]
		public MaskType ValueMaskType {
			get { return (MaskType)GetValue(ValueMaskTypeProperty); }
			set { SetValue(ValueMaskTypeProperty, value); }
		}

		#endregion

		/// <summary>
		/// Runs only when ValueMaskType actually changes, so switching to Integer resets Digits to
		/// 0, but assigning Integer again leaves Digits untouched.
		/// </summary>
		private static void OnValueMaskTypePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			UpDown upDown = source as UpDown;
			upDown.OnValueMaskTypeChanged((MaskType)e.NewValue);
		}

		private void OnValueMaskTypeChanged(MaskType maskType)
		{
			if (maskType == MaskType.Integer) {
				Digits = 0;
			}
		}

		#region Constructors

		public UpDown()
		{
			InitializeComponent();
			ValueBox.DataContext = this;
			ValueBox.LostFocus += ValueBox_LostFocus;
			ValueBox.PreviewTextInput += ValueBox_PreviewTextInput;
			ValueBox.TextChanged += ValueBox_TextChanged;

		}

		#endregion

		#region UI Element Methods

		private void ValueBox_LostFocus(object sender, RoutedEventArgs e)
		{
			double typed;
			if (ValueBox.Text == string.Empty || Double.TryParse(ValueBox.Text, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out typed) && typed < Min) {

				// An emptied box, or a number left below Min, falls back to Min with Digits
				// decimals; for example, Min 1 and Digits 2 give "1.00".
				ValueBox.Text = Min.ToString("F" + Digits, NumberFormatInfo.InvariantInfo);
			}
		}

		/// <summary>
		/// Copies the text into Value only when it parses and does not end in the decimal
		/// separator, so typing "2." leaves Value alone until a digit follows; ValueChanged fires
		/// only when the parsed number differs from Value.
		/// </summary>
		private void ValueBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			double val;
			if (Double.TryParse(ValueBox.Text, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out val)) {
				if (ValueBox.Text[ValueBox.Text.Length - 1] != NumberFormatInfo.InvariantInfo.NumberDecimalSeparator[0] && Value != val) {
					Value = val;
					if (ValueChanged != null) {
						ValueChanged(this);
					}
				}
			}
		}

		/// <summary>
		/// Builds the whole new text itself and always marks the input handled, so the box never
		/// inserts the character on its own; rejected characters are marked handled too and are
		/// dropped.
		/// </summary>
		private void ValueBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			bool isValid = IsSymbolValid(ValueMaskType, e.Text);
			e.Handled = !isValid;
			if (isValid) {
				int caretIndex = ValueBox.CaretIndex;
				string text = ValueBox.Text;
				bool negativeHandled = false;
				int selectionLength = 0;

				// A selection is deleted first and the caret moved to its start, so the typed
				// character replaces it.
				if (ValueBox.SelectionLength > 0) {

					text = text.Substring(0, ValueBox.SelectionStart) + text.Substring(ValueBox.SelectionStart + ValueBox.SelectionLength);
					caretIndex = ValueBox.SelectionStart;
				}

				double tmp;
				// A decimal separator moves rather than adds: existing separators are removed, and
				// a 0 is supplied before a separator at the start or right after a leading minus.
				// At the end, "0" is appended and selected, so "12" with the caret at 2 becomes
				// "12.0" with the 0 selected, ready to be overwritten.
				if (e.Text == NumberFormatInfo.InvariantInfo.NumberDecimalSeparator) {
					int index;
					while (true) {
						index = text.IndexOf(NumberFormatInfo.InvariantInfo.NumberDecimalSeparator);
						if (index == -1) {
							break;
						}

						text = text.Substring(0, index) + text.Substring(index + 1);

						if (caretIndex > index) {
							caretIndex--;
						}
					}
					if (caretIndex == 0) {
						text = "0" + text;
						caretIndex++;
					}
					else if (caretIndex == 1) {
						if (string.Empty + text[0] == NumberFormatInfo.InvariantInfo.NegativeSign) {
							text = NumberFormatInfo.InvariantInfo.NegativeSign + "0" + text.Substring(1);
							caretIndex++;
						}
					}
					if (caretIndex == text.Length) {
						selectionLength = 1;
						negativeHandled = true;
						text = text + NumberFormatInfo.InvariantInfo.NumberDecimalSeparator + "0";
						caretIndex++;
					}
				}
				else if (e.Text == NumberFormatInfo.InvariantInfo.NegativeSign) {
					negativeHandled = true;
					if (ValueBox.Text.Contains(NumberFormatInfo.InvariantInfo.NegativeSign)) {
						text = text.Replace(NumberFormatInfo.InvariantInfo.NegativeSign, string.Empty);
						if (caretIndex != 0) {
							caretIndex--;
						}
					}
					else {
						text = NumberFormatInfo.InvariantInfo.NegativeSign + ValueBox.Text;
						caretIndex++;
					}
				}
				// Any other accepted character is inserted at the caret.
				if (!negativeHandled) {
					text = text.Substring(0, caretIndex) +
								  e.Text +
								  (caretIndex < text.Length ?
								  text.Substring(caretIndex) : string.Empty);
					caretIndex++;
				}
				// Text that parses is clamped to Min and Max and reformatted; a positive number that
				// more digits can still bring up to Min is left for now, so with Min 6 and Max 36
				// "12" can be typed. Decimal masks use "F"+Digits; for example, 2.5 with Digits 1
				// gives "2.5".
				if (Double.TryParse(text, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out tmp)) {
					tmp = ValidateLimits(tmp > 0 && tmp * 10 <= Max ? Double.NaN : Min, Max, tmp);

					if (ValueMaskType == MaskType.Decimal) {
						string format = "F" + Digits;
						text = tmp.ToString(format, NumberFormatInfo.InvariantInfo);
					}
					else {
						text = tmp.ToString();
					}
				}

				// Leading zeros are dropped unless a decimal separator follows, so "007" becomes
				// "7" while "0.5" stays; the caret moves left with each removed zero.
				while (text.Length > 1 && text[0] == '0') {
					if (string.Empty + text[1] == NumberFormatInfo.InvariantInfo.NumberDecimalSeparator) {
						break;
					}
					text = text.Substring(1);
					if (caretIndex > 0) {
						caretIndex--;
					}
				}
				// The same applies after a leading minus: "-05" becomes "-5", but "-0.5" is kept.
				while (text.Length > 2) {
					if (string.Empty + text[0] == NumberFormatInfo.InvariantInfo.NegativeSign && text[1] == '0') {
						if (string.Empty + text[2] != NumberFormatInfo.InvariantInfo.NumberDecimalSeparator) {
							text = NumberFormatInfo.InvariantInfo.NegativeSign + text.Substring(2);
							if (caretIndex > 1) {
								caretIndex--;
							}
						}
						else {
							break;
						}
					}
					else {
						break;
					}
				}
				// Reformatting can shorten the text, so the caret is kept within it before being
				// written back.
				if (caretIndex > text.Length) {
					caretIndex = text.Length;
				}

				// Assigning Text raises TextChanged, which is where Value gets updated.
				ValueBox.Text = text;
				ValueBox.CaretIndex = caretIndex;
				ValueBox.SelectionStart = caretIndex;
				ValueBox.SelectionLength = selectionLength;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Steps only when the result stays within Max and never clamps, so with Value 99.5,
		/// Increment 1 and Max 100 nothing changes; Down_Click does the same against Min.
		/// </summary>
		private void Up_Click(object sender, RoutedEventArgs e)
		{
			if (Value + Increment <= Max) {
				Value = Value + Increment;
				if (ValueChanged != null) {
					ValueChanged(this);
				}
			}
		}

		private void Down_Click(object sender, RoutedEventArgs e)
		{
			if (Value - Increment >= Min) {
				Value = Value - Increment;
				if (ValueChanged != null) {
					ValueChanged(this);
				}
			}
		}

		#endregion

		#region Hellp Methods

		/// <summary>
		/// The negative sign passes for both masks and the decimal separator only for Decimal; any
		/// other string must consist of digits alone.
		/// </summary>
		private static bool IsSymbolValid(MaskType mask, string str)
		{
			switch (mask) {
				case MaskType.Integer:
					if (str == NumberFormatInfo.InvariantInfo.NegativeSign) {
						return true;
					}
					break;
				case MaskType.Decimal:
					if (str == NumberFormatInfo.InvariantInfo.NumberDecimalSeparator
						|| str == NumberFormatInfo.InvariantInfo.NegativeSign) {
						return true;
					}
					break;
				default:
					break;
			}
			if (mask.Equals(MaskType.Integer) || mask.Equals(MaskType.Decimal)) {
				foreach (char c in str) {
					if (!Char.IsDigit(c)) {
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// A NaN bound turns that side of the check off; Double.Equals treats NaN as equal to NaN,
		/// which these tests rely on where == would not.
		/// </summary>
		private static double ValidateLimits(double min, double max, double value)
		{
			if (!min.Equals(Double.NaN) && value < min) {
				return min;
			}
			if (!max.Equals(Double.NaN) && value > max) {
				return max;
			}
			return value;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Digits is set after the mask, so the given digits stay in force even when switching to
		/// Integer has just reset them to 0.
		/// </summary>
		public void SetMinMaxIncrementMask(double min, double max, double increment, int digits, MaskType mask)
		{
			Min = min;
			Max = max;
			Increment = increment;
			ValueMaskType = mask;
			Digits = digits;
		}

		public enum MaskType
		{
			Integer, Decimal
		}

		#endregion
	}
}
