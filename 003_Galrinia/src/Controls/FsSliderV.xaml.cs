/*
 * Implements a vertical slider in which the fill rectangle RctPlay grows upward inside the track
 * RctBack, and the ImgBall thumb stays level with the top of the fill through its bottom margin. A
 * drag or a tap moves the fill, works out the new value in _dPlayValue as a fraction from 0 to 1,
 * and raises SliderValueChanged with that value. Setting PlayValue moves the fill but does not
 * raise the event. The track height starts at 160 and then follows the grid's height, and each
 * size change also collapses RctDownload to zero height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Galrinia.Controls
{
    public partial class FsSliderV : UserControl
    {
        /// <summary>
        /// Handlers receive the slider and its new value; the drag clamps it to 0..1, and the tap
        /// keeps the fill between zero and the track height.
        /// </summary>
        public delegate void ValueChanged(object sender, double value);
        private ValueChanged _sliderValueChanged;

        /// <summary>
        /// Subscribers are combined into one delegate; with none attached, a drag or tap raises
        /// nothing.
        /// </summary>
        public event ValueChanged SliderValueChanged
        {
            add { _sliderValueChanged = (ValueChanged)Delegate.Combine(_sliderValueChanged, value); }
            remove { _sliderValueChanged = (ValueChanged)Delegate.Remove(_sliderValueChanged, value); }
        }

        /// <summary>
        /// Fraction of the track the fill covers, where 0 is the bottom and 1 is the top.
        /// </summary>
        double _dPlayValue = 0;
        public double PlayValue
        {
            get { return _dPlayValue; }
            set {
                // Values outside 0..1 are ignored and the fill stays where it was; with a 160
                // track and no base height, 0.25 gives a fill of 40 and a ball bottom margin of
                // 40.
                if (value>=0 && value <= 1)
                {
                    _dPlayValue = value;
                    RctPlay.Height = RctBack.Height * _dPlayValue + _initHeight;
                    Thickness t = new Thickness();
                    t.Bottom = RctPlay.Height;
                    ImgBall.Margin = t;
                }
            }
        }
       
        /// <summary>
        /// Lowest fill height; the drag handler clamps the fill to it and counts the value from
        /// above it.
        /// </summary>
        double _initHeight;
        /// <summary>
        /// Fill height above _initHeight; only the in-range drag branch updates it.
        /// </summary>
        double _playHeight;

        BitmapImage _ballImage;
        private int _ballHeight;
        private int _ballWidth;
        public int BallHeight
        {
            get { return _ballHeight; }
            set { _ballHeight = value; }
        }


        public int BallWidth
        {
            get { return _ballWidth; }
            set { _ballWidth = value; }
        }


        public BitmapImage BallImage
        {
            get { return _ballImage; }
            set { _ballImage = value; }
        }
        public FsSliderV()
        {
            InitializeComponent();
            // Height the track uses until the first SizeChanged replaces it with the grid's
            // height.
            RctBack.Height = 160;
        }

        private void OnGridManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            double playHeight = RctPlay.Height;
            // Screen Y grows downward, so an upward drag (negative Y) is negated to give a
            // positive growth of the fill.
            double deltaHeight = -(e.DeltaManipulation.Translation.Y);
            // A drag below the bottom clamps the fill to _initHeight with value 0; a drag past the
            // top clamps it to the full track with value 1. For example, with a 160 track, a fill
            // of 150 and a drag of 20 up gives 170, which is clamped to 160.
            if (playHeight + deltaHeight < _initHeight)
            {
                RctPlay.Height = _initHeight;
                Thickness t = new Thickness();
                t = ImgBall.Margin;
                t.Bottom = 0;
                ImgBall.Margin = t;
                _dPlayValue = 0;
            }
            else if (playHeight + deltaHeight > RctBack.Height)
            {
                RctPlay.Height = RctBack.Height;
                Thickness t = new Thickness();
                t.Bottom = RctBack.Height;
                ImgBall.Margin = t;
                _dPlayValue = 1;
            }
            else
            {
                // Fill and ball margin move by the same delta, so the ball stays on top; the value
                // is (fill - _initHeight) / track, so a fill of 80 with a base of 0 and a 160
                // track gives 0.5.
                RctPlay.Height += deltaHeight;
                Thickness t = new Thickness();
                t = ImgBall.Margin;
                t.Bottom += deltaHeight;
                ImgBall.Margin = t;                
                _playHeight = RctPlay.Height - _initHeight;
                _dPlayValue = _playHeight / RctBack.Height;
            }
            // Raised on every manipulation delta, including clamped ones where the value does not
            // change.
            if (_sliderValueChanged != null)
            {
                _sliderValueChanged(this, _dPlayValue);
            }
        }

        private void OnSliderGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The track follows the grid; the current fill height and value are not rescaled to
            // the new size.
            RctBack.Height = e.NewSize.Height;
            RctDownload.Height = 0;
        }

        private void OnGridTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The tap's distance above the track's bottom becomes the fill height: with a 160
            // track, a tap at Y 40 gives a fill of 120 and a value of 0.75. A tap above the track
            // counts as Y 0 and fills it fully, and a tap below empties it.
            Point taporigin = e.GetPosition(RctBack);
            double h = 0;
            taporigin.Y = taporigin.Y < 0 ? 0 : taporigin.Y;
            h = RctBack.Height - taporigin.Y;
            if (h > 0)
            {
                RctPlay.Height = h;
            }
            else
            {
                RctPlay.Height = 0;
            }
            // Unlike the drag, this path does not add or subtract _initHeight; the value is simply
            // the fill divided by the track height.
            _dPlayValue = RctPlay.Height / RctBack.Height;
            Thickness t = new Thickness();
            t.Bottom = RctPlay.Height;
            ImgBall.Margin = t;
            if (_sliderValueChanged != null)
            {
                _sliderValueChanged(this, _dPlayValue);
            }
        }
    }
}
