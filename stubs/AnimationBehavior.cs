// Stand-in for XamlAnimatedGif's AnimationBehavior.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace XamlAnimatedGif
{
    /// <summary>
    /// Plays an animated GIF in an Image: SourceUri loads it and it loops until SourceUri changes.
    /// </summary>
    public static class AnimationBehavior
    {
        public static readonly DependencyProperty SourceUriProperty = DependencyProperty.RegisterAttached("SourceUri", typeof(Uri), typeof(AnimationBehavior),
            new PropertyMetadata(null, OnSourceUriChanged));

        /// <summary>
        /// AutoStart is stored but never read, so this stub always starts the animation as soon as
        /// SourceUri is set, while XamlAnimatedGif waits for a manual start when it is false.
        /// </summary>
        public static readonly DependencyProperty AutoStartProperty = DependencyProperty.RegisterAttached("AutoStart", typeof(bool), typeof(AnimationBehavior),
            new PropertyMetadata(true));

        /// <summary>
        /// RepeatBehavior is never read either, so the stub loops forever, while XamlAnimatedGif
        /// stops after the given repeat count and, when none is set, uses the count stored in the
        /// GIF.
        /// </summary>
        public static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.RegisterAttached("RepeatBehavior", typeof(RepeatBehavior), typeof(AnimationBehavior),
            new PropertyMetadata(new RepeatBehavior(1)));

        private static readonly DependencyProperty TimerProperty = DependencyProperty.RegisterAttached("Timer", typeof(DispatcherTimer), typeof(AnimationBehavior));

        public static void SetSourceUri(Image image, Uri value)
        {
            image.SetValue(SourceUriProperty, value);
        }

        public static void SetAutoStart(Image image, bool value)
        {
            image.SetValue(AutoStartProperty, value);
        }

        public static void SetRepeatBehavior(Image image, RepeatBehavior value)
        {
            image.SetValue(RepeatBehaviorProperty, value);
        }

        private static void OnSourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (Image)d;
            (image.GetValue(TimerProperty) as DispatcherTimer)?.Stop();
            image.ClearValue(TimerProperty);
            image.Source = null;

            var uri = (Uri)e.NewValue;
            if (uri == null)
                return;

            var decoder = new GifBitmapDecoder(uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            var frames = new List<ImageSource>();
            var delays = new List<TimeSpan>();
            ComposeFrames(decoder, frames, delays);
            image.Source = frames[0];

            if (frames.Count < 2)
                return;

            int index = 0;
            var timer = new DispatcherTimer { Interval = delays[0] };
            timer.Tick += (s, a) =>
            {
                index = (index + 1) % frames.Count;
                image.Source = frames[index];
                timer.Interval = delays[index];
            };
            image.SetValue(TimerProperty, timer);
            timer.Start();
        }

        /// <summary>
        /// Draws each frame over the ones before it at its offset in the logical screen, clearing a frame's area
        /// first where the previous frame asked to be restored to the background.
        /// </summary>
        private static void ComposeFrames(GifBitmapDecoder decoder, List<ImageSource> frames, List<TimeSpan> delays)
        {
            var first = decoder.Frames[0];
            int width = first.PixelWidth, height = first.PixelHeight;
            var screen = decoder.Metadata as BitmapMetadata;
            if (screen != null && screen.GetQuery("/logscrdesc/Width") is ushort w && screen.GetQuery("/logscrdesc/Height") is ushort h)
            {
                width = w;
                height = h;
            }

            RenderTargetBitmap previous = null;
            Rect clearRect = Rect.Empty;
            foreach (var frame in decoder.Frames)
            {
                var meta = (BitmapMetadata)frame.Metadata;
                double left = Query(meta, "/imgdesc/Left", 0), top = Query(meta, "/imgdesc/Top", 0);
                var visual = new DrawingVisual();
                using (var dc = visual.RenderOpen())
                {
                    if (previous != null)
                    {
                        if (!clearRect.IsEmpty)
                            dc.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, width, height)), new RectangleGeometry(clearRect)));
                        dc.DrawImage(previous, new Rect(0, 0, width, height));
                        if (!clearRect.IsEmpty)
                            dc.Pop();
                    }
                    dc.DrawImage(frame, new Rect(left, top, frame.PixelWidth, frame.PixelHeight));
                }
                var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                bitmap.Freeze();
                frames.Add(bitmap);

                // The delay is given in hundredths of a second; 0 means as fast as the viewer likes.
                int delay = Query(meta, "/grctlext/Delay", 10);
                delays.Add(TimeSpan.FromMilliseconds(delay > 0 ? delay * 10 : 100));
                clearRect = Query(meta, "/grctlext/Disposal", 0) == 2 ? new Rect(left, top, frame.PixelWidth, frame.PixelHeight) : Rect.Empty;
                previous = bitmap;
            }
        }

        private static int Query(BitmapMetadata meta, string query, int fallback)
        {
            object value = meta?.GetQuery(query);
            return value == null ? fallback : Convert.ToInt32(value);
        }
    }
}
