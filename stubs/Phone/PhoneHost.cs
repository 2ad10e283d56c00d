// The phone stand-in: hosts the app as a phone's Xamarin.Forms platform would, without a native
// renderer. It sets up the platform services, runs the UI thread, raises the page lifecycle on
// start, navigation, modal pages and popups, answers the app's dialogs with answers its caller
// queued (or by dismissing them), logs each dialog, and registers the app for push messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed class PhoneHost
    {
        private static UiThread ui;
        private static PhoneHost current;
        private readonly Queue<object> answers = new Queue<object>();

        public UiThread Ui => ui;
        public Application App { get; private set; }
        public List<string> Dialogs { get; } = new List<string>();

        /// <summary>
        /// Starts the app as the phone would: creates it on the UI thread with the given saved
        /// properties (Application.Properties), shows its main page and registers it for push.
        /// </summary>
        public static PhoneHost Start(Func<Application> createApp, IDictionary<string, object> properties = null)
        {
            if (ui == null) Init();
            PropertyStore.Saved = properties ?? new Dictionary<string, object>();
            var phone = current = new PhoneHost();
            ui.Invoke(() =>
            {
                phone.App = createApp();
                phone.Hook(phone.App);
                phone.Show(phone.App.MainPage);
                CrossFirebasePushNotification.Current.RegisterForPushNotifications();
            }).Wait();
            return phone;
        }

        private static void Init()
        {
            ui = new UiThread();
            Device.PlatformServices = new PlatformServices(ui, System.IO.Directory.CreateTempSubdirectory("phone-store").FullName);
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertyStore>();

            MessagingCenter.Subscribe<Page, AlertArguments>(ui, Page.AlertSignalName, (page, a) =>
            {
                bool answer = current.Next(false);
                current.Log($"alert [{a.Title}] {a.Message} -> {answer}");
                ui.Post(_ => a.SetResult(answer), null);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(ui, Page.ActionSheetSignalName, (page, a) =>
            {
                string answer = current.Next(a.Cancel);
                current.Log($"sheet [{a.Title}] {string.Join(" | ", a.Buttons)} -> {answer}");
                ui.Post(_ => a.SetResult(answer), null);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(ui, Page.PromptSignalName, (page, a) =>
            {
                string answer = current.Next<string>(null);
                current.Log($"prompt [{a.Title}] {a.Message} -> {answer}");
                ui.Post(_ => a.SetResult(answer), null);
            });
            PopupNavigation.Pushed += (s, popup) => current.Show(popup);
            PopupNavigation.Popped += (s, popup) => popup.SendDisappearing();
        }

        /// <summary>Queues what the user answers to the next dialogs: bool for an alert, text for an action sheet or a prompt.</summary>
        public void Answer(params object[] queued)
        {
            lock (answers) foreach (var a in queued) answers.Enqueue(a);
        }

        private T Next<T>(T dismissed)
        {
            lock (answers)
            {
                if (answers.Count > 0 && (answers.Peek() is T || answers.Peek() == null)) return (T)answers.Dequeue();
                return dismissed;
            }
        }

        private void Log(string line)
        {
            lock (Dialogs) Dialogs.Add(line);
            Console.WriteLine("[phone] " + line);
        }

        /// <summary>The page the user sees: the top popup, else the top modal page, else the main page's current page.</summary>
        public Page CurrentPage => ui.Invoke(() =>
        {
            Page page = PopupNavigation.PopupStack.LastOrDefault();
            page = page ?? App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
            return page;
        }).Result;

        /// <summary>
        /// The phone's back button: closes the top popup (as the popup library does when the page
        /// does not handle it), else the top modal page, else goes back in the main page.
        /// </summary>
        public void Back() => Run(() =>
        {
            var popup = PopupNavigation.PopupStack.LastOrDefault();
            var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
            if (popup != null) { if (!popup.SendBackButtonPressed()) PopupNavigation.PopAsync(); }
            else if (modal != null) { if (!modal.SendBackButtonPressed()) App.MainPage.Navigation.PopModalAsync(); }
            else App.MainPage.SendBackButtonPressed();
        });

        /// <summary>Runs on the UI thread, as a tap does.</summary>
        public void Run(Action action) => ui.Invoke(action).Wait();

        public T Run<T>(Func<T> func) => ui.Invoke(func).Result;

        /// <summary>Waits until the probe, run on the UI thread, gives a value other than null or false.</summary>
        public T WaitFor<T>(Func<T> probe, int milliseconds = 10000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (true)
            {
                T value = Run(probe);
                if (value != null && !(value is bool b && !b)) return value;
                if (DateTime.UtcNow > until) throw new TimeoutException("The phone did not reach the expected state.");
                Thread.Sleep(20);
            }
        }

        private void Hook(Application app)
        {
            app.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) app.MainPage?.SendDisappearing();
            };
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) Show(app.MainPage);
            };
            app.ModalPushing += (s, e) => app.MainPage.SendDisappearing();
            app.ModalPushed += (s, e) => Show(e.Modal);
            app.ModalPopped += (s, e) =>
            {
                e.Modal.SendDisappearing();
                app.MainPage.SendAppearing();
            };
        }

        private void Show(Page page)
        {
            Enable(page);
            page.SendAppearing();
        }

        private void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            HookFocus(page);
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>()) Enable(child);
            if (page is NavigationPage nav && !hooked.Contains(nav))
            {
                hooked.Add(nav);
                nav.Pushed += (s, e) =>
                {
                    var stack = nav.Navigation.NavigationStack;
                    if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                    Show(e.Page);
                };
                nav.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    nav.CurrentPage.SendAppearing();
                };
            }
        }

        private readonly HashSet<NavigationPage> hooked = new HashSet<NavigationPage>();

        private static readonly HashSet<Element> focusHooked = new HashSet<Element>();
        private static VisualElement focused;

        /// <summary>Focus moves as on a phone: one element at a time, the one whose Focus() was called.</summary>
        private static void HookFocus(Page page)
        {
            if (!focusHooked.Add(page)) return;
            page.DescendantAdded += (s, e) => HookFocusOf(e.Element);
            HookFocusOf(page);
        }

        private static void HookFocusOf(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren) HookFocusOf(child);
            if (!(element is VisualElement visual) || !focusHooked.Add(visual)) return;
            visual.FocusChangeRequested += (s, e) =>
            {
                if (e.Focus && focused != visual) focused?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                visual.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
                focused = e.Focus ? visual : null;
                e.Result = true;
            };
        }
    }
}
