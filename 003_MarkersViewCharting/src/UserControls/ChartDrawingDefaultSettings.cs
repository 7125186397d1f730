using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Markers.Base;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.UserControls
{
    /// <summary>
    /// The default settings of one drawing type, saved with DefaultSettings. A new drawing of the
    /// type takes its colour, line width, Fibonacci levels, text font and alignment from here.
    /// </summary>
    public class ChartDrawingDefaultSettings
    {
        /// <summary>
        /// Starts from the application's drawing colour and font resources (DrawingsDefaultColor,
        /// FontFamily), a line width of 1 (for text, the 12 pixel font size), the HVTA default of 4
        /// square roots and the usual Fibonacci levels; 0 and 1 are always drawn, so they are not
        /// in the list.
        /// </summary>
        public ChartDrawingDefaultSettings(DrawingType type)
        {
            Type = type;
            Adapter = new PersistencyAdapter();
            Color = IndicatorDefaultSettings.ResourceBrush(UILabelFormats.DrawingsDefaultColor, Colors.Blue);
            BaseLineWidth = type == DrawingType.Text ? 12 : 1;
            string fontFamily = Application.Current != null ? Application.Current.TryFindResource(UILabelFormats.FontFamily) as string : null;
            FontFamily = new FontFamily(string.IsNullOrEmpty(fontFamily) ? "Verdana" : fontFamily);
            SquareRootLevel = 4;
            Alignment = DrawElementTextHorizontalAlignment.Right;
            switch (type)
            {
                case DrawingType.Fibonacci:
                case DrawingType.FibonacciVertical:
                    PercentList = new List<float> { 0.236f, 0.382f, 0.5f, 0.618f };
                    break;
                case DrawingType.FibonacciExtension:
                    PercentList = new List<float> { 0.618f, 1.618f, 2.618f };
                    break;
                default:
                    PercentList = new List<float>();
                    break;
            }
        }

        public DrawingType Type { get; set; }

        public SolidColorBrush Color { get; set; }

        public float BaseLineWidth { get; set; }

        /// <summary>
        /// Levels as fractions, e.g. 0.618 for 61.8 percent, in ascending order.
        /// </summary>
        public List<float> PercentList { get; set; }

        public bool IsRightExtension { get; set; }

        public FontFamily FontFamily { get; set; }

        public bool IsBold { get; set; }

        public bool IsItalic { get; set; }

        public int SquareRootLevel { get; set; }

        public DrawElementTextHorizontalAlignment Alignment { get; set; }

        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// The brush is saved as a colour string, the font as its family name, the levels as a copy.
        /// </summary>
        public void UpdateAdapter()
        {
            Adapter.Type = Type;
            Adapter.ColorString = Color?.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.PercentList = PercentList != null ? new List<float>(PercentList) : null;
            Adapter.IsRightExtension = IsRightExtension;
            Adapter.FontFamily = FontFamily?.Source;
            Adapter.IsBold = IsBold;
            Adapter.IsItalic = IsItalic;
            Adapter.SquareRootLevel = SquareRootLevel;
            Adapter.Alignment = Alignment;
        }

        /// <summary>
        /// A colour, font or level list saved as null, and a width or square-root level saved as 0,
        /// keep the current values.
        /// </summary>
        public void RestoreFromAdapter()
        {
            Type = Adapter.Type;
            if (Adapter.ColorString != null)
                Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            if (Adapter.BaseLineWidth != 0)
                BaseLineWidth = Adapter.BaseLineWidth;
            if (Adapter.PercentList != null)
                PercentList = new List<float>(Adapter.PercentList);
            IsRightExtension = Adapter.IsRightExtension;
            if (!string.IsNullOrEmpty(Adapter.FontFamily))
                FontFamily = new FontFamily(Adapter.FontFamily);
            IsBold = Adapter.IsBold;
            IsItalic = Adapter.IsItalic;
            if (Adapter.SquareRootLevel != 0)
                SquareRootLevel = Adapter.SquareRootLevel;
            Alignment = Adapter.Alignment;
        }

        [XmlType(TypeName = "ChartDrawingDefaultSettingsAdapter")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public DrawingType Type { get; set; }

            [SerializationTarget]
            public string ColorString { get; set; }

            [SerializationTarget]
            public float BaseLineWidth { get; set; }

            [SerializationTarget]
            public List<float> PercentList { get; set; }

            [SerializationTarget]
            public bool IsRightExtension { get; set; }

            [SerializationTarget]
            public string FontFamily { get; set; }

            [SerializationTarget]
            public bool IsBold { get; set; }

            [SerializationTarget]
            public bool IsItalic { get; set; }

            [SerializationTarget]
            public int SquareRootLevel { get; set; }

            [SerializationTarget]
            public DrawElementTextHorizontalAlignment Alignment { get; set; }
        }
    }
}
