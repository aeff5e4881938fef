// Stand-in for the Android platform of Xamarin.Forms (its Platform, dialogs and activity glue), headless:
// it keeps pages' appearing/disappearing in step with what would be on screen, creates the registered
// renderers of shown elements, answers DisplayAlert/DisplayActionSheet (printing each question) and runs
// the main loop. It draws nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>A question the app asked through DisplayAlert or DisplayActionSheet, and the answer given.</summary>
    public sealed class HeadlessQuestion
    {
        internal HeadlessQuestion(string kind, string title, string message, IReadOnlyList<string> buttons, string cancel)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
            Cancel = cancel;
        }

        /// <summary>"Alert" or "ActionSheet".</summary>
        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        /// <summary>Alert: accept (if any) and cancel; action sheet: the choices, destruction and cancel.</summary>
        public IReadOnlyList<string> Buttons { get; }
        public string Cancel { get; }
        /// <summary>The text of the button pressed.</summary>
        public string Answer { get; internal set; }

        public override string ToString()
            => $"[{Kind}] {Title}{(Message == null ? "" : ": " + Message)} [{string.Join(" | ", Buttons)}] -> {Answer}";
    }

    public static class HeadlessPlatform
    {
        private static readonly object Subscriber = new object();
        private static readonly List<HeadlessQuestion> AskedQuestions = new List<HeadlessQuestion>();
        private static readonly List<Exception> Unhandled = new List<Exception>();
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private static readonly ConditionalWeakTable<Page, object> Hooked = new ConditionalWeakTable<Page, object>();
        private static readonly ConditionalWeakTable<ListView, object> ShownLists = new ConditionalWeakTable<ListView, object>();
        private static bool _initialized;

        /// <summary>The activity given to Forms.Init; renderers are created with it as their context.</summary>
        public static Context Activity { get; private set; }

        // ---- main loop

        /// <summary>Starts a background thread that runs the main loop (once); it becomes the main thread.</summary>
        public static void Start() => MainLoop.Start();

        /// <summary>Runs the main loop on this thread until cancelled or the app quits.</summary>
        public static void RunMainLoop(CancellationToken cancellationToken) => MainLoop.Run(cancellationToken);

        /// <summary>Runs, on this thread, the work queued now and the timers due now, then returns.</summary>
        public static void RunUntilIdle() => MainLoop.RunUntilIdle();

        /// <summary>Queues work on the main loop.</summary>
        public static void Post(Action action) => MainLoop.Post(action);

        /// <summary>Runs the code on the main loop; the task ends with it (awaits inside stay on the loop).</summary>
        public static Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return Task.CompletedTask; });

        public static Task InvokeAsync(Func<Task> func) => InvokeAsync(async () => { await func(); return true; });

        public static Task<T> InvokeAsync<T>(Func<Task<T>> func)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainLoop.Post(async () =>
            {
                try
                {
                    result.SetResult(await func());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task;
        }

        /// <summary>Exceptions that escaped work on the main loop (on a device they would end the app).</summary>
        public static IReadOnlyList<Exception> UnhandledExceptions
        {
            get { lock (Unhandled) return Unhandled.ToList(); }
        }

        // ---- dialogs

        /// <summary>Answers for the next questions that offer a choice (alerts with an accept button, action
        /// sheets): the text of the button to press. Alerts with one button don't take one.</summary>
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        /// <summary>If set, asked first for every question; returns the button text, or null for the default.</summary>
        public static Func<HeadlessQuestion, string> Answerer { get; set; }

        /// <summary>Every question asked so far, with its answer.</summary>
        public static IReadOnlyList<HeadlessQuestion> Questions
        {
            get { lock (AskedQuestions) return AskedQuestions.ToList(); }
        }

        /// <summary>Forgets answers, answerer, asked questions and unhandled exceptions.</summary>
        public static void Reset()
        {
            while (Answers.TryDequeue(out _))
            {
            }
            Answerer = null;
            lock (AskedQuestions)
                AskedQuestions.Clear();
            lock (Unhandled)
                Unhandled.Clear();
        }

        // ---- renderers

        /// <summary>The renderer created for a shown element, or null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element)
            => Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        // ---- set-up (Forms.Init, LoadApplication)

        internal static void Init(Context activity)
        {
            Activity = activity;
            var idiom = string.Equals(Environment.GetEnvironmentVariable("PELTANIX_IDIOM"), "Phone", StringComparison.OrdinalIgnoreCase)
                ? TargetIdiom.Phone
                : TargetIdiom.Tablet;
            Device.Info = new HeadlessDeviceInfo(idiom);
            Device.SetIdiom(idiom);
            if (_initialized)
                return;
            _initialized = true;

            if (MainLoop.MainThread == null)
                MainLoop.MainThread = Thread.CurrentThread;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            // Registers [assembly: ExportRenderer] of the loaded assemblies, and their [assembly: Dependency].
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, OnActionSheet);
        }

        internal static void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            application.PropertyChanging += OnApplicationPropertyChanging;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += OnModalPushed;
            application.ModalPopped += OnModalPopped;
            application.SendStart();
            Appear(TopPage(application, null));
        }

        internal static void Print(string line) => Console.WriteLine(line);

        internal static void ReportUnhandled(Exception e)
        {
            Console.Error.WriteLine("[Unhandled] " + e);
            lock (Unhandled)
                Unhandled.Add(e);
        }

        private static void OnAlert(Page page, AlertArguments args)
        {
            var buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList();
            var answer = Ask(new HeadlessQuestion("Alert", args.Title, args.Message, buttons, args.Cancel), args.Accept != null);
            MainLoop.Post(() => args.SetResult(args.Accept != null && answer == args.Accept));
        }

        private static void OnActionSheet(Page page, ActionSheetArguments args)
        {
            var buttons = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToList();
            var answer = Ask(new HeadlessQuestion("ActionSheet", args.Title, null, buttons, args.Cancel), true);
            MainLoop.Post(() => args.SetResult(answer));
        }

        private static string Ask(HeadlessQuestion question, bool hasChoice)
        {
            var answer = Answerer?.Invoke(question);
            if (answer == null && hasChoice && Answers.TryDequeue(out var queued))
                answer = queued;
            question.Answer = answer ?? question.Cancel;
            lock (AskedQuestions)
                AskedQuestions.Add(question);
            Print(question.ToString());
            return question.Answer;
        }

        // ---- page lifecycle

        // The page on top: the last modal page, else the main page (leaving out one being popped).
        private static Page TopPage(Application application, Page without)
        {
            var modals = application.NavigationProxy.ModalStack.Where(p => p != without).ToList();
            return modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
        }

        private static void OnApplicationPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            var application = (Application)sender;
            if (e.PropertyName == nameof(Application.MainPage) && application.NavigationProxy.ModalStack.Count == 0)
                Disappear(application.MainPage);
        }

        private static void OnApplicationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var application = (Application)sender;
            if (e.PropertyName == nameof(Application.MainPage) && application.NavigationProxy.ModalStack.Count == 0)
                Appear(application.MainPage);
        }

        private static void OnModalPushed(object sender, ModalPushedEventArgs e)
        {
            Disappear(TopPage((Application)sender, e.Modal));
            Appear(e.Modal);
        }

        private static void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            Disappear(e.Modal);
            Appear(TopPage((Application)sender, e.Modal));
        }

        // Page.SendAppearing/SendDisappearing run once per showing; NavigationPage and TabbedPage pass them
        // on to their current page, a FlyoutPage does not, so the shown children are visited here.
        private static void Appear(Page page)
        {
            if (page == null)
                return;
            Hook(page);
            Attach(page);
            if (!ShownChildren(page).Any())
                Print("[Page] " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title));
            page.SendAppearing();
            foreach (var child in ShownChildren(page))
                Appear(child);
        }

        private static void Disappear(Page page)
        {
            if (page == null)
                return;
            foreach (var child in ShownChildren(page))
                Disappear(child);
            page.SendDisappearing();
        }

        private static IEnumerable<Page> ShownChildren(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    return new[] { navigation.CurrentPage };
                case FlyoutPage flyout:
                    return new[] { flyout.Flyout, flyout.Detail };
                case MultiPage<Page> multi:
                    return new[] { multi.CurrentPage };
                default:
                    return Enumerable.Empty<Page>();
            }
        }

        private static Task<bool> NextTurn()
        {
            var done = new TaskCompletionSource<bool>();
            MainLoop.Post(() => done.SetResult(true));
            return done.Task;
        }

        // True if the page is on screen: each parent shows it and the application has it on top.
        private static bool IsShown(Page page)
        {
            Element child = page;
            for (var parent = page.Parent; parent != null; child = parent, parent = parent.Parent)
            {
                switch (parent)
                {
                    case Application application:
                        return child == TopPage(application, null);
                    case NavigationPage navigation when navigation.CurrentPage != child:
                    case MultiPage<Page> multi when multi.CurrentPage != child:
                        return false;
                }
            }
            return false;
        }

        // Follows a shown page's changes: elements added later, and the children of container pages.
        private static void Hook(Page page)
        {
            if (Hooked.TryGetValue(page, out _))
                return;
            Hooked.Add(page, new object());
            page.DescendantAdded += (s, e) => Attach(e.Element);

            switch (page)
            {
                case NavigationPage navigation:
                    // As on Android, a push or pop completes after its transition: on a later turn of the loop.
                    ((INavigationPageController)navigation).PushRequested += (s, e) => e.Task = NextTurn();
                    ((INavigationPageController)navigation).PopRequested += (s, e) => e.Task = NextTurn();
                    navigation.Pushed += (s, e) =>
                    {
                        if (!IsShown(navigation))
                            return;
                        var stack = navigation.Navigation.NavigationStack;
                        var index = stack.ToList().IndexOf(e.Page);
                        if (index > 0)
                            Disappear(stack[index - 1]);
                        Appear(e.Page);
                    };
                    navigation.Popped += (s, e) =>
                    {
                        if (!IsShown(navigation))
                            return;
                        Disappear(e.Page);
                        Appear(navigation.CurrentPage);
                    };
                    navigation.PoppedToRoot += (s, e) =>
                    {
                        if (!IsShown(navigation))
                            return;
                        foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
                            Disappear(popped);
                        Appear(navigation.CurrentPage);
                    };
                    break;
                case FlyoutPage flyout:
                    flyout.PropertyChanging += (s, e) =>
                    {
                        if (IsFlyoutPart(e.PropertyName) && IsShown(flyout))
                            Disappear(e.PropertyName == nameof(FlyoutPage.Detail) ? flyout.Detail : flyout.Flyout);
                    };
                    flyout.PropertyChanged += (s, e) =>
                    {
                        if (IsFlyoutPart(e.PropertyName) && IsShown(flyout))
                            Appear(e.PropertyName == nameof(FlyoutPage.Detail) ? flyout.Detail : flyout.Flyout);
                    };
                    break;
                case MultiPage<Page> multi:
                    multi.CurrentPageChanged += (s, e) =>
                    {
                        if (!IsShown(multi))
                            return;
                        foreach (var child in multi.Children.Where(c => c != multi.CurrentPage))
                            Disappear(child);
                        Appear(multi.CurrentPage);
                    };
                    break;
            }
        }

        private static bool IsFlyoutPart(string propertyName)
            => propertyName == nameof(FlyoutPage.Detail) || propertyName == nameof(FlyoutPage.Flyout) || propertyName == "Master";

        // Marks the element and its descendants as shown on the platform (a page holds back its alerts until
        // then) and creates the renderers registered for them by [assembly: ExportRenderer].
        private static void Attach(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                var type = Registrar.Registered.GetHandlerTypeForObject(visual);
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type) && !Renderers.TryGetValue(visual, out _))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, new object[] { Activity });
                    Renderers.Add(visual, renderer);
                    renderer.SetElement(visual);
                }
            }
            if (element is ListView list)
                ShowRows(list);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Attach(child);
        }

        // A shown list shows its rows, now and whenever its items change: the cells are made from its item
        // (and group header) templates, as Android's list adapter does for the rows on screen.
        private static void ShowRows(ListView list)
        {
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!ShownLists.TryGetValue(list, out _))
            {
                ShownLists.Add(list, new object());
                rows.CollectionChanged += (s, e) => ShowRows(list);
                rows.GroupedCollectionChanged += (s, e) => ShowRows(list);
            }
            for (var i = 0; i < rows.Count; i++)
            {
                ShowCell(rows[i]);
                if (list.IsGroupingEnabled)
                    foreach (var cell in rows.GetGroup(i))
                        ShowCell(cell);
            }
        }

        private static void ShowCell(Cell cell)
        {
            if (cell is ViewCell viewCell && viewCell.View != null)
                Attach(viewCell.View);
        }
    }
}
