/*
 * Sets tooltip defaults and the resource manager once per process, then opens the splash screen at
 * startup and keeps the UI thread waiting until the splash fade-in has finished. Unhandled
 * exceptions, whether raised by the dispatcher or on any thread, go to an error dialog and then
 * shut the application down. The class also holds the shared TLORoot, which the windows read and
 * replace through TLOData.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using TLOEditor.Diagnostics;
using System.Windows.Controls;
using DisplayEditor.SplashScreen;
using TLOEditor.Components.TLOData;
using TLOEditor.Components.Storage;
using TLOEditor.Communication;

namespace TLOEditor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shared lookup for TLOEditor.Properties.Resources, built once in the static constructor;
        /// the main window reads its appTitle string from it.
        /// </summary>
        public static System.Resources.ResourceManager Resx;
        private ISplashScreen _splashScreen;
        private TLORoot _tloData = new TLORoot();

        static App()
        {
            Resx = new System.Resources.ResourceManager("TLOEditor.Properties.Resources", typeof(TLOEditor.App).Assembly);

            // Overriding the metadata on UIElement gives every element a default tooltip display
            // time of 20000 ms and lets tooltips show on disabled elements, unless an element sets
            // its own value.
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(UIElement), new FrameworkPropertyMetadata(20000));
            ToolTipService.ShowOnDisabledProperty.OverrideMetadata(typeof(UIElement), new FrameworkPropertyMetadata(true));
        }

        public TLORoot TLOData
        {
            get { return _tloData; }
            set { _tloData = value; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Resource lookups follow CurrentUICulture, so copying CurrentCulture makes localized
            // strings follow the regional culture of the thread.
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

            _splashScreen = SplashScreenManager.CreateSplashScreen();
            // Blocks this thread until the splash window's storyboard, running on the splash
            // thread, sets the event; nothing else queued on the UI thread runs before the fade-in
            // ends.
            _splashScreen.FadingInCompleted.WaitOne();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(HandleApplicationException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(HandleAppDomainException);
        }

        void HandleApplicationException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorWindow dlg = new ErrorWindow(e.Exception);
            dlg.AppName = "TLOEditor";
            // Owner is set inside try so that, even if assigning the main window throws, the
            // dialog is still shown, the exception is marked handled and the application shuts
            // down.
            try
            {
                dlg.Owner = TLOEditor.App.Current.MainWindow;
            }
            finally
            {
                dlg.ShowDialog();
                // Marking the exception handled keeps the dispatcher from rethrowing it, so the
                // Shutdown call that follows ends the application instead.
                e.Handled = true;
                TLOEditor.App.Current.Shutdown();
            }
        }

        void HandleAppDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            // This event can be raised on any thread. The dialog may only be created on the UI
            // thread, so other threads hand the same call to it and wait, because the runtime ends
            // the process as soon as this handler returns.
            if (this.Dispatcher.CheckAccess())
            {
                Exception ex = e.ExceptionObject as Exception;

                // An ExceptionObject that is not an Exception gets no dialog and no Shutdown call
                // from this handler.
                if (ex != null)
                {
                    ErrorWindow dlg = new ErrorWindow(ex);
                    dlg.AppName = "TLOEditor";
                    try
                    {
                        dlg.Owner = TLOEditor.App.Current.MainWindow;
                    }
                    finally
                    {
                        dlg.ShowDialog();
                        TLOEditor.App.Current.Shutdown();
                    }
                }
            }
            else
            {
                Action<object, UnhandledExceptionEventArgs> handler = new Action<object, UnhandledExceptionEventArgs>(HandleAppDomainException);

                this.Dispatcher.Invoke(handler, new object[] { sender, e });
            }
        }

        public void LogTLORoot()
        {
            // The converter receives a list holding only "Root", and the pairs it returns are
            // written to the file at APP_TLO_PROP_LOG_PATH.
            List<string> knownTlos = new List<string>();
            knownTlos.Add("Root");

            TLODataConverter converter = new TLODataConverter();
            List<NameValuePair> nameValuePairs = converter.FromTLORoot(_tloData, knownTlos);
            DataExporter.StoreTLOParams(DataExporter.APP_TLO_PROP_LOG_PATH, nameValuePairs);
        }
    }
}
