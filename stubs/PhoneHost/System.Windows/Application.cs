// Stand-in for Silverlight's System.Windows.Application (with its host, XAML loading and unhandled-exception args),
// MessageBox and System.Windows.Threading.DispatcherSynchronizationContext. LoadComponent reads the XAML that the
// component's assembly carries as a resource, builds the elements it can, registers their names and attaches their
// events to the component's methods, as the phone's XAML parser does; nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
            System.Net.ReadStreamBuffering.Register();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }

        public ResourceDictionary Resources { get; set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>What the host does with an exception that no one on the UI thread caught.</summary>
        internal bool RaiseUnhandledException(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            if (UnhandledException != null)
                UnhandledException(this, args);
            return args.Handled;
        }

        /// <summary>Loads the XAML at "/Assembly;component/path" into the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string uri = resourceLocator.OriginalString.TrimStart('/');
            int split = uri.IndexOf(";component/", StringComparison.Ordinal);
            string assemblyName = uri.Substring(0, split), path = uri.Substring(split + 11);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == assemblyName);
            string resource = assembly.GetManifestResourceNames().First(n => n.Replace('\\', '/') == path);
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            {
                XamlLoader.Load(component, XDocument.Load(stream).Root);
            }
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    /// <summary>No one is there to answer: every box is answered OK.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBoxResult.OK;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBoxResult.OK;
        }
    }

    internal static class XamlLoader
    {
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationNamespaces =
        {
            "System.Windows.Controls", "System.Windows", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Input",
            "System.Windows.Data",
        };
        static readonly HashSet<string> Templates = new HashSet<string> { "DataTemplate", "ControlTemplate", "ItemsPanelTemplate" };

        public static void Load(object component, XElement root)
        {
            Fill(component, root, component);
        }

        // Attaches the element's events, then adds its children: property elements to that property, others as content.
        static void Fill(object target, XElement element, object component)
        {
            // Only attributes that name an event of the target are used; other attributes, such as
            // a Text or Width value, set nothing here, where Silverlight's XAML parser sets the
            // property.
            foreach (XAttribute attribute in element.Attributes())
            {
                EventInfo e = attribute.Name.Namespace == XNamespace.None ? target.GetType().GetEvent(attribute.Name.LocalName) : null;
                // of the methods with that name, the one whose parameters fit the event's delegate
                Delegate handler = e == null ? null : component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == attribute.Value).Select(m => Delegate.CreateDelegate(e.EventHandlerType, component, m, false))
                    .FirstOrDefault(d => d != null);
                if (handler != null)
                    e.AddEventHandler(target, handler);
            }
            if (Templates.Contains(element.Name.LocalName) || element.Name.LocalName == "Style")
                return; // built later, per item
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    Add(target, ContentProperty(target), Create(child, component), child);
                    continue;
                }
                // The part after the dot is looked up on the target itself, so an attached
                // property such as Grid.Row finds nothing and its items are dropped, where
                // Silverlight sets it through the owner type.
                PropertyInfo property = target.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1));
                foreach (XElement item in child.Elements())
                    Add(target, property, Create(item, component), item);
            }
        }

        static PropertyInfo ContentProperty(object target)
        {
            // The content property is found by trying these names in order, where Silverlight
            // reads the type's ContentProperty attribute; a type with none of them drops its
            // content children.
            foreach (string name in new[] { "Children", "Items", "Content", "Child", "Buttons" })
            {
                PropertyInfo p = target.GetType().GetProperty(name);
                if (p != null)
                    return p;
            }
            return null;
        }

        static void Add(object target, PropertyInfo property, object value, XElement element)
        {
            if (property == null || value == null)
                return;
            object current = property.GetValue(target);
            string key = (string)element.Attribute(XName.Get("Key", Xaml)) ?? (string)element.Attribute(XName.Get("Name", Xaml));
            if (current is IDictionary dictionary)
                dictionary[key ?? (object)value.GetType()] = value;
            else if (current is IList list && !(value is IList))
                list.Add(value);
            else if (property.CanWrite && property.PropertyType.IsInstanceOfType(value))
                property.SetValue(target, value);
        }

        static object Create(XElement element, object component)
        {
            Type type = Resolve(element.Name);
            // An unknown type, an abstract one or one without a parameterless constructor gives
            // null, so the element and everything under it are skipped, where Silverlight's parser
            // fails the load for a type it cannot find.
            if (type == null || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                return null;
            object value = Activator.CreateInstance(type);
            string name = (string)element.Attribute(XName.Get("Name", Xaml)) ?? (string)element.Attribute("Name");
            if (name != null && value is FrameworkElement fe)
            {
                fe.Name = name;
                if (component is FrameworkElement scope)
                    scope.RegisterName(name, fe);
            }
            Fill(value, element, component);
            return value;
        }

        static Type Resolve(XName name)
        {
            string ns = name.NamespaceName;
            if (ns == Presentation)
                return PresentationNamespaces.Select(n => typeof(XamlLoader).Assembly.GetType(n + "." + name.LocalName))
                    .FirstOrDefault(t => t != null);
            if (!ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
                return null;
            string full = ns.Substring(14).Split(';')[0].Trim() + "." + name.LocalName;
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Content = new Content();
            Settings = new Settings();
        }

        public Content Content { get; private set; }

        public Settings Settings { get; private set; }
    }

    /// <summary>The phone's page area in logical pixels: WVGA portrait, the one screen Windows Phone 7 has.</summary>
    public class Content
    {
        public double ActualWidth { get { return 480; } }

        public double ActualHeight { get { return 800; } }
    }

    public class Settings
    {
        /// <summary>
        /// Setting it shows nothing here; on the phone it overlays the frame-rate counters.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>Runs the posted work on the dispatcher's thread; Send waits for it.</summary>
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext() : this(Deployment.Current.Dispatcher)
        {
        }

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_dispatcher.CheckAccess())
            {
                d(state);
                return;
            }
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                _dispatcher.BeginInvoke(() =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.WaitOne();
            }
            if (error != null)
                throw new TargetInvocationException(error);
        }
    }
}
