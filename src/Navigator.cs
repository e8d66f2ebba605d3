/*
 * Shows one of MainWindow's three starting pages and hides its main content. Each go method passes
 * its page to show, which collapses mainContainer, shows startingPagesContainer and makes the
 * chosen page the only visible one of the three.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordaZo
{
    /// <summary>
    /// Switches the MainWindow between the sign in, sign up and forgotten password pages.
    /// </summary>
    class Navigator
    {
        private MainWindow window;

        public Navigator(MainWindow window)
        {
            this.window = window;
        }

        public void goToLoginPage()
        {
            show(window.signInContainer);
        }

        public void goToSignUpPage()
        {
            show(window.signUpContainer);
        }

        public void goToForgotPassword()
        {
            show(window.forgotPasswordContainer);
        }

        private void show(StackPanel page)
        {
            window.mainContainer.Visibility = Visibility.Collapsed;
            window.startingPagesContainer.Visibility = Visibility.Visible;
            foreach (StackPanel container in new StackPanel[] { window.signInContainer, window.signUpContainer, window.forgotPasswordContainer })
            {
                // Pages are compared by reference, so a panel that is not one of the three would
                // leave all three collapsed.
                container.Visibility = (container == page) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
