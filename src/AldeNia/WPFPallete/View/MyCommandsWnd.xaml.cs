/*
 * Palette content that exposes its command list through a static field, runs the selected command
 * when a focused list item is clicked, and filters text boxes to numeric input. Both TextChanged
 * handlers keep only digits and dots. Assigning Text raises TextChanged again, so they re-run on
 * their own output until it stops changing.
 */
using System.Windows.Controls;
using AldeNia.WPFPallete.ViewModel;
using AldeNia.WPFPallete.Model;
using System.Windows.Input;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using System.Globalization;

namespace AldeNia.WPFPallete.View
{
    /// <summary>
    /// Interaction logic for MyCommandsWnd.xaml
    /// </summary>
    public partial class MyCommandsWnd : UserControl
    {

        /// <summary>
        /// Set by the constructor, so it holds the list of the most recently created palette
        /// control.
        /// </summary>
        public static ListView AllUserCommandsView;

        public MyCommandsWnd()
        {

            InitializeComponent();
            DataContext = new MyCommandsWndViewModel();
            AllUserCommandsView = UserCommandsList;

        }

        
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) //способ убрать запуск команды при случайном даблклике или клике на пустую область в списке
        {
            var listViewItem = sender as ListViewItem;
            // Runs the command only when the clicked item already has focus and a command is
            // selected.
            if (BasicViewModel.SelectedUserCommand != null && listViewItem.IsFocused)
            {
                DataWorker.EnterUserCommand(BasicViewModel.SelectedUserCommand);
            }

        }

        

        void TextBox_OnlyDouble(object sender, TextChangedEventArgs e)
        {
            TextBox t = sender as TextBox;
            string only_double_value = Regex.Replace(t.Text, @"[^\d.]", "");
            // Invariant culture means only '.' counts as the decimal separator, matching the
            // characters the regex keeps.
            if (Double.TryParse(only_double_value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result)) 
            { 
                t.Text = only_double_value;
            } 
            else 
            {
                // A failed parse drops the last character, so "1.2.3" becomes "1.2." and is
                // checked again; one or zero characters become null.
                if(only_double_value.Length >= 2)
                    only_double_value = only_double_value.Remove(only_double_value.Length - 1);
                else
                    only_double_value = null;//would like to get valid null, not empty string, not whitespace, etc
                t.Text = only_double_value;
            }
            return; 
        }
        void TextBox_BackgroundScaleFactor(object sender, TextChangedEventArgs e)
        {
            TextBox t = sender as TextBox;
            string only_double_value = Regex.Replace(t.Text, @"[^\d.]", "");
            if (Double.TryParse(only_double_value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                // Values under 1 are clamped, so "0.5" becomes "1".
                if(result >= 1)
                { 
                    t.Text = only_double_value; 
                    return;
                }
                else
                {
                    t.Text = "1";
                    return;
                }
                
            }
            else
            {
                if (only_double_value.Length >= 2)
                    only_double_value = only_double_value.Remove(only_double_value.Length - 1);
                else
                    only_double_value = null;//would like to get valid null, not empty string, not whitespace, etc
                t.Text = only_double_value;
            }
            return;
        }
    }
}
