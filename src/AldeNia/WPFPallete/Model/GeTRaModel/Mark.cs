/*
 * Model for a mark with type, layer, colour, text style, elevation text and X, Y, Z coordinates,
 * persisted through MarkSet. Type, Layer, Color and TextStyleName notify on set. The colour is
 * stored as CadColorID and resolved lazily into Color through DataWorker.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;


namespace AldeNia.WPFPallete.Model.GeTRaModel
{
    public class Mark : INotifyPropertyChanged
    {
        public int Id { get; set; }

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                NotifyPropertyChanged();
            }
        }

        private string _layer;
        public string Layer
        {
            get { return _layer; }
            set
            {
                _layer = value;
                NotifyPropertyChanged();
            }
        }

        private CadColor _color;
        /// <summary>
        /// The initializer value 2 is overwritten by the parameterless constructor, which runs
        /// after it and sets 1.
        /// </summary>
        [ForeignKey("Color")]
        public int CadColorID { get; set; } = 2;
        public CadColor Color
        {
            get
            {
                // On the first read with no cached colour, the colour is fetched by the current
                // CadColorID and cached; changing CadColorID later does not reload a colour that
                // is already cached.
                return _color ??= DataWorker.GetCadColorById(CadColorID);
            }
            set
            {
                _color = value;
                NotifyPropertyChanged();
            }
        }
        private string _textStyleName;
        public string TextStyleName
        {
            get { return _textStyleName; }
            set
            {
                _textStyleName = value;
                NotifyPropertyChanged();
            }
        }

        public string MarkElevation { get; set; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Mark()
        {
            Type = "";
            Layer = "";
            CadColorID = 1;
            // Assigning null leaves the cache empty, so the first read of Color fetches Id 1.
            Color = null;
            TextStyleName = "";



        }

        public Mark(string type, string layer, string textStyleName, int colorId)
        {
            Type = type;
            Layer = layer;
            // The colour is fetched from colorId before CadColorID is assigned, so both end up
            // naming the same colour.
            Color = DataWorker.GetCadColorById(colorId);
            TextStyleName = textStyleName;
            CadColorID = colorId;


        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the name of the calling property, which CallerMemberName
        /// supplies.
        /// </summary>
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

}
