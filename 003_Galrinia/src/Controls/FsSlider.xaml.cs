/*
 * Draws a progress slider in which a back bar holds the full track, a play bar shows the fraction
 * played and a download bar shows the fraction loaded, with a ball image placed at the end of the
 * play bar. The fractions are stored from 0 to 1 and turned into widths by multiplying by the back
 * bar's width. Dragging, left clicks and the PlayValue setter all move the play bar and ball
 * together and then raise SliderValueChanged with the new fraction. The back width starts at a
 * fixed length and is replaced by the real grid width whenever the grid's size changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Galrinia.Controls
{
    public partial class FsSlider : UserControl
    {
        private double _dPlayValue;
        private double _dDownValue ;

        /// <summary>
        /// 进度条修改后的事件
        /// </summary>
        public event ValueChanged SliderValueChanged;

        /// <summary>
        /// Set to true only when a click lands at or beyond the end of the track; nothing here sets
        /// it back to false.
        /// </summary>
        public bool IsTaptoEnd = false;

        private double _initWidth ;//initialWidth
        private double _playWidth = 0;//播放进度条由于手指滑动，真正改变的数值，用于计算进度比例

        private int _ballWidth ;
        
        private int _ballHeight = 24 ;
        
        /// <summary>
        /// The back bar's width until the first SizeChanged reports the real width.
        /// </summary>
        private int _initialLength = 756;
        
        private BitmapImage _ballImage;

        public double PlayValue
        {
            get
            {
                return _dPlayValue;
            }
            set
            {
                // Values outside 0 to 1 are ignored with no event raised. For example, with a back
                // width of 756, a value of 0.5 gives a play width of 378 plus _initWidth, and the
                // ball's left margin moves to the same point.
                if (value >= 0 && value <= 1)
                {
                    _dPlayValue = value;
                    RctPlay.Width = RctBack.Width * _dPlayValue + _initWidth;
                    Thickness margin = this.ImgBall.Margin;
                    margin.Left = RctPlay.Width;
                    ImgBall.Margin = margin;

                    if (SliderValueChanged != null)
                    {
                        SliderValueChanged(this, _dPlayValue);
                    }
                }
            }
        }

        public int BallHeight
        {
            get
            {
                return _ballHeight;
            }
            set
            {
                _ballHeight = value;
            }
        }

        public int BallWidth
        {
            get
            {
                return _ballWidth;
            }
            set
            {
                _ballWidth = value;
            }
        }

        public BitmapImage BallImage
        {
            get
            {
                return _ballImage;
            }
            set
            {
                _ballImage = value;
            }
        }

        public double downValue
        {
            get
            {
                return _dDownValue;
            }
            set
            {
                // Sets only the download bar's width and raises no event, and out-of-range values
                // are dropped.
                if (value >= 0 && value <= 1)
                {
                    _dDownValue = value;                    
                    RctDownload.Width = RctBack.Width * _dDownValue;
                }   
            }
        }

        public FsSlider()
        {
            InitializeComponent();
            RctPlay.Width = _initWidth ;
            RctBack.Width = _initialLength ;
        }

        private void OnGridManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            double playWidth = RctPlay.Width;
            double eDeltaTransX = e.DeltaManipulation.Translation.X;

            // The new width is clamped to the track. With a back width of 756, a play width of 700
            // and a drag of +100, the total of 800 is cut to 756 and the value becomes 1.
            if ((playWidth + eDeltaTransX) < _initWidth)
            {
                RctPlay.Width = _initWidth ;
                Thickness margin = new Thickness();
                margin.Left = 0;
                ImgBall.Margin = margin;
                _dPlayValue = 0 ;
            }
            else if ((playWidth + eDeltaTransX) > RctBack.Width)
            {
                RctPlay.Width = RctBack.Width;
                Thickness margin = new Thickness();
                margin.Left = RctBack.Width;
                ImgBall.Margin = margin;
                _dPlayValue = 1;
            }
            else
            {
                RctPlay.Width = RctPlay.Width + eDeltaTransX;
                Thickness margin = new Thickness();
                margin = ImgBall.Margin;
                margin.Left = margin.Left + eDeltaTransX;
                ImgBall.Margin = margin;

                // _initWidth is taken off before dividing. With a back width of 756 and a play
                // width of 378, the value is 0.5 when _initWidth is 0.
                _playWidth = RctPlay.Width - _initWidth ;
                _dPlayValue = _playWidth / RctBack.Width ;
                // The download bar is pushed forward when play passes it and is never shrunk here.
                if (_playWidth > RctDownload.Width)
                {
                    RctDownload.Width = _playWidth;
                    _dDownValue = RctDownload.Width / RctBack.Width;
                }
            }
            if (SliderValueChanged != null)
            {
                SliderValueChanged(this, _dPlayValue);
            }
        }

        private void OnSliderGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing also empties the download bar, while the play bar keeps its width in
            // pixels.
            RctBack.Width = e.NewSize.Width;
            RctDownload.Width = 0; 
        }

        private void OnSliderGridTap(object sender, GestureEventArgs e)
        {
        }

        private void SliderGrid_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
        }

        private void SliderGrid_KeyDown(object sender, KeyEventArgs e)
        {
            
        }

        private void SliderGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the whole control and used directly as the play
            // width. With a back width of 756, a click at X = 189 gives a value of 0.25.
            Point clickPoint = e.GetPosition(this);

            double clickWidth = clickPoint.X;

            if (clickWidth < 0)
            {
                RctPlay.Width = 0 ;
                _dPlayValue = RctPlay.Width / RctBack.Width ;
                Thickness margin = new Thickness();
                margin.Left = 0;
                ImgBall.Margin = margin;
            }
            else if (clickWidth >= RctBack.Width)
            {
                // A click past the end fills both bars, so the loaded fraction also becomes 1.
                IsTaptoEnd = true;
                RctPlay.Width = RctBack.Width;
                RctDownload.Width = RctBack.Width;
                _dPlayValue = RctPlay.Width / RctBack.Width;
                _dDownValue = RctDownload.Width / RctBack.Width;
                Thickness margin = new Thickness();
                margin.Left = RctBack.Width;
                ImgBall.Margin = margin;
            }
            else
            {
                RctPlay.Width = clickWidth;
                _dPlayValue = RctPlay.Width / RctBack.Width;
                if (clickWidth > RctDownload.Width)
                {
                    RctDownload.Width = clickWidth;
                    _dDownValue = RctDownload.Width / RctBack.Width;
                }
                
                Thickness margin = new Thickness();
                margin.Left = clickWidth;
                ImgBall.Margin = margin;
            }
            // The event fires after every click, even when the value is unchanged.
            if (SliderValueChanged != null)
            {
                SliderValueChanged(this, _dPlayValue);
            }

        }

    }
}
