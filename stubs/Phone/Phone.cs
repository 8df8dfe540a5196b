// Stands in for the phone: it starts the app, shows its pages on a text screen, answers its
// alerts and passes on typed touches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Phone : IDisposable
    {
        readonly TextWriter output;

        public Phone(TextWriter output)
        {
            this.output = output;
            Device.PlatformServices = new PlatformServices(Loop);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IGrabadora, Grabadora>();
            DependencyService.Register<IBytes, LectorBytes>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Alerts.Add(alert.Title + ": " + alert.Message);
                output.WriteLine("ALERT " + Alerts.Last());
                // Every alert is logged and answered with false at once. A DisplayAlert that asks
                // a question therefore always gets the cancel answer here, whereas on a real phone
                // the result is the button the user taps.
                alert.SetResult(false);
            });
            Loop.Crashed += ex =>
            {
                Crashes.Add(ex);
                output.WriteLine("CRASH " + ex);
            };
        }

        public MainLoop Loop { get; } = new MainLoop();
        public List<string> Alerts { get; } = new List<string>();
        public List<Exception> Crashes { get; } = new List<Exception>();
        public App App { get; private set; }

        public Page Top => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;

        public void Start()
        {
            App = new App();
            // IsPlatformEnabled is set by hand on the main page and on every modal pushed later.
            // On a device, the platform's renderer sets it when it shows a page.
            App.MainPage.IsPlatformEnabled = true;
            App.ModalPushed += (s, e) => e.Modal.IsPlatformEnabled = true;
            Loop.RunUntilIdle(TimeSpan.FromSeconds(5));
        }

        /// <summary>The visible views that the screen shows, in tree order.</summary>
        public List<View> Views() => Walk(Top).ToList();

        public string Screen()
        {
            var screen = new StringBuilder(Top.GetType().Name);
            var views = Views();
            for (int i = 0; i < views.Count; i++)
                screen.Append($"\n{i + 1,3} {Describe(views[i])}");
            return screen.ToString();
        }

        /// <summary>tap N, type N text, pick N item, toggle N, wait SECONDS; then waits for idle.</summary>
        public void Execute(string command)
        {
            var words = command.Trim().Split(' ', 3);
            if (words[0] == "wait" && words.Length > 1 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
            {
                Loop.RunFor(TimeSpan.FromSeconds(seconds));
                return;
            }
            var views = Views();
            if (words.Length < 2 || !int.TryParse(words[1], out var n) || n < 1 || n > views.Count)
            {
                output.WriteLine("? " + command);
                return;
            }
            var view = views[n - 1];
            if (!view.IsEnabled)
            {
                output.WriteLine("(disabled) " + command);
                return;
            }
            var text = words.Length > 2 ? words[2] : "";
            Action touch = (words[0], view) switch
            {
                ("tap", Button button) => ((IButtonController)button).SendClicked,
                ("tap", _) => () => view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(tap => tap.SendTapped(view)),
                ("type", InputView input) => () => input.Text = text,
                ("pick", Picker picker) => () => picker.SelectedIndex = picker.Items.Select(item => item.Trim()).ToList().IndexOf(text.Trim()),
                ("toggle", Switch toggle) => () => toggle.IsToggled = !toggle.IsToggled,
                _ => null
            };
            if (touch == null)
            {
                output.WriteLine("? " + command);
                return;
            }
            Loop.Post(_ => touch(), null);
            Loop.RunUntilIdle(TimeSpan.FromSeconds(5));
        }

        static IEnumerable<View> Walk(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                if (child is View view && Describe(view) != null)
                    yield return view;
                if (!(child is ListView))
                    foreach (var inner in Walk(child))
                        yield return inner;
            }
        }

        static string Describe(View view)
        {
            var text = view switch
            {
                Label label => "label " + label.Text?.Replace('\n', ' '),
                Entry entry => $"entry [{entry.Placeholder}] {entry.Text}",
                Editor editor => $"editor [{editor.Placeholder}] {editor.Text}",
                Picker picker => $"picker [{picker.Title}] {string.Join(" | ", picker.Items.Select(item => item.Trim()))}" + (picker.SelectedIndex < 0 ? "" : " = " + picker.Items[picker.SelectedIndex].Trim()),
                Image image => "image " + Describe(image.Source),
                Button button => "button " + button.Text,
                Switch toggle => "switch " + (toggle.IsToggled ? "on" : "off"),
                ListView list => "list" + string.Concat(((ITemplatedItemsView<Cell>)list).TemplatedItems.Select(row =>
                    "\n      " + string.Join(" | ", Walk(row).OfType<Label>().Select(label => label.Text)))),
                _ when view.GestureRecognizers.Count > 0 => view.GetType().Name,
                _ => null
            };
            return text == null || view.IsEnabled ? text : text + " (disabled)";
        }

        static string Describe(ImageSource source) => source switch
        {
            FileImageSource file when file.File != "" && !File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", file.File)) => file.File + " (missing)",
            FileImageSource file => file.File,
            null => "",
            _ => "(photo)"
        };

        public void Dispose() => MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
    }
}
