// Stand-in written for this project that replaces the unserved Bing Maps WPF control package
// (Microsoft.Maps.MapControl.WPF). It loads no tiles and uses no network: it only draws its
// polylines and pins projected linearly (longitude to x, latitude to y) from the view set by
// SetView, scaled around the view centre by ZoomLevel. There is no panning or mouse input.
namespace Microsoft.Maps.MapControl.WPF {
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Microsoft.Maps.MapControl.WPF.Overlays;

    public class Location {
        public Location(double latitude, double longitude) {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class LocationCollection : Collection<Location> {
    }

    public class LocationRect {
        public LocationRect(LocationCollection locations) {
            North = locations.Max(l => l.Latitude);
            South = locations.Min(l => l.Latitude);
            East = locations.Max(l => l.Longitude);
            West = locations.Min(l => l.Longitude);
        }

        public double North { get; }
        public double South { get; }
        public double East { get; }
        public double West { get; }
    }

    public class Map : Control {
        // The smallest span in degrees a view shows, so that a single point still gets a scale.
        private const double MinSpan = 0.001;

        private readonly Grid root = new Grid { ClipToBounds = true, Background = new SolidColorBrush(Color.FromRgb(0xE8, 0xE8, 0xE8)) };
        private readonly MapLayer layer = new MapLayer();
        private double north = 90, south = -90, east = 180, west = -180;
        private double baseZoom = 1, zoomLevel = 1;

        public Map() {
            root.Children.Add(layer);
            root.Children.Add(new Logo());
            AddVisualChild(root);
        }

        public UIElementCollection Children => layer.Children;

        public double ZoomLevel {
            get { return zoomLevel; }
            set {
                zoomLevel = value;
                layer.Redraw();
            }
        }

        public void SetView(LocationRect rect) {
            north = rect.North;
            south = rect.South;
            east = rect.East;
            west = rect.West;
            double span = Math.Max(Math.Max(east - west, north - south), MinSpan);
            baseZoom = Math.Max(1, Math.Min(21, Math.Log(360 / span, 2)));
            ZoomLevel = baseZoom;
        }

        internal Point Project(Location location, Size size) {
            double scale = Math.Min(size.Width / Math.Max(east - west, MinSpan), size.Height / Math.Max(north - south, MinSpan))
                * Math.Pow(2, zoomLevel - baseZoom);
            return new Point(size.Width / 2 + (location.Longitude - (east + west) / 2) * scale,
                size.Height / 2 - (location.Latitude - (north + south) / 2) * scale);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => root;

        protected override Size MeasureOverride(Size constraint) {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds) {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }

    public class MapLayer : Panel {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.RegisterAttached("Position", typeof(Location), typeof(MapLayer),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static void SetPosition(DependencyObject element, Location location) => element.SetValue(PositionProperty, location);

        public static Location GetPosition(DependencyObject element) => (Location)element.GetValue(PositionProperty);

        internal void Redraw() {
            InvalidateArrange();
            foreach (UIElement child in Children) {
                child.InvalidateVisual();
            }
        }

        internal Point Project(Location location, Size size) {
            var map = VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(this)) as Map;
            return map == null ? new Point() : map.Project(location, size);
        }

        protected override Size MeasureOverride(Size availableSize) {
            foreach (UIElement child in Children) {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize) {
            foreach (UIElement child in Children) {
                Location position = GetPosition(child);
                if (child is MapPolyline) {
                    child.Arrange(new Rect(finalSize));
                } else if (position != null) {
                    // A pin's bottom centre sits on its location.
                    Point p = Project(position, finalSize);
                    Size size = child.DesiredSize;
                    child.Arrange(new Rect(p.X - size.Width / 2, p.Y - size.Height, size.Width, size.Height));
                } else {
                    child.Arrange(new Rect(child.DesiredSize));
                }
            }
            return finalSize;
        }
    }

    public class MapPolyline : FrameworkElement {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(MapPolyline),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(MapPolyline),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeLineJoinProperty = DependencyProperty.Register("StrokeLineJoin", typeof(PenLineJoin), typeof(MapPolyline),
            new FrameworkPropertyMetadata(PenLineJoin.Miter, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty LocationsProperty = DependencyProperty.Register("Locations", typeof(LocationCollection), typeof(MapPolyline),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Stroke {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public PenLineJoin StrokeLineJoin {
            get { return (PenLineJoin)GetValue(StrokeLineJoinProperty); }
            set { SetValue(StrokeLineJoinProperty, value); }
        }

        public LocationCollection Locations {
            get { return (LocationCollection)GetValue(LocationsProperty); }
            set { SetValue(LocationsProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext) {
            var layer = VisualTreeHelper.GetParent(this) as MapLayer;
            if (layer == null || Locations == null || Locations.Count < 2) {
                return;
            }
            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open()) {
                context.BeginFigure(layer.Project(Locations[0], RenderSize), false, false);
                foreach (Location location in Locations.Skip(1)) {
                    context.LineTo(layer.Project(location, RenderSize), true, true);
                }
            }
            var pen = new Pen(Stroke, StrokeThickness) { LineJoin = StrokeLineJoin };
            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }

    /// <summary>
    /// This Pushpin has no style or template, so it measures to zero and draws nothing. The Bing
    /// Maps WPF control's Pushpin has a default template that draws a pin.
    /// </summary>
    public class Pushpin : Control {
    }
}

namespace Microsoft.Maps.MapControl.WPF.Overlays {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class Logo : Decorator {
        public Logo() {
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Bottom;
            Child = new TextBlock { Text = "map stand-in", FontSize = 10, Foreground = Brushes.Gray, Margin = new Thickness(4) };
        }
    }
}
