// Stand-in host (the phone's part): starts the app on the stand-in platform, drives its pages' life
// cycle as a phone does, shows each screen as text and carries out typed commands.
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using CarouselView.FormsPlugin.Abstractions;
using DLToolkit.Forms.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Map = Xamarin.Forms.Maps.Map;

namespace StandInHost;

public class Phone
{
    static Phone current;
    static bool listening;
    static readonly object Listener = new();
    static readonly PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    static readonly FieldInfo ScopeNames = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);

    readonly Queue<string> answers = new();
    readonly HashSet<object> hooked = new(ReferenceEqualityComparer.Instance);
    readonly Dictionary<TabbedPage, Page> shownTab = new();
    Page shown;

    public MainLoop Loop { get; } = new();
    public Application App { get; private set; }

    /// <summary>
    /// Points the app at the backend (both MobileConfig addresses and the payment address), keeps
    /// Preferences in the data folder and gives Geolocation its last known fix. Anything the app asks of
    /// an address outside this machine goes to the backend's address as a proxy, which refuses it.
    /// </summary>
    public static void Configure(string backend, string dataFolder, string location)
    {
        Directory.CreateDirectory(dataFolder);
        Environment.SetEnvironmentVariable("LANVODOR_PREFERENCES", System.IO.Path.Combine(dataFolder, "preferences.json"));
        Environment.SetEnvironmentVariable("LANVODOR_LOCATION", location);
        lanvodor.model.MobileConfig.AppLink = backend;
        lanvodor.Libraries.MobileConfig.AppLink = backend;
        lanvodor.model.MobileConfig.PaymentLink = backend + "collection/v1_0/requesttopay";
        var refuser = new WebProxy(backend) { BypassProxyOnLocal = true };
        HttpClient.DefaultProxy = refuser;
        WebRequest.DefaultWebProxy = refuser;
    }

    /// <summary>Starts a new App on the stand-in platform and returns its first screen.</summary>
    public string Start()
    {
        current = this;
        Connectivity.NetworkAccess = NetworkAccess.Internet;
        return Do(() =>
        {
            // On a phone Forms.Init supplies the platform services, device info and idiom; here
            // the host installs its own, tied to its main loop, before the App is built so the
            // App's pages see them.
            Device.PlatformServices = new Platform(Loop);
            Device.Info = new PhoneScreen();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            if (!listening)
            {
                // On Android the Forms platform subscribes to these signals and shows native
                // dialogs; here they are subscribed once per process and routed to the latest
                // Phone, since Start may run again for a new App.
                MessagingCenter.Subscribe<Page, AlertArguments>(Listener, Page.AlertSignalName, (_, a) => current.Alert(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(Listener, Page.ActionSheetSignalName, (_, a) => current.ActionSheet(a));
                MessagingCenter.Subscribe<Page, PromptArguments>(Listener, Page.PromptSignalName, (_, a) => current.Prompt(a));
                listening = true;
            }
            App = new lanvodor.App();
            App.ModalPushed += (_, e) => Switch(Below(e.Modal), e.Modal);
            App.ModalPopped += (_, e) => Switch(e.Modal, Top());
            App.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Switch(shown, App.MainPage);
            };
            App.SendStart();
            Switch(null, App.MainPage);
        });
    }

    /// <summary>Runs an action on the main thread, waits until the app is idle and returns what it printed and the screen.</summary>
    public string Do(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(new Tee(console, output));
        try
        {
            Loop.Run(action);
            if (!Loop.WaitIdle(TimeSpan.FromSeconds(60)))
                Console.WriteLine("[still busy]");
            Console.WriteLine(Loop.Run(Screen));
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>One typed command; see the README for the list.</summary>
    public string Command(string line)
    {
        var m = Regex.Match(line.Trim(), @"^(\S+)\s*(.*)$");
        string verb = m.Groups[1].Value.ToLowerInvariant(), rest = m.Groups[2].Value;
        return Do(() =>
        {
            switch (verb)
            {
                case "tap": Tap(rest); break;
                case "type": Named<InputView>(First(rest), v => v.Text = Rest(rest)); break;
                case "search": Named<SearchBar>(rest, v => ((ISearchBarController)v).OnSearchButtonPressed()); break;
                case "pick": Named<Picker>(First(rest), v => v.SelectedIndex = v.Items.ToList().FindIndex(i => Same(i, Rest(rest)))); break;
                case "check": Named<CheckBox>(rest, v => v.IsChecked = !v.IsChecked); break;
                case "date": Named<DatePicker>(First(rest), v => v.Date = DateTime.ParseExact(Rest(rest), "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                case "item": Named<ListView>(First(rest), v => Item(v, int.Parse(Rest(rest)))); break;
                case "tab": Tab(rest); break;
                case "back": Back(); break;
                case "answer": answers.Enqueue(rest); break;
                case "open": Open(rest); break;
                case "offline": Connectivity.NetworkAccess = NetworkAccess.None; break;
                case "online": Connectivity.NetworkAccess = NetworkAccess.Internet; break;
                case "show": case "": break;
                default: Console.WriteLine("[?] unknown command " + verb); break;
            }
        });
    }

    static string First(string text) => text.Split(' ', 2)[0];
    static string Rest(string text) => text.Split(' ', 2).ElementAtOrDefault(1) ?? "";
    static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    #region Pages and their life cycle

    Page Top() => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;

    Page Below(Page modal)
    {
        var stack = App.MainPage.Navigation.ModalStack;
        var index = stack.ToList().IndexOf(modal);
        return index > 0 ? stack[index - 1] : App.MainPage;
    }

    /// <summary>The page a phone shows: the top page and, inside it, each navigation and tab page's current one.</summary>
    IEnumerable<Page> Path()
    {
        for (Page page = Top(); page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            yield return page;
    }

    /// <summary>
    /// Raises Disappearing and Appearing as a phone's page renderers would on a push, pop, modal,
    /// tab or MainPage change; shown records only the main page, so a later MainPage swap knows
    /// which page it replaces.
    /// </summary>
    void Switch(Page from, Page to)
    {
        from?.SendDisappearing();
        if (to == null)
            return;
        Enable(to);
        if (to == App.MainPage)
            shown = to;
        to.SendAppearing();
    }

    /// <summary>Makes a page ready for its dialogs and follows its pushes, pops and tab changes.</summary>
    void Enable(Page page)
    {
        // Page.DisplayAlert and the other dialogs send their MessagingCenter signal only once
        // IsPlatformEnabled is set, which a phone's renderer does; the host sets it by reflection
        // on the page, its current child and, for tab pages, every tab.
        PlatformEnabled.SetValue(page, true);
        if (page is IPageContainer<Page> { CurrentPage: not null } container)
            Enable(container.CurrentPage);
        // hooked keeps each page's event handlers from being added a second time when the page is
        // shown again.
        if (!hooked.Add(page))
            return;
        if (page is NavigationPage nav)
        {
            // After a push the page below is second from the top of NavigationStack, so that is
            // the one that gets Disappearing.
            nav.Pushed += (_, e) => Switch(nav.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault(), e.Page);
            nav.Popped += (_, e) => Switch(e.Page, nav.CurrentPage);
            nav.PoppedToRoot += (_, e) => Switch(((PoppedToRootEventArgs)e).PoppedPages.LastOrDefault(), nav.CurrentPage);
        }
        if (page is TabbedPage tabs)
        {
            foreach (var child in tabs.Children)
                PlatformEnabled.SetValue(child, true);
            shownTab[tabs] = tabs.CurrentPage;
            tabs.CurrentPageChanged += (_, _) =>
            {
                Switch(shownTab[tabs], tabs.CurrentPage);
                shownTab[tabs] = tabs.CurrentPage;
            };
        }
    }

    #endregion

    #region Dialogs: shown when they happen, answered by the next "answer", else by cancel or the only button

    string Answer() => answers.Count > 0 ? answers.Dequeue() : null;

    void Alert(AlertArguments a)
    {
        var answer = Answer();
        // Unlike a phone, nothing waits for the user: a one-button alert is always accepted, a
        // two-button one only when the dequeued answer equals Accept ignoring case and spaces, so
        // "yes" against Yes/No gives true and "maybe" gives false.
        var ok = a.Cancel == null || (answer != null && Same(answer, a.Accept));
        Console.WriteLine($"[alert] {a.Title}: {a.Message} [{string.Join("/", new[] { a.Accept, a.Cancel }.Where(b => b != null))}] -> {(ok ? a.Accept : a.Cancel)}");
        Loop.Invoke(() => a.SetResult(ok));
    }

    void ActionSheet(ActionSheetArguments a)
    {
        var answer = Answer();
        // An answer matching neither a button nor the destructive one falls back to Cancel, which
        // may be null; each dialog dequeues one answer even when it matches nothing, so a stray
        // answer is used up rather than kept for the next dialog.
        var choice = a.Buttons.Append(a.Destruction).FirstOrDefault(b => b != null && answer != null && Same(b, answer)) ?? a.Cancel;
        Console.WriteLine($"[sheet] {a.Title}: {string.Join(" | ", a.Buttons)} [{a.Cancel}] -> {choice}");
        Loop.Invoke(() => a.SetResult(choice));
    }

    void Prompt(PromptArguments a)
    {
        var answer = Answer();
        Console.WriteLine($"[prompt] {a.Title}: {a.Message} -> {answer ?? a.Cancel}");
        // With no queued answer the result is null, the same as the user pressing cancel in
        // DisplayPromptAsync.
        Loop.Invoke(() => a.SetResult(answer));
    }

    #endregion

    #region The screen as text

    record Shown(object Thing, string Name, string Text);

    /// <summary>The page title (tabs, toolbar items) and then each visible element in order.</summary>
    string Screen()
    {
        var text = new StringBuilder();
        foreach (var page in Path())
        {
            if (page is TabbedPage tabs)
                text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)));
            if (page.ToolbarItems.Count > 0)
                text.AppendLine("toolbar: " + string.Join(" | ", page.ToolbarItems.Select(t => t.Text ?? Source(t.IconImageSource))));
            if (!(page is IPageContainer<Page>))
                text.AppendLine("== " + page.Title + " (" + page.GetType().Name + ")");
        }
        foreach (var shown in Visible())
            if (shown.Text != null)
                text.AppendLine((shown.Name == null ? "" : shown.Name + ": ") + shown.Text);
        return text.ToString().TrimEnd();
    }

    /// <summary>Every visible element of the page shown, in order, with its x:Name and what it shows.</summary>
    List<Shown> Visible()
    {
        var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        var all = new List<Shown>();
        foreach (var page in Path())
        {
            Register(page, names);
            all.AddRange(page.ToolbarItems.Select(t => new Shown(t, names.GetValueOrDefault(t), null)));
        }
        Walk(Path().Last(), names, all, "");
        return all;
    }

    void Walk(Element element, Dictionary<object, string> names, List<Shown> all, string indent)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        Register(element, names);
        names.TryGetValue(element, out var name);
        all.Add(new Shown(element, name, Describe(element, indent)));
        if (element is View view)
            foreach (var gesture in view.GestureRecognizers)
                all.Add(new Shown(gesture, names.GetValueOrDefault(gesture), null));
        if (element is ListView list)
        {
            if (list.Header is View header)
                Walk(header, names, all, indent);
            int number = 0;
            foreach (var cell in Cells(list))
            {
                var columns = cell.View is FlowListView.FlowRow row ? row.Children.ToList() : new List<View> { cell.View };
                foreach (var column in columns)
                {
                    var item = new List<Shown>();
                    Walk(column, names, item, indent + "    ");
                    var texts = item.Where(s => s.Text != null && !s.Text.Trim().StartsWith("image")).Select(s => s.Text.Trim().Replace("label: ", ""));
                    all.Add(new Shown(column, null, indent + "  " + ++number + ". " + string.Join(" | ", texts)));
                    all.AddRange(item.Select(s => s with { Text = null }));
                }
            }
            if (list.Footer is View footer)
                Walk(footer, names, all, indent);
            return;
        }
        foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            Walk(child, names, all, indent);
    }

    static void Register(Element element, Dictionary<object, string> names)
    {
        if (NameScope.GetNameScope(element) is NameScope scope)
            foreach (var pair in (Dictionary<string, object>)ScopeNames.GetValue(scope))
                names.TryAdd(pair.Value, pair.Key);
    }

    static IEnumerable<ViewCell> Cells(ListView list)
    {
        var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
        for (int i = 0; i < items.Count; i++)
            if (items[i] is ViewCell cell)
                yield return cell;
    }

    static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static string Line(string text) => text?.Replace("\r\n", " / ").Replace('\n', '/');

    static string Source(ImageSource source) => source switch
    {
        FileImageSource file => file.File,
        UriImageSource uri => uri.Uri?.ToString(),
        _ => source?.ToString(),
    };

    static string Describe(Element element, string indent)
    {
        string text = element switch
        {
            Label { Text: { Length: > 0 } } label => "label: " + Line(label.Text) + (Tappable(label) ? " (tap)" : ""),
            SearchBar search => $"search bar [{search.Placeholder}]: {search.Text}",
            Entry entry => $"entry [{entry.Placeholder}]: {(entry.IsPassword && entry.Text != null ? new string('*', entry.Text.Length) : entry.Text)}",
            Editor editor => $"editor [{editor.Placeholder}]: {Line(editor.Text)}",
            Button button => $"button <{button.Text}>",
            Picker picker => $"picker [{picker.Title}] {string.Join(" | ", picker.Items)}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")}",
            DatePicker date => "date: " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            CheckBox check => "check box: " + (check.IsChecked ? "[x]" : "[ ]"),
            Image image when Tappable(image) => "image (tap): " + Source(image.Source),
            Map map => "map: " + (map.VisibleRegion == null ? "" : string.Format(CultureInfo.InvariantCulture, "region ({0:0.0000}, {1:0.0000}) {2:0.000} deg", map.VisibleRegion.Center.Latitude, map.VisibleRegion.Center.Longitude, map.VisibleRegion.LatitudeDegrees))
                          + string.Concat(map.Pins.Select(p => string.Format(CultureInfo.InvariantCulture, " | pin {0}, {1} at ({2:0.0000}, {3:0.0000})", p.Label, p.Address, p.Position.Latitude, p.Position.Longitude))),
            CarouselViewControl carousel => "carousel: " + string.Join(" | ", (carousel.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()).Select((item, i) => i == carousel.Position ? "[" + item + "]" : item.ToString())),
            ListView list => $"list: {(list.ItemsSource?.Cast<object>().Count() ?? 0)} row(s)",
            _ => null,
        };
        return text == null ? null : indent + text;
    }

    #endregion

    #region Commands

    /// <summary>A visible thing of type T found by x:Name, or by what it shows.</summary>
    T Find<T>(string key) where T : class
    {
        var all = Visible();
        return all.FirstOrDefault(s => s.Name == key && s.Thing is T)?.Thing as T
               ?? all.Select(s => s.Thing).OfType<T>().FirstOrDefault(t => Same(Shows(t), key));
    }

    static string Shows(object thing) => thing switch
    {
        Button b => b.Text,
        Label l => l.Text,
        MenuItem m => m.Text,
        InputView i => (i as Entry)?.Placeholder ?? (i as SearchBar)?.Placeholder ?? (i as Editor)?.Placeholder,
        Picker p => p.Title,
        _ => null,
    };

    void Named<T>(string key, Action<T> act) where T : class
    {
        var thing = Find<T>(key);
        if (thing == null)
            Console.WriteLine("[?] no " + typeof(T).Name + " " + key + " on this screen");
        else
            act(thing);
    }

    void Tap(string key)
    {
        var thing = Find<object>(key);
        switch (thing)
        {
            case Button button: button.SendClicked(); break;
            case MenuItem item: ((IMenuItemController)item).Activate(); break;
            case TapGestureRecognizer tap: tap.SendTapped((View)tap.Parent); break;
            case Element element:
                for (var e = element; e != null; e = e.Parent)
                    if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } recognizer)
                    {
                        recognizer.SendTapped(view);
                        return;
                    }
                Console.WriteLine("[?] " + key + " cannot be tapped");
                break;
            default: Console.WriteLine("[?] nothing to tap called " + key); break;
        }
    }

    /// <summary>Taps the Nth item (from 1) of a list; a FlowListView's items are its flow items.</summary>
    static void Item(ListView list, int number)
    {
        var cells = Cells(list).ToList();
        if (list is FlowListView { FlowItemsSource: not null } flow)
        {
            var columns = cells.SelectMany(c => ((FlowListView.FlowRow)c.View).Children).ToList();
            if (number >= 1 && number <= columns.Count)
                columns[number - 1].GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(columns[number - 1]);
            else
                Console.WriteLine("[?] no item " + number);
            return;
        }
        if (number >= 1 && number <= cells.Count)
            list.NotifyRowTapped(number - 1, cells[number - 1]);
        else
            Console.WriteLine("[?] no item " + number);
    }

    void Tab(string title)
    {
        var tabs = Path().OfType<TabbedPage>().LastOrDefault();
        var page = tabs?.Children.FirstOrDefault(c => Same(c.Title, title));
        if (page == null)
            Console.WriteLine("[?] no tab " + title);
        else
            tabs.CurrentPage = page;
    }

    /// <summary>The hardware back button: the page may take it, else the top page is popped.</summary>
    void Back()
    {
        var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
        if (modal != null)
        {
            if (!modal.SendBackButtonPressed())
                _ = App.MainPage.Navigation.PopModalAsync();
        }
        else if (!App.MainPage.SendBackButtonPressed())
            Console.WriteLine("[back] the app is left");
    }

    /// <summary>Pushes an app page by class name, with its constructor's arguments.</summary>
    void Open(string text)
    {
        var words = Regex.Matches(text, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
        var type = typeof(lanvodor.App).Assembly.GetTypes().FirstOrDefault(t => t.Name == words.FirstOrDefault() && typeof(Page).IsAssignableFrom(t));
        var constructor = type?.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == words.Count - 1);
        if (constructor == null)
        {
            Console.WriteLine("[?] no page " + text);
            return;
        }
        var args = constructor.GetParameters().Select((p, i) => Convert.ChangeType(words[i + 1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        var nav = Path().OfType<NavigationPage>().LastOrDefault()?.Navigation ?? Top().Navigation;
        _ = nav.PushAsync((Page)constructor.Invoke(args));
    }

    #endregion

    /// <summary>Writes to the console and keeps a copy.</summary>
    class Tee : TextWriter
    {
        readonly TextWriter first, second;

        public Tee(TextWriter first, TextWriter second)
        {
            this.first = first;
            this.second = second;
        }

        public override Encoding Encoding => first.Encoding;

        public override void Write(char value)
        {
            first.Write(value);
            second.Write(value);
        }

        public override void Write(string value)
        {
            first.Write(value);
            second.Write(value);
        }

        public override void WriteLine(string value) => Write(value + Environment.NewLine);
    }
}
