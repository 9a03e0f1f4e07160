/*
 * Copies the typed password from the PasswordBox into the PasswordView view model on every change,
 * since the box's Password property has no binding.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvlaLinConfigurator.GUI.Views
{
    /// <summary>
    /// Interaction logic for PasswordPromptView.xaml
    /// </summary>
    public partial class PasswordPromptView : ResourceDictionary
    {
        public PasswordPromptView()
        {
            this.InitializeComponent();
        }
        private void PasswordChangedHandler(object sender, RoutedEventArgs args)
        {
            PasswordBox Box = (PasswordBox)sender;
            EvlaLinConfigurator.GUI.ViewModels.PasswordView ViewModel = (EvlaLinConfigurator.GUI.ViewModels.PasswordView)Box.DataContext;
            ViewModel.Password = Box.Password;
        }
    }
}
