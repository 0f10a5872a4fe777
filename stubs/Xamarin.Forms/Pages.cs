// Stand-in for Xamarin.Forms: pages, NavigationPage, the modal stack, Application and its lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Page), null);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(Page), false);
        public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create("BackgroundImage", typeof(string), typeof(Page), null);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        [Obsolete] public string BackgroundImage { get => (string)GetValue(BackgroundImageProperty); set => SetValue(BackgroundImageProperty, value); }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        internal bool HasAppeared { get; private set; }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        internal virtual void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        internal virtual void SendDisappearing()
        {
            if (!HasAppeared) return;
            HasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (Hooks.DisplayAlert != null) return Hooks.DisplayAlert(this, title, message, accept, cancel);
            // With no hook set, the alert is only printed and the task is already complete with
            // false, as if cancel were chosen, whereas the real page waits for the person's
            // answer.
            Console.WriteLine($"[alert] {title}: {message} [{accept}/{cancel}]");
            return Task.FromResult(false);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            if (Hooks.DisplayActionSheet != null) return Hooks.DisplayActionSheet(this, title, cancel, destruction, buttons);
            Console.WriteLine($"[sheet] {title}: {string.Join(", ", buttons ?? new string[0])}");
            // With no hook set, the sheet only prints its buttons and answers with cancel at once,
            // instead of waiting for a choice as the real page does.
            return Task.FromResult(cancel);
        }
    }

    public class TemplatedPage : Page
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create("ControlTemplate", typeof(ControlTemplate), typeof(TemplatedPage), null,
            propertyChanged: (b, o, n) => ((TemplatedPage)b).OnControlTemplateChanged((ControlTemplate)n));

        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }

        // the root made from the ControlTemplate; its ContentPresenter shows the page's Content
        internal Element TemplateRoot { get; private set; }

        void OnControlTemplateChanged(ControlTemplate template)
        {
            if (TemplateRoot != null) RemoveLogicalChild(TemplateRoot);
            TemplateRoot = template?.CreateContent() as Element;
            if (TemplateRoot != null) AddLogicalChild(TemplateRoot);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveLogicalChild((Element)o); ((Element)b).AddLogicalChild((Element)n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        internal override IEnumerable<Element> VisualChildren
            => TemplateRoot != null ? new[] { TemplateRoot } : Content != null ? new Element[] { Content } : Enumerable.Empty<Element>();
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
    }

    // every element's Navigation: the stack of the NavigationPage it is in; modals go to the application
    internal sealed class NavigationProxy : INavigation
    {
        readonly Element _owner;
        public NavigationProxy(Element owner) { _owner = owner; }

        NavigationPage Nav()
        {
            for (var e = _owner; e != null; e = e.Parent)
                if (e is NavigationPage np) return np;
            return null;
        }

        NavigationPage RequireNav() => Nav() ?? throw new InvalidOperationException("PushAsync is not supported globally, please use a NavigationPage.");
        static Application App => Application.Current ?? throw new InvalidOperationException("No Application");

        public IReadOnlyList<Page> ModalStack => App.ModalPages.ToList();
        public IReadOnlyList<Page> NavigationStack => Nav()?.Stack.ToList() ?? (IReadOnlyList<Page>)new List<Page>();
        public Task<Page> PopAsync() => PopAsync(true);
        /// <summary>
        /// The animated flag is ignored by every member here, and each task is already complete
        /// when returned, unlike the real navigation, whose tasks can finish later.
        /// </summary>
        public Task<Page> PopAsync(bool animated) => Task.FromResult(RequireNav().Pop());
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated) => Task.FromResult(App.PopModal());
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) { RequireNav().PopToRoot(); return Task.CompletedTask; }
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) { RequireNav().Push(page); return Task.CompletedTask; }
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Page page, bool animated) { App.PushModal(page); return Task.CompletedTask; }
    }

    public interface IConfigPlatform { }
    public interface IConfigElement<out T> where T : Element { T Element { get; } }
    public interface IPlatformElementConfiguration<out TPlatform, out TElement> : IConfigElement<TElement>
        where TPlatform : IConfigPlatform where TElement : Element { }
    public interface IElementConfiguration<out TElement> where TElement : Element
    {
        IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform;
    }

    internal sealed class PlatformConfig<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformConfig(TElement element) { Element = element; }
        public TElement Element { get; }
    }

    public class NavigationPage : Page, IElementConfiguration<NavigationPage>
    {
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) => { if (b is Element e) { e.RemoveLogicalChild((Element)o); e.AddLogicalChild((Element)n); } });
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create("BarTextColor", typeof(Color), typeof(NavigationPage), Color.Default);

        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { Push(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => Stack.LastOrDefault();

        public IPlatformElementConfiguration<T, NavigationPage> On<T>() where T : IConfigPlatform => new PlatformConfig<T, NavigationPage>(this);

        internal override IEnumerable<Element> VisualChildren => CurrentPage != null ? new Element[] { CurrentPage } : Enumerable.Empty<Element>();

        internal void Push(Page page)
        {
            if (Stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the navigation stack");
            var old = CurrentPage;
            bool visible = HasAppeared;
            if (visible) old?.SendDisappearing();
            Stack.Add(page);
            AddLogicalChild(page);
            if (visible) page.SendAppearing();
        }

        internal Page Pop()
        {
            if (Stack.Count <= 1) return null;
            var page = CurrentPage;
            bool visible = HasAppeared;
            if (visible) page.SendDisappearing();
            Stack.Remove(page);
            RemoveLogicalChild(page);
            if (visible) CurrentPage.SendAppearing();
            return page;
        }

        internal void PopToRoot()
        {
            if (Stack.Count <= 1) return;
            bool visible = HasAppeared;
            if (visible) CurrentPage.SendDisappearing();
            foreach (var p in Stack.Skip(1).ToList()) { Stack.Remove(p); RemoveLogicalChild(p); }
            if (visible) CurrentPage.SendAppearing();
        }

        internal override void SendAppearing() { base.SendAppearing(); CurrentPage?.SendAppearing(); }
        internal override void SendDisappearing() { CurrentPage?.SendDisappearing(); base.SendDisappearing(); }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (Stack.Count > 1) { Pop(); return true; }
            return false;
        }
    }

    public class Application : Element, IResourcesProvider
    {
        static Application s_current;
        Page _mainPage;
        ResourceDictionary _resources;
        bool _started;
        internal readonly List<Page> ModalPages = new List<Page>();

        public Application() { s_current = this; }

        public static Application Current { get => s_current; set => s_current = value; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                // A null value is accepted here and clears the main page, whereas the real
                // Application throws ArgumentNullException for it.
                if (_mainPage == value) return;
                var old = _mainPage;
                if (_started && ModalPages.Count == 0) old?.SendDisappearing();
                if (old != null) RemoveLogicalChild(old);
                _mainPage = value;
                if (value != null) AddLogicalChild(value);
                OnPropertyChanged();
                if (_started && ModalPages.Count == 0) value?.SendAppearing();
            }
        }

        bool IResourcesProvider.IsResourcesCreated => _resources != null;
        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set { _resources = value; OnPropertyChanged(); BindableObject.OnResourcesChanged(); }
        }
        internal ResourceDictionary ResourcesOrNull => _resources;

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        // called by the platform
        internal void SendStart()
        {
            OnStart();
            _started = true;
            VisiblePage?.SendAppearing();
        }
        internal void SendSleep() => OnSleep();
        internal void SendResume() => OnResume();

        // the page on top: the last modal, else the main page
        internal Page VisiblePage => ModalPages.Count > 0 ? ModalPages[ModalPages.Count - 1] : _mainPage;

        internal void PushModal(Page page)
        {
            if (_started) VisiblePage?.SendDisappearing();
            ModalPages.Add(page);
            AddLogicalChild(page);
            if (_started) page.SendAppearing();
        }

        internal Page PopModal()
        {
            if (ModalPages.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = ModalPages[ModalPages.Count - 1];
            ModalPages.RemoveAt(ModalPages.Count - 1);
            if (_started) page.SendDisappearing();
            RemoveLogicalChild(page);
            if (_started) VisiblePage?.SendAppearing();
            return page;
        }

        // the phone's back button: the top modal's page may handle it, else it is popped; else the navigation pops
        internal bool SendBackButtonPressed()
        {
            var top = VisiblePage;
            if (top == null) return false;
            if (top.SendBackButtonPressed()) return true;
            if (ModalPages.Count > 0) { PopModal(); return true; }
            return false;
        }
    }
}
