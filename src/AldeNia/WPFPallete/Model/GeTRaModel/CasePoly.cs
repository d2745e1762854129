/*
 * Holds the polyline settings for cases: layer, color, linetype, line weight as a string and
 * linetype scale. Setters raise PropertyChanged for WPF bindings. Color is loaded lazily from
 * CadColorID, which defaults to 7, the row that ShowColorDlg updates for "CasePolyColor".
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

namespace AldeNia.WPFPallete.Model.GeTRaModel
{
    public class CasePoly : INotifyPropertyChanged
    {
        public int Id { get; set; }

        private string _layer;
        public string Layer { get { return _layer; } set { _layer = value; NotifyPropertyChanged(); } }

        private CadColor _color;
        [ForeignKey("CadColor")]
        public int CadColorID { get; set; } = 7;
        /// <summary>
        /// The color is read through DataWorker on first access and cached. A missing row gives
        /// null and is looked up again on the next read; assigning Color does not touch CadColorID.
        /// </summary>
        public CadColor Color { get { return _color ??= DataWorker.GetCadColorById(CadColorID); } set { _color = value; NotifyPropertyChanged("Color"); } }

        private string _linetype;
        public string Linetype { get { return _linetype; } set { _linetype = value; NotifyPropertyChanged(); } }

        private string _lineWeight;
        public string LineWeight { get { return _lineWeight; } set { _lineWeight = value; NotifyPropertyChanged(); } }

        private double _linetypeScale;
        public double LinetypeScale { get { return _linetypeScale; } set { _linetypeScale = value; NotifyPropertyChanged(); } }

        //нотификация изменения свойства
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters omit the argument, so CallerMemberName passes their own property name.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
