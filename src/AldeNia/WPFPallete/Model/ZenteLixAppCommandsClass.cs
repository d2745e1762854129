/*
 * Plain data record pairing an Id with a command title and command string.
 */
namespace AldeNia.WPFPallete.Model
{
   public class ZenteLixAppCommandsClass
    {
        public int Id { get; set; }
        public string ComandTitle { get; set; }
        public string CommandString { get; set; }


    }
}
