/*
 * Draws a communication case in model space. It takes the axis polyline returned by
 * RM.AxlePolyline and gives it the layer, colour, linetype, weight and scale saved as CasePoly. If
 * a label text is typed, a label built by SignBuildings.LabelAdd is placed along the polyline's
 * longest segment with the CaseSpec settings. Layer creation, the polyline and the label share one
 * transaction, committed at the end, so an empty or cancelled label prompt still keeps the
 * polyline.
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
    /// Футляр коммуникации: линия по оси и подпись по примерам, сохранённым в палитре
    /// </summary>
    public class CommunicationCase
    {
        public void ComunicationCaseCreate()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            Polyline casePolyline = RM.AxlePolyline();
            // With fewer than two vertices there is no segment, so the longest-segment search
            // below would have nothing to pick. The command stops before any settings are read or
            // anything is added.
            if (casePolyline.NumberOfVertices < 2)
            {
                ed.WriteMessage("\nНужно не меньше двух точек оси. Футляр не создан.");
                return;
            }

            CasePoly casePoly = DataWorker.GetCasePoly();
            CaseSpec caseSpec = DataWorker.GetCaseSpec();

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                LinetypeTable linetypeTable = (LinetypeTable)tr.GetObject(doc.Database.LinetypeTableId, OpenMode.ForRead);
                RM.LayerAdd(new LayerTableRecord(), casePoly.Layer, tr, (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForWrite));
                casePolyline.Layer = casePoly.Layer;
                // Only the ACI index of the saved colour is carried over, so the polyline always
                // gets an index colour.
                casePolyline.Color = Color.FromColorIndex(ColorMethod.ByAci, casePoly.Color.IndexByAci);
                // When the check fails, the polyline keeps the linetype it already has.
                if (RM.LinetypeCheck(linetypeTable, casePoly.Linetype, tr, ed))
                    casePolyline.Linetype = casePoly.Linetype;
                casePolyline.LineWeight = RM.LineWeightFromStringConvert(casePoly.LineWeight);
                casePolyline.LinetypeScale = casePoly.LinetypeScale;

                BlockTable blockTable = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                // The polyline is appended before the label prompt, so it is part of the
                // transaction whatever the answer.
                modelSpace.AppendEntity(casePolyline);
                tr.AddNewlyCreatedDBObject(casePolyline, true);

                PromptResult labelText = ed.GetString("\nПодпись футляра:");
                if (labelText.Status == PromptStatus.OK && labelText.StringResult != "")
                {
                    //подпись у середины самого длинного сегмента, вдоль него
                    LineSegment2d longestSegment = Enumerable.Range(0, casePolyline.NumberOfVertices - 1)
                        .Select(casePolyline.GetLineSegment2dAt).OrderByDescending(s => s.Length).First();
                    // Indices run from 0 to the vertex count minus 2, so a closing segment is
                    // never a candidate: with 3 vertices only segments 0 and 1 are compared. Of
                    // equal lengths the first wins, because OrderByDescending keeps the original
                    // order.
                    RM.CalculationAngleAndPointFromSegment2d(longestSegment, 0, caseSpec.Height, out double angle, out Point3d labelPoint);

                    Entity label = SignBuildings.LabelAdd(tr, caseSpec.Type, labelText.StringResult, caseSpec.Layer, caseSpec.Color,
                        caseSpec.Height, caseSpec.TextStyleName, labelPoint, angle);
                    if (RM.LinetypeCheck(linetypeTable, caseSpec.Linetype, tr, ed))
                        label.Linetype = caseSpec.Linetype;
                    // Background settings apply only when the saved type gives an MText; a DBText
                    // label ignores them.
                    if (label is MText mText)
                    {
                        mText.BackgroundFill = caseSpec.BackgroundFill;
                        mText.UseBackgroundColor = caseSpec.UseBackgroundColor;
                        mText.BackgroundFillColor = Color.FromColorIndex(ColorMethod.ByAci, caseSpec.BackgroundFillColor.IndexByAci);
                        mText.BackgroundScaleFactor = caseSpec.BackgroundScaleFactor;
                    }
                }
                tr.Commit();
            }
        }
    }
}
