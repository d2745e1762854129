/*
 * Entity persisted through UHISet whose constructor sets Name from
 * GaldeRex.RMLic.GetHDDStaticSerialDiskC().
 */
using System.Security.Cryptography;

namespace AldeNia.WPFPallete.Model.GeTRaModel
{
    public class UHI
    {
        public int Id { get; set; }

        private string _name;
        public string Name { get; set; }


        public UHI()
        {
            Name = GaldeRex.RMLic.GetHDDStaticSerialDiskC();
        }
    }
}
