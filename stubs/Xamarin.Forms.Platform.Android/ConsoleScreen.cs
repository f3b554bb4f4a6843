// Stand-in for the phone's display and touch screen: prints each screen of the app and takes the user's commands on standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

[assembly: InternalsVisibleTo("ixreNia.Tests")]

namespace Xamarin.Forms.Platform.Android
{
    public static class ConsoleScreen
    {
        sealed class Dialog
        {
            public string Title, Message;
            public string[] Buttons;
            public TaskCompletionSource<string> Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>Where the screen prints; the tests read it.</summary>
        internal static TextWriter Output = Console.Out;

        static readonly object subscriber = new object();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<Page> popups = new List<Page>();
        static readonly List<Func<string>> statuses = new List<Func<string>>();
        static readonly ConditionalWeakTable<VisualElement, object> renderers = new ConditionalWeakTable<VisualElement, object>();
        static readonly ModalNavigation modals = new ModalNavigation();
        static Application application;
        static List<Page> shown = new List<Page>();
        static List<object> numbered = new List<object>();
        static StringBuilder text;
        static int hideTexts;
        static string lastScreen;
        static bool attached, quit;
        static volatile bool up;

        static void OnMain(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        #region API of the other stand-ins

        /// <summary>Prints a dialog over the screen; completes with the button the user answers, or null when back dismisses it.</summary>
        public static Task<string> ShowDialog(string title, string message, params string[] buttons)
        {
            var dialog = new Dialog { Title = title, Message = message, Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToArray() };
            OnMain(() =>
            {
                dialogs.Add(dialog);
                Invalidate();
            });
            return dialog.Answer.Task;
        }

        /// <summary>Prints a one-off message (a toast).</summary>
        public static void ShowNotice(string text) => OnMain(() => Output.WriteLine("~~ " + text));

        /// <summary>A loading or progress line shown under the screen until disposed.</summary>
        public static IDisposable ShowStatus(Func<string> describe)
        {
            OnMain(() =>
            {
                statuses.Add(describe);
                Invalidate();
            });
            return new Status(describe);
        }

        sealed class Status : IDisposable
        {
            readonly Func<string> describe;

            public Status(Func<string> describe) => this.describe = describe;

            public void Dispose() => OnMain(() =>
            {
                statuses.Remove(describe);
                Invalidate();
            });
        }

        /// <summary>A popup page over the current page.</summary>
        public static void ShowPage(Page page) => OnMain(() =>
        {
            popups.Add(page);
            Invalidate();
        });

        public static void HidePage(Page page) => OnMain(() =>
        {
            popups.Remove(page);
            Invalidate();
        });

        /// <summary>Asks for a reprint when the main thread is idle.</summary>
        public static void Invalidate() => new Handler(Looper.MainLooper).Post(() => { });

        #endregion

        #region the Forms platform

        sealed class IdleHandler : Java.Lang.Object, MessageQueue.IIdleHandler
        {
            public bool QueueIdle()
            {
                try
                {
                    Refresh();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("!! The screen failed to print: " + ex);
                }
                return true;
            }
        }

        /// <summary>Plugs the screen into the phone (Android's dialogs and toasts, Forms' alerts, the main thread's idle moments).</summary>
        internal static void Attach()
        {
            if (attached)
            {
                return;
            }
            attached = true;
            SystemUi.Dialog = (title, message, buttons) => ShowDialog(title, message, buttons);
            SystemUi.Notice = ShowNotice;
            SystemUi.Invalidate = Invalidate;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, "Xamarin.SendAlert", async (page, arguments) =>
                arguments.SetResult(await ShowDialog(arguments.Title, arguments.Message, arguments.Accept, arguments.Cancel).ConfigureAwait(true) == arguments.Accept && arguments.Accept != null));
            Looper.MainLooper.Queue.AddIdleHandler(new IdleHandler());
        }

