using System; // для Guid
using System.Windows;
using HostMgd.Windows; // для Palette
using Window = HostMgd.Windows.Window;
using Teigha.Runtime; // для CommandMethod
using Teigha.Geometry;
using Microsoft.EntityFrameworkCore;
using AldeNia.WPFPallete.Data;
using System.Linq;

namespace AldeNia.WPFPallete
{
    /// <summary>
    /// Opens the single palette set, or shows it again. Static fields keep it across calls.
    /// </summary>
    public class OpenMyPallette
    {
        private static HostMgd.Windows.PaletteSet paletteSet; private static HostMgd.Windows.Palette paletteWpf;

        /// <summary>
        /// Both command names run this method. Initialization sends the second name on startup.
        /// </summary>
        [CommandMethod("OpenMyPallette")]// так и пишется команда в автокаде, для запуска плагина.
        [CommandMethod("МоиКоманды")]// так и пишется команда в автокаде, для запуска плагина.
        public void MyPalletteOpenMethod()
        {
            using (var db = new ApplicationContext())
            {
                // Pending migrations are applied before the view model below reads the database.
                if (db.Database.GetPendingMigrations().Any())
                {
                    db.Database.Migrate();
                }
            }

            GaldeRex.RM.AddEvents();

            // Built once per session. Later calls reuse the same set and only make it visible
            // again.
            if (paletteSet == null)
            {
                // The fixed Guid identifies this palette set to the host across sessions. Changing
                // it makes the host treat it as a new palette.
                paletteSet = new PaletteSet("ГеоТопоРАпп", "OpenMyPallette", new Guid("5761BF15-639E-49A5-BCED-E718C882F918"));
                paletteSet.Text = ViewModel.BasicViewModel.PaletteName;
                paletteWpf = paletteSet.AddVisual("ГеоТопоРАпп", new View.MyCommandsWnd());
                paletteSet.Style =
                    PaletteSetStyles.NameEditable | PaletteSetStyles.UsageAllowDocked |
                    PaletteSetStyles.UsageAllowFloating | PaletteSetStyles.ShowCloseButton;
                paletteSet.Visible = true;
                paletteSet.WindowState = Window.State.Minimized; //Sort of refreshes it. Seems to work better than refreshing .WorldRect
                paletteSet.WindowState = Window.State.Restore; //Sort of refreshes it. Seems to work better than refreshing .WorldRect
            }
            else
            {
                if (paletteSet.Visible == false)
                {
                    paletteSet.Visible = true;
                }
            }
        }

    }
}
