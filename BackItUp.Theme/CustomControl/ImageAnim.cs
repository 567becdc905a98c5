using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BackItUp.Theme.CustomControl
{
    /// <summary>
    /// The waiting animation: an image that turns while it is visible.
    /// </summary>
    public class ImageAnim : Image
    {
        private readonly RotateTransform rotation = new RotateTransform();

        public ImageAnim()
        {
            this.Width = 48;
            this.Height = 48;
            this.Source = CreateDefaultImage();
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            this.RenderTransform = this.rotation;
            this.IsVisibleChanged += this.OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                var turn = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever };
                this.rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
            }
            else
            {
                this.rotation.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }

        /// <summary>
        /// Three quarters of a ring, shown when no Source is given.
        /// </summary>
        private static ImageSource CreateDefaultImage()
        {
            var figure = new PathFigure { StartPoint = new Point(24, 4) };
            figure.Segments.Add(new ArcSegment(new Point(4, 24), new Size(20, 20), 0, true, SweepDirection.Clockwise, true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            var drawing = new GeometryDrawing(null, new Pen(Brushes.SteelBlue, 5), geometry);
            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
    }
}
