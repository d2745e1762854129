/*
 * Reads and writes the plugin's settings in the application database, and sends user commands to
 * the CAD command line. Each method opens its own ApplicationContext, does one query or one save,
 * and disposes the context before returning. Entities handed back are therefore detached, and the
 * model classes can call GetCadColorById lazily without holding a context open. User commands are
 * added, edited and deleted through this class, and each of those calls returns a status message
 * in Russian that ends in a newline. Two settings rows ("NeedMarksRotate" and "MinMarksStep") are
 * created on first read when they are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static GaldeRex.RM;
using AldeNia.WPFPallete.Data;
using AldeNia.WPFPallete.Model.GeTRaModel;
using Teigha.Colors;
using HostMgd.Windows;
using Application = HostMgd.ApplicationServices.Application;
using System.Windows.Forms;
using TextStyle = AldeNia.WPFPallete.Model.GeTRaModel.TextStyle;
using ApplicationContext = AldeNia.WPFPallete.Data.ApplicationContext;

namespace AldeNia.WPFPallete.Model
{
    public static class DataWorker
    {
        #region Users
        /// <summary>
        /// Returns every stored user command, or an empty list when the set has none; the context
        /// is disposed before the list is returned.
        /// </summary>
        public static List<UserCommand> GetAllUserCommands()
        {
            List<UserCommand> allUserCommands = new List<UserCommand>();

            using (ApplicationContext db = new ApplicationContext())
            {
                allUserCommands = db.UserCommandsSet.ToList();
            }

            return allUserCommands;
        }
        /// <summary>
        /// Returns every stored block-to-hide entry, or an empty list when there are none.
        /// </summary>
        public static List<BlockToHide> BlocksToHideNamesListCreate()
        {
            List<BlockToHide> allBlocksToHide = new List<BlockToHide>();

            using (ApplicationContext db = new ApplicationContext())
            {
                allBlocksToHide = db.BlockToHideSet.ToList();
            }

            return allBlocksToHide;
        }

        /// <summary>
        /// Returns the first MarkSet row, or null when the set is empty, because FirstOrDefault
        /// replaces the instance created above. The single-row getters below, through GetCaseSpec,
        /// follow the same rule for their own sets.
        /// </summary>
        public static Mark GetMark()
        {
            Mark mark = new Mark();

            using (ApplicationContext db = new ApplicationContext())
            {
                mark = db.MarkSet.FirstOrDefault();
            }

            return mark;
        }

        public static Point GetPoint()
        {
            Point point = new Point();

            using (ApplicationContext db = new ApplicationContext())
            {
                point = db.PointSet.FirstOrDefault();
            }

            return point;
        }

        public static BuildDescriptions GetBuildDescriptions()
        {
            BuildDescriptions buildDescriptions = new BuildDescriptions();

            using (ApplicationContext db = new ApplicationContext())
            {
                buildDescriptions = db.BuildDescriptionsSet.FirstOrDefault();
            }

            return buildDescriptions;
        }

        public static BuildingSpecifications GetBuildingSpecifications()
        {
            BuildingSpecifications buildingSpecifications = new BuildingSpecifications();

            using (ApplicationContext db = new ApplicationContext())
            {
                buildingSpecifications = db.BuildingSpecificationsSet.FirstOrDefault();
            }

            return buildingSpecifications;
        }


        public static BuildNumbers GetBuildNumbers()
        {
            BuildNumbers buildNumbers = new BuildNumbers();

            using (ApplicationContext db = new ApplicationContext())
            {
                buildNumbers = db.BuildNumbersSet.FirstOrDefault();
            }

            return buildNumbers;
        }

        public static CasePoly GetCasePoly()
        {
            CasePoly casePoly = new CasePoly();

            using (ApplicationContext db = new ApplicationContext())
            {
                casePoly = db.CasePolysSet.FirstOrDefault();
            }

            return casePoly;
        }


        public static CaseSpec GetCaseSpec()
        {
            CaseSpec caseSpec = new CaseSpec();

            using (ApplicationContext db = new ApplicationContext())
            {
                caseSpec = db.CaseSpecSet.FirstOrDefault();
            }

            return caseSpec;
        }




        /// <summary>
        /// Adds a command only when no existing row uses its title and no existing row uses its
        /// command string; a match on either one blocks the insert. The result is "command already
        /// exists" or "command &lt;title&gt; added".
        /// </summary>
        public static string CreateUserCommand(string comandTitle, string commandString)
        {
            string resultingString = "Команда уже существует" + "\n";

            using (ApplicationContext db = new ApplicationContext())
            {
                //если уже есть такая команда, идем лесом


                if (!db.UserCommandsSet.Any<UserCommand>(el => el.ComandTitle == comandTitle)
                    && !db.UserCommandsSet.Any<UserCommand>(el => el.CommandString == commandString))
                {
                    UserCommand userCommand = new UserCommand
                    {
                        ComandTitle = comandTitle,
                        CommandString = commandString
                    };

                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    resultingString = "Команда " + comandTitle + " добавлена" + "\n";
                }

            }

            return resultingString;
        }

        public static string EditUserCommand(UserCommand userCommand, string newComandTitle, string newCommandString)
        {
            string resultingString = "Команда не существует" + "\n";

            using (ApplicationContext db = new ApplicationContext())
            {
                // Guards the edit; when no matching row exists the method returns the "command
                // does not exist" message without changing anything.
                if (db.UserCommandsSet.Any<UserCommand>(el => el == userCommand))
                {
                    // The conflict check reads all commands through a separate context, so it sees
                    // the saved rows and not the changes made below.
                    List<UserCommand> allUserCommands = GetAllUserCommands();

                    UserCommand newCommand = db.UserCommandsSet.FirstOrDefault(uC => uC.Id == userCommand.Id);
                    string comandTitleTemp = newCommand.ComandTitle;

                    newCommand.ComandTitle = newComandTitle;
                    newCommand.CommandString = newCommandString;

                    // The edited row is excluded by Id, so keeping the same title while changing
                    // only the string still saves. Example: retitling Id 3 to "Plan" while Id 5 is
                    // already titled "Plan" skips SaveChanges. The edits are then lost when the
                    // context is disposed, and the default message is returned.
                    if (!allUserCommands.Any<UserCommand>(el => el.Id != newCommand.Id && (el.ComandTitle == newComandTitle || el.CommandString == newCommandString)))
                    {
                        db.SaveChanges();



                        resultingString = "Команда " + comandTitleTemp + " заменена на " + newComandTitle + "\n";
                    }


                }

            }

            return resultingString;
        }

        /// <summary>
        /// Removes the given command when it exists and returns "command &lt;title&gt; deleted";
        /// otherwise returns "command does not exist".
        /// </summary>
        public static string DeleteUserCommand(UserCommand userCommand)
        {
            string resultingString = "Команда не существует" + "\n";

            using (ApplicationContext db = new ApplicationContext())
            {
                if (db.UserCommandsSet.Any<UserCommand>(el => el == userCommand))
                {
                    db.UserCommandsSet.Remove(userCommand);
                    db.SaveChanges();
                    resultingString = "Команда " + userCommand.ComandTitle + " удалена" + "\n";



                }

            }

            return resultingString;
        }
        /// <summary>
        /// Returns only a newline when the block is not in the set; otherwise it removes the block
        /// and returns "block &lt;name&gt; removed from the list".
        /// </summary>
        public static string DeleteBlockToHideFromList(BlockToHide selectedBlocksToHide)
        {
            string resultingString = "\n";

            using (ApplicationContext db = new ApplicationContext())
            {
                if (db.BlockToHideSet.Any<BlockToHide>(el => el == selectedBlocksToHide))
                {
                    db.BlockToHideSet.Remove(selectedBlocksToHide);
                    db.SaveChanges();
                    resultingString = "Блок " + selectedBlocksToHide.Name +
                        " удален из списка" + "\n";

                }

            }

            return resultingString;
        }


        public static string EnterUserCommand(UserCommand userCommand)
        {
            string resultingString = "Команда не существует" + "\n";

            using (ApplicationContext db = new ApplicationContext())
            {
                if (db.UserCommandsSet.Any<UserCommand>(el => el == userCommand))
                {
                    // The appended newline acts as Enter, so the stored string runs on the active
                    // document's command line. The returned message only reports that the string
                    // was sent.
                    HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument.SendStringToExecute(userCommand.CommandString + "\n", false, false, true);
                    resultingString = "Команда " + userCommand.ComandTitle + " запущена" + "\n";
                }
            }

            return resultingString;

        }

        /// <summary>
        /// Builds a TextStyle from the name alone; nothing is read from or saved to the database.
        /// </summary>
        public static TextStyle BuildingSpecificationsTextStyleNameChange(string name)
        {
            return new TextStyle(name);
        }


        /// <summary>
        /// Shows the CAD color dialog. On OK it writes the chosen color into the CadColorsSet row
        /// tied to the property name and returns that row. On cancel it returns the first row of
        /// the set unchanged.
        /// </summary>
        public static CadColor ShowColorDlg(string propertyName)
        {
            using (ApplicationContext db = new ApplicationContext())
            {
                CadColor color = db.CadColorsSet.FirstOrDefault();

                var dialog = new HostMgd.Windows.ColorDialog();

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Teigha.Colors.Color selectedCadColor = dialog.Color;
                    string name = GaldeRex.RM.CadColorNameRussification(selectedCadColor);

                    int cadColorId = 0;

                    // Ids 4 to 9 match the default CadColorID values of BuildDescriptions,
                    // BuildingSpecifications, BuildNumbers, CasePoly, CaseSpec and the CaseSpec
                    // background fill. Changing a row here therefore changes what their Color
                    // getters load. Any other property name leaves the Id at 0.
                    if (propertyName == "BuildDescriptionsColor") cadColorId = 4;
                    else if (propertyName == "BuildingSpecificationsColor") cadColorId = 5;
                    else if (propertyName == "BuildNumbersColor") cadColorId = 6;
                    else if (propertyName == "CasePolyColor") cadColorId = 7;
                    else if (propertyName == "CaseSpecColor") cadColorId = 8;
                    else if (propertyName == "CaseSpecBackgroundFillColor") cadColorId = 9;

                    color = db.CadColorsSet.FirstOrDefault(m => m.Id == cadColorId);
                    if (color != null)
                    {
                        color.Name = name;

                        // Both the RGB bytes and the ACI index are stored, so one row can feed a
                        // WPF brush through CadColor.ColorBrush and also supply a CAD color index.
                        color.Red = selectedCadColor.Red;
                        color.Green = selectedCadColor.Green;
                        color.Blue = selectedCadColor.Blue;

                        color.IndexByAci = selectedCadColor.ColorIndex;




                    }

                    db.CadColorsSet.Update(color);
                    db.SaveChanges();

                }
                else { return color; }

                return color;
            }
        }
        /// <summary>
        /// Returns null when no row has this Id.
        /// </summary>
        public static CadColor GetCadColorById(int id)
        {
            using (ApplicationContext db = new ApplicationContext())
            {
                CadColor cadColor = db.CadColorsSet.FirstOrDefault(c => c.Id == id);

                return cadColor;
            }
        }

        public static InvisibleLayer GetInvisibleLayerById(int id)
        {
            using (ApplicationContext db = new ApplicationContext())
            {
                InvisibleLayer iLayer = db.InvisibleLayerSet
                    .FirstOrDefault(c => c.Id == id);

                // An unknown Id falls back to the layer row with Id 1, so null is returned only
                // when that row is also absent.
                if (iLayer == null) iLayer = db.InvisibleLayerSet.FirstOrDefault(c => c.Id == 1);
                return iLayer;
            }
        }

        /// <summary>
        /// When the setting is missing, it is created with "1" and true is returned, so rotation
        /// starts switched on. After that, only the exact string "1" gives true; "0" or "yes" give
        /// false.
        /// </summary>
        public static bool DoesNeedMarksRotate()
        {
            using (ApplicationContext db = new ApplicationContext())
            {

                ZenteLixAppCommandsClass command = db.ZenteLixAppCommandsSet
                    .FirstOrDefault(c => c.ComandTitle == "NeedMarksRotate");

                if (command == null)
                {
                    command = new ZenteLixAppCommandsClass();
                    command.ComandTitle = "NeedMarksRotate";
                    command.CommandString = "1";
                    db.ZenteLixAppCommandsSet.Add(command);
                    db.SaveChanges();
                    return true;
                }
                else
                {
                    if (command.CommandString == "1") { return true; }
                    else return false;
                }
            }
        }

        /// <summary>
        /// When "MinMarksStep" is missing, it is seeded with "0". Stored text that fails to parse
        /// as a double under the current culture, such as "abc", gives 0.
        /// </summary>
        public static double GetMarksStep()
        {
            using (ApplicationContext db = new ApplicationContext())
            {

                ZenteLixAppCommandsClass command = db.ZenteLixAppCommandsSet.FirstOrDefault(c => c.ComandTitle == "MinMarksStep");

                if (command == null)
                {
                    command = new ZenteLixAppCommandsClass();
                    command.ComandTitle = "MinMarksStep";
                    command.CommandString = "0";
                    db.ZenteLixAppCommandsSet.Add(command);
                    db.SaveChanges();
                    return Double.TryParse(command.CommandString, out double step)
                        ? Double.Parse(command.CommandString) : 0;
                }
                else    
                {
                    return Double.TryParse(command.CommandString, out double step) 
                        ? Double.Parse(command.CommandString) : 0;
                }
            }

        }
        #endregion
    }
}
