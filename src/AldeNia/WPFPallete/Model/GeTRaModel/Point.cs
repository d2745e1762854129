/*
 * Model for a point placed as a named block, with type, layer, colour and X, Y, Z coordinates,
 * persisted through PointSet. Type, Layer, Color and BlockName raise PropertyChanged on set; Id,
 * CadColorID and the coordinates do not. The colour is kept as CadColorID and turned into a
 * CadColor through DataWorker, either eagerly in the four-argument constructor or lazily on the
 * first read.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace AldeNia.WPFPallete.Model.GeTRaModel
{
    public class Point : INotifyPropertyChanged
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
        [ForeignKey("Color")]
        public int CadColorID { get; set; } = 3;
        public CadColor Color
        {
            get
            {
                // Fetches the colour by CadColorID on the first read and caches it; Color = null
                // in the constructor leaves this fetch to that first read, which uses Id 3.
                return _color ??= DataWorker.GetCadColorById(CadColorID);
            }
            set
            {
                _color = value; 
                NotifyPropertyChanged();
            }
        }
        private string _blockName;
        public string BlockName
        {
            get { return _blockName; }
            set
            {
                _blockName = value; 
                NotifyPropertyChanged();
            }
        }

        private double _x;
        private double _y;
        private double _z;
        public double X
        {
            get; set;
        }
        public double Y
        {
            get; set;
        }
        public double Z
        {
            get; set;
        }



        public Point()
        {
            Type = "";
            Layer = "";
            Color = null;
            BlockName = "";
            CadColorID = 3;
        
        }

        public Point(string type, string layer, string blockName, int colorId)
        {
             Type = type;
             Layer = layer;
             // The colour is fetched eagerly here, so Color does not depend on the CadColorID
             // assignment that follows.
             Color = DataWorker.GetCadColorById(colorId);
             BlockName = blockName;
             CadColorID = colorId;
            

        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the calling property's name, supplied by CallerMemberName.
        /// </summary>
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
