/*
 * Seeds default rows into a newly created database. Each table is checked with Any(), and fixed
 * defaults are added and saved only when that table is empty, so a table that already has rows is
 * left alone while the others are still filled. Colours are inserted first with Ids 1 to 9, and
 * the text and line settings that follow refer to colours by Id within that range.
 */
using System.Linq;
using AldeNia.WPFPallete.Model;
using AldeNia.WPFPallete.Model.GeTRaModel;

namespace AldeNia.WPFPallete.Data
{
    class DBFill
    {
        /// <summary>
        /// Uses its own ApplicationContext in a using block, so the context is disposed once
        /// seeding finishes; by then the database file exists, and that context's constructor does
        /// not call back here.
        /// </summary>
        public static void DBFilling()
        {
            using (ApplicationContext db = new ApplicationContext())
            {
                // Nine colour rows share the same name, RGB 0,0,0 and ACI index 7, and differ only
                // in Id; later blocks use Ids 4 to 9 as CadColorID values.
                if (!db.CadColorsSet.Any())
                {
                    CadColor cadColor = new CadColor();
                    cadColor.Name = "белый";
                    cadColor.Red = 0;
                    cadColor.Green = 0;
                    cadColor.Blue = 0;
                    cadColor.IndexByAci = 7;
                    // One CadColor instance is reused: each pass sets a new Id, adds the instance
                    // and saves. For example, i = 0 gives Id 1 and i = 8 gives Id 9.
                    for (int i = 0; i < 9; i++)
                    {
                        cadColor.Id = i+1;
                        db.CadColorsSet.Add(cadColor);
                        db.SaveChanges();
                    }
                }

                if (!db.BuildDescriptionsSet.Any())
                {
                    BuildDescriptions buildDescriptions = new BuildDescriptions();
                    buildDescriptions.Type = "TEXT";
                    buildDescriptions.Layer = "0";
                    // Each settings block takes its own colour Id from the seeded range: 4 here,
                    // then 5, 6, 7 and 8 in the blocks below.
                    buildDescriptions.CadColorID = 4;
                    buildDescriptions.Height = 1.0;
                    buildDescriptions.TextStyleName = "Standard";
                    db.BuildDescriptionsSet.Add(buildDescriptions);
                    db.SaveChanges();
                }

                if (!db.BuildingSpecificationsSet.Any())
                {
                    BuildingSpecifications buildingSpecifications = new BuildingSpecifications();
                    buildingSpecifications.Type = "TEXT";
                    buildingSpecifications.Layer = "0";
                    buildingSpecifications.CadColorID = 5;
                    buildingSpecifications.Height = 1.0;
                    buildingSpecifications.TextStyleName = "Standard";
                    db.BuildingSpecificationsSet.Add(buildingSpecifications);
                    db.SaveChanges();
                }
                if (!db.BuildNumbersSet.Any())
                {
                    BuildNumbers buildNumbers = new BuildNumbers();
                    buildNumbers.Type = "TEXT";
                    buildNumbers.Layer = "0";
                    buildNumbers.CadColorID = 6;
                    buildNumbers.Height = 1.0;
                    buildNumbers.TextStyleName = "Standard";
                    db.BuildNumbersSet.Add(buildNumbers);
                    db.SaveChanges();
                }

                // The case polyline has line settings instead of text settings; LineWeight is
                // stored as the string "0.05", not as a number.
                if (!db.CasePolysSet.Any())
                {
                    CasePoly casePoly = new CasePoly();
                    casePoly.Layer = "0";
                    casePoly.CadColorID = 7;
                    casePoly.Linetype = "Continuous";
                    casePoly.LineWeight = "0.05";
                    casePoly.LinetypeScale = 1.0;
                    db.CasePolysSet.Add(casePoly);
                    db.SaveChanges();
                }
                if (!db.CaseSpecSet.Any())
                {
                    CaseSpec caseSpec = new CaseSpec();
                    caseSpec.Type = "TEXT";
                    caseSpec.Layer = "0";
                    caseSpec.CadColorID = 8;
                    caseSpec.Height = 1.0;
                    caseSpec.TextStyleName = "Standard";
                    caseSpec.Linetype = "Continuous";
                    caseSpec.BackgroundFill = false;
                    // Background colour Id 9 is the last seeded colour, while BackgroundFill and
                    // UseBackgroundColor both start as false.
                    caseSpec.BackgroundFillCadColorID = 9;
                    caseSpec.BackgroundScaleFactor = 1.0;
                    caseSpec.UseBackgroundColor = false;
                    db.CaseSpecSet.Add(caseSpec);
                    db.SaveChanges();
                }


                // Two layers are written with explicit Ids 1 and 2 by changing the fields of one
                // instance and saving after each Add.
                if (!db.InvisibleLayerSet.Any())
                {
                    InvisibleLayer invisibleLayer = new InvisibleLayer();
                    invisibleLayer.Id = 1;
                    invisibleLayer.Name = "0 невидимый";
                    invisibleLayer.Description = "По умолчанию";
                    db.InvisibleLayerSet.Add(invisibleLayer);
                    db.SaveChanges();
                    invisibleLayer.Id = 2;
                    invisibleLayer.Name = "0 любое название допустимо";
                    invisibleLayer.Description = "Енот и скрытие";
                    db.InvisibleLayerSet.Add(invisibleLayer);
                    db.SaveChanges();
                }

                // Twelve commands are written with explicit Ids 1 to 12. One UserCommand instance
                // is changed and saved after each Add, so the rows go in Id order, each pairing a
                // ComandTitle with a CommandString.
                if (!db.UserCommandsSet.Any())
                {
                    UserCommand userCommand = new UserCommand();

                    userCommand.Id = 1;
                    userCommand.ComandTitle = "Копировать";
                    userCommand.CommandString = "КОПИРОВАНИЕ";

                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 2;
                    userCommand.ComandTitle = "Перенести объект";
                    userCommand.CommandString = "Перемещение";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 3;
                    userCommand.ComandTitle = "Поворот";
                    userCommand.CommandString = "Rotate";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 4;
                    userCommand.ComandTitle = "Удалить объект";
                    userCommand.CommandString = "УДАЛИТЬ";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 5;
                    userCommand.ComandTitle = "Полилиния";
                    userCommand.CommandString = "SimplePolyLine";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 6;
                    userCommand.ComandTitle = "Сплайн";
                    userCommand.CommandString = "Spline";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 7;
                    userCommand.ComandTitle = "Копировать Свойства";
                    userCommand.CommandString = "Копироватьсв";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 8;
                    userCommand.ComandTitle = "Вставить в исходных координатах";
                    userCommand.CommandString = "Встисход";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 9;
                    userCommand.ComandTitle = "Изменить направление";
                    userCommand.CommandString = "обратить";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 10;
                    userCommand.ComandTitle = "Вызвать окно вставки блока";
                    userCommand.CommandString = "Вставблок";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 11;
                    userCommand.ComandTitle = "Сохранение";
                    userCommand.CommandString = "СОХРАНИТЬ";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();
                    userCommand.Id = 12;
                    userCommand.ComandTitle = "Команды из списка";
                    userCommand.CommandString = "можно удалять и редактировать";
                    db.UserCommandsSet.Add(userCommand);
                    db.SaveChanges();



                }

            }
        }
    }
}
