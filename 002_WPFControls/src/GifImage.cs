/*
 * Plays an animated GIF in an Image by decoding all of its frames and animating an integer frame
 * index. Setting GifSource decodes the file, shows the first frame, and starts a repeating
 * Int32Animation on FrameIndex. Each animated value reaches ChangingFrameIndex, which calls
 * ChangeFrameIndex to swap Source to that decoded frame. The decoder and animation are kept as
 * instance state, and any running animation is stopped before a new source replaces them.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Media.Animation;
namespace WPFControls
{
    public class GifImage : System.Windows.Controls.Image
    {
        #region Visual Proprerties

        public int FrameIndex
        {
            get
            {
                return (int)this.GetValue(FrameIndexProperty);
            }

            set
            {
                this.SetValue(FrameIndexProperty, value);
            }
        }




        /// <summary>
        /// Static callback registered on FrameIndexProperty; it forwards the new value to the
        /// instance that changed.
        /// </summary>
        static void ChangingFrameIndex(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            GifImage gifImage = obj as GifImage;
            gifImage.ChangeFrameIndex((int)ev.NewValue);
        }


        /// <summary>
        /// The animation only produces values from 0 to frameCount - 1, so its indexes stay inside
        /// Frames.
        /// </summary>
        void ChangeFrameIndex(int index)
        {
            this.Source = _decoder.Frames[index];
        }



        /// <summary>
        /// A URI string, relative or absolute, handed to GifBitmapDecoder.
        /// </summary>
        public string GifSource
        {
            get
            {
                return (string)GetValue(GifSourceProperty);
            }

            set
            {
                SetValue(GifSourceProperty, value);
            }
        }




        static void GifSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            GifImage gifImage = obj as GifImage;
            // NewValue is passed as a string; a null GifSource stops playback without loading a new GIF.
            gifImage.GifSourceChanged(ev.NewValue as string);
        }





        void GifSourceChanged(string newSource)
        {
            // Passing null to BeginAnimation removes the running animation from FrameIndex before
            // the decoder is replaced.
            if (_animation != null)
                this.BeginAnimation(FrameIndexProperty, null);

            // Any exception from parsing the URI or decoding is caught and ignored, and the
            // control keeps its current Source.
            try
            {
                _decoder = new GifBitmapDecoder(new Uri(newSource, UriKind.RelativeOrAbsolute), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                this.Source = _decoder.Frames[0];
                int frameCount = _decoder.Frames.Count;
                // Plays 10 frames per second: 25 frames gives 25 / 10 = 2 seconds plus (2.5 - 2) *
                // 1000 = 500 ms, so 2.5 s.
                _animation = new Int32Animation(0, frameCount - 1, new Duration(new TimeSpan(0, 0, 0, frameCount / 10, (int)((frameCount / 10.0 - frameCount / 10) * 1000))));
                _animation.RepeatBehavior = RepeatBehavior.Forever;//默认动画无限重复播放
                this.BeginAnimation(FrameIndexProperty, _animation);
            }
            catch (Exception)
            {
            }
        }



        public static readonly DependencyProperty FrameIndexProperty =
            DependencyProperty.Register("FrameIndex", typeof(int), typeof(GifImage),
            new UIPropertyMetadata(0, new PropertyChangedCallback(ChangingFrameIndex)));




        /// <summary>
        /// The default is string.Empty, so the callback runs only once GifSource is set to a
        /// different value.
        /// </summary>
        public static readonly DependencyProperty GifSourceProperty =
            DependencyProperty.Register("GifSource", typeof(string), typeof(GifImage),
            new UIPropertyMetadata(string.Empty, new PropertyChangedCallback(GifSourceChanged)));




        #endregion

        private Int32Animation _animation;
        private GifBitmapDecoder _decoder;


    }
}
