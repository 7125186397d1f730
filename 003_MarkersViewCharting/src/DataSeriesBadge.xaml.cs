using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Markers.Persistency;
using Markers.View.Charting.UserControls;
using Markers.View.Charting.Extensions;
using System.Linq;
using System;

namespace Markers.View.Charting
{
    /// <summary>
    /// DataSeriesBadge class
    /// </summary>
    public partial class DataSeriesBadge : IPersistencyAdapterProvider<DataSeriesBadge.PersistencyAdapter>
    {
        /// <summary>
        /// is this a minimal size badge
        /// </summary>
        private bool isMinimalSizeDataSeriesBadge;

        /// <summary>
        /// adapter for persistency - represents the serialized object
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// BadgeBackground [DependencyProperty]
        /// </summary>
        public SolidColorBrush BadgeBackground
        {
            get { return (SolidColorBrush)GetValue(BadgeBackgroundProperty); }
            set { SetValue(BadgeBackgroundProperty, value); }
        }
        /// <summary>
        /// <see cref="BadgeBackgroundProperty">BadgeBackground</see> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty BadgeBackgroundProperty =
            DependencyProperty.Register
            (
                "BadgeBackground",
                typeof(SolidColorBrush),
                typeof(DataSeriesBadge),
                new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(94, 155, 180)), OnBadgeBackgroundPropertyChanged)
            );

        /// <summary>
        /// callback function for BadgeBackgroundProperty
        /// </summary>
        private static void OnBadgeBackgroundPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((DataSeriesBadge)source).OnBadgeBackgroundChanged();

        /// <summary>
        /// behaviour after on BadgeBackgroundProperty Changed
        /// </summary>
        private void OnBadgeBackgroundChanged() => SetBorderBackground();

        /// <summary>
        /// Transparency [DependencyProperty]
        /// </summary>
        public byte Transparency
        {
            get { return (byte)GetValue(TransparencyProperty); }
            set { SetValue(TransparencyProperty, value); }
        }
        /// <summary>
        /// <see cref="TransparencyProperty">Transparency</see> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty TransparencyProperty =
            DependencyProperty.Register
            (
                "Transparency",
                typeof(byte),
                typeof(DataSeriesBadge),
                new UIPropertyMetadata((byte)70, OnTransparencyPropertyChanged)
            );

        /// <summary>
        /// callback function for TransparencyProperty
        /// </summary>
        private static void OnTransparencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((DataSeriesBadge)source).OnTransparencyChanged();

        /// <summary>
        /// behaviour after on TransparencyProperty Changed
        /// </summary>
        private void OnTransparencyChanged() => SetBorderBackground();

        /// <summary>
        /// IsVisibleFrame [DependencyProperty]
        /// </summary>
        public bool IsVisibleFrame
        {
            get { return (bool)GetValue(IsVisibleFrameProperty); }
            set { SetValue(IsVisibleFrameProperty, value); }
        }
        /// <summary>
        /// <see cref="IsVisibleFrameProperty">IsVisibleFrame</see> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsVisibleFrameProperty =
            DependencyProperty.Register
            (
                "IsVisibleFrame",
                typeof(bool),
                typeof(DataSeriesBadge),
                new UIPropertyMetadata(true, OnIsVisibleFramePropetyChanged)
            );

        /// <summary>
        /// callback function for IsVisibleFrameProperty
        /// </summary>
        private static void OnIsVisibleFramePropetyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((DataSeriesBadge)source).OnIsVisibleFrameChanged((bool)e.NewValue);

        /// <summary>
        /// behaviour after on IsVisibleFramePropertyProperty Changed
        /// </summary>
        private void OnIsVisibleFrameChanged(bool isVisible) => border.BorderThickness = isVisible ? new Thickness(1) : new Thickness(0);


        /// <summary>
        /// IsVisibleLastPrice [DependencyProperty]
        /// </summary>
        public bool IsVisibleLastPrice
        {
            get { return (bool)GetValue(IsVisibleLastPriceProperty); }
            set { SetValue(IsVisibleLastPriceProperty, value); }
        }
        /// <summary>
        /// <see cref="IsVisibleLastPriceProperty">IsVisibleLastPrice</see> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsVisibleLastPriceProperty =
            DependencyProperty.Register
            (
                "IsVisibleLastPrice",
                typeof(bool),
                typeof(DataSeriesBadge),
                new UIPropertyMetadata(true, OnIsVisibleLastPricePropertyChanged)
            );

        /// <summary>
        /// callback function for IsVisibleLastPriceProperty
        /// </summary>
        private static void OnIsVisibleLastPricePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((DataSeriesBadge)source).OnIsVisibleLastPriceChanged();

        /// <summary>
        /// behaviour after on IsVisibleLastPriceProperty Changed
        /// </summary>
        private void OnIsVisibleLastPriceChanged() => pricePanel.Visibility = IsVisibleLastPrice ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Ctor initializes components and Deafult settings
        /// </summary>
        public DataSeriesBadge()
        {
            // InitializeComponent must run first, because the change callbacks below touch border
            // and pricePanel, which are null until then.
            InitializeComponent();
            InitializeSeriesTypes();
            // A callback runs only when the new value differs from the current one, so a setting
            // equal to the registered default leaves the related element as declared in XAML.
            // BadgeBackground and Transparency both feed SetBorderBackground, so a change to
            // either recomputes the full colour.
            BadgeBackground = DefaultSettings.Instance.BadgeBgColor;
            Transparency = DefaultSettings.Instance.BadgeTransparency;
            IsVisibleFrame = DefaultSettings.Instance.BadgeIsVisibleFrame;
            IsVisibleLastPrice = DefaultSettings.Instance.BadgeIsVisibleLastPrice;
        }

        /// <summary>
        /// Sets Border background
        /// </summary>
        private void SetBorderBackground()
        {
            // Only the RGB of BadgeBackground is used. Its own alpha and Opacity are replaced by
            // the value derived from Transparency.
            var BrushR = BadgeBackground.Color.R;
            var BrushG = BadgeBackground.Color.G;
            var BrushB = BadgeBackground.Color.B;
            // Transparency is read as a percentage from 0 to 100 and inverted into alpha. 0 gives
            // 255 (opaque) and 100 gives 0. The default 70 gives 255*30/100 = 76.5, which the cast
            // truncates to 76.
            var BrushOpacity = (byte)(255 * -(Transparency - 100d) / 100d);

            // A new brush is built each time, so the BadgeBackground brush itself is never
            // modified.
            border.Background = new SolidColorBrush(Color.FromArgb(BrushOpacity, BrushR, BrushG, BrushB));
        }

        /// <summary>
        /// Initializes SeriesTypes combo box
        /// </summary>
        private void InitializeSeriesTypes()
        {
            var enumToFriendlyNameDictionary = new System.Collections.Generic.Dictionary<SeriesType, string>();
            // GetValues returns every member value, so two enum members sharing a value would make
            // Add throw on the duplicate key.
            foreach (var value in ((SeriesType[])(System.Enum.GetValues(typeof(SeriesType)))).ToList())
            {
                enumToFriendlyNameDictionary.Add(value, value.FriendlyName());
            }
            SeriesTypesComboBox.ItemsSource = enumToFriendlyNameDictionary;
        }

        /// <summary>
        /// minimal size button button click
        /// </summary>
        private void MinimalSizeButton_Click(object sender, RoutedEventArgs e) => SetMinimalOrNormalSize(true);

        /// <summary>
        /// normal size button button click
        /// </summary>
        private void NormalSizeButton_Click(object sender, RoutedEventArgs e) => SetMinimalOrNormalSize(false);

        /// <summary>
        /// Sets to Minimal or to Normal DataSeriesBadge
        /// </summary>
        /// <param name="isMinimalSize">is minimal size</param>
        private void SetMinimalOrNormalSize(bool isMinimalSize)
        {
            if (isMinimalSize) // setting as minimal size
            {
                // The expander is closed before being hidden, so it reappears closed after
                // returning to normal size. The normal branch never re-expands it.
                if (expander.IsExpanded)
                    expander.IsExpanded = false;

                MinimalSizeInfo.Visibility = Visibility.Visible;
                // Exactly one of MinimalSizeButton and NormalSizeButton is visible at a time, and
                // it offers the switch to the other state.
                MinimalSizeButton.Visibility = Visibility.Collapsed;
                NormalSizeButton.Visibility = Visibility.Visible;
                expander.Visibility = Visibility.Collapsed;
            }
            else             // setting as normal size
            {
                MinimalSizeInfo.Visibility = Visibility.Collapsed;
                MinimalSizeButton.Visibility = Visibility.Visible;
                NormalSizeButton.Visibility = Visibility.Collapsed;
                expander.Visibility = Visibility.Visible;
            }

            // The flag is recorded last. It is the only badge state written to the adapter.
            isMinimalSizeDataSeriesBadge = isMinimalSize;
        }

        /// <summary>
        /// Updates the adapter
        /// </summary>
        public void UpdateAdapter()
        {
            // The adapter is created on first use and then reused. Only the minimal-size flag is
            // copied; colour, transparency, frame and last-price settings are not stored in it.
            if (Adapter == null)
                Adapter = new PersistencyAdapter();
            Adapter.IsMinimalSizeDataSeriesBadge = isMinimalSizeDataSeriesBadge;
        }

        /// <summary>
        /// Creates an adapter from this object and returns it
        /// </summary>
        public PersistencyAdapter CreateAdapter() => new PersistencyAdapter
        {
            IsMinimalSizeDataSeriesBadge = isMinimalSizeDataSeriesBadge,
        };

        /// <summary>
        /// Restores the current object from the passed adapter
        /// </summary>
        public void RestoreFromAdapter()
        {
            // A missing adapter restores normal size. SetMinimalOrNormalSize is always called, so
            // panel visibilities match the flag even when it did not change.
            isMinimalSizeDataSeriesBadge = Adapter != null && Adapter.IsMinimalSizeDataSeriesBadge;
            SetMinimalOrNormalSize(isMinimalSizeDataSeriesBadge);
        }

        /// <summary>
        /// PersistencyAdapter class
        /// </summary>
        [XmlType (TypeName = "DataSeriesBadgeAdapter")]
        public class PersistencyAdapter : Persistency.PersistencyAdapter
        {
            /// <summary>
            /// bool which represents if this is minimal size badge
            /// </summary>
            [SerializationTarget]
            public bool IsMinimalSizeDataSeriesBadge { get; set; }
        }
    }

}
