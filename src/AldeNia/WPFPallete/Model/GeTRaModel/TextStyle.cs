/*
 * Named text style whose Name setter raises PropertyChanged, with one constructor for an empty
 * style and one that takes a name. The name-taking constructor goes through the setter, so it
 * raises the event too, although no handler can be attached at that point.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace AldeNia.WPFPallete.Model.GeTRaModel
{
    public class TextStyle : INotifyPropertyChanged
    {

        public int Id { get; set; }
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value; 
                NotifyPropertyChanged();
            }
        }


        public TextStyle() { }

        public TextStyle(string name)
        {
            Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
