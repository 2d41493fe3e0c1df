// A plain stand-in for the Windows Phone platform's media types (colours, brushes, transforms,
// geometry, bitmaps, shapes). There is no renderer: nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public enum Stretch { None }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public static bool operator ==(Color x, Color y) { return x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
    }

    public abstract class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
    }

    public class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    [ContentProperty("GradientStops")]
    public class LinearGradientBrush : Brush
    {
        public Collection<GradientStop> GradientStops { get; } = new Collection<GradientStop>();
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; } = new Point(1, 1);
    }

    public class FontFamily
    {
        /// <summary>
        /// The family name is dropped and nothing keeps it, whereas the platform's FontFamily
        /// exposes it as Source.
        /// </summary>
        public FontFamily(string familyName) { }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        /// <summary>
        /// This stub returns the point unchanged for every transform, including a
        /// TranslateTransform with non-zero X or Y, which the platform would shift by X and Y.
        /// </summary>
        public virtual Point Transform(Point point) { return point; }
    }

    public abstract class Transform : GeneralTransform { }

    public class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), null);
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), null);
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }
    }

    public class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
    }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class CompositeTransform : Transform
    {
        public double TranslateX { get; set; }
        public double ScaleX { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public abstract class Geometry : DependencyObject { }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public class EllipseGeometry : Geometry
    {
        public Point Center { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    /// <summary>Path markup; there is no renderer, so the figures are not kept.</summary>
    public class PathGeometry : Geometry { }

    public abstract class ImageSource : DependencyObject { }

    public static class VisualTreeHelper
    {
        /// <summary>No layout: the element under the finger that the device was told of, and its ancestors within the subtree.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            var under = WindowsPhone.Device.ElementUnderFinger;
            if (under == null || !under.SelfAndAncestors().Contains(subtree)) return Enumerable.Empty<UIElement>();
            // The point is ignored and no hit test is made; the result comes only from the element
            // the device reports under the finger.
            return under.SelfAndAncestors().TakeWhile(e => e != subtree).Concat(new[] { subtree }).ToList();
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Reads the size from a PNG header; the pixels are not decoded.</summary>
        public void SetSource(Stream streamSource)
        {
            var header = new byte[24];
            streamSource.Read(header, 0, header.Length);
            // A JPEG, which the platform decodes, yields whatever its bytes 16 to 23 hold here.
            PixelWidth = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
            PixelHeight = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
        }
    }

    public class BitmapImage : BitmapSource { }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        /// <summary>
        /// Only the size is taken from the source; the pixels all start at zero, whereas the
        /// platform copies the source's pixels.
        /// </summary>
        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight) { }

        public int[] Pixels { get; private set; }

        /// <summary>No renderer: draws nothing.</summary>
        public void Render(UIElement element, Transform transform) { }

        public void Invalidate() { }
    }

    public static class Extensions
    {
        /// <summary>Writes the bitmap's pixels to the stream, four bytes a pixel.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            var writer = new BinaryWriter(targetStream);
            // Nothing is encoded as JPEG and targetWidth, targetHeight, orientation and quality
            // are ignored, whereas the toolkit extension scales the bitmap and encodes it.
            foreach (var pixel in bitmap.Pixels) writer.Write(pixel);
            writer.Flush();
        }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class Rectangle : Shape { }

    public class Ellipse : Shape { }

    public class Path : Shape
    {
        public Geometry Data { get; set; }
    }
}