        internal static void Load(Application app)
        {
            application = app;
            modals.Stack.Clear();
            app.NavigationProxy.Inner = modals;
            // As Forms' platform does, a new main page replaces the modal pages over the old one.
            app.PropertyChanged += (sender, e) =>
            {
                if (sender == application && e.PropertyName == nameof(Application.MainPage))
                {
                    modals.Stack.Clear();
                }
            };
            Invalidate();
        }

        /// <summary>Modal pages over the main page; as on Android, pushing a page needs a NavigationPage.</summary>
        sealed class ModalNavigation : INavigation
        {
            public readonly List<Page> Stack = new List<Page>();

            public IReadOnlyList<Page> ModalStack => Stack;

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            /// <summary>
            /// The animated flag is ignored, unlike Forms, which animates the push. Appearing is
            /// not sent here: the page appears when the next idle refresh runs SyncPages.
            /// </summary>
            public Task PushModalAsync(Page page, bool animated)
            {
                Stack.Add(page);
                Invalidate();
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = Stack.LastOrDefault();
                Stack.Remove(page);
                Invalidate();
                return Task.FromResult(page);
            }

            static Exception Global() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            public void InsertPageBefore(Page page, Page before) => throw Global();

            public Task<Page> PopAsync() => throw Global();

            public Task<Page> PopAsync(bool animated) => throw Global();

            public Task PopToRootAsync() => throw Global();

            public Task PopToRootAsync(bool animated) => throw Global();

            public Task PushAsync(Page page) => throw Global();

            public Task PushAsync(Page page, bool animated) => throw Global();

            public void RemovePage(Page page) => throw Global();
        }

        internal static bool SendBackButtonPressed(Application app)
        {
            var root = app == application ? modals.Stack.LastOrDefault() ?? app.MainPage : app.MainPage;
            return root != null && root.SendBackButtonPressed();
        }

        static bool FormsInFront => application != null && ActivityThread.Top is FormsAppCompatActivity;

        /// <summary>Pages stay on while their activity lives, even under another activity (the camera app), as on Android.</summary>
        static bool FormsAlive => application != null && ActivityThread.Stack.Any(a => a is FormsAppCompatActivity);

        /// <summary>The pages on the screen, outermost first: the main page or the top modal page, the pages they show, and the popups.</summary>
        static List<Page> VisiblePages()
        {
            var pages = new List<Page>();
            void Add(Page page)
            {
                while (page != null)
                {
                    pages.Add(page);
                    page = page is FlyoutPage flyout ? flyout.Detail : (page as IPageContainer<Page>)?.CurrentPage;
                }
            }
            if (FormsAlive)
            {
                Add(modals.Stack.LastOrDefault() ?? application.MainPage);
            }
            popups.ForEach(Add);
            return pages;
        }

        /// <summary>Sends Disappearing to the pages that left the screen and Appearing to the ones that came; true when any did.</summary>
        static bool SyncPages()
        {
            var now = VisiblePages();
            var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
            var come = now.Where(p => !shown.Contains(p)).ToList();
            shown = now;
            foreach (var page in gone)
            {
                page.SendDisappearing();
            }
            foreach (var page in come)
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            return gone.Count + come.Count > 0;
        }

        /// <summary>When the main thread has nothing left to do: pages appear and disappear, and the screen prints if it changed.</summary>
        static void Refresh()
        {
            // Up to five passes let pages that push or pop pages in their Appearing or
            // Disappearing handlers settle before printing. A sixth round of changes waits for the
            // next idle refresh.
            for (int i = 0; i < 5 && SyncPages(); i++)
            {
            }
            up |= ActivityThread.Top != null && (!FormsInFront || application.MainPage != null);
            var screen = Render();
            if (screen != lastScreen)
            {
                lastScreen = screen;
                Output.Write(screen);
            }
        }

        #endregion

        #region printing

