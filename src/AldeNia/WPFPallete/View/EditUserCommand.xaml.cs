/*
 * Edit dialog whose constructor copies the given command, its title and its string into
 * BasicViewModel's static fields, which the edit view model reads and changes.
 */
using System.Windows;

using AldeNia.WPFPallete.Model;
using AldeNia.WPFPallete.ViewModel;


namespace AldeNia.WPFPallete.View
{

    public partial class EditUserCommand : Window
    {
        public EditUserCommand(UserCommand userCommand)
        {
            InitializeComponent();
            DataContext = new EditUserCommandViewModel();
            BasicViewModel.SelectedUserCommand = userCommand;
            BasicViewModel.ComandTitle = userCommand.ComandTitle;
            BasicViewModel.CommandString = userCommand.CommandString;
        }



    }
}
