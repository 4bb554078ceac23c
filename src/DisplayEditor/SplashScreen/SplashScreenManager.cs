using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DisplayEditor.SplashScreen
{
    /// <summary>
    /// The splash window lives on its own STA thread with its own dispatcher, so every touch of
    /// _splashWnd must be marshalled through _splashVM.Dispatcher.
    /// </summary>
    static class SplashScreenManager
    {
        private static Window _splashWnd;
        private static DisplayEditorSplashVM _splashVM;
        private static object _lock = new object();

        /// <summary>
        /// UI content must not be created by the main thread. Instead it must run on a dedicated WPF thread
        /// </summary>
        public static ISplashScreen CreateSplashScreen()
        {
            // The lock is held until the splash thread has published _splashVM, so a second caller
            // gets the same view model instead of starting another window.
            lock (_lock)
            {
                if (_splashVM != null)
                {
                    return _splashVM;
                }

                // Create view model and pass it to new thread
                var vm = new DisplayEditorSplashVM(); 

                // This lets the caller block until the window exists and the static fields are
                // set.
                var uiCreated = new AutoResetEvent(false);

                var t = new Thread(() =>
                {
                    // Important to set the stage for the dispatcher to avoid multithreading issues
                    // in the UI creation. Both WPF thread as well as main thread need a current dispatcher
                    // (see BeginInvoke usage on main thread)
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));

                    vm.Dispatcher = Dispatcher.CurrentDispatcher;

                    var wnd = new DisplayEditorSplash { DataContext = vm };
                    wnd.Closed += (s, e) =>
                    {
                        // Inside this handler, CurrentDispatcher is the splash thread's
                        // dispatcher. Shutting it down ends Dispatcher.Run and lets the thread
                        // exit.
                        Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    };
                    wnd.Show();

                    // These fields are published before uiCreated is set, so the caller sees them
                    // once WaitOne returns.
                    _splashWnd = wnd;
                    _splashVM = vm;

                    uiCreated.Set();
                    
                    // Start the dispatching cycle
                    Dispatcher.Run();
                });

                // WPF windows require an STA thread.
                t.SetApartmentState(ApartmentState.STA);
                // As a background thread, the splash thread does not keep the process alive after
                // the main application exits.
                t.IsBackground = true;
                t.Start();

                // wait until UI is created and available
                uiCreated.WaitOne();

                return vm;
            }
        }

        public static void CloseSplashScreen()
        {
            // Read once: the splash thread clears the field when a close runs.
            DisplayEditorSplashVM splashVM = _splashVM;
            if (splashVM != null)
            {
                // The window can only be closed on the thread that created it.
                splashVM.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // This null check makes repeated close requests harmless. Clearing both fields
                    // lets a later CreateSplashScreen build a new splash.
                    if (_splashWnd != null)
                    {
                        _splashWnd.Close();
                        _splashWnd = null;
                        _splashVM = null;
                    }
                }));
            }
        }

        public static void ActivateSplash()
        {
            DisplayEditorSplashVM splashVM = _splashVM;
            if (splashVM != null)
            {
                // Activation is posted to the splash thread for the same thread-affinity reason as
                // closing.
                splashVM.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_splashWnd != null)
                    {
                        _splashWnd.Activate();
                    }
                }));
            }
        }
    }
}
