/*
 * Holds the settings for case specification text: type, layer, height, text style and linetype,
 * plus options for a background fill. It uses two lazily loaded colors. Color comes from
 * CadColorID, which defaults to 8 ("CaseSpecColor" in ShowColorDlg). BackgroundFillColor comes
 * from BackgroundFillCadColorID, which defaults to 9 ("CaseSpecBackgroundFillColor"). Every setter
 * raises PropertyChanged for WPF bindings.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

namespace AldeNia.WPFPallete.Model.GeTRaModel
{
    public class CaseSpec : INotifyPropertyChanged
    {
        private string _type;
        public int Id { get; set; }
        public string Type { get { return _type; } set { _type = value; NotifyPropertyChanged(); } }

        private string _layer;
        public string Layer { get { return _layer; } set { _layer = value; NotifyPropertyChanged(); } }

        private CadColor _color;
        [ForeignKey("CadColor")]
        public int CadColorID { get; set; } = 8;
        /// <summary>
        /// The color is fetched by CadColorID on first read and then cached; a null result is
        /// looked up again on the next read.
        /// </summary>
        public CadColor Color { get { return _color ??= DataWorker.GetCadColorById(CadColorID); } set { _color = value; NotifyPropertyChanged("Color"); } }

        private double _height;
        public double Height { get { return _height; } set { _height = value; NotifyPropertyChanged(); } }

        private string _textStyleName;
        public string TextStyleName { get { return _textStyleName; } set { _textStyleName = value; NotifyPropertyChanged(); } }

        private string _linetype;
        public string Linetype { get { return _linetype; } set { _linetype = value; NotifyPropertyChanged(); } }

        private bool _backgroundFill;
        public bool BackgroundFill { get { return _backgroundFill; } set { _backgroundFill = value; NotifyPropertyChanged(); } }

        private CadColor _backgroundFillColor;
        [ForeignKey("BackgroundFillColor")]
        public int BackgroundFillCadColorID { get; set; } = 9;
        /// <summary>
        /// Works like Color, but uses BackgroundFillCadColorID, whose default of 9 points at the
        /// row that ShowColorDlg writes for the background fill. Here the notification name comes
        /// from CallerMemberName and not from a literal string.
        /// </summary>
        public CadColor BackgroundFillColor { get { return _backgroundFillColor ??= DataWorker.GetCadColorById(BackgroundFillCadColorID); } set { _backgroundFillColor = value; NotifyPropertyChanged(); } }

        private double _backgroundScaleFactor;
        public double BackgroundScaleFactor { get { return _backgroundScaleFactor; } set { _backgroundScaleFactor = value; NotifyPropertyChanged(); } }

        private bool _useBackgroundColor;
        public bool UseBackgroundColor { get { return _useBackgroundColor; } set { _useBackgroundColor = value; NotifyPropertyChanged(); } }


        public CaseSpec()
        {

        }

        //нотификация изменения свойства
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, for example "BackgroundFill".
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
