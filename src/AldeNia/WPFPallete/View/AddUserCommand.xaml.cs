/*
 * Dialog code-behind that binds its controls to a new AddUserCommandViewModel for entering a
 * command.
 */
using System.Windows;
using AldeNia.WPFPallete.ViewModel;

namespace AldeNia.WPFPallete.View
{
    public partial class AddUserCommand : Window
    {
        public AddUserCommand()
        {
            InitializeComponent();
            DataContext = new AddUserCommandViewModel();
        }

    }
}
