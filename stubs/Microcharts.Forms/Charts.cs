// Stands in for Microcharts (charts and entries) and Microcharts.Forms (ChartView): the charts keep
// their entries and settings; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;

namespace Microcharts
{
    public enum PointMode { None, Circle, Square }
    public enum Orientation { Horizontal, Vertical }

    /// <summary>One value of a chart, with its labels and colours.</summary>
    public class Entry
    {
        public Entry(float value) { Value = value; }
        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
        public SKColor TextColor { get; set; } = SKColors.Gray;
    }

    public abstract class Chart
    {
        private float? maxValue;

        public IEnumerable<Entry> Entries { get; set; } = Enumerable.Empty<Entry>();
        public SKColor BackgroundColor { get; set; } = SKColors.White;
        public float LabelTextSize { get; set; } = 16;
        public float Margin { get; set; } = 20;

        /// <summary>Top of the value scale: the value set, else the largest entry (at least 0).</summary>
        public float MaxValue
        {
            get => maxValue ?? (Entries ?? Enumerable.Empty<Entry>()).Select(e => e.Value).DefaultIfEmpty(0).Max(v => Math.Max(0, v));
            set => maxValue = value;
        }
    }

    public class DonutChart : Chart
    {
        /// <summary>Radius of the hole as a fraction (0..1) of the donut's radius.</summary>
        public float HoleRadius { get; set; } = 0.5f;
    }

    public class PointChart : Chart
    {
        public PointMode PointMode { get; set; } = PointMode.Circle;
        public float PointSize { get; set; } = 14;
        public Orientation LabelOrientation { get; set; } = Orientation.Horizontal;
        public Orientation ValueLabelOrientation { get; set; } = Orientation.Horizontal;
    }
}

namespace Microcharts.Forms
{
    /// <summary>A view that shows the bound Chart (here: keeps it).</summary>
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty =
            BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart Chart { get => (Chart)GetValue(ChartProperty); set => SetValue(ChartProperty, value); }
    }
}
