/*
 * Once the active drawing's editor first goes idle after load, this queues the МоиКоманды command
 * to open the palette, prints a load message and unhooks itself. The static flag stops Initialize
 * and the handler from doing this twice. Event_Application_Idle opens the palette directly
 * instead.
 */
using Teigha.Runtime;
using AldeNia.WPFPallete;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using System; 

namespace AldeNia.WPFPallete
{
    public class Initialization : IExtensionApplication
    {
        static bool palleteWasOpening = false;
        public void Initialize()
        {
            if (!palleteWasOpening)
            {// Подписываемся на событие "Действие завершено", далее в коде. (событие включается, делая что-то в автокаде)
                Document acDoc = Application.DocumentManager.MdiActiveDocument;
                acDoc.Editor.EnteringQuiescentState += acDoc_EnteringQuiescentState;
            }
        }
        public void Terminate()
        {

        }
        private void acDoc_EnteringQuiescentState(object sender, EventArgs e)
        {
            if (!palleteWasOpening)
            {
                Document acDoc = Application.DocumentManager.MdiActiveDocument;
                Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
                // The trailing newline acts as Enter, so the string runs as a command.
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("МоиКоманды" + "\n", false, false, true);
                ed.WriteMessage("Панель приложения ГеоТопоРАпп загружена");
                // Set before unsubscribing so that a repeated idle event skips this block.
                palleteWasOpening = true;
                acDoc.Editor.EnteringQuiescentState -= acDoc_EnteringQuiescentState;
            }
        }
        public static void Event_Application_Idle(System.Object sender, System.EventArgs e)
        {
            OpenMyPallette openMyPallette = new OpenMyPallette();
            openMyPallette.MyPalletteOpenMethod();
        }

    }
}
