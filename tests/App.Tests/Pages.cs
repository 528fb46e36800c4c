/*
 * Sets the global parameters that earlier pages would normally leave behind, then builds every
 * concrete page and user control in the App assembly on the UI thread. Constructor failures are
 * collected by type name, so a single run reports all of them. Afterwards the media detail page is
 * built again, and each application bar button's private Click delegate is read by reflection.
 * This checks that the buttons and their handlers come in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Galrinia;
using Galrinia.Contents;
using Galrinia.UI;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

/// <summary>Each page and user control is built from its XAML, as the phone builds it when it navigates there.</summary>
[Collection("server")]
public class Pages
{
    /// <summary>
    /// Phone.Start creates and launches the App only on its first call, so every test class shares
    /// one App.
    /// </summary>
    public Pages(ServerFixture server) { Phone.Start(); }

    [Fact]
    public void EveryPageAndControlIsCreatedAndTheDetailBarHoldsItsButtons()
    {
        // what the pages before them set
        AppGlobalData.Instance.ChannelIndexParameters.IndexArgs = RequestFactory.CreateMeidaListRequest("movie");
        AppGlobalData.Instance.ChannelIndexParameters.IndexDescription = "剧情 美国";
        var picture = new MediaPictureViewModel { SmallPic = "http://img.example/s1.jpg", LargePic = "http://img.example/l1.jpg" };
        // The browser parameters describe a single picture: the collection holds it, its length is
        // 1 to match, and the current source is its large image.
        var pictures = AppGlobalData.Instance.PictureBrowserPageParameters;
        pictures.CurrentSource = picture.LargePic;
        pictures.CurrentCollection = new ObservableCollection<object> { picture };
        pictures.CollectionLength = 1;
        pictures.Id = "t1";
        AppGlobalData.Instance.RecommendedPageParameters.Images = new List<MediaFocusImage> { new MediaFocusImage { mid = "m1", image = "http://img.example/f1.jpg" } };

        var failed = new List<string>();
        // Only non-abstract types are taken, because Activator cannot create an abstract page or
        // control.
        foreach (Type type in typeof(App).Assembly.GetTypes().Where(t => !t.IsAbstract
            && (typeof(PhoneApplicationPage).IsAssignableFrom(t) || typeof(System.Windows.Controls.UserControl).IsAssignableFrom(t))))
        {
            Phone.Ui(() =>
            {
                // Activator wraps a constructor's exception in TargetInvocationException, so the
                // inner message is the one from the XAML load or the constructor. Any other
                // exception is rethrown by Phone.Ui and ends the test at that type.
                try { Activator.CreateInstance(type); }
                catch (TargetInvocationException e) { failed.Add(type.Name + ": " + e.InnerException.Message); }
            });
        }
        // The assertion comes after the loop, so its message lists every failing type at once.
        Assert.Empty(failed);

        // the bar's buttons in order, each with its Click handler
        MediaDetailPage detail = null;
        Phone.Ui(() => detail = new MediaDetailPage());
        // Click is an event, and its non-public backing field holds the delegate. Method.Name
        // gives the handler's name, taken in the order the bar holds its buttons.
        var handlers = detail.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>()
            .Select(b => ((Delegate)typeof(ApplicationBarIconButton).GetField("Click", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(b)).Method.Name);
        Assert.Equal(new[] { "OnAppBarPlayClicked", "OnAppBarDownloadClicked" }, handlers);
    }
}
