/*
 * Shows a row of star images for a rating and, when not read-only, lets a tap set a new rating.
 * All six dependency properties share one change callback that forwards the property name to
 * HandleDependencyPropertyChanged. For the five properties that affect display, that method
 * rebuilds the row through UpdateStars. UpdateStars derives the gold count from Rating and
 * StarWeight and binds a fresh list of image Uris to StarsStack. OnStarTap turns the tapped
 * position back into a Rating and raises RatingChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Galrinia.Controls
{
    /*
     * 可配置星星数量的评分控件
     */
    public partial class StarRating : UserControl
    {
        public static DependencyProperty StarsProperty =
            CreateDependencyProperty("Stars", typeof(int), 5);

        public static DependencyProperty StarWeightProperty =
            CreateDependencyProperty("StarWeight", typeof(double), 1.0);

        public static DependencyProperty RatingProperty =
            CreateDependencyProperty("Rating", typeof(double), 0.0);

        public static DependencyProperty IsReadOnlyProperty =
            CreateDependencyProperty("IsReadOnly", typeof(bool), true);

        public static DependencyProperty GoldStarProperty =
            CreateDependencyProperty("GoldStar", typeof(Uri), new Uri("../Images/star-gold.png", UriKind.RelativeOrAbsolute));

        public static DependencyProperty SilverStarProperty =
            CreateDependencyProperty("SilverStar", typeof(Uri), new Uri("../Images/star-silver.png", UriKind.RelativeOrAbsolute));

        /// <summary>
        /// The lambda captures propertyName, so one helper serves every property, and the cast
        /// assumes the sender is a StarRating.
        /// </summary>
        private static DependencyProperty CreateDependencyProperty(String propertyName, Type propertyType, object defaultValue = null)
        {
            return DependencyProperty.Register(propertyName, propertyType, typeof(StarRating),
                new PropertyMetadata(defaultValue, (sender, e) =>
                {
                    StarRating self = (StarRating)sender;
                    self.HandleDependencyPropertyChanged(propertyName);
                }));
        }

        /// <summary>
        /// Raised only by OnStarTap, not when Rating is set in code or by binding.
        /// </summary>
        public event PropertyChangedEventHandler RatingChanged;

        /*
         * 设置控件的星星总数
         */
        public int Stars
        {
            get { return (int)GetValue(StarsProperty); }
            set { SetValue(StarsProperty, value); }
        }

        /*
         * 设置控件的评分
         */
        public double Rating
        {
            get { return (double)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        /*
         * 设置控件每颗星的权重
         */
        public double StarWeight
        {
            get { return (double)GetValue(StarWeightProperty); }
            set { SetValue(StarWeightProperty, value); }
        }

        /*
         * 计算出显示为金色到星星数量
         */
        public int GoldStars
        {
            get
            {
                // Rounds Rating divided by StarWeight half up: Rating 3.5 with weight 1 gives 4,
                // and Rating 7 with weight 2 gives 4. A zero weight makes every star gold.
                return StarWeight == 0 ? Stars : (int)(((Rating / StarWeight) + 0.5));
            }
        }

        /*
         * 设置控件是否为只读
         */
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /*
         * 设置/获取每颗星的自定义图标
         */
        public Uri GoldStar
        {
            get { return (Uri)GetValue(GoldStarProperty); }
            set { SetValue(GoldStarProperty, value); }
        }

        /*
         * 设置/获取每颗星的自定义图标
         */
        public Uri SilverStar
        {
            get { return (Uri)GetValue(SilverStarProperty); }
            set { SetValue(SilverStarProperty, value); }
        }

        public StarRating()
        {
            InitializeComponent();
            // The defaults raise no change callback, so the first row is built here, after
            // InitializeComponent has created StarsStack.
            UpdateStars();
        }

        /*
         * 处理控件的依赖属性修改
         */
        private void HandleDependencyPropertyChanged(String propertyName)
        {
            switch (propertyName)
            {
                // IsReadOnly is left out because it only gates OnStarTap and changes nothing
                // drawn.
                case "Stars":
                case "Rating":
                case "StarWeight":
                case "GoldStar":
                case "SilverStar":
                    this.UpdateStars();
                    break;
            }
        }

        /*
         * 更新控件显示的星星
         */
        private void UpdateStars()
        {
            List<Uri> stars = new List<Uri>();
            int goldStarsCount = GoldStars;
            // If Rating gives more gold stars than Stars, this is negative and the silver loop
            // runs zero times.
            int silverStarsCount = Stars - goldStarsCount;
            Uri goldStar = GoldStar;
            Uri silverStar = SilverStar;

            for (int i = 0; i < goldStarsCount; i++)
            {
                stars.Add(goldStar);
            }
            for (int i = 0; i < silverStarsCount; i++)
            {
                stars.Add(silverStar);
            }
            // A new list is assigned each time, so the items control regenerates every star
            // container.
            StarsStack.ItemsSource = stars;
        }

        /*
         * 响应星星的点击事件
         */
        private void OnStarTap(object sender, GestureEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }
            FrameworkElement element = (FrameworkElement)sender;
            // Every gold star holds the same Uri, and so does every silver one, so the tapped star
            // is found by its item container's place in the items panel, not by its Uri.
            UIElement container = (UIElement)VisualTreeHelper.GetParent(element);
            // The cast assumes the template's element sits directly in an item container inside a
            // Panel, and the resulting index is one-based.
            int starIndex = ((Panel)VisualTreeHelper.GetParent(container)).Children.IndexOf(container) + 1;
            int goldStars = GoldStars;
            // Tapping the first star when it is the only gold one clears the rating to zero.
            if (goldStars == 1 && starIndex == 1)
            {
                starIndex = 0;
            }
            // Tapping the star that matches the current gold count changes nothing and raises no
            // event. Otherwise, with StarWeight 2, tapping the third star sets Rating 6, and the
            // Rating callback redraws the row.
            if (goldStars != starIndex)
            {
                this.Rating = starIndex * this.StarWeight;
                if (RatingChanged != null)
                {
                    RatingChanged.Invoke(this, new PropertyChangedEventArgs("Rating"));
                }
            }
        }
    }
}
