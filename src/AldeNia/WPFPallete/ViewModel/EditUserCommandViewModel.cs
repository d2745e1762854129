/*
 * Command behind the edit dialog: it checks the shared title and string, saves them onto the
 * selected command, refreshes the palette list, clears the fields and closes the window passed as
 * parameter.
 */
using AldeNia.WPFPallete.Model;
using System;
using System.Windows;

namespace AldeNia.WPFPallete.ViewModel
{
    class EditUserCommandViewModel : BasicViewModel
    {
        #region Команды

        private RelayCommand _editUserCommandTitleCmd;
        public RelayCommand EditUserCommandTitleCmd
        {
            get
            {
                return _editUserCommandTitleCmd ?? new RelayCommand(obj =>
                {
                    Window window = obj as Window;
                    // Spaces are removed before the length check, so "   " counts as empty; the
                    // named text box is marked and the window stays open.
                    if (BasicViewModel.ComandTitle == null || BasicViewModel.ComandTitle.Replace(" ", "").Length == 0)
                    { SetRedBlockControl(window, "CommandTitleEditTextBox"); return; }
                    if (BasicViewModel.CommandString == null || BasicViewModel.CommandString.Replace(" ", "").Length == 0)
                    { SetRedBlockControl(window, "CommandStringEditTextBox"); return; }
                    // With no selected command, nothing is saved and the window is left open.
                    if(BasicViewModel.SelectedUserCommand != null)
                    { 
                    DataWorker.EditUserCommand(BasicViewModel.SelectedUserCommand, BasicViewModel.ComandTitle, BasicViewModel.CommandString);
                    MyCommandsWndViewModel myCommandsWndViewModel = new MyCommandsWndViewModel();
                    myCommandsWndViewModel.UpdateAllUserCommandsList();                    
                    myCommandsWndViewModel.AllUserCommands = DataWorker.GetAllUserCommands();
                    SetNullPropertiesValue();
                    window.Close();
                    }
                });
            }
        }
        #endregion



    }
}
