// Test helper: starts the app as the host does (stubs/Host, Program.Start) with a settings file of
// its own, and reads what the screen shows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using RaldeVik.Stubs.Host;
using RaldeVik.Teacher;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

// The app, the host's main thread and the settings are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaldeVik.Tests
{
    public static class AppDriver
    {
        /// <summary>Starts the app afresh; setup runs first, against the new (empty) settings.</summary>
        public static App Start(Action setup = null)
        {
            Environment.SetEnvironmentVariable("RALDEVIK_SETTINGS_FILE", Path.Combine(Path.GetTempPath(), "raldevik-tests", Guid.NewGuid() + ".json"));
            HostPlatform.Init();
            // Lets what an earlier test's app still had running (the agreement's 500 ms wait, say)
            // finish, then closes the popups it left.
            System.Threading.Thread.Sleep(1200);
            HostPlatform.InvokeAsync(() => PopupNavigation.Instance.PopAllAsync(false)).Result.Wait();
            // A new process on a phone: the earlier app's pages no longer listen for sign-ins.
            typeof(LoginInfo).GetField(nameof(LoginInfo.Updated), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            lock (HostPlatform.Dialogs)
            {
                HostPlatform.Dialogs.Clear();
            }
            while (HostPlatform.Answers.TryDequeue(out _))
            {
            }
            setup?.Invoke();
            return Program.Start();
        }

        /// <summary>Starts the app signed in (saved auto-login, agreement already accepted) and waits for the class tab.</summary>
        public static App SignIn(string phone = "13800000001", string password = "abc123")
        {
            App app = Start(() =>
            {
                Settings.AppVersion = 15;
                Settings.ShownUserAgreement = true;
                Settings.AutoLogin = true;
                Settings.RememberPassword = true;
                Settings.LastUsername = phone;
                Settings.LastPassword = password;
            });
            WaitFor<AbacusToClassPage>();
            return app;
        }

        public static Page Top => HostPlatform.InvokeAsync(() => HostScreen.TopPage).Result;

        public static T WaitFor<T>(int milliseconds = 10000) where T : Page
        {
            Assert.True(HostPlatform.WaitUntil(() => HostScreen.TopPage is T, milliseconds), $"expected {typeof(T).Name}, the screen shows {Top?.GetType().Name}");
            return (T)Top;
        }

        /// <summary>Waits for a dialog whose title or message holds the text.</summary>
        public static void SawDialog(string text, int milliseconds = 10000)
        {
            Assert.True(HostPlatform.WaitUntil(() => { lock (HostPlatform.Dialogs) { return HostPlatform.Dialogs.Any(d => d.Contains(text)); } }, milliseconds),
                $"no dialog with \"{text}\"; dialogs: {string.Join(" / ", HostPlatform.Dialogs)}");
        }

        public static void OnMain(Action action) => HostPlatform.InvokeAsync(action).Wait();

        /// <summary>The page's view model.</summary>
        public static T Vm<T>(Page page) => OnMain(() => (T)page.BindingContext);

        /// <summary>Runs a command on the main thread, as a tap on what binds it would.</summary>
        public static void Run(System.Windows.Input.ICommand command, object parameter = null) => OnMain(() => command.Execute(parameter));

        public static void Until(Func<bool> condition, int milliseconds = 20000) => Assert.True(HostPlatform.WaitUntil(condition, milliseconds), "the screen did not get there");

        public static T OnMain<T>(Func<T> func) => HostPlatform.InvokeAsync(func).Result;
    }
}
