/*
 * Starts the desktop app: installer hooks run first, then WPF startup loads settings, crash
 * reporting and the log, takes the single-instance lock and builds the controller. PDF paths can
 * arrive from the single-instance channel before the controller exists, so they are queued in
 * _pendingPdfs under a lock and flushed once the controller is ready. Certain fatal exceptions set
 * _relaunch in the dispatcher handler, and OnExit then reads it to start a fresh process with the
 * "recovered" argument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Storage;
using Velopack;

namespace MeldeRio.Windows.App
{
    public partial class App : Application
    {
        /// <summary>The log's folder under the data folder.</summary>
        const string LogFolder = "logs";

        internal ICompanionLog Log { get; private set; }

        readonly List<string> _pendingPdfs = new List<string>();

        SingleInstance _singleInstance;
        AppController _controller;
        Clipboard.StaClipboardWriter _clipboard;
        CrashReporting _crashReporting;
        bool _started;

        [STAThread]
        static void Main()
        {
            // The Velopack hooks are wired before any App object exists, so install and uninstall
            // events only toggle autostart or clean up, without building the UI.
            VelopackApp.Build()
                .OnAfterInstallFastCallback(_ => EnableAutostart())
                .OnBeforeUninstallFastCallback(_ => RemoveFromSystem())
                .Run();
            var application = new App();
            application.InitializeComponent();
            application.Run();
        }

        static void EnableAutostart()
        {
            // Errors are swallowed so that an autostart failure cannot break the install hook.
            try { AutostartManager.ForCurrentUser().SetEnabled(true); } catch (Exception) { }
        }

        static void RemoveFromSystem()
        {
            // Each cleanup step has its own try, so one failure does not skip the steps after it,
            // including each island installer's uninstall.
            try { AutostartManager.ForCurrentUser().SetEnabled(false); } catch (Exception) { }
            try { PdfFileAssociation.ForCurrentUser().Unregister(); } catch (Exception) { }
            foreach (var installer in Island.IslandController.CreateInstallers().Values)
            {
                try { installer.Uninstall(); } catch (Exception) { }
            }
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var files = LocalFiles.ForCurrentUser();
            var settings = AppSettings.Load(files);
            _crashReporting = new CrashReporting(files, settings.CrashReportingEnabled, CrashReporting.ReadDsn() ?? "",
                usageEnabled: settings.UsageTrackingEnabled);
            var log = new FileCompanionLog(files.PathFor(LogFolder), _crashReporting);
            Log = log;
            // Registered before the first await, so exceptions thrown later in startup already go
            // through the relaunch check.
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            // A class handler sees preview mouse-downs in every Window, including windows created
            // later.
            EventManager.RegisterClassHandler(
                typeof(Window),
                UIElement.PreviewMouseDownEvent,
                new MouseButtonEventHandler(OnWindowBackgroundMouseDown));
            try
            {
                // If this fails, the error is logged, reported and shown, and the app shuts down
                // before any controller exists.
                _singleInstance = await SingleInstance.AcquireAsync();
            }
            catch (Exception ex)
            {
                log.Error("single-instance", ex);
                _crashReporting?.CaptureCrash(ex, true);
                MessageBox.Show(
                    ex.Message,
                    "MeldeRio.Windows",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Shutdown();
                return;
            }
            // Subscribed before _started is set, so PDFs that arrive now are queued by OpenPdf
            // rather than lost.
            _singleInstance.PdfReceived += OpenPdf;
            // _controller can still be null here, so an early activation request does nothing.
            _singleInstance.ActivationRequested += () => _controller?.ShowWindow();
            try
            {
                _clipboard = new Clipboard.StaClipboardWriter(log);
                _controller = new AppController(log, LanHostName(), files, settings, _crashReporting, _clipboard);
            }
            catch (Exception ex)
            {
                _crashReporting?.CaptureCrash(ex, true);
                // The crash is reported first, then rethrown so the failure still ends startup.
                throw;
            }
            var update = new UpdateController(SemanticVersion.Parse(AppController.AppVersion), _controller.Settings.PremiumToken, log, _controller.Storage.RootDirectory);
            _controller.Registry.Update = update;
            // Flushing and setting _started under the lock OpenPdf uses means no path is queued
            // after the flush or opened twice.
            lock (_pendingPdfs)
            {
                foreach (var path in _pendingPdfs) _controller.OpenPdf(path);
                _pendingPdfs.Clear();
                _started = true;
            }
            _controller.Start();
            // The window is shown only when there is no first argument or it is blank, so a
            // relaunch with "recovered" starts without it.
            if (string.IsNullOrWhiteSpace(e.Args.FirstOrDefault())) _controller.ShowWindow();
        }

        void OpenPdf(string path)
        {
            lock (_pendingPdfs)
            {
                if (_started)
                {
                    _controller.OpenPdf(path);
                    return;
                }
                _pendingPdfs.Add(path);
            }
        }

        const int RenderThreadFailure = unchecked((int)0x88980406);

        bool _relaunch;

        /// <summary>
        /// Unwraps nested TypeInitializationExceptions, so for example an OutOfMemoryException
        /// thrown inside a static constructor still counts as needing a relaunch.
        /// </summary>
        internal static bool NeedsRelaunch(Exception exception)
        {
            while (exception is TypeInitializationException && exception.InnerException != null)
                exception = exception.InnerException;
            return exception is COMException && exception.HResult == RenderThreadFailure
                || exception is OutOfMemoryException;
        }

        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (!NeedsRelaunch(e.Exception))
            {
                _crashReporting?.OnDispatcherUnhandledException(sender, e);
                return;
            }
            // Marked handled so the dispatcher keeps running, and the _relaunch guard makes
            // repeats during shutdown report and shut down only once.
            e.Handled = true;
            if (!_relaunch)
            {
                _relaunch = true;
                _crashReporting?.CaptureCrash(e.Exception, true);
                Shutdown();
            }
        }

        static void OnWindowBackgroundMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is cleared only when a text box in this window has focus and the click lands
            // outside it.
            if (!(sender is Window window)) return;
            if (!(Keyboard.FocusedElement is System.Windows.Controls.Primitives.TextBoxBase focused)) return;
            if (focused.IsMouseOver) return;
            if (!window.IsAncestorOf(focused)) return;
            // Clearing the window's logical focus and then focusing the window moves keyboard
            // focus off the text box.
            System.Windows.Input.FocusManager.SetFocusedElement(window, null);
            window.Focus();
        }

        static string LanHostName()
        {
            // The lowercased name is kept only if it has 1 to 63 characters of a–z, 0–9 or '-'.
            // For example, "DESK-01" becomes "desk-01.local", while "MY_PC" gives an empty string
            // because of the underscore.
            var name = Environment.MachineName.ToLowerInvariant();
            return name.Length > 0 && name.Length <= 63 && name.All(character =>
                character >= 'a' && character <= 'z' || character >= '0' && character <= '9' || character == '-')
                ? name + ".local" : string.Empty;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                _clipboard?.Dispose();
                _singleInstance?.Dispose();
                base.OnExit(e);
            }
            finally
            {
                // Crash reporting is disposed in finally, so it is disposed even if an earlier
                // disposal or base.OnExit throws, and it is disposed before any relaunch.
                _crashReporting?.Dispose();
                if (_relaunch)
                {
                    var executable = Environment.ProcessPath;
                    // ProcessPath can be null, and a failed start is ignored because the app is
                    // already exiting.
                    if (executable != null)
                        try { Process.Start(executable, "recovered"); } catch (Exception) { }
                }
            }
        }
    }
}
