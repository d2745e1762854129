/*
 * Represents a color row that holds both RGB bytes and an ACI index. WPF reads it through a
 * generated brush and a visibility string. ShowColorDlg rewrites these rows, and the model classes
 * load them by Id.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;

namespace AldeNia.WPFPallete.Model.GeTRaModel
{
    public class CadColor
    {

        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A new brush is built on every read, so changes to Red, Green and Blue show up on the
        /// next binding refresh.
        /// </summary>
        public SolidColorBrush ColorBrush => new SolidColorBrush(System.Windows.Media.Color.FromRgb(Red, Green, Blue));

        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public Int16 IndexByAci { get; set; }
        /// <summary>
        /// Returns the visibility as text, "Collapsed" when the name contains "Выберите" and
        /// "Visible" otherwise.
        /// </summary>
        public string IsVisible
        {
            get
            {
                if (Name.Contains("Выберите")) return "Collapsed";
                else return "Visible";
            }
        }

        public CadColor(string name, byte R, byte G, byte B, Int16 indexByAci)
        {
            Name = name;
            Red = R; Green = G; Blue = B;
            IndexByAci= indexByAci;
        }

        /// <summary>
        /// The default is white RGB (255, 255, 255) with an ACI index of 7 and an empty name.
        /// </summary>
        public CadColor()
        {
            Name = string.Empty;
            Red = 255;
            Green = 255;
            Blue = 255;
            IndexByAci = 7;


        }


    }
}
