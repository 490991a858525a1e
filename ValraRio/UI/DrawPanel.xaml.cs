/*
 * A canvas that passes its drawing to MyDraw subscribers, clipped to its own bounds, and builds a
 * transform that maps a data rectangle onto its area with y pointing up and a 5-unit margin on
 * each side.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace ValraRio.UI
{
    public class DrawPanel : Canvas
    {
        private const double InternalPadding = 10;

        public event Action<DrawingContext> MyDraw;

        protected override void OnRender(DrawingContext dc)
        {
            Rect panelRect = new Rect(0, 0, ActualWidth, ActualHeight);
            // The clip keeps a handler's drawing within the panel's rectangle; the Pop below
            // removes it again after the handlers return.
            dc.PushClip(new RectangleGeometry(panelRect));
            MyDraw?.Invoke(dc);
            dc.Pop();
        }

        public TransformGroup GetTransform(double minX, double maxX, double minY, double maxY)
        {
            TransformGroup tg = new TransformGroup();
            ScaleTransform baseScale = new ScaleTransform(1 / (maxX - minX), 1 / (maxY - minY));
            tg.Children.Add(new TranslateTransform(-minX, -minY));
            tg.Children.Add(baseScale);
            tg.Children.Add(new ScaleTransform(ActualWidth - InternalPadding, ActualHeight - InternalPadding));
            tg.Children.Add(new ScaleTransform(1, -1));
            // For example, with width 110 and x from 0 to 10, x = 5 becomes 0.5, then 50, then 55
            // after the 5 shift.
            tg.Children.Add(new TranslateTransform(5, ActualHeight - 5));
            return tg;
        }
    }
}
