// Stands in for DevExpress gauges (DevExpress.Web.ASPxGauges.*, DevExpress.XtraGauges.*): ASPxGaugeControl
// holds circular gauges (read from a layout XML file) with their scales, background layers and labels, and
// renders each scale as an HTML meter with its value and the labels' texts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DevExpress.Web.ASPxGauges.Base;
using DevExpress.Web.ASPxGauges.Gauges;
using DevExpress.Web.ASPxGauges.Gauges.Circular;
using DevExpress.XtraGauges.Core.Model;

namespace DevExpress.XtraGauges.Core.Model
{
    public enum LabelOrientation { LeftToRight, RightToLeft, TopToBottom, BottomToTop }
}

namespace DevExpress.XtraGauges.Core.Base
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.XtraGauges.Core.Drawing
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.XtraGauges.Base
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.Web.ASPxGauges.Base
{
    /// <summary>A gauge of a gauge control.</summary>
    public interface IGauge
    {
        string Name { get; set; }
    }

    public class GaugeCollection : Collection<IGauge> { }
}

namespace DevExpress.Web.ASPxGauges.Gauges
{
    public class LabelComponent
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public LabelOrientation TextOrientation { get; set; }
    }
}

namespace DevExpress.Web.ASPxGauges.Gauges.Circular
{
    public class ArcScaleComponent
    {
        public ArcScaleComponent() { MaxValue = 100; }
        public string Name { get; set; }
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public float Value { get; set; }
    }

    public class ArcScaleBackgroundLayerComponent
    {
        public string Name { get; set; }
        public string ShapeType { get; set; }
    }

    public class CircularGauge : IGauge
    {
        readonly List<ArcScaleBackgroundLayerComponent> backgroundLayers = new List<ArcScaleBackgroundLayerComponent>();
        readonly List<ArcScaleComponent> scales = new List<ArcScaleComponent>();
        readonly List<LabelComponent> labels = new List<LabelComponent>();

        public string Name { get; set; }
        public List<ArcScaleBackgroundLayerComponent> BackgroundLayers { get { return backgroundLayers; } }
        public List<ArcScaleComponent> Scales { get { return scales; } }
        public List<LabelComponent> Labels { get { return labels; } }
    }
}

namespace DevExpress.Web.ASPxGauges
{
    /// <summary>
    /// A gauge control. RestoreLayoutFromXml reads a layout such as
    /// &lt;Gauges&gt;&lt;CircularGauge Name="g"&gt;&lt;BackgroundLayer ShapeType="x"/&gt;&lt;ArcScale MinValue="0" MaxValue="100" Value="0"/&gt;&lt;Label Text="t"/&gt;&lt;/CircularGauge&gt;&lt;/Gauges&gt;.
    /// </summary>
    public class ASPxGaugeControl : WebControl
    {
        readonly GaugeCollection gauges = new GaugeCollection();

        public ASPxGaugeControl() : base(HtmlTextWriterTag.Div) { }

        public GaugeCollection Gauges { get { return gauges; } }
        public bool AutoLayout { get; set; }

        /// <summary>
        /// Reads only a simple layout of circular gauges and their background layers, arc scales
        /// and labels, and never sets a label's TextOrientation, so every restored label stays
        /// LeftToRight; DevExpress instead restores a full saved layout of every gauge kind and its
        /// properties.
        /// </summary>
        public void RestoreLayoutFromXml(string path)
        {
            var root = XDocument.Load(path).Root;
            gauges.Clear();
            foreach (var element in root.DescendantsAndSelf("CircularGauge"))
            {
                var gauge = new CircularGauge { Name = (string)element.Attribute("Name") };
                foreach (var layer in element.Elements("BackgroundLayer"))
                    gauge.BackgroundLayers.Add(new ArcScaleBackgroundLayerComponent { Name = (string)layer.Attribute("Name"), ShapeType = (string)layer.Attribute("ShapeType") });
                foreach (var scale in element.Elements("ArcScale"))
                    gauge.Scales.Add(new ArcScaleComponent
                    {
                        Name = (string)scale.Attribute("Name"),
                        MinValue = (float?)scale.Attribute("MinValue") ?? 0,
                        MaxValue = (float?)scale.Attribute("MaxValue") ?? 100,
                        Value = (float?)scale.Attribute("Value") ?? 0
                    });
                foreach (var label in element.Elements("Label"))
                    gauge.Labels.Add(new LabelComponent { Name = (string)label.Attribute("Name"), Text = (string)label.Attribute("Text") });
                gauges.Add(gauge);
            }
        }

        /// <summary>
        /// Writes each scale as a plain HTML meter with its value, and each label as a div of text;
        /// DevExpress instead draws the whole gauge as an image.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (var gauge in gauges.OfType<CircularGauge>())
            {
                foreach (var scale in gauge.Scales)
                {
                    writer.AddAttribute("min", scale.MinValue.ToString(CultureInfo.InvariantCulture));
                    writer.AddAttribute("max", scale.MaxValue.ToString(CultureInfo.InvariantCulture));
                    writer.AddAttribute("value", scale.Value.ToString(CultureInfo.InvariantCulture));
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                    writer.RenderBeginTag("meter");
                    writer.RenderEndTag();
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.WriteEncodedText(scale.Value.ToString(CultureInfo.CurrentCulture));
                    writer.RenderEndTag();
                }
                foreach (var label in gauge.Labels)
                {
                    if (label.TextOrientation == LabelOrientation.TopToBottom || label.TextOrientation == LabelOrientation.BottomToTop)
                        writer.AddStyleAttribute("writing-mode", "vertical-rl");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.WriteEncodedText(label.Text ?? string.Empty);
                    writer.RenderEndTag();
                }
            }
        }
    }
}