        static string Render()
        {
            text = new StringBuilder("\n");
            numbered = new List<object>();
            hideTexts = 0;
            var top = ActivityThread.Top;
            if (top == null)
            {
                text.AppendLine("== (home screen)");
            }
            else if (!FormsInFront)
            {
                text.AppendLine("== " + top.GetType().Name);
            }
            else
            {
                // The title comes from the innermost page that is not a popup and not a container
                // with a current page. With a NavigationPage holding a ContentPage, this is the
                // ContentPage.
                var page = VisiblePages().LastOrDefault(p => !popups.Contains(p) && !(p is IPageContainer<Page> c && c.CurrentPage != null));
                var titleView = page == null ? null : NavigationPage.GetTitleView(page);
                text.AppendLine(page == null ? "== (no page)" : "== " + page.GetType().Name + " \"" + (titleView != null ? Texts(titleView).Trim() : page.Title) + "\"");
                if (page?.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(page))
                {
                    foreach (var item in page.ToolbarItems)
                    {
                        Line(item, "tool: " + (string.IsNullOrEmpty(item.Text) ? Source(item.IconImageSource) : item.Text), item.IsEnabled);
                    }
                }
                Walk(page);
                // The navigation bar's back arrow of a pushed page (Forms pops the page; OnBackButtonPressed is for the hardware key), numbered last.
                if (popups.Count == 0 && page?.Parent is NavigationPage nav && nav.RootPage != page && NavigationPage.GetHasNavigationBar(page) && NavigationPage.GetHasBackButton(page))
                {
                    Line(nav, "tool: <- (back arrow)");
                }
            }
            foreach (var popup in popups)
            {
                text.AppendLine("-- popup " + popup.GetType().Name);
                Walk(popup);
            }
            foreach (var describe in statuses)
            {
                text.AppendLine(".. " + describe());
            }
            foreach (var dialog in dialogs)
            {
                text.AppendLine("## " + dialog.Title + ": " + dialog.Message + "  -> " + string.Join(" | ", dialog.Buttons.Select(b => "[" + b + "]")));
            }
            return text.ToString();
        }

        static void Line(object element, string line, bool enabled = true)
        {
            if (element != null && enabled)
            {
                numbered.Add(element);
                // Elements are reached by these numbers instead of by touch. Only non-null,
                // enabled elements get one, counting from 1 in print order. The tap, type, pick
                // and sign commands look elements up by that number.
                text.Append('[').Append(numbered.Count).Append("] ");
            }
            else
            {
                text.Append("    ");
            }
            text.AppendLine(enabled ? line : line + " (disabled)");
        }

        static string OneLine(string value) => (value ?? "").Replace("\r", "").Replace("\n", " / ");

        /// <summary>
        /// Images are never drawn. A file source shows its file name and a URI source its address.
        /// Any other source shows only its type name, and a null source shows nothing.
        /// </summary>
        static string Source(ImageSource source) => source switch
        {
            null => "",
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            _ => "(" + source.GetType().Name + ")",
        };

        static string LabelText(Label label) => OneLine(label.FormattedText?.ToString() ?? label.Text);

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static System.Reflection.PropertyInfo Property(object element, string name) =>
            element.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);

        static bool IsList(Element element) => Property(element, "ItemsSource") != null;

        static IEnumerable<Element> Children(Element element)
        {
            var children = ((IElementController)element).LogicalChildren;
            if (children.Count > 0)
            {
                return children;
            }
            return Property(element, "Content")?.GetValue(element) is Element content ? new[] { content }
                : Property(element, "Children")?.GetValue(element) as IEnumerable<Element> ?? Enumerable.Empty<Element>();
        }

