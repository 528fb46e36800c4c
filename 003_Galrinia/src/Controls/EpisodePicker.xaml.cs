/*
 * Shows a media episode list as tappable items in a wrap panel, with one EpisodePickerItemModel
 * per episode and one element per model built from a data template. Every dependency property
 * sends its change through NotifyPropertyChanged, which reruns the matching update step and then
 * raises PropertyChanged. Setting Episodes builds models for the first 100 episodes and redraws
 * the panel. LoadNextItemsSource then appends up to 40 more per call until the list is covered.
 * Mode sets each model's IsAvailable, VisualStyle picks the template, and
 * EpisodePickerNameFormatter turns a model into the title text the templates show.
 */
namespace Galrinia.Controls
{
  using System.Collections.Generic;
  using System.ComponentModel;
  using Galrinia.Download;
  using Galrinia.Utilities;
  using Galrinia.WebInterface;
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Input;

  // Episode Picker Control
  public partial class EpisodePicker : UserControl, INotifyPropertyChanged
  {
    // Dependency properties
    // Template for each item
    public DataTemplate ItemTemplate
    {
      get { return (DataTemplate)GetValue(ItemTemplateProperty); }
      set { SetValue(ItemTemplateProperty, value); }
    }
    /// <summary>
    /// Each property is registered through CreateDependencyProperty, so its change callback reaches
    /// NotifyPropertyChanged by name; the name given here must match a case there for the control
    /// to react.
    /// </summary>
    public static DependencyProperty ItemTemplateProperty = CreateDependencyProperty("ItemTemplate", typeof(DataTemplate));

    // Episode list
    public MediaEpisodeList Episodes
    {
      get { return (MediaEpisodeList)GetValue(EpisodesProperty); }
      set { SetValue(EpisodesProperty, value); }
    }
    public static DependencyProperty EpisodesProperty = CreateDependencyProperty("Episodes", typeof(MediaEpisodeList));

    // Episode layout
    public System.Windows.Controls.Orientation Orientation
    {
      get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
      set { SetValue(OrientationProperty, value); }
    }
    /// <summary>
    /// A change callback runs only when the value changes, so this default never reaches the panel;
    /// WrapPanel.Orientation is set only once Orientation gets a value other than Horizontal.
    /// </summary>
    public static DependencyProperty OrientationProperty = CreateDependencyProperty("Orientation", typeof(System.Windows.Controls.Orientation), System.Windows.Controls.Orientation.Horizontal);

    // Episode picker mode
    public EpisodePickerMode Mode
    {
      get { return (EpisodePickerMode)GetValue(ModeProperty); }
      set { SetValue(ModeProperty, value); }
    }
    public static DependencyProperty ModeProperty = CreateDependencyProperty("Mode", typeof(EpisodePickerMode), EpisodePickerMode.PlayMode);

    // Episode visual effect
    public EpisodePickerVisualStyle VisualStyle
    {
      get { return (EpisodePickerVisualStyle)GetValue(VisualStyleProperty); }
      set { SetValue(VisualStyleProperty, value); }
    }
    public static DependencyProperty VisualStyleProperty = CreateDependencyProperty("VisualStyle", typeof(EpisodePickerVisualStyle), EpisodePickerVisualStyle.ListStyle);
    
    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Holds one model per shown episode, indexed 1, 2, 3 and so on; its length is where
    /// LoadNextItemsSource resumes.
    /// </summary>
    private List<EpisodePickerItemModel> _itemsSource;


    #endregion
    #region event handler

    /// <summary>
    /// item瞬光事件
    /// </summary>
    public event EventHandler<GestureEventArgs> EpisodeTap;

    #endregion

    #region member funcs

    // Episode picker dependency proeprty
    // Create helper
    private static DependencyProperty CreateDependencyProperty(string propertyName, Type propertyType, object defaultValue = null)
    {
      // The lambda captures propertyName, so the shared callback tells NotifyPropertyChanged which
      // property changed on which picker.
      return DependencyProperty.Register(
              propertyName,
              propertyType,
              typeof(EpisodePicker),
              new PropertyMetadata(defaultValue, (sender, e) =>
              {
                // Property has changed, raise the corresponding event
                EpisodePicker picker = (EpisodePicker)sender;
                picker.NotifyPropertyChanged(propertyName);
              })
      );
    }

