/*
 * Lets the user pick one of five line dash styles from a combo box and keeps the SelectedDashStyle
 * dependency property and the combo box selection in step in both directions. The constructor
 * fills the combo box with one dash pattern per style, in a fixed order. The index order 0 to 4
 * (Solid, Dash, Dot, DashDot, DashDotDot) must stay the same in three places: the constructor, the
 * property-changed callback and GetDashStyle.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Markers.View.Charting
{
    /// <summary>
    /// DashStylesControl class
    /// </summary>
    public partial class DashStylesControl : UserControl
    {
        /// <summary>
        /// SelectedDashStyle DependencyProperty
        /// </summary>
        [System.ComponentModel.Category("Markers Settings")]
        public DashStyle SelectedDashStyle
        {
            get { return (DashStyle)GetValue(SelectedDashStyleProperty); }
            set { SetValue(SelectedDashStyleProperty, value); }
        }
        /// <summary>
        /// <see cref="SelectedDashStyleProperty">SelectedDashStyle</see> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SelectedDashStyleProperty =
            DependencyProperty.Register
            (
                "SelectedDashStyle",
                typeof(DashStyle),
                typeof(DashStylesControl),
                new UIPropertyMetadata(null, SelectedDashStyleChanged)
            );

        /// <summary>
        /// Selected DashStyle has Changed
        /// </summary>
        private static void SelectedDashStyleChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        { 
            // A null value, or any style that is not one of the five DashStyles values, matches no
            // branch below and leaves the current combo box selection as it is.
            var newDashStyle = (DashStyle)e.NewValue;
            var DashStylesControl = dependencyObject as DashStylesControl;
            if (DashStylesControl != null)
            {
                // Setting SelectedIndex here raises SelectionChanged. The handler then reads back
                // the same style and finds it equal, so the property is not set again.
                if (newDashStyle == DashStyles.Solid)
                    DashStylesControl.comboBox.SelectedIndex = 0;
                else if (newDashStyle == DashStyles.Dash)
                    DashStylesControl.comboBox.SelectedIndex = 1;
                else if (newDashStyle == DashStyles.Dot)
                    DashStylesControl.comboBox.SelectedIndex = 2;
                else if (newDashStyle == DashStyles.DashDot)
                    DashStylesControl.comboBox.SelectedIndex = 3;
                else if (newDashStyle == DashStyles.DashDotDot)
                    DashStylesControl.comboBox.SelectedIndex = 4;    
            }
        }

        /// <summary>
        /// dash styles dictionary
        /// </summary>
        protected Dictionary<DashStyle, int> dashStylesDictionary = new Dictionary<DashStyle, int>();

        /// <summary>
        /// Ctor initialize components and adds possible DashStyles
        /// </summary>
        public DashStylesControl()
        {
            InitializeComponent();
            comboBox.DataContext = this;
            // The handler is attached before the items are added. Adding items does not by itself
            // move SelectedIndex away from -1.
            comboBox.SelectionChanged += comboBox_SelectionChanged;
            // Each item is only the dash array for its pattern, not a DashStyle. The item's
            // position is what maps it to a style through GetDashStyle.
            comboBox.Items.Add(new DoubleCollection(GenerateArray(DashStyles.Solid)));
            comboBox.Items.Add(new DoubleCollection(GenerateArray(DashStyles.Dash)));
            comboBox.Items.Add(new DoubleCollection(GenerateArray(DashStyles.Dot)));
            comboBox.Items.Add(new DoubleCollection(GenerateArray(DashStyles.DashDot)));
            comboBox.Items.Add(new DoubleCollection(GenerateArray(DashStyles.DashDotDot)));
        }

        /// <summary>
        /// DashStyle Combo box selection changed event handler
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the selection is cleared, the index is -1. GetDashStyle turns that into Solid.
            var selectedIndex = comboBox.SelectedIndex;
            // This guard stops a redundant set when the change came from SelectedDashStyleChanged,
            // so the callback and this handler do not trigger each other again.
            if (SelectedDashStyle != GetDashStyle(selectedIndex))
                SelectedDashStyle = GetDashStyle(selectedIndex);
        }

        /// <summary>
        /// Generates a dash style to DoubleCollection, that is needed for DashStyle
        /// <see cref="DashStyle">DashStyle</see>
        /// </summary>
        private double[] GenerateArray(DashStyle dashStyle)
        {
            // Solid keeps this empty array, which means a continuous line with no gaps. The other
            // cases alternate dash and gap lengths, which WPF measures in multiples of the pen
            // thickness.
            var array = new double[0];
            if (dashStyle == DashStyles.Dash)
            {
                array = new double[2];
                array[0] = 4;
                array[1] = 4;
            }
            else if (dashStyle == DashStyles.Dot)
            {
                array = new double[2];
                array[0] = 1;
                array[1] = 1;
            }
            else if (dashStyle == DashStyles.DashDot)
            {
                // DashDot is a dash of 4, a gap of 2, a dot of 1, then a gap of 2, and the pattern
                // repeats.
                array = new double[4];
                array[0] = 4;
                array[1] = 2;
                array[2] = 1;
                array[3] = 2;
            }
            else if (dashStyle == DashStyles.DashDotDot)
            {
                array = new double[6];
                array[0] = 4;
                array[1] = 2;
                array[2] = 1;
                array[3] = 2;
                array[4] = 1;
                array[5] = 2;
            }
            return array;
        }

        /// <summary>
        /// gets a dash style
        /// <see cref="DashStyle">DashStyle</see>
        /// </summary>
        /// <returns>dashstyle with known index</returns>
        private DashStyle GetDashStyle(int index)
        {
            // Index 0, -1 and any index outside 1 to 4 all give Solid. For example, a cleared
            // selection (-1) selects Solid.
            DashStyle dashStyle = DashStyles.Solid; ;
            switch (index)
            {
                case 1:
                    dashStyle = DashStyles.Dash;
                    break;
                case 2:
                    dashStyle = DashStyles.Dot;
                    break;
                case 3:
                    dashStyle = DashStyles.DashDot;
                    break;
                case 4:
                    dashStyle = DashStyles.DashDotDot;
                    break;
            }
            return dashStyle;
        }
    }
}
