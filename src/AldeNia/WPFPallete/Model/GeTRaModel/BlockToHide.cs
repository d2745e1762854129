/*
 * Holds an integer Id and a Name, raising PropertyChanged when Name is set so bound views refresh;
 * setting Id raises nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AldeNia.WPFPallete.Model.GeTRaModel
{
    public class BlockToHide : INotifyPropertyChanged
    {
        private string _name;
        public int Id { get; set; }
        /// <summary>
        /// Raises the event even when the new value equals the old one.
        /// </summary>
        public string Name {  get { return _name; } set { _name = value; NotifyPropertyChanged(); } }


        public BlockToHide()
        {

        }
        public BlockToHide(string name)
        {
            Name = name;
        }

        //нотификация изменения свойства
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in "Name" when called from that setter.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call skips raising when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
