/*
 * Holds the display settings for one kind of CAD text (type, layer, color, height and text-style
 * name). Each setter raises PropertyChanged so that WPF bindings refresh. Color is loaded from the
 * database through DataWorker.GetCadColorById using CadColorID, which defaults to 4, the row that
 * ShowColorDlg updates for "BuildDescriptionsColor".
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace AldeNia.WPFPallete.Model.GeTRaModel
{
    public class BuildDescriptions : INotifyPropertyChanged
    {
        private string _type;
        public int Id { get; set; }
        public string Type { get { return _type; } set { _type = value; NotifyPropertyChanged(); } }

        private string _layer;
        public string Layer { get { return _layer; } set { _layer = value; NotifyPropertyChanged(); } }

        private CadColor _color;
        [ForeignKey("CadColor")]
        public int CadColorID { get; set; } = 4;
        /// <summary>
        /// Loads the color once and caches it; when the lookup returns null, the next read queries
        /// again. Assigning Color does not change CadColorID.
        /// </summary>
        public CadColor Color { get { return _color ??= DataWorker.GetCadColorById(CadColorID); } set { _color = value; NotifyPropertyChanged("Color"); } }

        private double _height;
        public double Height { get { return _height; } set { _height = value; NotifyPropertyChanged(); } }

        private string _textStyleName;
        public string TextStyleName { get { return _textStyleName; } set {  _textStyleName = value; NotifyPropertyChanged(); } }


        public BuildDescriptions()
        {

        }

        //нотификация изменения свойства
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With CallerMemberName, a setter's call reports its own property name, for example
        /// "Height".
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
