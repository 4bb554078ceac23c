using System.Threading;

namespace DisplayEditor.SplashScreen
{
    /// <summary>
    /// Provides properties, methods and events to manage the behaviour of a splash screen.
    /// </summary>
    internal interface ISplashScreen
    {
        /// <summary>
        /// Indicates the completion of the fading in.
        /// </summary>
        ManualResetEvent FadingInCompleted { get; }
    }
}
