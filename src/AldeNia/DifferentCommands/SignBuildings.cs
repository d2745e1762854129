/*
 * Labels building contours. For each selected closed polyline it asks for a characteristic, a
 * description and a number, then places up to three labels rotated by the angle of the contour's
 * longest segment and centred on the mean of its vertices, with the number above and the
 * description below. LabelAdd, also used by CommunicationCase, makes sure the layer and text style
 * exist, builds a DBText or MText and appends it to model space. All labels of one run share a
 * single transaction, committed after the loop.
 */
using System.Linq;
using AldeNia.WPFPallete.Model;
using AldeNia.WPFPallete.Model.GeTRaModel;
using GaldeRex;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace AldeNia.DifferentCommands
{
    /// <summary>
    /// Подписи строений: характеристика, описание и номер по примерам, сохранённым в палитре
    /// </summary>
    public class SignBuildings
    {
        public void SigningBuildings()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            RM.GetSomeCurves("\nВыберите контуры строений", out ObjectIdCollection contoursIds);
            // An empty selection ends the command before the palette settings are read or a
            // transaction is started.
            if (contoursIds.Count == 0)
                return;

            BuildingSpecifications specification = DataWorker.GetBuildingSpecifications();
            BuildDescriptions description = DataWorker.GetBuildDescriptions();
            BuildNumbers number = DataWorker.GetBuildNumbers();

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId contourId in contoursIds)
                {
                    Polyline contour = contourId.GetObject(OpenMode.ForRead) as Polyline;
                    // Other curve kinds fail the cast and open polylines are skipped without a
                    // prompt; the handle in each prompt tells the user which contour is meant.
                    if (contour == null || !contour.Closed)
                        continue;

                    PromptResult specificationText = ed.GetString("\nХарактеристика строения " + contourId.Handle + ":");
                    // Cancel at any of the three prompts leaves the loop: this building gets no
                    // labels, while labels of earlier buildings are still committed. Other
                    // statuses go on with whatever StringResult holds.
                    if (specificationText.Status == PromptStatus.Cancel) break;
                    PromptResult descriptionText = ed.GetString("\nОписание строения " + contourId.Handle + ":");
                    if (descriptionText.Status == PromptStatus.Cancel) break;
                    PromptResult numberText = ed.GetString("\nНомер строения " + contourId.Handle + ":");
                    if (numberText.Status == PromptStatus.Cancel) break;

                    //подписи поворачиваются вдоль самого длинного сегмента контура
                    LineSegment2d longestSegment = Enumerable.Range(0, contour.NumberOfVertices)
                        .Select(contour.GetLineSegment2dAt).OrderByDescending(s => s.Length).First();
                    // Indices cover every vertex, so the closing segment of the closed contour is
                    // a candidate too. Only the angle is kept; the point is discarded.
                    RM.CalculationAngleAndPointFromSegment2d(longestSegment, 0, 0, out double angle, out Point3d _);

                    //центр - середина вершин контура, строки идут через полторы высоты подписи
                    Point3d centre = new Point3d(
                        Enumerable.Range(0, contour.NumberOfVertices).Average(i => contour.GetPoint2dAt(i).X),
                        Enumerable.Range(0, contour.NumberOfVertices).Average(i => contour.GetPoint2dAt(i).Y), 0);
                    // The line offsets follow the label rotation: at angle 0 with a number height
                    // of 2, the number sits 3 units above the centre, and with a description
                    // height of 2 the description sits 3 units below.
                    Vector3d up = new Vector3d(0, 1, 0).RotateBy(angle, Vector3d.ZAxis);

                    // Each of the three labels is skipped on its own when its answer is empty.
                    if (specificationText.StringResult != "")
                        LabelAdd(tr, specification.Type, specificationText.StringResult, specification.Layer, specification.Color,
                            specification.Height, specification.TextStyleName, centre, angle);
                    if (numberText.StringResult != "")
                        LabelAdd(tr, number.Type, numberText.StringResult, number.Layer, number.Color,
                            number.Height, number.TextStyleName, centre + up * (number.Height * 1.5), angle);
                    if (descriptionText.StringResult != "")
                        LabelAdd(tr, description.Type, descriptionText.StringResult, description.Layer, description.Color,
                            description.Height, description.TextStyleName, centre - up * (description.Height * 1.5), angle);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Подпись (TEXT или MTEXT) в пространство модели, центром в точке, с заданным видом
        /// </summary>
        public static Entity LabelAdd(Transaction tr, string type, string contents, string layerName, CadColor color,
            double height, string textStyleName, Point3d point, double angle)
        {
            // The database is taken from the active document, so the caller's transaction must
            // belong to that document.
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            RM.LayerAdd(new LayerTableRecord(), layerName, tr, (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite));
            //стиль, которого нет в чертеже, добавляется (и попадает в список стилей палитры)
            TextStyleTable textStyleTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite);
            ObjectId textStyleId = textStyleTable.Has(textStyleName) ? textStyleTable[textStyleName]
                : RM.TextStyleAddId(textStyleTable, textStyleName, tr, new TextStyleTableRecord());

            Entity label;
            // Only the exact, case-sensitive string MTEXT gives multiline text. Any other type,
            // null included, gives a DBText, whose Position and AlignmentPoint are both set to the
            // point because its horizontal mode is centred.
            if (type == "MTEXT")
                label = new MText { Contents = contents, TextHeight = height, TextStyleId = textStyleId, Rotation = angle,
                    Attachment = AttachmentPoint.MiddleCenter, Location = point };
            else
                label = new DBText { TextString = contents, Height = height, TextStyleId = textStyleId, Rotation = angle,
                    HorizontalMode = TextHorizontalMode.TextMid, Position = point, AlignmentPoint = point };
            label.Layer = layerName;
            label.Color = Color.FromColorIndex(ColorMethod.ByAci, color.IndexByAci);

            BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
            modelSpace.AppendEntity(label);
            tr.AddNewlyCreatedDBObject(label, true);
            // The label is already in the database when it is returned, so the caller can still
            // set its linetype or background before committing.
            return label;
        }
    }
}
