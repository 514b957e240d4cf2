using System;
using System.Windows.Controls;

namespace TELTATRA.PresentationCore.Controls
{
    /// <summary>
    /// The base of the screens and their sections: told when the user navigates to them, and able
    /// to ask the shell to navigate elsewhere.
    /// </summary>
    public class NavigationControlBase : UserControl
    {
        public event EventHandler<NavigationRequestedEventArgs> NavigationRequested;

        /// <summary>
        /// Called when the user navigates to the screen.
        /// </summary>
        public virtual void OnNavigatedTo()
        {
        }

        /// <summary>
        /// Asks the shell to navigate.
        /// </summary>
        protected void OnNavigationRequested(NavigationRequestedEventArgs e)
        {
            NavigationRequested?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A navigation request: the shell path of the workspace to show.
    /// </summary>
    public class NavigationRequestedEventArgs : EventArgs
    {
        public NavigationRequestedEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
