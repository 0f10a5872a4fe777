// Stand-in for Xamarin.Forms: MessagingCenter, Command, DependencyService, Device, Easing, animations, OnPlatform and platform configuration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber; public string Message; public Type Sender, Args; public object Source;
            public Action<object, object> Callback;
        }

        static readonly List<Subscription> s_subs = new List<Subscription>();

        static void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> callback)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            lock (s_subs) s_subs.Add(new Subscription { Subscriber = new WeakReference(subscriber), Message = message, Sender = sender, Args = args, Source = source, Callback = callback });
        }

        static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
        {
            List<Subscription> targets;
            lock (s_subs)
            {
                s_subs.RemoveAll(s => !s.Subscriber.IsAlive);
                targets = s_subs.Where(s => s.Message == message && s.Sender == senderType && s.Args == argsType && (s.Source == null || ReferenceEquals(s.Source, sender))).ToList();
            }
            foreach (var s in targets)
            {
                bool still; lock (s_subs) still = s_subs.Contains(s);
                if (still && s.Subscriber.IsAlive) s.Callback(sender, args);
            }
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            Deliver(sender, message, typeof(TSender), typeof(TArgs), args);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            Deliver(sender, message, typeof(TSender), null, null);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), null);

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (s_subs) s_subs.RemoveAll(s => s.Message == message && s.Sender == sender && s.Args == args && ReferenceEquals(s.Subscriber.Target, subscriber));
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute)); }
        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { if (execute == null || canExecute == null) throw new ArgumentNullException(); }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => { if (Valid(o)) execute((T)o); }) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(o => { if (Valid(o)) execute((T)o); }, o => Valid(o) && canExecute((T)o)) { if (execute == null || canExecute == null) throw new ArgumentNullException(); }

        static bool Valid(object o)
        {
            if (o != null) return o is T;
            var t = typeof(T);
            return !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        internal Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object s_lock = new object();
        static readonly List<Type> s_types = new List<Type>();
        static readonly Dictionary<Type, Type> s_registered = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();

        static void Scan()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!s_scanned.Add(asm) || asm.IsDynamic) continue;
                foreach (var a in asm.GetCustomAttributes<DependencyAttribute>())
                    if (!s_types.Contains(a.Implementor)) s_types.Add(a.Implementor);
            }
        }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (s_lock)
            {
                Scan();
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && s_instances.TryGetValue(typeof(T), out var existing)) return (T)existing;
                if (!s_registered.TryGetValue(typeof(T), out var impl))
                    impl = s_types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (impl == null) return null;
                var obj = (T)Activator.CreateInstance(impl, true);
                if (fetchTarget == DependencyFetchTarget.GlobalInstance) s_instances[typeof(T)] = obj;
                return obj;
            }
        }

        public static void Register<T>() where T : class { lock (s_lock) { if (!s_types.Contains(typeof(T))) s_types.Add(typeof(T)); } }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// The stub starts at "Console", a value the real Device never reports, so code that checks
        /// for iOS or Android takes neither branch until something sets this.
        /// </summary>
        public static string RuntimePlatform { get; internal set; } = "Console";

        public static void BeginInvokeOnMainThread(Action action)
        {
            // With no hook set, the action runs at once on the calling thread before this returns,
            // whereas the real Device queues it to run later on the UI thread.
            if (Hooks.BeginInvokeOnMainThread != null) Hooks.BeginInvokeOnMainThread(action);
            else action();
        }

        // a change made on another thread reaches the view on the main thread
        internal static void OnMainThread(Action action)
        {
            if (Hooks.IsInvokeRequired?.Invoke() == true) BeginInvokeOnMainThread(action);
            else action();
        }

        [Obsolete("Use Launcher.OpenAsync")]
        public static void OpenUri(Uri uri)
        {
            // With no hook set, the address is only printed to the console, whereas the real
            // method hands it to the system to open.
            if (Hooks.OpenUri != null) Hooks.OpenUri(uri);
            else Console.WriteLine("[open] " + uri);
        }

        internal static double NamedFontSize(NamedSize size)
            => size == NamedSize.Micro ? 10 : size == NamedSize.Small ? 12 : size == NamedSize.Medium ? 16 : size == NamedSize.Large ? 20 : 14;
    }

    public class Easing
    {
        readonly Func<double, double> _f;
        /// <summary>
        /// A null function is stored here and fails only when Ease runs, whereas the real Easing
        /// constructor throws ArgumentNullException.
        /// </summary>
        public Easing(Func<double, double> easingFunc) { _f = easingFunc; }
        public double Ease(double v) => _f(v);
        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
    }

    // animations end at once: the final value is set and the task is already complete
    public static class ViewExtensions
    {
        static Task<bool> Done() => Task.FromResult(false);
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) { view.Opacity = opacity; return Done(); }
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.Scale = scale; return Done(); }
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        { view.TranslationX = x; view.TranslationY = y; return Done(); }
    }

    // the value for the running platform; the console is neither, so it gets default(T)
    public class OnPlatform<T>
    {
        [Obsolete] public T Android { get; set; }
        [Obsolete] public T iOS { get; set; }

        public static implicit operator T(OnPlatform<T> onPlatform)
            => Device.RuntimePlatform == Device.Android ? onPlatform.Android : Device.RuntimePlatform == Device.iOS ? onPlatform.iOS : default(T);
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Xamarin.Forms.NavigationPage;

    public enum UpdateMode { Immediately, WhenFinished }
    public enum GroupHeaderStyle { Plain, Grouped }

    public static class NavigationPage
    {
        public static readonly BindableProperty HideNavigationBarSeparatorProperty = BindableProperty.Create("HideNavigationBarSeparator", typeof(bool), typeof(FormsElement), false);
        public static bool GetHideNavigationBarSeparator(BindableObject element) => (bool)element.GetValue(HideNavigationBarSeparatorProperty);
        public static void SetHideNavigationBarSeparator(BindableObject element, bool value) => element.SetValue(HideNavigationBarSeparatorProperty, value);
        public static IPlatformElementConfiguration<iOS, FormsElement> SetHideNavigationBarSeparator(this IPlatformElementConfiguration<iOS, FormsElement> config, bool value)
        {
            SetHideNavigationBarSeparator(config.Element, value);
            return config;
        }
    }

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);
        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
    }

    public static class ListView
    {
        public static readonly BindableProperty GroupHeaderStyleProperty = BindableProperty.Create("GroupHeaderStyle", typeof(GroupHeaderStyle), typeof(ListView), GroupHeaderStyle.Plain);
        public static GroupHeaderStyle GetGroupHeaderStyle(BindableObject element) => (GroupHeaderStyle)element.GetValue(GroupHeaderStyleProperty);
        public static void SetGroupHeaderStyle(BindableObject element, GroupHeaderStyle value) => element.SetValue(GroupHeaderStyleProperty, value);
    }

    public static class Picker
    {
        public static readonly BindableProperty UpdateModeProperty = BindableProperty.CreateAttached("UpdateMode", typeof(UpdateMode), typeof(Picker), UpdateMode.Immediately);
        public static UpdateMode GetUpdateMode(BindableObject element) => (UpdateMode)element.GetValue(UpdateModeProperty);
        public static void SetUpdateMode(BindableObject element, UpdateMode value) => element.SetValue(UpdateModeProperty, value);
    }
}