    // Constructor
    public EpisodePicker()
    {
      _itemsSource = new List<EpisodePickerItemModel>();

      InitializeComponent();
    }

    /// <summary>
    /// Appends the next batch of up to 40 models and elements after the ones already present,
    /// without rebuilding the panel. Returns without change when no list is bound, all episodes are
    /// loaded, or there is no template.
    /// </summary>
    public void LoadNextItemsSource()
    {
      if (Episodes == null || Episodes.fsps == null)
        return;

      MediaEpisodeList list = Episodes;
      // This is the next 1-based episode number; for example, with 100 models already built,
      // loading starts at 101.
      int index = _itemsSource.Count + 1;
      if (_itemsSource.Count == Episodes.fsps.Count)
        return;

      DataTemplate template = GetStyleTemplate();

      // In case that template is null
      if (template == null)
      {
        return;
      }
      // The progress indicator goes on whatever page the root frame currently shows, and it is
      // cleared at the end of the method.
      Microsoft.Phone.Controls.PhoneApplicationPage currentPage = (Application.Current as App).RootFrame.Content as Microsoft.Phone.Controls.PhoneApplicationPage;
      UIHelper.SetProgressIndicator(currentPage, "数据加载中, 请稍等...");

      // The remaining count is Count - index + 1. For example, with Count 150 and index 101, 50
      // remain, so 101..140 are added and a later call adds 141..150.
      if((Episodes.fsps.Count - index + 1) >= 40)
      {
        for (int m = index; m < index + 40; m++)
        {
          // Generate model
          EpisodePickerItemModel model = new EpisodePickerItemModel(m, list);

          // Add to source list
          _itemsSource.Add(model);

          // Item ava...bility
          SetItemAvailability(model);

          // Get the data template for display
          UpdateVisualItem(template, model);
        }
      }
      else
      {
        // Fewer than 40 remain, so index..Count is added inclusive. For example, Count 130 and
        // index 101 adds the last 30, and the count check above then ends further calls.
        for (int m = index; m < Episodes.fsps.Count + 1; m++)
        {
          // Generate model
          EpisodePickerItemModel model = new EpisodePickerItemModel(m, list);

          // Add to source list
          _itemsSource.Add(model);

          // Item ava...bility
          SetItemAvailability(model);

          // Get the data template for display
          UpdateVisualItem(template, model);
        }
      }
      
      UIHelper.SetProgressIndicator(currentPage, null);
    }
    
