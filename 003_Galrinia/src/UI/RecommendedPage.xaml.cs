/*
 * Code-behind for a page that pages through recommended images taken from the shared app data,
 * records which of them the user has seen and reports that count on leaving. The constructor sizes
 * a flag list to the image list; selection changes and the one-time initial selection set flags
 * and refresh Index, and the back key counts the set flags. Tapping an image whose Tag holds a
 * program ID reports the click and opens that program's detail page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Galrinia.Report.StatData;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using Microsoft.Phone.Controls;

namespace Galrinia.UI
{
    public partial class RecommendedPage : INotifyPropertyChanged
    {
        public static Uri Uri { get { return new Uri("/UI/RecommendedPage.xaml", UriKind.Relative); } }

        public List<MediaFocusImage> Images
        {
            get
            {
                return AppGlobalData.Instance.RecommendedPageParameters.Images;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Pairs the viewer's zero-based selection with the image count, the shape
        /// ImageIndexFormatter reads; it is computed on each read, so listeners learn of changes
        /// only through NotifyPropertyChanged.
        /// </summary>
        public KeyValuePair<int, int> Index
        {
            get
            {
                return new KeyValuePair<int, int>(ImageViewer.SelectedIndex, Images.Count);
            }
        }

        /// <summary>
        /// One flag per image, in image order, so a flag's position matches the viewer's
        /// SelectedIndex.
        /// </summary>
        private List<bool> _viewFlags = new List<bool>();
        public RecommendedPage()
        {
            InitializeComponent();

            foreach (var item in Images)
            {
                _viewFlags.Add(false);
            }

            ImageViewer.SelectionChanged += (sender, e) =>
                {
                    _viewFlags[ImageViewer.SelectedIndex] = true;
                    NotifyPropertyChanged("Index");
                };
        }

        private void OnFocusImageTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (sender != null)
            {
                Image image = (Image)sender;
                if (image.Tag != null)
                {
                    string recommentProgramID = image.Tag.ToString();
                    AppStat.ReportFeatureClick(recommentProgramID);

                    MediaDetailPage.Navigate(this, recommentProgramID);
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool _initialized = false;
        /// <summary>
        /// Layout can run before the viewer holds an item for each image, so the initial selection
        /// waits until the counts match, and _initialized keeps it from being reapplied on later
        /// layout passes.
        /// </summary>
        private void OnPivotLayoutUpdated(object sender, EventArgs e)
        {
            if (!_initialized)
            {
                if (ImageViewer.Items.Count == Images.Count)
                {
                    _initialized = true;
                    var initial = AppGlobalData.Instance.RecommendedPageParameters.InitialImage;
                    ImageViewer.SelectedIndex = initial;
                    _viewFlags[initial] = true;
                }
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            AppGlobalData.Instance.MediaCategoryTrace.Channel = "recommendition";
            base.OnNavigatedTo(e);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Counts distinct images viewed, not selection changes: returning to an image sets the
            // same flag again.
            int viewedCount = 0;
            foreach (var viewed in _viewFlags)
            {
                if (viewed)
                {
                    viewedCount += 1;
                }
            }
            AppStat.ReportRecommendationBrowsed(viewedCount);

            base.OnBackKeyPress(e);
        }
    }
}
