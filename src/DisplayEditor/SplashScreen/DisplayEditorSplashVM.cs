/*
 * Splash view model carrying the splash thread's dispatcher and a manual-reset event, initially
 * unset, that signals the end of the fade-in.
 */
using System.Threading;
using System.Windows.Threading;
using TLOEditor.ViewModel;

namespace DisplayEditor.SplashScreen
{
    class DisplayEditorSplashVM : ViewModelBase, ISplashScreen
    {
        public Dispatcher Dispatcher { get; set; }
        public ManualResetEvent FadingInCompleted { get { return _fadingInCompleted; } }
        private ManualResetEvent _fadingInCompleted = new ManualResetEvent(false);
    }
}