    // Notify Bound
    private void NotifyPropertyChanged(string propertyName)
    {
      // Add your own logic to deal with each property
      switch (propertyName)
      {
        // Update item source
        case "Episodes":
          UpdateItemsSource();
          break;
        case "Orientation":
          UpdateOrientation();
          break;
        case "ItemTemplate":
          UpdateItemTemplate();
          break;
        // Mode only recomputes IsAvailable on the existing models; panel elements are not
        // regenerated.
        case "Mode":
          UpdateItemAvailability();
          break;
        case "VisualStyle":
          UpdateVisualStyle();
          break;
      }

      // Add your logic ends here

      // Notify bound
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    // Properties changed logic

    // Update item source
    private void UpdateItemsSource()
    {
      // Models are rebuilt from scratch on every list change, so batches added by
      // LoadNextItemsSource are dropped.
      _itemsSource.Clear();

      MediaEpisodeList list = Episodes;
      if (list == null || list.fsps == null)
      {
        // The items shown for the old list go with it.
        WrapPanel.Children.Clear();
        return;
      }

      int index = 1;
      // Only the first 100 episodes get models here; for example, a 250-episode list starts with
      // 1..100, and LoadNextItemsSource adds the rest 40 at a time.
      if (list.fsps.Count > 100)
      {
        for (int i = 0; i < 100; i++)
        {
          _itemsSource.Add(new EpisodePickerItemModel(index, list));
          index++;
        }
      }
      else
      {
        // Generate item model list
        foreach (MediaEpisode episode in list.fsps)
        {
          // The model keeps the whole list and its 1-based index, and it resolves its episode
          // through EpisodeData.
          _itemsSource.Add(new EpisodePickerItemModel(index, list));
          index++;
        }
      }

     
      // Availability
      UpdateItemAvailability();

      // Update visual style
      UpdateVisualStyle();
    }

    // Update orientation
    private void UpdateOrientation()
    {
      WrapPanel.Orientation = Orientation;
      WrapPanel.UpdateLayout();
    }

    // Update item template
    private void UpdateItemTemplate()
    {
      // GetStyleTemplate uses ItemTemplate only for styles other than Grid and List, so a new
      // template is redrawn here only under CustomizedStyle.
      if (VisualStyle == EpisodePickerVisualStyle.CustomizedStyle)
      {
        // Update visaul structure
        UpdateVisualStyle();
      }
    }

    // Update visual style
    // This method will regenerate all items already in wrap panel
    private void UpdateVisualStyle()
    {
      // Clear items source anyway
      // Items will regenerated
      WrapPanel.Children.Clear();

      // Get template
      DataTemplate template = GetStyleTemplate();

      // In case that template is null
      if (template == null)
      {
        // With no template the panel stays empty but the models are kept, so a later template or
        // style change can redraw them.
        return;
      }

      foreach (EpisodePickerItemModel model in _itemsSource)
      {
        // Get the data template for display
        UpdateVisualItem(template, model);
      }
    }

    // Update each visual element
    private void UpdateVisualItem(DataTemplate template, EpisodePickerItemModel item)
    {
      // Generate element
      UIElement element = template.LoadContent() as UIElement;
      // LoadContent returns a fresh element on each call; content that is not a UIElement is
      // skipped, which leaves that model with no element.
      if (element != null)
      {
        // Bind data
        FrameworkElement frameworkElement = element as FrameworkElement;
        if(frameworkElement!=null)
          frameworkElement.DataContext = item;

        // Register event handler
        element.Tap += ItemTapHandler;
        // The manipulation handlers give a pressed and released look, and the tap handler passes
        // the element, whose DataContext is the model, to EpisodeTap listeners.
        element.ManipulationStarted += ItemManipulationStartedHandler;
        element.ManipulationCompleted += ItemManipulationCompletedHandler;

        // Add to wrappanel
        WrapPanel.Children.Add(element);
      }
    }

    // Update each model availability
    private void UpdateItemAvailability()
    {
      foreach (EpisodePickerItemModel model in _itemsSource)
      {
        SetItemAvailability(model);
      }
    }

    /// <summary>
    /// PlayMode makes every item available. DownloadMode disables items whose episode hashid
    /// DownloadManager already contains. Any other mode leaves IsAvailable as it was.
    /// </summary>
    private void SetItemAvailability(EpisodePickerItemModel item)
    {
      switch (Mode)
      {
        case EpisodePickerMode.PlayMode:
          item.IsAvailable = true;
          break;
        case EpisodePickerMode.DownloadMode:
          item.IsAvailable = !DownloadManager.Instance.ContainsDownload(item.EpisodeData.hashid);
          break;
      }
    }
    #endregion

    #region localhelper
    /// <summary>
    /// Grid and List styles use templates from the control's own resources under these keys; any
    /// other style uses the ItemTemplate property, which can be null.
    /// </summary>
    private DataTemplate GetStyleTemplate()
    {
      switch (VisualStyle)
      {
        case EpisodePickerVisualStyle.GridStyle:
          return (DataTemplate)Resources["GridStyleItemTemplate"];
        case EpisodePickerVisualStyle.ListStyle:
          return (DataTemplate)Resources["ListStyleItemTemplate"];
        default:
          return ItemTemplate;
      }
    }
    #endregion
    #region Item event handlers

    /// <summary>
    /// The sender passed on is the tapped element, so a listener reads the EpisodePickerItemModel
    /// from its DataContext.
    /// </summary>
    private void ItemTapHandler(object sender, GestureEventArgs e)
    {
      if (EpisodeTap != null)
        EpisodeTap(sender, e);
    }

    private void ItemManipulationStartedHandler(object sender, ManipulationStartedEventArgs e)
    {

      UIHelper.ElementPressedEffect(sender, e);
    }

    private void ItemManipulationCompletedHandler(object sender, ManipulationCompletedEventArgs e)
    {
      UIHelper.ElementReleasedEffect(sender, e);
    }

    #endregion
  }

