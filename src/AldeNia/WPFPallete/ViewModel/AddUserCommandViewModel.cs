/*
 * Command behind the add dialog: it stores a new user command from the shared static title and
 * string, refreshes the palette list, clears the fields and closes the window passed as parameter.
 */
using AldeNia.WPFPallete.Model;
using System.Windows;

namespace AldeNia.WPFPallete.ViewModel
{
    class AddUserCommandViewModel : BasicViewModel
    {
        #region Команды
        private RelayCommand _createUserCommandCmd;
        public RelayCommand CreateUserCommandCmd
        {
            get
            {
                // The backing field is never assigned, so every read of this property builds a new
                // RelayCommand.
                return _createUserCommandCmd ?? new RelayCommand(obj =>
                {
                    Window window = obj as Window;
                   
                        DataWorker.CreateUserCommand(BasicViewModel.ComandTitle, BasicViewModel.CommandString);
                        MyCommandsWndViewModel myCommandsWndViewModel = new MyCommandsWndViewModel();
                        myCommandsWndViewModel.UpdateAllUserCommandsList();
                        myCommandsWndViewModel.AllUserCommands = DataWorker.GetAllUserCommands();
                        SetNullPropertiesValue();
                        window.Close();
                    
                });
            }
        }

        #endregion



    }
}
