/*
 * Shows a full-screen picture gallery whose starting list, selected picture and total count come
 * from AppGlobalData.Instance.PictureBrowserPageParameters. Picture URLs live in Pictures, and the
 * shown one is published through ImageUrl and the "current/total" counter through Index, both
 * raising PropertyChanged. Flicks run MoveToNext or MoveToPrev, which change CurrentIndex and then
 * call SaveValue. Passing the last loaded picture while more exist fetches a further page of 24
 * through GalriniaClient and appends it. PromptLoading is shown when a flick starts and hidden
 * once an image opens or no new image will load. Each opened image runs a two-storyboard
 * cross-fade, pinch and drag gestures zoom and pan one shared transform, and a save handler copies
 * the current picture into the phone's media library.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Galrinia.Contents;
using Galrinia.Report;
using Galrinia.Utilities;
using static Galrinia.Utilities.UIHelper;
using Galrinia.WebInterface;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;

namespace Galrinia.UI
{
    public partial class PictureBrowserPage : PhoneApplicationPage, INotifyPropertyChanged
    {
        #region Construct

        /// <summary>
        /// Fills Pictures from the passed collection's LargePic values first, because the next
        /// steps read it. ResetImageOpacity shows the ImageBefore layer, SaveValue resolves
        /// CurrentIndex from InitSource and publishes its URL, and UpdateApplicationBar hides the
        /// bar when the list is empty.
        /// </summary>
        public PictureBrowserPage()
        {
            InitializeComponent();

            foreach (MediaPictureViewModel item in InitCollection)
            {
                Pictures.Add(item.LargePic);
            }

            ResetImageOpacity();
            SaveValue();
            UpdateApplicationBar();
        }

        #endregion

        #region 对外属性

        /// <summary>
        /// Backing delegate for the explicit PropertyChanged accessors; NotifyPropertyChanged
        /// raises it only when at least one handler is attached.
        /// </summary>
        private PropertyChangedEventHandler propertyChangedHandler;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                propertyChangedHandler += value;
            }
            remove
            {
                propertyChangedHandler -= value;
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (propertyChangedHandler != null)
            {
                propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// URL of the picture selected before the page opened; CurrentIndex looks for it in
        /// Pictures.
        /// </summary>
        public string InitSource
        {
            get
            {
                return AppGlobalData.Instance.PictureBrowserPageParameters.CurrentSource;
            }
        }

        /// <summary>
        /// Builds a new list on every read from the shared CurrentCollection, converting each item
        /// with as, so reading it twice gives two separate lists.
        /// </summary>
        public List<MediaPictureViewModel> InitCollection
        {
            get
            {
                List<MediaPictureViewModel> collection = new List<MediaPictureViewModel>();

                foreach (var item in AppGlobalData.Instance.PictureBrowserPageParameters.CurrentCollection)
                {
                    collection.Add(item as MediaPictureViewModel);
                }

                return collection;
            }
        }

        /// <summary>
        /// Total count kept in the shared parameters; it is compared with Pictures.Count to decide
        /// whether more pages exist, and it is the denominator of the counter label.
        /// </summary>
        public int CollectionLength
        {
            get
            {
                return AppGlobalData.Instance.PictureBrowserPageParameters.CollectionLength;
            }
        }

        /// <summary>
        /// Set once CurrentIndex has found InitSource at a non-zero position; after that the getter
        /// stops scanning Pictures.
        /// </summary>
        private bool initialized = false;

        private int currentIndex;
        public int CurrentIndex
        {
            get
            {
                // The scan does not stop at the first match, so if InitSource occurs at several
                // non-zero positions the last one wins. If the only match is at 0, initialized
                // stays false, the list is rescanned on every read, and currentIndex keeps its
                // default 0. Example: Pictures = [a, b, c] with InitSource = c sets currentIndex
                // to 2 on the first read.
                if (Pictures != null && Pictures.Count != 0 && !initialized)
                {
                    for (int i = 0; i < Pictures.Count; i++)                       // 因为数据绑定之后Current Source会与Item发生交互，所以定义了initialized变量令CurrentIndex只会被调用一次
                    {
                        if (InitSource == Pictures[i])
                        {
                            if (i != 0)                                            // currentindex = 0 是默认的，不应该对它进行赋值，否则发生交互
                            {
                                currentIndex = i;
                                initialized = true;
                            }
                        }
                    }
                }

                return currentIndex;
            }
            // Raises a change only when the value differs, and does not touch ImageUrl; every
            // caller follows with SaveValue to show the new picture.
            set
            {
                if (currentIndex != value)
                {
                    currentIndex = value;
                    NotifyPropertyChanged("CurrentIndex");
                }
            }
        }

        private string imageUrl;
        /// <summary>
        /// In this page it is assigned only through SaveValue; the equality check means assigning
        /// the same URL again raises no PropertyChanged.
        /// </summary>
        public string ImageUrl
        {
            get
            {
                return imageUrl;
            }
            set
            {
                if (imageUrl != value)
                {
                    imageUrl = value;
                    NotifyPropertyChanged("ImageUrl");
                }
            }
        }

        private string index;
        /// <summary>
        /// Text of the form "current/total". It is set in OnImageOpened after the new image has
        /// loaded, so the counter changes with the image, not at the flick.
        /// </summary>
        public string Index
        {
            get
            {
                return index;
            }
            set
            {
                if (index != value)
                {
                    index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }
        #endregion
        #region 对内属性
        /// <summary>
        /// Holds the client of the latest UpdateModel call; each call creates a new one.
        /// </summary>
        GalriniaClient _client = null;

        private MediaPictureModel _model;

        /// <summary>
        /// Created on first read and reused for every fetched page; each Update replaces its Result
        /// with the latest page only.
        /// </summary>
        public MediaPictureModel Model
        {
            get
            {
                if (_model == null)
                {
                    _model = new MediaPictureModel();
                }

                return _model;
            }
        }

        List<string> _pictures = null;

        /// <summary>
        /// Ordered list of picture URLs that CurrentIndex points into. It only grows: first in the
        /// constructor, then by appended pages.
        /// </summary>
        public List<string> Pictures
        {
            get
            {
                if (_pictures == null)
                {
                    _pictures = new List<string>();
                }

                return _pictures;
            }
        }
        #endregion
        #region update 页面内容

        /// <summary>
        /// Zero means no page has been requested yet; otherwise it is the only page number
        /// MoveToNext will request next.
        /// </summary>
        int nextRequestPage = 0;

        private void UpdateModel(int page)                                   // 获取更多图片的方法
        {
            if (Pictures.Count == CollectionLength)                          // 如果图片ItemSource 已经和返回的图片数相同，则不实行 Update Model 方法
            {
                return;
            }

            _client = new GalriniaClient();

            _client.MediaPictureFetchCompleted += OnMediaPictureFetchCompleted;

            // The page size 24 sent here must match the divisor in MoveToNext, which turns
            // Pictures.Count into a page number by assuming every loaded page added exactly 24
            // entries.
            _client.FetchMediaPicture(new MediaPictureRequestArgs(AppGlobalData.Instance.PictureBrowserPageParameters.Id, page, 24));
        }

        /// <summary>
        /// A bad result is dropped silently. nextRequestPage has already moved one ahead, so the same page
        /// is not asked for again by MoveToNext.
        /// </summary>
        private void OnMediaPictureFetchCompleted(GalriniaClient client, MediaPictureRequestResult result)
        {
            if (RequestResult.IsBadRequestResult(result))
            {
                return;
            }

            // Model holds only this page's result, so its URLs are appended to Pictures instead of
            // replacing it.
            Model.Update(result);

            foreach (var item in Model.Data.content)
            {
                Pictures.Add(item.large_pic);
            }

            // CurrentIndex is not advanced here, so SaveValue republishes the same URL and the
            // view stays on the last picture until the next flick moves into the new page.
            SaveValue();
        }
        #endregion

        private void UpdateApplicationBar()
        {
            // Hides the application bar when there is nothing to show; this runs only from the
            // constructor.
            this.ApplicationBar.IsVisible = Pictures.Count > 0 ? true : false;
        }

        #region Gesture EventHandlers

        private bool _isFirstOpened = true;

        private void OnFlick(object sender, FlickGestureEventArgs e)
        {
            // Flicks are ignored while the image is zoomed in, so a swipe on a zoomed image is
            // left to the drag handlers for panning instead of changing pictures.
            if (1 < transform.ScaleX || 1 < transform.ScaleY)
            {
                return;
            }

            if (e.Direction == System.Windows.Controls.Orientation.Horizontal)  //左右滑动进行图片切换
            {
                // A leftward flick faster than 1000 moves forward and needs the network, because
                // it may fetch a new page. A rightward one moves back through already loaded
                // pictures with no network check. Slower or vertical flicks do nothing.
                if (e.HorizontalVelocity < -1000)
                {
                    if (!StatData.IsNetworkAvailable)
                    {
                        MessageBox.Show("网络连接错误! 请检查您的网络设置.", "播放器 - 提示", MessageBoxButton.OK);

                        return;
                    }

                    PromptLoading.Visibility = Visibility.Visible;

                    // The opacity reset runs before the index changes, so the previous picture
                    // stays visible on ImageBefore while the next one loads.
                    ResetImageOpacity();
                    MoveToNext();
                }
                else if (e.HorizontalVelocity > 1000)
                {
                    PromptLoading.Visibility = Visibility.Visible;

                    ResetImageOpacity();
                    MoveToPrev();
                }
            }
        }
        #endregion

        #region Handle Services Response

        /// <summary>
        /// Starting state for the cross-fade: the old picture on ImageBefore is fully visible and
        /// ImageCurrent stays hidden until the storyboards run.
        /// </summary>
        private void ResetImageOpacity()
        {
            ImageBefore.Opacity = 1;
            ImageCurrent.Opacity = 0;
        }
        /// <summary>
        /// The branches are checked in order. A single picture just hides the prompt, and a picture
        /// before the last moves forward. At the last loaded picture with more remaining, a page is
        /// requested; at the end with everything loaded, it wraps to 0. Anything else hides the
        /// prompt.
        /// </summary>
        private void MoveToNext()
        {
            if (Pictures.Count == 1)
            {
                PromptLoading.Visibility = Visibility.Collapsed;
            }
            else if (CurrentIndex < Pictures.Count - 1)
            {
                CurrentIndex++;
                SaveValue();
            }

            else if (CurrentIndex == Pictures.Count - 1 && Pictures.Count < CollectionLength)
            {
                // Example: with 24 loaded and CollectionLength 60, page = 24 / 24 + 1 = 2;
                // nextRequestPage is 0, so page 2 is requested and nextRequestPage becomes 3.
                // Another flick before the reply computes 2 again, sees 3 and only hides the
                // prompt. Once 48 pictures are in, page 3 matches and is requested.
                int page = Pictures.Count / 24 + 1;  //图片个数是完全按请求页的图片数新增的

                // nextRequestPage records the next page allowed to be requested. After a request it runs
                // one ahead of the computed page until the results arrive. Extra flicks meanwhile
                // only hide the loading prompt instead of sending duplicate requests.
                if (nextRequestPage == 0)
                {
                    nextRequestPage = page;

                    UpdateModel(page);

                    nextRequestPage++;
                }
                else
                {
                    if (nextRequestPage == page)
                    {
                        UpdateModel(page);
                        nextRequestPage++;
                    }
                    else
                    {
                        PromptLoading.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else if (CurrentIndex >= Pictures.Count - 1 && Pictures.Count == CollectionLength)
            {
                // Wraps to the first picture only when every picture is loaded; MoveToPrev has no
                // matching wrap from 0 to the end.
                CurrentIndex = 0;
                SaveValue();
            }
            else
            {
                PromptLoading.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Moves one step back and never below 0; at the first picture the prompt is hidden because
        /// no new image will load.
        /// </summary>
        private void MoveToPrev()
        {
            if (CurrentIndex >= 1)
            {
                CurrentIndex--;
                SaveValue();
            }
            else
            {
                PromptLoading.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Publishes the URL at CurrentIndex through ImageUrl; Pictures must hold at least
        /// CurrentIndex + 1 entries, since indexing past the end throws.
        /// </summary>
        private void SaveValue()
        {
            ImageUrl = Pictures[CurrentIndex];

            this.UpdateLayout();
        }
        #endregion
        #region Animation

        /// <summary>
        /// Runs each time a new image finishes loading. It updates the counter, hides the prompt
        /// and drops any zoom. It then starts the fade chain: ImageClosed, then ImageOpened, then
        /// the shown source is copied to ImageBefore for the next switch.
        /// </summary>
        private void OnImageOpened(object sender, RoutedEventArgs e)
        {
            // CurrentIndex is zero-based, so the label adds 1: index 0 of 60 shows "1/60".
            Index = string.Format("{0}/{1}", CurrentIndex + 1, CollectionLength); //图片ImageOpened，更新页面当前图片数和图片总数并且开始ImageClosed动画

            PromptLoading.Visibility = System.Windows.Visibility.Collapsed;

            ResetTransform();
            ImageClosed.Begin();

            // Each handler is attached once, however many images open.
            _isFirstOpened = false;

            // Removing before adding keeps a single subscription, because EventHandler delegates
            // built from the same instance method compare equal.
            ImageClosed.Completed -= new EventHandler(ImageClosed_Completed);
            ImageClosed.Completed += new EventHandler(ImageClosed_Completed);
        }
        private void ImageClosed_Completed(object sender, EventArgs e)
        {
            ImageOpened.Begin();

            ImageOpened.Completed -= new EventHandler(ImageOpened_Completed);
            ImageOpened.Completed += new EventHandler(ImageOpened_Completed);
        }

        private void ImageOpened_Completed(object sender, EventArgs e)
        {
            // After the fade-in ends, the back layer takes the current source, so the next
            // ResetImageOpacity shows this picture while the following one loads.
            ImageBefore.Source = ImageCurrent.Source;
        }
        #endregion

        /// <summary>
        /// A failed load hides the prompt but leaves CurrentIndex on the failed picture.
        /// </summary>
        private void OnImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            PromptLoading.Visibility = System.Windows.Visibility.Collapsed;
            MessageBox.Show("加载失败", "播放器 - 提示", MessageBoxButton.OK);
        }

        #region Save and Remove Caches

        /// <summary>
        /// Catches exceptions thrown synchronously while starting the save; SaveImage has its own
        /// catch with the same toast, so this is a second fallback.
        /// </summary>
        private void OnSaveImage(object sender, EventArgs e)
        {
            try
            {
                PromptLoading.Visibility = System.Windows.Visibility.Visible;

                SaveImage(Pictures[CurrentIndex]);
            }
            catch
            {
                PromptLoading.Visibility = System.Windows.Visibility.Collapsed;

                App.Instance.ToastNotification("保存失败，请稍后再试！");
            }
        }

        /// <summary>
        /// Deletes every file directly inside ImageCache but keeps the directory, and does nothing
        /// when the directory is missing.
        /// </summary>
        private static void RemoveImageCache()
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storage.DirectoryExists("ImageCache"))
                {
                    string[] fileNames = storage.GetFileNames("ImageCache/*");

                    if (fileNames.Length > 0)
                    {
                        for (int i = 0; i < fileNames.Length; i++)
                        {
                            storage.DeleteFile("ImageCache/" + fileNames[i]);
                        }
                    }
                }
            }
        }
        #endregion
        #region Manipulation

        private Point startPosition;
        private double initScaleX;

        /// <summary>
        /// Records the start point and current scale; the pinch handlers use the same two fields.
        /// </summary>
        private void OnDragStarted(object sender, DragStartedGestureEventArgs e)
        {
            startPosition = e.GetPosition(this.ImageCurrent);
            initScaleX = transform.ScaleX;
        }

        private void OnDragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            GeneralTransform gf = this.ImageCurrent.TransformToVisual(null);
            Rect rect = gf.TransformBounds(new Rect(new Point(), this.ImageCurrent.RenderSize));

            // Panning works only while zoomed, and on each axis only when the scaled image is
            // larger than the screen along it: 480 by 800 in portrait, 800 by 480 in landscape.
            // Example: a 480-wide image at scale 1.5 is 720 wide, so it moves sideways in portrait
            // but not in landscape.
            if (transform.ScaleX > 1)
            {
                if (Orientation == PageOrientation.PortraitUp)
                {
                    if (ImageCurrent.RenderSize.Width * transform.ScaleX > 480)
                    {
                        transform.TranslateX += e.HorizontalChange;
                    }

                    if (ImageCurrent.RenderSize.Height * transform.ScaleY > 800)
                    {
                        transform.TranslateY += e.VerticalChange;
                    }
                }
                else
                {
                    if (ImageCurrent.RenderSize.Width * transform.ScaleX > 800)
                    {
                        transform.TranslateX += e.HorizontalChange;
                    }

                    if (ImageCurrent.RenderSize.Height * transform.ScaleY > 480)
                    {
                        transform.TranslateY += e.VerticalChange;
                    }
                }
            }
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            // Any zoom and pan are dropped on rotation, because the edge limits in the drag
            // handlers depend on the orientation.
            ResetTransform();

            // Only LandscapeRight pins the index label to the right; every other orientation
            // stretches it.
            if (this.Orientation == PageOrientation.LandscapeRight)
            {
                PictureIndex.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else
            {
                PictureIndex.HorizontalAlignment = HorizontalAlignment.Stretch;
            }

            base.OnOrientationChanged(e);
        }
        private void OnDragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            // Snaps the image back so no gap shows at an edge after a pan. rect is measured
            // against the root visual. In portrait its vertical extent maps to TranslateY and its
            // horizontal extent to TranslateX; in the two landscape cases the code maps them to
            // the other axis, with opposite signs for left and right.
            if (transform.ScaleY > 1 && transform.ScaleX > 1)
            {
                GeneralTransform gf = this.ImageCurrent.TransformToVisual(null);
                Rect rect = gf.TransformBounds(new Rect(new Point(), this.ImageCurrent.RenderSize));

                double bottom = rect.Bottom;
                double right = rect.Right;
                double left = rect.Left;
                double top = rect.Top;

                if (this.Orientation == PageOrientation.LandscapeLeft)//从右往左横放
                {
                    if (rect.Height > 800)
                    {
                        if (top > 0)
                        {
                            transform.TranslateX -= top;
                        }

                        if (bottom < 800)
                        {
                            transform.TranslateX += 800 - bottom;
                        }
                    }

                    if (rect.Width > 480)
                    {
                        if (left > 0)
                        {
                            transform.TranslateY += left;
                        }

                        if (right < 480)
                        {
                            transform.TranslateY -= 480 - right;
                        }
                    }
                }
                else if (this.Orientation == PageOrientation.LandscapeRight)             //从左往右横放
                {
                    if (rect.Height > 800)
                    {
                        if (top > 0)
                        {
                            transform.TranslateX += top;
                        }

                        if (bottom < 800)
                        {
                            transform.TranslateX -= 800 - bottom;
                        }
                    }

                    if (rect.Width > 480)
                    {
                        if (left > 0)
                        {
                            transform.TranslateY -= left;
                        }

                        if (right < 480)
                        {
                            transform.TranslateY += 480 - right;
                        }
                    }
                }
                else               //竖屏
                {
                    // Example in portrait: an image 1200 high whose top sits at 30 has TranslateY
                    // reduced by 30, bringing the top to 0. If instead its bottom is at 750,
                    // TranslateY grows by 50 to bring the bottom down to 800.
                    if (rect.Height > 800)
                    {
                        if (top > 0)
                        {
                            transform.TranslateY -= top;
                        }

                        if (bottom < 800)
                        {
                            transform.TranslateY += 800 - bottom;
                        }
                    }

                    if (rect.Width > 480)
                    {
                        if (left > 0)
                        {
                            transform.TranslateX -= left;
                        }

                        if (right < 480)
                        {
                            transform.TranslateX += 480 - right;
                        }
                    }
                }

            }
        }

        private void OnPinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            startPosition = e.GetPosition(this.ImageCurrent);
            initScaleX = transform.ScaleX;
        }

        private void OnPinchDelta(object sender, PinchGestureEventArgs e)
        {
            // Scale follows the ratio from the pinch start and is applied to both axes from
            // initScaleX, so the image keeps its proportions. Growth is allowed while both scales
            // are at most 3, and a shrinking step is always allowed, so one step can overshoot.
            // Example: at 2.9 with initScaleX 2 and ratio 1.6 the scale becomes 3.2, after which
            // only shrinking works.
            if ((transform.ScaleY <= 3 && transform.ScaleX <= 3) || ((initScaleX * e.DistanceRatio) < transform.ScaleX))
            {
                transform.ScaleX = initScaleX * e.DistanceRatio;
                transform.ScaleY = initScaleX * e.DistanceRatio;
            }
        }

        private void OnPinchCompleted(object sender, PinchGestureEventArgs e)
        {
            // A pinch that ends smaller than it started resets fully to scale 1: pinching from 2
            // down to 1.5 leaves the image at 1, not 1.5.
            if (transform.ScaleX < initScaleX)
            {
                this.ResetTransform();
            }
        }

        private void OnDoubleTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            ResetTransform();
        }

        private void ResetTransform()
        {
            transform.TranslateX = 0;
            transform.TranslateY = 0;
            transform.Rotation = 0;
            transform.ScaleX = 1;
            transform.ScaleY = 1;
        }
        #endregion

        /// <summary>
        /// 保存图像到本地
        /// </summary>
        private void SaveImage(string imageSource)
        {
            // Without a network the save is refused at once, because the picture is downloaded
            // again instead of being taken from the view.
            if (!StatData.IsNetworkAvailable)
            {
                PromptLoading.Visibility = System.Windows.Visibility.Collapsed;

                MessageBox.Show("网络连接错误! 请检查您的网络设置.", "播放器 - 提示", MessageBoxButton.OK);

                return;
            }

            try
            {
                // The file name is the text after the last slash, so a URL ending in
                // "/pics/a1.jpg" gives "a1.jpg". It serves as the duplicate check, the cache file
                // name and the library name.
                string fileName = imageSource.Substring(imageSource.LastIndexOf("/") + 1);

                MediaLibrary library = new MediaLibrary();

                IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();

                // A picture of the same name already in the media library stops the save, so two
                // different URLs ending in the same file name cannot both be saved.
                foreach (var item in library.Pictures)
                {
                    if (item.Name == fileName)
                    {
                        PromptLoading.Visibility = System.Windows.Visibility.Collapsed;

                        App.Instance.ToastNotification("手机中已存在此图片！");

                        return;
                    }
                }

                if (!storage.DirectoryExists("ImageCache"))
                {
                    storage.CreateDirectory("ImageCache");
                }

                BitmapImage bitmap = null;

                WebClient client = new WebClient();

                client.OpenReadCompleted += new OpenReadCompletedEventHandler((sender, e) =>
                {
                    if (!e.Cancelled && e.Error == null)
                    {
                        bitmap = new BitmapImage();

                        bitmap.SetSource(e.Result);
                    }
                    else
                    {
                        // A cancelled or failed download ends here with a toast; the return leaves
                        // only the callback, since the outer method has already returned.
                        PromptLoading.Visibility = System.Windows.Visibility.Collapsed;

                        App.Instance.ToastNotification("保存失败，请稍后再试！");

                        return;
                    }

                    // The decoded bitmap is re-encoded as a JPEG at quality 100 under ImageCache,
                    // then read back from that file and passed to MediaLibrary.SavePicture, so the
                    // cache file remains after the save.
                    WriteableBitmap imageBitmap = new WriteableBitmap(bitmap);

                    using (IsolatedStorageFileStream imageFile = storage.CreateFile("ImageCache/" + fileName))
                    {
                        imageBitmap.SaveJpeg(imageFile, imageBitmap.PixelWidth, imageBitmap.PixelHeight, 0, 100);
                    }

                    using (IsolatedStorageFileStream isoFileStream = storage.OpenFile("ImageCache/" + fileName, FileMode.Open, FileAccess.Read))
                    {
                        library.SavePicture(fileName, isoFileStream);

                        PromptLoading.Visibility = System.Windows.Visibility.Collapsed;

                        App.Instance.ToastNotification("已将图片保存到手机！");
                    }
                });

                // The request is asynchronous, so this method returns before the download
                // finishes, and the prompt stays visible until the callback hides it.
                client.OpenReadAsync(new Uri(imageSource, UriKind.Absolute));
            }
            catch (Exception)
            {
                PromptLoading.Visibility = System.Windows.Visibility.Collapsed;

                App.Instance.ToastNotification("保存失败，请稍后再试！");
            }
        }
    }

    /// <summary>
    /// Wrapper over the latest picture page result. Update swaps in a result and raises change
    /// events for every derived property. All of them read through Result, so Data, Content, Num
    /// and PageNum throw NullReferenceException if read before the first Update.
    /// </summary>
    public class MediaPictureModel : ImplementNotifyPropertyChanged
    {
        public void Update(MediaPictureRequestResult result)
        {
            Result = result;

            NotifyPropertyChanged("Data");
            NotifyPropertyChanged("Result");
            NotifyPropertyChanged("Content");
            NotifyPropertyChanged("Num");
            NotifyPropertyChanged("PageNum");
        }

        public MediaPictureRequestResult Result { get; private set; }

        public MediaPictureResultData Data
        {
            get
            {
                return Result.data;
            }
        }

        public List<MediaPictureResultItem> Content
        {
            get
            {
                return Data.content;
            }
        }

        /// <summary>
        /// Parsed from text on every read; int.Parse throws FormatException when that text is not a
        /// number.
        /// </summary>
        public int Num
        {
            get
            {
                return int.Parse(Data.num);
            }
        }

        public int PageNum
        {
            get
            {
                return int.Parse(Data.pagenum);
            }
        }
    }
}