  // Item model for episode picker
  public class EpisodePickerItemModel : UIHelper.ImplementNotifyPropertyChanged
  {
    // Index will start from one
    // Therefore, m th index is m, not m-1
    private int _index;
    /// <summary>
    /// Changing Index also raises EpisodeData, because EpisodeData is derived from Index and List;
    /// List does the same below.
    /// </summary>
    public int Index
    {
      get
      {
        return _index;
      }
      set
      {
        if (_index != value)
        {
          _index = value;
          NotifyPropertyChanged("Index");
          NotifyPropertyChanged("EpisodeData");
        }
      }
    }
    private MediaEpisodeList _list;
    public MediaEpisodeList List
    {
      get
      {
        return _list;
      }
      set
      {
        if (_list != value)
        {
          _list = value;
          NotifyPropertyChanged("List");
          NotifyPropertyChanged("EpisodeData");
        }
      }
    }
    private bool _isAvailable;
    public bool IsAvailable
    {
      get
      {
        return _isAvailable;
      }
      set
      {
        SetValue("IsAvailable", ref _isAvailable, value);
      }
    }

    /// <summary>
    /// Maps the 1-based Index onto the list; for example, Index 3 gives fsps[2]. Returns null when
    /// there is no list, the list is empty, or Index is past its end.
    /// </summary>
    public MediaEpisode EpisodeData
    {
      get
      {
        if (List == null || UIHelper.IsCollectionNullOrEmpty(List.fsps) || Index > List.fsps.Count)
        {
          return null;
        }

        return List.fsps[Index - 1];
      }
    }

    /// <summary>
    /// _index starts at 0, so any nonzero index raises notifications here; EpisodeData resolves
    /// once List is set.
    /// </summary>
    public EpisodePickerItemModel(int index, MediaEpisodeList list)
    {
      Index = index;
      List = list;
    }
  }

  /// <summary>
  /// A binding converter that turns an EpisodePickerItemModel into display text. The converter
  /// parameter selects the form; other values and parameters pass through unchanged.
  /// </summary>
  public class EpisodePickerNameFormatter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is EpisodePickerItemModel)
      {
        EpisodePickerItemModel item = (EpisodePickerItemModel)value;
        MediaEpisode episode = item.EpisodeData;
        string style = (string)parameter;
        switch (style)
        {
          case "GridStyle":
            return GetEpisodeGridStyleTitle(item);
          case "ListStyle":
            if (!string.IsNullOrEmpty(episode.taskname))
              return episode.taskname;
            else
              return episode.medianame ?? item.Index.ToString();
          default:
            break;
        }
      }
      return value;
    }


    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value;
    }

    #region local func
    /// <summary>
    /// Shortens a taskname of the form 第…集 to its leading digits. Other task names are returned
    /// whole, and an empty one gives the 1-based index.
    /// </summary>
    private string GetEpisodeGridStyleTitle(EpisodePickerItemModel model)
    {
      MediaEpisode episode = model.EpisodeData;
      if (!String.IsNullOrEmpty(episode.taskname))
      {
        string itemContent = episode.taskname;
        int len = itemContent.Length;
        if (len > 2 && '第' == itemContent[0] && '集' == itemContent[len - 1])
        {
          string result = String.Empty;
          // Dropping the first and last characters turns 第12集 into 12.
          string middle = itemContent.Substring(1, len - 2);
          foreach (char ch in middle)
          {
            if (Char.IsDigit(ch))
            {
              result += ch;
            }
            else
            {
              // At the first non-digit, the rest becomes ... plus the last character of middle.
              // For example, 12上 gives 12...上, and a middle that starts with 一 gives ...一.
              result += "...";
              result += middle[middle.Length - 1];
              break;
            }
          }
          return result;

        }
        else
        {
          return itemContent;
        }
      }
      else
      {
        return model.Index.ToString();
      }

    }
    #endregion
  }
}
