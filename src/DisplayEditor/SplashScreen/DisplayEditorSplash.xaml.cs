/*
 * Code-behind for the splash window. When the fade-in storyboard completes, it sets the view
 * model's FadingInCompleted event, which is the event App.OnStartup waits on.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DisplayEditor.SplashScreen
{
    /// <summary>
    /// Interaction logic for DisplayEditorSplash.xaml
    /// </summary>
    public partial class DisplayEditorSplash : Window
    {
        public DisplayEditorSplash()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the splash thread; the cast assumes the DataContext is the DisplayEditorSplashVM
        /// assigned when the window is created.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            (this.DataContext as DisplayEditorSplashVM).FadingInCompleted.Set();
        }
    }
}
