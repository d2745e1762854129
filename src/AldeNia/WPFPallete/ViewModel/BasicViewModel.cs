using AldeNia.WPFPallete.Model;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AldeNia.WPFPallete.ViewModel
{
    /// <summary>
    /// Общая вью модель: выбранная пользовательская команда и поля окон добавления и изменения команды
    /// </summary>
    public class BasicViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The members are static, so every view model instance shares the selected command and the
        /// dialog field values.
        /// </summary>
        public static string PaletteName { get; } = "ГеоТопоРАпп";

        public static string ComandTitle { get; set; }

        public static string CommandString { get; set; }

        public static UserCommand SelectedUserCommand { get; set; }

        /// <summary>
        /// Очистка полей окон и выбранной команды
        /// </summary>
        public void SetNullPropertiesValue()
        {
            // Clears the shared state for every view model, not only this one.
            ComandTitle = null;
            CommandString = null;
            SelectedUserCommand = null;
        }

        /// <summary>
        /// Выделение красной рамкой незаполненного поля окна
        /// </summary>
        public void SetRedBlockControl(Window window, string controlName)
        {
            // A missing name, or an element that is not a Control, is ignored and nothing is
            // highlighted.
            if (window.FindName(controlName) is Control control)
            {
                control.BorderBrush = Brushes.Red;
                control.Focus();
            }
        }

        //нотификация изменения свойства
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name is passed explicitly and must match the bound property exactly.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