        /// <summary>The texts a row shows (labels, button texts, images), on one line.</summary>
        static string Texts(Element element)
        {
            var texts = new List<string>();
            void Collect(Element e)
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    return;
                }
                switch (e)
                {
                    case Label label: texts.Add(LabelText(label)); return;
                    case Button button: texts.Add(button.Text); return;
                    case Image image: texts.Add(Source(image.Source)); return;
                }
                foreach (var child in Children(e))
                {
                    Collect(child);
                }
            }
            Collect(element);
            return string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)));
        }

        static void Walk(Element element)
        {
            if (element == null || element is VisualElement { IsVisible: false })
            {
                return;
            }
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                AttachRenderer(visual);
            }
            bool enabled = (element as VisualElement)?.IsEnabled != false;
            switch (element)
            {
                case Label label:
                    if (hideTexts == 0)
                    {
                        Line(null, LabelText(label));
                    }
                    return;
                case Button button:
                    Line(button, "button: " + (string.IsNullOrEmpty(button.Text) ? Source(button.ImageSource) : OneLine(button.Text)), enabled);
                    return;
                case InputView input:
                    string kind = input is SearchBar ? "search" : input is Editor ? "editor" : "entry";
                    string value = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : OneLine(input.Text);
                    Line(input, kind + ": \"" + value + "\"" + (string.IsNullOrEmpty(input.Placeholder) ? "" : "  (" + input.Placeholder + ")"), enabled && !input.IsReadOnly);
                    return;
                case CheckBox check:
                    Line(check, "check: " + (check.IsChecked ? "[x]" : "[ ]"), enabled);
                    return;
                case Picker picker:
                    Line(picker, "picker \"" + picker.Title + "\": " + picker.SelectedItem + "  (" + string.Join(" | ", picker.Items.Select((item, i) => i + " " + item)) + ")", enabled);
                    return;
                case ListView list:
                    var cells = list.TemplatedItems;
                    Line(list, "list: " + cells.Count + " items", enabled);
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i];
                        string rowText = cell is ViewCell viewCell ? Texts(viewCell.View) : cell is TextCell textCell ? OneLine(string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)))) : cell.BindingContext?.ToString();
                        text.AppendLine("      " + i + ": " + rowText);
                    }
                    return;
                case Image image when hideTexts == 0 || Tappable(image):
                    Line(Tappable(image) ? image : null, "image: " + Source(image.Source), enabled);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                    {
                        Line(null, "(busy)");
                    }
                    return;
            }
            bool row = element is View view && Tappable(view);
            if (row)
            {
                Line(element, "tap: " + Texts(element), enabled);
                // While inside a tappable row, labels and untappable images are not printed on
                // their own lines, because the row's tap line already lists them through Texts.
                hideTexts++;
            }
            else if (element is View pad && pad.GestureRecognizers.OfType<PanGestureRecognizer>().Any())
            {
                Line(element, element.GetType().Name + ": (sign here)", enabled);
            }
            else if (element is View && IsList(element))
            {
                Line(element, "list: " + ((Property(element, "ItemsSource").GetValue(element) as IEnumerable)?.Cast<object>().Count() ?? 0) + " items", enabled);
            }
            foreach (var child in Children(element).ToList())
            {
                Walk(child);
            }
            if (row)
            {
                hideTexts--;
            }
        }

        /// <summary>An element whose renderer the app exports gets it the first time it shows.</summary>
        static void AttachRenderer(VisualElement element)
        {
            if (renderers.TryGetValue(element, out var renderer))
            {
                var control = ((IElementRenderer)renderer).NativeControl;
                Line(control, element.GetType().Name + ": " + (control?.GetType().Name ?? "(native view)"), element.IsEnabled);
                return;
            }
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            if (type == null || !typeof(IElementRenderer).IsAssignableFrom(type))
            {
                return;
            }
            try
            {
                var created = (IElementRenderer)Activator.CreateInstance(type, Forms.Context);
                renderers.Add(element, created);
                created.SetElement(element);
                AttachRenderer(element);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("!! Renderer " + type.Name + " failed: " + ex);
            }
        }

        #endregion

        #region commands

        /// <summary>A command the screen can't carry out.</summary>
        sealed class Refused : Exception
        {
            public Refused(string message) : base(message)
            {
            }
        }

        static object Numbered(string[] words)
        {
            if (words.Length < 2 || !int.TryParse(words[1], out int n) || n < 1 || n > numbered.Count)
            {
                throw new Refused("no element " + words.ElementAtOrDefault(1) + " on the screen");
            }
            return numbered[n - 1];
        }

        static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            {
                tap.SendTapped(view);
            }
        }

        /// <summary>The rows of a list the other stand-ins compose: its views with a tap gesture, outermost ones.</summary>
        static List<View> Rows(Element list)
        {
            var rows = new List<View>();
            void Find(Element e)
            {
                foreach (var child in Children(e))
                {
                    if (child is View { IsVisible: true } view && Tappable(view))
                    {
                        rows.Add(view);
                    }
                    else if (!(child is VisualElement { IsVisible: false }))
                    {
                        Find(child);
                    }
                }
            }
            Find(list);
            return rows;
        }

        static void Execute(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Trim().Length > words[0].Length ? line.Trim().Substring(words[0].Length).Trim() : "";
            switch (words[0])
            {
                case "tap":
                    switch (Numbered(words))
                    {
                        // A button gets Clicked alone, with no Pressed or Released, unlike a touch
                        // on Android, which sends all three.
                        case Button button: ((IButtonController)button).SendClicked(); break;
                        case ToolbarItem item: ((IMenuItemController)item).Activate(); break;
                        case NavigationPage nav: nav.PopAsync(); break;
                        case CheckBox check: check.IsChecked = !check.IsChecked; break;
                        case View view when Tappable(view): Tap(view); break;
                        case global::Android.Views.View control: control.PerformClick(); break;
                        default: throw new Refused("element " + words[1] + " does not take a tap");
                    }
                    break;
                case "type":
                    if (!(Numbered(words) is InputView input))
                    {
                        throw new Refused("element " + words[1] + " is not a text field");
                    }
                    input.Text = words.Length > 2 ? words[2] : "";
                    break;
                case "pick":
                    var target = Numbered(words);
                    if (words.Length < 3 || !int.TryParse(words[2].Trim(), out int index) || index < 0)
                    {
                        throw new Refused("pick N i: i is the item's number, from 0");
                    }
                    switch (target)
                    {
                        case Picker picker when index < picker.Items.Count: picker.SelectedIndex = index; break;
                        case ListView list when index < list.TemplatedItems.Count: list.NotifyRowTapped(index, list.TemplatedItems[index]); break;
                        case Element e when IsList(e) && !(target is Picker || target is ListView) && index < Rows(e).Count: Tap(Rows(e)[index]); break;
                        default: throw new Refused("element " + words[1] + " has no item " + index);
                    }
                    break;
                case "sign":
                    var pad = Numbered(words) as View;
                    var pan = pad?.GestureRecognizers.OfType<PanGestureRecognizer>().FirstOrDefault() as IPanGestureController
                        ?? throw new Refused("element " + words[1] + " is not a signature pad");
                    // Every signature is the same four-point stroke with gesture id 1. The x and y
                    // values are totals from the start of the pan, as in Forms' PanUpdated.
                    pan.SendPanStarted(pad, 1);
                    foreach (var (x, y) in new[] { (10.0, 5.0), (40.0, 25.0), (80.0, 10.0), (120.0, 30.0) })
                    {
                        pan.SendPan(pad, x, y, 1);
                    }
                    pan.SendPanCompleted(pad, 1);
                    break;
                case "answer":
                    var dialog = dialogs.LastOrDefault() ?? throw new Refused("no dialog is open");
                    string chosen = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Trim(), rest, StringComparison.OrdinalIgnoreCase))
                        ?? throw new Refused("the dialog has no button " + rest);
                    dialogs.Remove(dialog);
                    dialog.Answer.SetResult(chosen);
                    break;
                case "back":
                    // Back first dismisses the newest dialog with a null answer, which an alert
                    // reports as not accepted. Only when no dialog is open does the top activity
                    // get OnBackPressed.
                    if (dialogs.Count > 0)
                    {
                        var dismissed = dialogs[dialogs.Count - 1];
                        dialogs.Remove(dismissed);
                        dismissed.Answer.SetResult(null);
                    }
                    else
                    {
                        ActivityThread.Top?.OnBackPressed();
                    }
                    break;
                case "camera":
                    // A bare "camera" stores null, so CapturePhotoAsync returns null, as when the
                    // user backs out of the camera.
                    Setting("PHONE_CAMERA", rest.Length == 0 ? null : Path.GetFullPath(rest));
                    break;
                case "gps":
                    // "gps 1.5 2.5" stores "1.5,2.5". "gps off" stores "none", which Geolocation
                    // cannot split into two numbers, so the fix reads as null.
                    Setting("PHONE_GPS", rest == "off" ? "none" : string.Join(",", rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
                    break;
                case "network":
                    Setting("PHONE_NETWORK", rest);
                    global::Android.Net.NetworkLink.Update();
                    // The broadcast wakes the WorkManager thread, which then checks the network
                    // constraints again with the new PHONE_NETWORK value.
                    global::Android.App.Application.Context.SendBroadcast(new Intent("android.net.conn.CONNECTIVITY_CHANGE"));
                    break;
                case "work":
                    global::Android.App.Application.Context.SendBroadcast(new Intent("standin.intent.action.RUN_WORK"));
                    break;
                case "boot":
                    global::Android.App.Application.Context.SendBroadcast(new Intent("android.intent.action.BOOT_COMPLETED"));
                    break;
                case "quit":
                    quit = true;
                    Looper.MainLooper.Quit();
                    break;
                default:
                    throw new Refused("unknown command: " + words[0]);
            }
        }

        static void Setting(string name, string value)
        {
            System.Environment.SetEnvironmentVariable(name, value);
            Output.WriteLine("-- " + name + "=" + value);
        }

        sealed class OnIdle : Java.Lang.Object, MessageQueue.IIdleHandler
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public bool QueueIdle()
            {
                Done.Set();
                return false;
            }
        }

        /// <summary>Runs one command line on the main thread and returns when the main thread is idle again; false once the user quit.</summary>
        internal static bool Send(string line)
        {
            if (quit)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(line))
            {
                return true;
            }
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words[0] == "wait")
            {
                double.TryParse(words.ElementAtOrDefault(1), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds);
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, seconds)));
                return true;
            }
            WaitIdle();
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    Execute(line);
                }
                catch (Refused ex)
                {
                    Output.WriteLine("?? " + ex.Message);
                }
            });
            WaitIdle();
            return !quit;
        }

        /// <summary>Returns when the main thread has run what was posted to it so far and is idle.</summary>
        internal static void WaitIdle()
        {
            var idle = new OnIdle();
            new Handler(Looper.MainLooper).Post(() => Looper.MainLooper.Queue.AddIdleHandler(idle));
            // The wait lasts at most 30 seconds. If the main thread stays busy longer, the caller
            // goes on without the main thread being idle.
            idle.Done.Wait(TimeSpan.FromSeconds(30));
        }

        /// <summary>Takes dialogs, popups, loading lines and modal pages off the screen (the tests start each run from a clean screen).</summary>
        internal static void Clear()
        {
            dialogs.ForEach(d => d.Answer.TrySetResult(null));
            dialogs.Clear();
            popups.Clear();
            statuses.Clear();
            modals.Stack.Clear();
        }

        /// <summary>
        /// Runs the phone's main thread (prepared with Looper.PrepareMainLooper on the calling thread) with the
        /// user's commands read from input, until `quit` or the end of input.
        /// </summary>
        public static void Run(TextReader input)
        {
            // Attach returns at once after its first call, so a second Run adds no second idle
            // handler or alert subscription.
            Attach();
            var reader = new Thread(() =>
            {
                // The user acts once the app shows its first screen.
                for (int i = 0; i < 600 && !up; i++)
                {
                    // Waits up to 600 rounds of 50 ms plus an idle wait each for the first screen.
                    // After that, input is read even if nothing was shown.
                    Thread.Sleep(50);
                    WaitIdle();
                }
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    if (Console.IsInputRedirected)
                    {
                        OnMain(() => Output.WriteLine("> " + line));
                    }
                    if (!Send(line))
                    {
                        return;
                    }
                }
                Send("quit");
            }) { IsBackground = true, Name = "console input" };
            reader.Start();
            Looper.Loop();
        }

        #endregion
    }
}
