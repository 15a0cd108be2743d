// Stand-in for the Android device: it launches the [Activity(MainLauncher = true)] class as Android
// does and runs the app on one main thread, then takes a user's commands on standard input
// (type NAME TEXT, tap NAME, js OBJECT.METHOD('TEXT')) and prints the screen after each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Webkit;
using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Android
{
    // The main thread's loop: it counts the app's async void handlers, so a command is finished
    // when none is left and nothing is queued.
    public class DeviceConsole : SynchronizationContext
    {
        static readonly DeviceConsole loop = new DeviceConsole();
        static Thread mainThread;
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int operations;

        internal static bool IsMainThread => Thread.CurrentThread == mainThread;

        internal static void Post(Action action) => loop.queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public static void Run(Action action)
        {
            var previous = Current;
            mainThread = Thread.CurrentThread;
            SetSynchronizationContext(loop);
            try
            {
                Post(action);
                while (loop.queue.Count > 0 || Volatile.Read(ref loop.operations) > 0)
                    loop.queue.Take()();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        public static void Main()
        {
            Run(Start);
            PrintScreen();
            for (string line; (line = Console.ReadLine()) != null;)
            {
                Run(() => Command(line));
                PrintScreen();
            }
        }

        public static void Start()
        {
            var launcher = typeof(DeviceConsole).Assembly.GetTypes().First(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            ((Activity)Activator.CreateInstance(launcher)).Create();
        }

        // The content page shown on top, inside its NavigationPage when it has one.
        public static Page Shown => FormsAppCompatActivity.Platform.Shown is NavigationPage navigation ? navigation.CurrentPage : FormsAppCompatActivity.Platform.Shown;

        static bool Visible(Element element) => !(element is VisualElement visual) || visual.IsVisible && Visible(element.Parent);

        // The visible entries, buttons and toolbar items of the page by their x:Name.
        static IEnumerable<(string Name, object Item)> Named(Page page) =>
            page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Select(field => (field.Name, Item: field.GetValue(page)))
                .Where(named => named.Item is ToolbarItem || (named.Item is Entry || named.Item is Button) && Visible((Element)named.Item));

        static void PrintScreen()
        {
            var page = Shown;
            Console.WriteLine("screen " + page.GetType().Name);
            foreach (var (name, item) in Named(page))
                Console.WriteLine(item is Entry entry ? "entry " + name + ": " + entry.Text
                    : item is Button button ? "button " + name + ": " + button.Text
                    : "tool " + name + ": " + ((ToolbarItem)item).Text);
        }

        public static void Command(string line)
        {
            var words = line.Split(new[] { ' ' }, 3);
            var item = words.Length > 1 ? Named(Shown).FirstOrDefault(named => named.Name == words[1]).Item : null;
            var script = Regex.Match(line, @"^js (\w+)\.(\w+)\('(.*)'\)$");
            if (words[0] == "type" && item is Entry entry)
                entry.Text = words.Length > 2 ? words[2] : "";
            else if (words[0] == "tap" && item is Button button)
                button.SendClicked();
            else if (words[0] == "tap" && item is ToolbarItem tool)
                ((IMenuItemController)tool).Activate();
            else if (words[0] == "tap" && item is Entry completed)
                completed.SendCompleted();
            else if (script.Success)
                CallScript(script.Groups[1].Value, script.Groups[2].Value, script.Groups[3].Value);
            else
                Console.WriteLine("no such command or item: " + line);
        }

        // What the shown page's script does when it calls a method of an interface its web view registered.
        static void CallScript(string name, string method, string text)
        {
            foreach (var renderer in FormsAppCompatActivity.Platform.ShownRenderers)
                if (renderer.Control.Interfaces.TryGetValue(name, out var bridge))
                    bridge.GetType().GetMethods()
                        .First(m => m.IsDefined(typeof(JavascriptInterfaceAttribute)) && m.GetCustomAttribute<ExportAttribute>()?.Name == method)
                        .Invoke(bridge, new object[] { text });
        }
    }
}
