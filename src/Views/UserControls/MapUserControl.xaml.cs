/*
 * Draws GPS tracks and a position marker on the map `browser` for the MapUserControlViewModel held
 * in DataContext. On a DataContext change the control subscribes to the new view model and removes
 * the old tracks, and it clears the list of drawn file paths. It then draws tracks for all files
 * or for one, fits the view, and puts the marker at the first location. After that,
 * property-change notifications drive it: a new file adds its track, a new play position moves the
 * marker to the latest location not past it, and zoom requests step the zoom while the cursor is
 * over the map. Tracks are split wherever a point has no fix, and _polylineFilePaths keeps each
 * file's track from being drawn twice.
 */
using QuaroTia.Common;
using QuaroTia.Models.DataBase;
using QuaroTia.ViewModels.UserControls;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Maps.MapControl.WPF.Overlays;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
// 地図
namespace QuaroTia.Views.UserControls
{
    public partial class MapUserControl : UserControl
    {
        /// <summary>
        /// File paths whose tracks are already on the map; AddPolyLine and AddPolyLines skip these,
        /// and a DataContext change clears the list together with the polylines so the two stay in
        /// step.
        /// </summary>
        private List<String> _polylineFilePaths = new List<string>();

        public MapUserControl()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Moves the map's logo to the right edge and 55 units up from the bottom, using the
            // first Logo that CommonUtil.FindDescendantObject returns for the map.
            Logo logo = CommonUtil.FindDescendantObject<Logo>(browser, 1)[0];
            logo.HorizontalAlignment = HorizontalAlignment.Right;
            logo.Margin = new Thickness(0.0, 0.0, 0.0, 55.0);
        }       // 地図のバージョン表記
        private void MapWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The map starts hidden for every new context; ShowLocationRect, SetPolylineInternal
            // or SetMarker show it again only when there is something to display, so a context
            // without FileData leaves it hidden.
            browser.Visibility = Visibility.Hidden;
            // Unsubscribing the old view model stops its notifications from moving this map after
            // the switch.
            if (e.OldValue is MapUserControlViewModel oldVm)
                oldVm.PropertyChanged -= Vm_PropertyChanged;
            if (!(DataContext is MapUserControlViewModel vm))
                return;
            vm.PropertyChanged += Vm_PropertyChanged;
            FileData fileData = vm.FileData;
            if (fileData == null)
                return;
            // Old tracks and the drawn-path list are cleared together, so the new context's files
            // are drawn even if their paths were drawn before.
            RemoveItem(typeof(MapPolyline));
            _polylineFilePaths.Clear();
            // With AllFiles, every non-picture file's track is drawn and the view fits as
            // ShowLocationRect(FileData[]) decides; otherwise only the current file's track is
            // drawn and the view fits its locations.
            if (vm.AllFiles != null)
            {
                AddPolyLines(vm.AllFiles);
                ShowLocationRect(vm.AllFiles);
            }
            else
            {
                AddPolyLine(fileData);
                ShowLocationRect(fileData.Locations);
            }
            // The marker starts at the first recorded location; a missing or empty list, or a
            // first entry without both coordinates, removes the marker instead.
            if (fileData.Locations != null && fileData.Locations.Count > 0)
            {
                LocationData locationData = fileData.Locations.First();
                if (locationData != null && locationData.Lat.HasValue && locationData.Lon.HasValue)
                    SetMarker(new Microsoft.Maps.MapControl.WPF.Location(locationData.Lat.Value, locationData.Lon.Value));
                else
                    SetMarker(null);
            }
            else
                SetMarker(null);
        }       // マップデータコンテキスト変更(func)
        /// <summary>
        /// Runs on a "fileData" notification and adds the new file's track next to those already
        /// drawn, without removing them or refitting the view.
        /// </summary>
        private void UpdatePolyLine(object sender)
        {
            if (!(sender is MapUserControlViewModel vm))
                return;
            FileData fileData = vm.FileData;
            if (fileData == null)
                return;
            AddPolyLine(fileData);
        }           // ポリライン更新(func)
        private void UpdatePosition(object sender)
        {
            if (!(sender is MapUserControlViewModel vm))
                return;
            FileData fileData = vm.FileData;
            if (fileData == null)
            {
                SetMarker(null);
            }
            else
            {
                List<LocationData> locations = fileData.Locations;
                if (locations == null || locations.Count < 1)
                    SetMarker(null);
                else
                {
                    // A file whose only location is exactly 0,0 has no usable fix, so the marker
                    // is removed before any timestamp is read.
                    if (locations.Count == 1)
                    {
                        LocationData locationData = locations.ElementAt(0);
                        if (locationData.Lat == 0.0 && locationData.Lon == 0.0)
                        {
                            SetMarker(null);
                            return;
                        }
                    }
                    LocationData locData = locations[0];
                    // The target time is the first location's timestamp plus CurrentPosition
                    // divided by 1000, added as seconds; every entry read here must have a
                    // TimeStamp, since .Value is taken.
                    DateTime dt = locData.TimeStamp.Value.AddSeconds(vm.CurrentPosition / 1000L);
                    // Locations are taken in time order: the loop keeps the last one not after the
                    // target and stops at the first later one. Example: entries at +0, +1, +2 and
                    // +3 s with CurrentPosition 2000 give a target of +2 s, so the +2 s entry is
                    // chosen and the loop stops at +3 s.
                    foreach (LocationData locationData in locations)
                    {
                        int comparison = dt.CompareTo(locationData.TimeStamp.Value);
                        if (comparison >= 0)
                            locData = locationData;
                        else if (comparison < 0)
                            break;
                    }
                    // An entry without both coordinates removes the marker rather than leaving it
                    // at an earlier spot.
                    if (locData.Lat.HasValue && locData.Lon.HasValue)
                        SetMarker(new Microsoft.Maps.MapControl.WPF.Location(locData.Lat.Value, locData.Lon.Value));
                    else
                        SetMarker(null);
                }
            }
        }          // ポジション更新(func)
        /// <summary>
        /// Names must match these exact strings, so a notification spelled differently, such as
        /// "FileData", is ignored, as is any other property.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            if (propertyName != "fileData")
            {
                if (propertyName != "currentPosition")
                {
                    if (propertyName == "zoomIncrement")
                    {
                        IncrementZoom();
                        return;
                    }
                    if (propertyName == "zoomDecrement")
                    {
                        DecrementZoom();
                        return;
                    }
                }
                else
                {
                    UpdatePosition(sender);
                    return;
                }
            }
            else
            {
                UpdatePolyLine(sender);
                return;
            }
        }          // ビューモデルプロパティ変更
        /// <summary>
        /// Splits locations into runs at points without a fix and draws each run of two or more
        /// points with SetPolylineInternal. A run of one point isn't reset at a no-fix point, so it
        /// joins the next run. Each drawn run refits the view, so the view ends on the last run; if
        /// no point has a fix, the map is hidden.
        /// </summary>
        private void SetPolyLine(List<LocationData> locations)
        {
            if (locations == null || locations.Count < 1)
                return;
            int noFixCount = 0;
            LocationCollection list = new LocationCollection();
            foreach (LocationData locationData in locations)
            {
                // A point counts as a fix only if both coordinates exist and neither is exactly 0,
                // so a point on the equator or prime meridian is also treated as having no fix.
                if (locationData.Lat.HasValue && locationData.Lon.HasValue
                    && locationData.Lat.Value != 0.0 && locationData.Lon.Value != 0.0)
                {
                    list.Add(new Microsoft.Maps.MapControl.WPF.Location(locationData.Lat.Value, locationData.Lon.Value));
                    continue;
                }
                ++noFixCount;
                if (list.Count > 1)
                {
                    SetPolylineInternal(list);
                    list = new LocationCollection();
                }
            }
            if (noFixCount == locations.Count)
            {
                browser.Visibility = Visibility.Hidden;
            }
            else
            {
                SetPolylineInternal(list);
            }
        }           // ポリライン設定
        /// <summary>
        /// Adds one blue track line for the given points. It then fits the view to those points,
        /// zooms out one level so the line keeps a margin from the edges, and shows the map.
        /// </summary>
        private void SetPolylineInternal(LocationCollection list)
        {
            MapPolyline child = new MapPolyline();
            child.Stroke = new SolidColorBrush(Colors.Blue);
            child.Opacity = 0.7;
            child.StrokeThickness = 5.0;
            child.StrokeLineJoin = PenLineJoin.Round;
            child.Locations = list;
            browser.Children.Add(child);
            LocationRect locationRect = new LocationRect(list);
            browser.SetView(locationRect);
            browser.ZoomLevel -= 1.0;
            this.browser.Visibility = Visibility.Visible;
        }                 // ポリライン設定
        /// <summary>
        /// Uses the same fix rule as SetPolyLine but starts a fresh run after every no-fix point,
        /// so lone points are dropped rather than carried over; it only adds lines and leaves view
        /// and visibility to callers. Example: A, B, X, C, D, E with X lacking a fix gives lines
        /// A–B and C–D–E, while A, X, C gives none.
        /// </summary>
        private void SetPolyLine2(List<LocationData> locations)
        {
            if (locations == null || locations.Count < 1)
                return;
            List<LocationCollection> locationCollectionList = new List<LocationCollection>();
            LocationCollection collection = new LocationCollection();
            foreach (LocationData locationData in locations)
            {
                if (locationData.Lat.HasValue && locationData.Lon.HasValue
                    && locationData.Lat.Value != 0.0 && locationData.Lon.Value != 0.0)
                {
                    collection.Add(new Microsoft.Maps.MapControl.WPF.Location(locationData.Lat.Value, locationData.Lon.Value));
                    continue;
                }
                if (collection.Count > 1)
                    locationCollectionList.Add(collection);
                collection = new LocationCollection();
            }
            // The final run has no no-fix point after it to close it, so it is added here.
            if (collection.Count > 1)
                locationCollectionList.Add(collection);
            foreach (LocationCollection list in locationCollectionList)
            {
                MapPolyline child = new MapPolyline();
                child.Stroke = new SolidColorBrush(Colors.Blue);
                child.Opacity = 0.7;
                child.StrokeThickness = 5.0;
                child.StrokeLineJoin = PenLineJoin.Round;
                child.Locations = list;
                browser.Children.Add(child);
            }
        }          // ポリライン設定2
        /// <summary>
        /// Pushpins are removed first, so at most one marker is on the map; a null location or one
        /// at exactly 0,0 only removes it. The new pin takes its look from this control's
        /// PushpinStyle resource and makes the map visible.
        /// </summary>
        private void SetMarker(Microsoft.Maps.MapControl.WPF.Location location)
        {
            RemoveItem(typeof(Pushpin));
            if (location == null || (location.Latitude == 0.0 && location.Longitude == 0.0))
                return;
            Pushpin pushpin = new Pushpin();
            pushpin.Style = Resources["PushpinStyle"] as Style;
            MapLayer.SetPosition(pushpin, location);
            browser.Children.Add(pushpin);
            browser.Visibility = Visibility.Visible;
        }                 // マーカー設定
        private void AddPolyLine(FileData fileData)
        {
            // The path is recorded after drawing, so a file without any run of two fixes is still
            // recorded and isn't tried again until the list is cleared.
            if (_polylineFilePaths.Contains(fileData.FilePath))
                return;
            SetPolyLine2(fileData.Locations);
            _polylineFilePaths.Add(fileData.FilePath);
        }            // ポリライン追加
        /// <summary>
        /// Pictures are left out. Locations from all other files are joined into one list, so
        /// consecutive routes connect end to start unless a point without a fix lies between them.
        /// Files without locations are still marked as drawn.
        /// </summary>
        private void AddPolyLines(FileData[] datas)
        {
            List<LocationData> locations = new List<LocationData>();
            foreach (FileData fileData in datas)
            {
                if ((fileData.FileType != (int)FileType.PICTURE) && (!_polylineFilePaths.Contains(fileData.FilePath)))
                {
                    if (fileData.Locations != null)
                        locations.AddRange(fileData.Locations);
                    _polylineFilePaths.Add(fileData.FilePath);
                }
            }
            // SetPolyLine2 returns on an empty list, so a call where every file was skipped adds
            // nothing.
            SetPolyLine2(locations);
        }             // ポリライン追加(複数)
        private void ShowLocationRect(FileData[] fileDatas)
        {
            // An empty array returns without touching visibility, so the map stays as it was.
            if (fileDatas.Length == 0)
                return;
            int movieCount = 0;
            List<LocationData> locations = new List<LocationData>();
            foreach (FileData fileData in fileDatas)
            {
                if (fileData.Locations != null && fileData.Locations.Count > 0)
                    locations.AddRange(fileData.Locations);
                if (fileData.FileType == (int)FileType.MOVIE)
                    ++movieCount;
            }
            // If any file is a movie, the view fits all files' locations; otherwise it fits only
            // the first file's.
            if (movieCount > 0)
                ShowLocationRect(locations);
            else
                ShowLocationRect(fileDatas[0].Locations);
        }       // 表示範囲設定
        /// <summary>
        /// Fits the view to every fix in the list (same fix rule as the tracks), zooms out one
        /// level and shows the map. With no fix, including a null or empty list, it hides the map
        /// along with any track or marker on it.
        /// </summary>
        private void ShowLocationRect(List<LocationData> locations)
        {
            LocationCollection list = new LocationCollection();
            if (locations != null && locations.Count > 0)
            {
                foreach (LocationData locationData in locations)
                {
                    if (locationData.Lat.HasValue && locationData.Lon.HasValue
                        && locationData.Lat.Value != 0.0 && locationData.Lon.Value != 0.0)
                        list.Add(new Microsoft.Maps.MapControl.WPF.Location(locationData.Lat.Value, locationData.Lon.Value));
                }
            }
            if (list.Count > 0)
            {
                LocationRect locationRect = new LocationRect(list);
                this.browser.SetView(locationRect);
                this.browser.ZoomLevel -= 1.0;
                this.browser.Visibility = Visibility.Visible;
            }
            else
                this.browser.Visibility = Visibility.Hidden;
        }         // 表示範囲設定
        /// <summary>
        /// Removes children of exactly this type, not subclasses. Matches are collected first so
        /// browser.Children isn't changed while it is being enumerated.
        /// </summary>
        private void RemoveItem(Type type)
        {
            List<UIElement> uiElementList = new List<UIElement>();
            foreach (UIElement child in browser.Children)
            {
                if (child.GetType() == type)
                    uiElementList.Add(child);
            }
            if (uiElementList.Count == 0)
                return;
            foreach (UIElement element in uiElementList)
                browser.Children.Remove(element);
        }       // アイテム削除
        
        /// <summary>
        /// Only while the cursor is over the map, zoom steps in by one, capped at 21; for example
        /// 20.5 becomes 21 and 21 stays 21.
        /// </summary>
        private void IncrementZoom()
        {
            if (!cursorInside()) return;
            browser.ZoomLevel = Math.Min(browser.ZoomLevel + 1, 21);
        }

        /// <summary>
        /// The floor is 1; for example 1.5 becomes 1 rather than 0.5.
        /// </summary>
        private void DecrementZoom()
        {
            if (!cursorInside()) return;
            browser.ZoomLevel = Math.Max(browser.ZoomLevel - 1, 1);
        }

        /// <summary>
        /// Converts the Windows Forms screen cursor position into the map's local coordinates and
        /// returns true when it lies within the rendered size, edges included.
        /// </summary>
        private bool cursorInside()
        {
            System.Drawing.Point screenPoint = System.Windows.Forms.Cursor.Position;
            Point screenPosition = new Point(screenPoint.X, screenPoint.Y);
            Point localPos = browser.PointFromScreen(screenPosition);
            Size renderSize = browser.RenderSize;
            return localPos.X >= 0 &&
                   localPos.X <= renderSize.Width &&
                   localPos.Y >= 0 &&
                   localPos.Y <= renderSize.Height;
        }           // カーソルが地図上に存在するか検査

    }          // 地図
}           // QuaroTia.Views.UserControls
