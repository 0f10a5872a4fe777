// Stand-in for the phone's screen and touch: prints the page on top as text, numbering what can be tapped,
// typed into or picked, and does what a person does to it. Dialogs (alerts, action sheets) wait for an answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform
{
    public sealed class Screen : IDisposable
    {
        sealed class Target
        {
            public int Number;
            public string Kind, Key;
            public Element Element;
            public bool Disabled;
            public ListView List;
            public Dialog Dialog;
        }

        sealed class Dialog
        {
            public string Kind, Title, Message, Cancel;
            public List<string> Buttons;
            public Action<string> Answer;
        }

        internal readonly MainLoop Loop;
        readonly List<Target> _targets = new List<Target>();
        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly List<string> _log = new List<string>();
        readonly bool _echo;
        StringBuilder _sb;
        string _lastLabel, _printed;
        readonly Action<Uri> _openUri;

        internal Application App;

        internal Screen(MainLoop loop, bool echo)
        {
            Loop = loop;
            _echo = echo;
            Loop.Error = e => Write("[error] " + e.GetType().Name + ": " + e.Message);
            if (echo) Loop.Idle = PrintIfChanged;
            Hooks.BeginInvokeOnMainThread = a => Loop.Post(_ => a(), null);
            Hooks.IsInvokeRequired = () => Thread.CurrentThread != Loop.Thread;
            // In Xamarin.Forms, opening a URI hands it to the phone's browser or another app; here
            // it only goes to the log as an [open] line.
            Hooks.OpenUri = _openUri = uri => Write("[open] " + uri);
            // Unlike Xamarin.Forms, where an alert is a native modal dialog, an alert here is only
            // added to the open dialogs and written to the log. Its task stays pending until
            // Answer, a tap on one of its buttons or Back settles it. It gives true only for the
            // accept text, so Back, which answers an alert with null, gives false.
            Hooks.DisplayAlert = (page, title, message, accept, cancel) =>
            {
                var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Show(new Dialog
                {
                    Kind = "alert", Title = title, Message = message, Cancel = cancel,
                    Buttons = new[] { accept, cancel }.Where(b => b != null).ToList(),
                    Answer = a => done.TrySetResult(accept != null && a == accept),
                });
                return done.Task;
            };
            // An action sheet is likewise only recorded and logged instead of drawn. Its buttons
            // are listed first, then destruction, then cancel, with nulls dropped. The task gets
            // whichever text is answered, and Back answers it with the cancel text.
            Hooks.DisplayActionSheet = (page, title, cancel, destruction, buttons) =>
            {
                var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                Show(new Dialog
                {
                    Kind = "sheet", Title = title, Cancel = cancel,
                    Buttons = (buttons ?? new string[0]).Concat(new[] { destruction, cancel }).Where(b => b != null).ToList(),
                    Answer = a => done.TrySetResult(a),
                });
                return done.Task;
            };
        }

        /// <summary>How long an action waits for the main loop to become idle, and WaitFor's default.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>The page on top (or the open dialog) as printed; numbers are valid until the page changes.</summary>
        public string Text => OnLoop(Render);

        /// <summary>What happened besides the page: [alert]/[sheet] shown, [open] URIs, [error] unhandled exceptions.</summary>
        public IReadOnlyList<string> Log { get { lock (_log) return _log.ToList(); } }

        /// <summary>True as soon as the printed screen contains the text.</summary>
        public bool WaitFor(string text, TimeSpan? timeout = null)
        {
            var until = DateTime.UtcNow + (timeout ?? Timeout);
            while (true)
            {
                if (Text.Contains(text)) return true;
                if (DateTime.UtcNow > until) return false;
                Thread.Sleep(50);
            }
        }

        public void Tap(int number) => Act(() => Tap(Find(number.ToString(CultureInfo.InvariantCulture), null)));
        /// <summary>Taps the numbered thing whose text is (or else contains) text: button, tap gesture, row, dialog button.</summary>
        public void Tap(string text) => Act(() => Tap(Find(text, null)));
        public void Type(int number, string text) => Act(() => Type(Find(number.ToString(CultureInfo.InvariantCulture), Inputs), text));
        /// <summary>Types into the entry/editor found by placeholder, the label before it, or "entry".</summary>
        public void Type(string field, string text) => Act(() => Type(Find(field, Inputs), text));
        public void Pick(int number, string value) => Act(() => Pick(Find(number.ToString(CultureInfo.InvariantCulture), Pickers), value));
        /// <summary>Picks in the picker/date/time picker found by title, the label before it, or "picker"/"date"/"time".</summary>
        public void Pick(string field, string value) => Act(() => Pick(Find(field, Pickers), value));
        /// <summary>Answers the open alert or action sheet with one of its buttons.</summary>
        public void Answer(string button) => Act(() =>
        {
            var t = Find(button, k => k == "answer");
            t.Dialog.Answer(t.Key);
            Close(t.Dialog);
        });
        public void Back() => Act(GoBack);
        public void Web(string url) => Act(() => Web(url, true));
        public void Sleep() => Act(() => App.SendSleep());
        public void Resume() => Act(() => App.SendResume());
        /// <summary>Runs one console command (tap N, type N text, pick N value, back, web URL, sleep, resume).</summary>
        public void Do(string command) => Act(() => Execute(command));

        public void Dispose()
        {
            Loop.Stop();
            if (Loop.Thread != null && Loop.Thread != Thread.CurrentThread) Loop.Thread.Join(1000);
            if (Hooks.OpenUri != _openUri) return; // a newer screen owns the hooks
            Hooks.BeginInvokeOnMainThread = null;
            Hooks.IsInvokeRequired = null;
            Hooks.OpenUri = null;
            Hooks.DisplayAlert = null;
            Hooks.DisplayActionSheet = null;
        }

        #region running on the main loop

        T OnLoop<T>(Func<T> f)
        {
            T result = default;
            Loop.Send(_ => result = f(), null);
            return result;
        }

        // runs an action on the main loop as a person's touch, then waits until no posted work is left
        internal void Act(Action action)
        {
            OnLoop(() => { Render(); action(); return 0; });
            WaitIdle();
        }

        void WaitIdle()
        {
            var until = DateTime.UtcNow + Timeout;
            for (int quiet = 0; quiet < 3 && DateTime.UtcNow < until; Thread.Sleep(10))
                quiet = Loop.IsIdle ? quiet + 1 : 0;
        }

        void Write(string line)
        {
            lock (_log) _log.Add(line);
            if (_echo) Console.WriteLine(line);
        }

        void Show(Dialog dialog)
        {
            lock (_dialogs) _dialogs.Add(dialog);
            Write($"[{dialog.Kind}] {Clean(dialog.Title)}: {Clean(dialog.Message)}".TrimEnd(' ', ':'));
            Loop.Post(_ => { }, null);
        }

        void Close(Dialog dialog)
        {
            lock (_dialogs) _dialogs.Remove(dialog);
        }

        void PrintIfChanged()
        {
            if (App == null) return;
            var text = Render();
            if (text == _printed) return;
            _printed = text;
            Console.WriteLine("----");
            Console.Write(text);
        }

        #endregion

        #region commands

        // one console command; throws with a short reason when it can't be done
        internal void Execute(string command)
        {
            var m = Regex.Match(command.Trim(), @"^(\S+)\s*(\S*)\s*(.*)$");
            string verb = m.Groups[1].Value.ToLowerInvariant(), arg = m.Groups[2].Value, rest = m.Groups[3].Value;
            switch (verb)
            {
                case "tap": Tap(Find((arg + " " + rest).Trim(), null)); break;
                case "type": Type(Find(arg, Inputs), rest); break;
                case "pick": Pick(Find(arg, Pickers), rest); break;
                case "back": GoBack(); break;
                case "web": Web(arg, false); break;
                case "sleep": App.SendSleep(); break;
                case "resume": App.SendResume(); break;
                case "network": Xamarin.Essentials.Connectivity.SetNetworkAccess((Xamarin.Essentials.NetworkAccess)Enum.Parse(typeof(Xamarin.Essentials.NetworkAccess), arg, true)); break;
                default: throw new InvalidOperationException("commands: tap N, type N text, pick N value, back, web URL, sleep, resume, network none|internet, quit");
            }
        }

        static bool Inputs(string kind) => kind == "entry" || kind == "editor";
        static bool Pickers(string kind) => kind == "picker" || kind == "date" || kind == "time";

        Target Find(string key, Func<string, bool> kind)
        {
            var candidates = _targets.Where(t => kind == null || kind(t.Kind)).ToList();
            Target found = int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out int n)
                ? _targets.FirstOrDefault(t => t.Number == n && candidates.Contains(t))
                : candidates.FirstOrDefault(t => string.Equals(t.Key, key, StringComparison.OrdinalIgnoreCase))
                  ?? candidates.FirstOrDefault(t => t.Kind == key.ToLowerInvariant())
                  ?? candidates.FirstOrDefault(t => t.Key.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
            if (found == null) throw new InvalidOperationException($"no \"{key}\" on this screen:\n{_sb}");
            if (found.Disabled) throw new InvalidOperationException($"[{found.Number}] is disabled");
            return found;
        }

        void Tap(Target t)
        {
            switch (t.Element)
            {
                case null when t.Dialog != null: t.Dialog.Answer(t.Key); Close(t.Dialog); break;
                case Cell row: t.List.TapRow(row); break;
                case Button b: b.SendClicked(); break;
                case ImageButton ib: ib.SendClicked(); break;
                case View v when v.TapRecognizers.Any():
                    foreach (var r in v.TapRecognizers.ToList()) r.SendTapped(v);
                    break;
                case VisualElement ve: ve.Focus(); break;
            }
        }

        static void Type(Target t, string text) => ((InputView)t.Element).TypeText(text);

        static void Pick(Target t, string value)
        {
            bool done;
            switch (t.Element)
            {
                case Picker p: done = p.Pick(value); break;
                case DatePicker d: done = d.PickDate(DateTime.ParseExact(value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                default: done = ((TimePicker)t.Element).PickTime(TimeSpan.ParseExact(value.Trim(), @"h\:mm", CultureInfo.InvariantCulture)); break;
            }
            if (!done) throw new InvalidOperationException($"[{t.Number}] has no \"{value}\"");
        }

        void GoBack()
        {
            Dialog top;
            lock (_dialogs) top = _dialogs.LastOrDefault();
            if (top != null) { top.Answer(top.Kind == "alert" ? null : top.Cancel); Close(top); return; }
            if (!App.SendBackButtonPressed()) throw new InvalidOperationException("nothing to go back to");
        }

        /// <summary>
        /// Xamarin.Forms' WebView loads and shows any URL. This one keeps only the navigation: it
        /// fetches just http(s) pages on the loopback address, without showing their content, and
        /// logs any other absolute http(s) URL as not loaded. A Location header is followed by
        /// navigating again to the resolved address, so each redirect reaches the navigating
        /// handlers as a new navigation.
        /// </summary>
        void Web(string url, bool strict)
        {
            var web = FindAll<WebView>().FirstOrDefault();
            if (web == null) throw new InvalidOperationException("no web page on this screen");
            if (!web.NavigateTo(url)) { if (!strict) Write("[web] cancelled: " + url); return; }
            // the web view loads the page (only pages served on this machine); a redirect is the page navigating on
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http")) return;
            if (!uri.IsLoopback) { Write("[web] not loaded: " + url); return; }
            try
            {
                using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(5) })
                {
                    var response = http.GetAsync(url).GetAwaiter().GetResult();
                    if (response.Headers.Location != null) Web(new Uri(new Uri(url), response.Headers.Location).ToString(), false);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException) { Write("[web] not loaded: " + url); }
        }

        IEnumerable<T> FindAll<T>() where T : Element
        {
            IEnumerable<T> Walk(Element e)
            {
                if (e is VisualElement ve && !ve.IsVisible) yield break;
                if (e is T t) yield return t;
                foreach (var c in Children(e).ToList())
                    foreach (var x in Walk(c)) yield return x;
            }
            return App?.VisiblePage == null ? Enumerable.Empty<T>() : Walk(App.VisiblePage);
        }

        #endregion

        #region printing

        static IEnumerable<Element> Children(Element e)
        {
            if (e is NavigationPage nav && nav.CurrentPage is Page current && NavigationPage.GetTitleView(current) is View title)
                return new Element[] { title, current };
            return e.VisualChildren;
        }

        internal string Render()
        {
            _targets.Clear();
            _sb = new StringBuilder();
            _lastLabel = null;
            Dialog dialog;
            lock (_dialogs) dialog = _dialogs.LastOrDefault();
            if (dialog != null)
            {
                Line(0, $"== {dialog.Kind}: {dialog.Title} ==");
                if (!string.IsNullOrEmpty(dialog.Message)) Line(0, Clean(dialog.Message));
                foreach (var b in dialog.Buttons) Add(new Target { Kind = "answer", Key = b, Dialog = dialog }, 0, "(button) " + b);
                return _sb.ToString();
            }
            var page = App?.VisiblePage;
            if (page == null) return "(no page)\n";
            if (page is NavigationPage nav && nav.CurrentPage is Page top && NavigationPage.GetHasNavigationBar(top) && !string.IsNullOrEmpty(top.Title))
                Line(0, "== " + Clean(top.Title) + " ==");
            Walk(page, false, 0, null);
            return _sb.ToString();
        }

        // within: the text of the numbered area (tap gesture, row) this element is part of
        void Walk(Element e, bool disabled, int indent, string within)
        {
            if (e is VisualElement ve)
            {
                if (!ve.IsVisible) return;
                disabled |= !ve.IsEnabled || ve.InputTransparent;
            }
            bool taps = e is View v && v.TapRecognizers.Any();
            bool Same(string key) => within != null && (key.Length == 0 || key == within); // the same touch as the area's
            switch (e)
            {
                case Label l:
                    var text = Clean(l.Text);
                    if (taps && !Same(text)) Add(e, "tap", text, disabled, indent);
                    else if (text.Length > 0) { if (within == null) Line(indent, text); _lastLabel = text; }
                    return;
                case Button b: Add(e, "button", Clean(b.Text) is string s && s.Length > 0 ? s : ImageName(b.ImageSource ?? b.Image), disabled, indent); return;
                case ImageButton ib: Add(e, "image button", ImageName(ib.Source), disabled, indent); return;
                case Image img: if (taps && !Same(ImageName(img.Source))) Add(e, "tap image", ImageName(img.Source), disabled, indent); return;
                case InputView input:
                    var kind = input is Editor ? "editor" : "entry";
                    Add(new Target { Element = e, Kind = kind, Disabled = disabled, Key = $"{input.Placeholder} {_lastLabel}".Trim() },
                        indent, $"({kind}{Quoted(input.Placeholder)}{Off(disabled)}) {Clean(input.Text)}");
                    return;
                case Picker p:
                    Add(new Target { Element = e, Kind = "picker", Disabled = disabled, Key = $"{p.Title} {_lastLabel}".Trim() },
                        indent, $"(picker{Quoted(p.Title)}{Off(disabled)}) {(p.SelectedIndex >= 0 ? p.DisplayItems[p.SelectedIndex] : "")} {{{string.Join(" | ", p.DisplayItems)}}}");
                    return;
                case DatePicker d:
                    Add(new Target { Element = e, Kind = "date", Disabled = disabled, Key = _lastLabel ?? "" }, indent, $"(date{Off(disabled)}) {d.Date:yyyy-MM-dd}");
                    return;
                case TimePicker t:
                    Add(new Target { Element = e, Kind = "time", Disabled = disabled, Key = _lastLabel ?? "" }, indent, $"(time{Off(disabled)}) {t.Time:hh\\:mm}");
                    return;
                case WebView w: Line(indent, "(web) " + w.CurrentUrl); return;
                case ActivityIndicator a: if (a.IsRunning) Line(indent, "(busy)"); return;
                case ListView list:
                    foreach (var child in list.VisualChildren.ToList())
                    {
                        if (child is Cell row && !row.IsGroupHeader && list.SelectionMode != ListViewSelectionMode.None && !HasControls(row))
                        {
                            Add(new Target { Element = row, List = list, Kind = "row", Disabled = disabled, Key = Summary(row) }, indent, "(row" + Off(disabled) + ") " + Summary(row));
                            foreach (var c in row.VisualChildren.ToList()) Walk(c, disabled, indent + 1, Summary(row));
                        }
                        else Walk(child, disabled, indent, within);
                    }
                    return;
            }
            if (taps && !Same(Summary(e)))
            {
                within = Summary(e);
                Add(e, "tap", within, disabled, indent++);
            }
            foreach (var c in Children(e).ToList()) Walk(c, disabled, indent, within);
        }

        // a row with its own buttons or gestures is used through them, not as a whole
        static bool HasControls(Element e) => e.VisualChildren.Any(c =>
            c is Button || c is ImageButton || c is InputView || (c is View v && v.TapRecognizers.Any()) || HasControls(c));

        // the texts inside an element, as a person reads a tappable area
        string Summary(Element e)
        {
            var texts = new List<string>();
            var images = new List<string>();
            void Collect(Element x)
            {
                if (x is VisualElement ve && !ve.IsVisible) return;
                if (x is Label l && Clean(l.Text).Length > 0) texts.Add(Clean(l.Text));
                else if (x is Button b && Clean(b.Text).Length > 0) texts.Add(Clean(b.Text));
                else if (x is Image i) images.Add(ImageName(i.Source));
                else if (x is InputView || x is ListView) return;
                foreach (var c in x.VisualChildren.ToList()) Collect(c);
            }
            Collect(e);
            return string.Join(" ", texts.Count > 0 ? texts : images);
        }

        void Add(Element e, string kind, string text, bool disabled, int indent)
            => Add(new Target { Element = e, Kind = kind, Key = text, Disabled = disabled }, indent, $"({kind}{Off(disabled)}) {text}");

        void Add(Target t, int indent, string line)
        {
            t.Number = _targets.Count + 1;
            _targets.Add(t);
            Line(indent, $"[{t.Number}] {line}");
        }

        void Line(int indent, string text) => _sb.Append(' ', indent * 2).Append(text.TrimEnd()).Append('\n');

        static string Off(bool disabled) => disabled ? ", disabled" : "";
        static string Quoted(string s) => string.IsNullOrEmpty(s) ? "" : $" \"{Clean(s)}\"";
        static string Clean(string s) => s == null ? "" : Regex.Replace(s.Trim(), @"\s*\r?\n\s*", " / ");

        static string ImageName(ImageSource source)
            => source is FileImageSource f ? f.File : source is UriImageSource u ? u.Uri?.ToString() : source?.ToString() ?? "";

        #endregion
    }
}
