using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using HostMgd.ApplicationServices;
using Teigha.Colors;
using System.Runtime.CompilerServices;

namespace GaldeRex
{
    //подготовка для расчёта соприкосновений
    public class RM
    {
        /// <summary>
        /// Measures a mark and returns every point of its box: four corners, the two side midpoints
        /// and the center, all rotated with the text. It also returns six "bP" points pushed
        /// outward from the corners and side midpoints by dxPointMark and dyPointMark, plus two
        /// fences made of the corners scaled about the center. fForAll is scaled by 1.01 and hugs
        /// the text. fForPoints is scaled by 3.0 and covers a wider area around it. Both fences
        /// list the corners as top-left, top-right, bottom-right, bottom-left, so they form a
        /// closed loop for polygon selection.
        /// </summary>
        public static void RamMtext(ObjectId id,double dxPointMark,double dyPointMark, out Point3dCollection fForAll, out Point3dCollection fForPoints, out Point3d topLeftP, out Point3d topRightP, out Point3d midRightP, out Point3d midLeftP, out Point3d bottomRightP, out Point3d bottomLeftP, out Point3d bPTopLeft, out Point3d bPTopRight, out Point3d bPMidRight, out Point3d bPMidLeft, out Point3d bPBottomRight, out Point3d bPBottomLeft, out Point3d cP, out double markHeight, out double markWeight)
        {
            
            // The entity is opened for write because the MTEXT branch changes its attachment and
            // the TEXT branch briefly zeroes its rotation.
            DBObject obj = id.GetObject(OpenMode.ForWrite);
            // These placeholders are replaced by the real entity in the matching branch. For any
            // other DXF type the sizes stay 0 and bottomLeftP stays at the origin, so every corner
            // collapses onto the origin.
            MText mText = new MText();
            DBText dBText = new DBText();
            markHeight = 0;
            markWeight = 0;
            double rotateAngle = 0;
            bottomLeftP = new Point3d();
            // Both factors are applied about the center. For a corner 10 units from the center,
            // 1.01 moves it to 10.1 units and 3.0 moves it to 30 units.
            double scAfterRotateMTFactorAll = 1.01;
            double scAfterRotateMTFactorPoints = 3.0;
            if (id.ObjectClass.DxfName == "MTEXT")
            {
                mText = obj as MText;
                markHeight = mText.ActualHeight;
                markWeight = mText.ActualWidth;
                rotateAngle = mText.Rotation;
                // SetAttachmentMovingLocation switches the anchor to bottom-left and moves
                // Location so the text itself stays in place. After this, Location is the
                // lower-left corner. The change remains on the entity if the caller commits.
                mText.SetAttachmentMovingLocation(AttachmentPoint.BottomLeft);
                bottomLeftP = mText.Location;

            }
            else if (id.ObjectClass.DxfName == "TEXT")
            {
                dBText = obj as DBText;
                // This widens only the local copy of the horizontal offset, and only for TEXT. The
                // caller's value is passed by value and is not changed.
                dxPointMark = dxPointMark + 0.17;
                rotateAngle = dBText.Rotation;
                // TEXT height is padded by 0.1 drawing units. MTEXT uses ActualHeight unpadded.
                markHeight = dBText.Height + 0.1;
                // Bounds is an axis-aligned box around the glyphs, so for rotated text it would be
                // wider than the text line. The width is therefore measured at rotation 0 and then
                // grown by 4%. For example, a bounds width of 25 becomes 26.
                if (rotateAngle == 0)
                {
                    markWeight = dBText.Bounds.Value.MaxPoint.X - dBText.Bounds.Value.MinPoint.X;
                    markWeight = markWeight * 1.04;
                }
                else
                {
                    // Rotation is set to 0 only for the measurement and restored two lines later.
                    // This requires the write access opened above.
                    dBText.Rotation = 0;
                    markWeight = dBText.Bounds.Value.MaxPoint.X - dBText.Bounds.Value.MinPoint.X;
                    markWeight = markWeight * 1.04;
                    dBText.Rotation = rotateAngle;
                }

                // Position is the text's base point. With left justification it is the lower-left
                // of the baseline.
                bottomLeftP = dBText.Position;
            }

            // The box is first built without rotation from the lower-left corner. For example,
            // (100,50) with width 26 and height 2.6 gives bottom-right (126,50), top-right
            // (126,52.6) and top-left (100,52.6).
            bottomRightP = new Point3d(bottomLeftP.X + markWeight, bottomLeftP.Y, bottomLeftP.Z);
            topRightP = new Point3d(bottomRightP.X, bottomRightP.Y + markHeight, bottomLeftP.Z);
            topLeftP = new Point3d(bottomLeftP.X, bottomLeftP.Y + markHeight, bottomLeftP.Z);

            if (rotateAngle != 0)
            {
                // The rotation is about the lower-left corner, which is the text's own pivot, so
                // bottomLeftP itself does not move.
                Matrix3d mx = Matrix3d.Rotation(rotateAngle, Vector3d.ZAxis, bottomLeftP);
                bottomRightP = bottomRightP.TransformBy(mx);
                topRightP = topRightP.TransformBy(mx);
                topLeftP = topLeftP.TransformBy(mx);
            }


            // The midpoints are taken from the already rotated corners, so they lie on the tilted
            // sides.
            LineSegment3d lS1 = new LineSegment3d(bottomLeftP, topLeftP);
            Point3d midLPC = lS1.MidPoint;
            midLeftP = midLPC;

            LineSegment3d lS2 = new LineSegment3d(bottomRightP, topRightP);
            Point3d midRPC = lS2.MidPoint;
            midRightP = midRPC;

            // The midpoint of the diagonal from bottom-left to top-right is the box center, and it
            // is the fixed point of both scalings.
            LineSegment3d lS3 = new LineSegment3d(bottomLeftP, topRightP);
            Point3d centerP = lS3.MidPoint;
            cP = centerP;


            Matrix3d mx0 = Matrix3d.Scaling(scAfterRotateMTFactorAll, centerP);
            Matrix3d mx0Points = Matrix3d.Scaling(scAfterRotateMTFactorPoints, centerP);


            Point3d tlmA = topLeftP.TransformBy(mx0);
            Point3d tlmP = topLeftP.TransformBy(mx0Points);
            // The bP offsets are applied along world X and Y, not along the rotated text axes, and
            // Z is forced to 0. For example, top-left (100,52.6) with dx 1 and dy 0.5 gives
            // (99,53.1).
            bPTopLeft = new Point3d(topLeftP.X - dxPointMark, topLeftP.Y + dyPointMark, 0);

            Point3d trmA = topRightP.TransformBy(mx0);
            Point3d trmP = topRightP.TransformBy(mx0Points);
            bPTopRight = new Point3d(topRightP.X + dxPointMark, topRightP.Y + dyPointMark, 0);

            Point3d mLPCm = midLPC.TransformBy(mx0);
            // The side-midpoint offsets move only horizontally: left of the left side, right of
            // the right side.
            bPMidLeft = new Point3d(midLPC.X - dxPointMark, midLPC.Y, 0);

            Point3d mRPCm = midRPC.TransformBy(mx0);
            bPMidRight = new Point3d(midRPC.X + dxPointMark, midRPC.Y, 0);

            Point3d brmA = bottomRightP.TransformBy(mx0);
            Point3d brmP = bottomRightP.TransformBy(mx0Points);
            bPBottomRight = new Point3d(bottomRightP.X + dxPointMark, bottomRightP.Y - dyPointMark, 0);

            Point3d blmA = bottomLeftP.TransformBy(mx0);
            Point3d blmP = bottomLeftP.TransformBy(mx0Points);
            bPBottomLeft = new Point3d(bottomLeftP.X - dxPointMark, bottomLeftP.Y - dyPointMark, 0);



            // Side midpoints are left out of both fences, so each fence is a plain four-point
            // quadrilateral.
            fForAll = new Point3dCollection();
            fForAll.Add(tlmA);
            fForAll.Add(trmA);

            fForAll.Add(brmA);
            fForAll.Add(blmA);

            fForPoints = new Point3dCollection();
            fForPoints.Add(tlmP);
            fForPoints.Add(trmP);

            fForPoints.Add(brmP);
            fForPoints.Add(blmP);
        }
        /// <summary>
        /// Computes, but does not apply, the insert point for one of six numbered shifts of a mark.
        /// The shift is measured along the mark's own axes using its corners. Shifts 1 and 4 move
        /// left and right by a full width step. Shifts 2 and 3 move down, and 5 and 6 move up, by
        /// half a height step. Shift 6 also paints the mark red the first time it is reached.
        /// </summary>
        public static void MoveMt(ObjectId id, double dxPointMark, double dyPointMark, Point3d topLeftP, Point3d topRightP, Point3d bottomRightP, Point3d bottomLeftP, double attempt, double markMMtHeight, double markMMtWeight , out Point3d movedPoint)
        {
            // For TEXT this stays a free-standing MText that is never added to the database. It
            // only carries the text's properties, so the red check at the end reads the copy's
            // color.
            MText mText = new MText(); //вообще у НЕ Мтекста Location совсем не то, здесь проверка того,что это не Мтекст, а просто Текст
            DBObject obj = id.GetObject(OpenMode.ForWrite);
            // ACI index 1 is used as the marker color. The method compares against it to detect a
            // mark that has already been given up on.
            Color red = Color.FromColorIndex(ColorMethod.ByAci, 1);

            Point3d oldInsertPoint = new Point3d();
            if(obj.ObjectId.ObjectClass.DxfName == "TEXT")
            {
                var dbText = obj as DBText;
                mText.Contents = dbText.TextString;
                mText.Height = dbText.Height;
                mText.TextStyleId = dbText.TextStyleId;
                mText.Rotation = dbText.Rotation;
                mText.Color = dbText.Color;
                // The text's horizontal justification is carried over to the copy's attachment.
                // Any justification not listed falls back to bottom-left.
                TextHorizontalMode textHorizontalMode = dbText.HorizontalMode;
                if (textHorizontalMode == TextHorizontalMode.TextLeft)
                {
                    mText.SetAttachmentMovingLocation(AttachmentPoint.BottomLeft);
                }
                else if (textHorizontalMode == TextHorizontalMode.TextRight)
                {
                    mText.SetAttachmentMovingLocation(AttachmentPoint.BottomRight);
                }
                else if (textHorizontalMode == TextHorizontalMode.TextMid)
                {
                    mText.SetAttachmentMovingLocation(AttachmentPoint.MiddleCenter);
                }
                else if (textHorizontalMode == TextHorizontalMode.TextRight)
                {
                    mText.SetAttachmentMovingLocation(AttachmentPoint.BottomRight);
                }else
                    mText.SetAttachmentMovingLocation(AttachmentPoint.BottomLeft);
                // TEXT uses Position as the starting point. MTEXT uses Location, read without
                // changing its attachment.
                oldInsertPoint = dbText.Position;
            }
            else if(obj.ObjectId.ObjectClass.DxfName == "MTEXT")
            {
                mText = obj as MText;
                oldInsertPoint = mText.Location;
            }
            
            movedPoint = new Point3d();
            Point3d finalVector;
            // Step sizes are the mark size plus a margin on both sides. For width 26 and dx 1 the
            // X step is 28. For height 2.6 and dy 0.5 the Y step is 3.6, of which half (1.8) is
            // used.
            double scAfterRotateMTFactorX = dxPointMark * 2 + markMMtWeight;
            double scAfterRotateMTFactorY = dyPointMark * 2 + markMMtHeight;


            if (attempt == 1)
            {
                // bottomRight→bottomLeft points to the mark's left along its baseline. For an
                // unrotated mark at (100,50) with step 28, the result is (72,50).
                Vector3d toMoveMt = (bottomLeftP - bottomRightP).GetNormal();
                toMoveMt = toMoveMt * scAfterRotateMTFactorX;
                finalVector = oldInsertPoint + toMoveMt;
                movedPoint = finalVector;
                return;
            }
            else if (attempt == 2)
            {
                // topLeft→bottomLeft points down the mark's side. With a half step of 1.8,
                // (100,50) becomes (100,48.2).
                Vector3d toMoveMt = (bottomLeftP - topLeftP).GetNormal();
                toMoveMt = toMoveMt * (scAfterRotateMTFactorY / 2);
                finalVector = oldInsertPoint + toMoveMt;
                movedPoint = finalVector;
                return;
            }
            else if (attempt == 3)
            {
                // Shift 3 produces the same point as shift 2.
                Vector3d toMoveMt = (bottomLeftP - topLeftP).GetNormal();
                toMoveMt = toMoveMt * (scAfterRotateMTFactorY / 2);
                finalVector = oldInsertPoint + toMoveMt;
                movedPoint = finalVector;
                return;
            }
            else if (attempt == 4)
            {
                // Subtracting the leftward vector moves right by a full step. (100,50) becomes
                // (128,50).
                Vector3d toMoveMt = (bottomLeftP - bottomRightP).GetNormal();
                toMoveMt = toMoveMt * scAfterRotateMTFactorX;
                finalVector = oldInsertPoint - toMoveMt;
                movedPoint = finalVector;
                return;
            }
            else if (attempt == 5)
            {
                // Subtracting the downward vector moves up by a half step. (100,50) becomes
                // (100,51.8).
                Vector3d toMoveMt = (bottomLeftP - topLeftP).GetNormal();
                toMoveMt = toMoveMt * (scAfterRotateMTFactorY / 2);
                finalVector = oldInsertPoint - toMoveMt;
                movedPoint = finalVector;
                return;
            }
            else if (attempt == 6)
            {
                // The first time shift 6 meets a mark that is not red, it moves up by a half step
                // and marks it red. For MTEXT the red color is written to the database entity. For
                // TEXT it lands on the copy only.
                if(mText.Color != red)
                {
                    Vector3d toMoveMt = (bottomLeftP - topLeftP).GetNormal();
                    toMoveMt = toMoveMt * (scAfterRotateMTFactorY / 2);
                    finalVector = oldInsertPoint - toMoveMt;
                    movedPoint = finalVector;
                    mText.Color = red;
                    // attempt is a by-value parameter, so this assignment does not reach the
                    // caller.
                    attempt = 9;
                    return;
                }
            }
            // This is reached for shift numbers outside 1–6, and for shift 6 on a mark that is
            // already red. A red mark gets back its original insert point. Otherwise movedPoint
            // stays at (0,0,0).
            if (mText.Color == red)
            {
                movedPoint = oldInsertPoint;
                return;
            }
            
        }



        /// <summary>
        /// Uses the same shift rules as the overload above but writes the result into the mark
        /// itself. Step 6 gives up: it puts the mark back at markStartPoint, colors the mark and
        /// its point red, moves both to invisibleLayerName, and sets go to 10 through the ref
        /// parameter.
        /// </summary>
        public static void MoveMt(ObjectId id, double dxPointMark, double dyPointMark, Point3d topLeftP, Point3d topRightP, Point3d bottomRightP, Point3d bottomLeftP, ref int go, double markMMtHeight, double markMMtWeight, string invisibleLayerName, Point3d markStartPoint, ObjectId marksPointId)
        {
            // Both variables start as placeholders. The branch for the mark's actual DXF type
            // replaces one of them with the database entity, and only that one is written at the
            // end.
            MText mText = new MText();
            DBText dBText = new DBText();
            DBObject obj = id.GetObject(OpenMode.ForWrite);
            Color red = Color.FromColorIndex(ColorMethod.ByAci, 1);

            Point3d oldInsertPoint = new Point3d();
            if (obj.ObjectId.ObjectClass.DxfName == "TEXT")
            {
                dBText = obj as DBText;
                // For TEXT the MText copy is filled but the final write goes to dBText, so the
                // copy has no effect on the drawing.
                mText.Contents = dBText.TextString;
                mText.Height = dBText.Height;
                mText.TextStyleId = dBText.TextStyleId;
                mText.Rotation = dBText.Rotation;
                mText.Color = dBText.Color;
                oldInsertPoint = dBText.Position;
            }
            else if (obj.ObjectId.ObjectClass.DxfName == "MTEXT")
            {
                mText = obj as MText;
                oldInsertPoint = mText.Location;
            }
            
            // If go is not 1–6, finalVector keeps this default and the mark is written to (0,0,0)
            // at the end.
            Point3d finalVector = new Point3d();
            // This is the same step arithmetic as the other overload: width or height plus twice
            // the offset. Half of the Y step is used for vertical shifts.
            double scAfterRotateMTFactorX = dxPointMark * 2 + markMMtWeight;
            double scAfterRotateMTFactorY = dyPointMark * 2 + markMMtHeight;


            if (go == 1)
            {
                Vector3d toMoveMt = (bottomLeftP - bottomRightP).GetNormal();
                toMoveMt = toMoveMt * scAfterRotateMTFactorX;
                finalVector = oldInsertPoint + toMoveMt;
            }
            else if (go == 2)
            {
                Vector3d toMoveMt = (bottomLeftP - topLeftP).GetNormal();
                toMoveMt = toMoveMt * (scAfterRotateMTFactorY / 2);
                finalVector = oldInsertPoint + toMoveMt;
            }
            else if (go == 3)
            {
                Vector3d toMoveMt = (bottomLeftP - topLeftP).GetNormal();
                toMoveMt = toMoveMt * (scAfterRotateMTFactorY / 2);
                finalVector = oldInsertPoint + toMoveMt;
            }

            else if (go == 4)
            {
                Vector3d toMoveMt = (bottomLeftP - bottomRightP).GetNormal();
                toMoveMt = toMoveMt * scAfterRotateMTFactorX;
                finalVector = oldInsertPoint - toMoveMt;
            }

            else if (go == 5)
            {
                Vector3d toMoveMt = (bottomLeftP - topLeftP).GetNormal();
                toMoveMt = toMoveMt * (scAfterRotateMTFactorY / 2);
                finalVector = oldInsertPoint - toMoveMt;
            }
            else if (go == 6)
            {
                // Giving up returns the mark to the position it had before any shifting.
                finalVector = markStartPoint;
                // A null id means no point entity is associated with the mark. Then only the mark
                // itself is recolored and moved to the other layer.
                if (!marksPointId.IsNull)
                {
                    Entity point = (Entity)marksPointId.GetObject(OpenMode.ForWrite);
                    point.Color = red;
                    point.Layer = invisibleLayerName;
                }

                if (obj.ObjectId.ObjectClass.DxfName == "MTEXT")
                {
                    mText.Color = red;
                    mText.Layer = invisibleLayerName;
                    // 10 is the same value the intersectWithSomethingCheck overloads return for a
                    // free position, so the caller gets an ending code it already handles.
                    go = 10;
                }
                else if (obj.ObjectId.ObjectClass.DxfName == "TEXT")
                {
                    dBText.Color = red;
                    dBText.Layer = invisibleLayerName;
                    go = 10;
                }
            }

            // The computed point is written back according to the DXF type, Location for MTEXT and
            // Position for TEXT. Any other type leaves the entity untouched.
            if (obj.ObjectId.ObjectClass.DxfName == "MTEXT")
                mText.Location = finalVector;
            else if (obj.ObjectId.ObjectClass.DxfName == "TEXT")
                dBText.Position = finalVector;
        }


        /// <summary>
        /// Windows message filter that catches the Escape key during message pumping and sets
        /// bCanceled. A caller can install it and poll the flag to stop a long loop.
        /// </summary>
        public class MyMessageFilter
    : System.Windows.Forms.IMessageFilter
        {
            /// <summary>
            /// These are the standard Windows message codes for key press and key release.
            /// </summary>
            public const int WM_KEYDOWN = 0x0100;
            public const int WM_KEYUP = 0x0101;
            /// <summary>
            /// Set on the first Escape and never cleared inside the filter. A caller reusing the
            /// instance must reset it.
            /// </summary>
            public bool bCanceled;

            public bool PreFilterMessage(ref System.Windows.Forms.Message m)
            {
                if ((m.Msg == WM_KEYDOWN || m.Msg == WM_KEYUP))
                {
                    // The low 16 bits of WParam hold the virtual-key code. Returning true consumes
                    // both the press and the release, so Escape does not reach the rest of the
                    // application while the filter is active.
                    if ((((Int32)m.WParam) & 0xFFFF) == (int)System.Windows.Forms.Keys.Escape) // вернуть true если ESC
                    {
                        bCanceled = true;
                        return true;
                    }
                }

                return false; // вернуть false для продолжения обработки сообщения
            }
        }
        /// <summary>
        /// Asks for a sample mark, then a sample point or block. If the first prompt is not
        /// confirmed, both results are set to null. If only the second fails, the mark result is
        /// kept and the point result is null. Callers must test both for null before use.
        /// </summary>
        public static void MarkAndPointSelection(out PromptEntityResult exampleOfMarkSelection, out PromptEntityResult exampleOfPointSelection)
        {
            PromptEntityOptions markRes = new PromptEntityOptions("\nВыберите пример отметки (Текст или Мтекст)");
            markRes.SetRejectMessage("Это не Текст и не Мтекст");
            // With exact matching set to true, only MText and DBText themselves are accepted, not
            // classes derived from them.
            markRes.AddAllowedClass(typeof(MText), true);
            markRes.AddAllowedClass(typeof(DBText), true);
            // Objects on locked layers are rejected at the prompt.
            markRes.AllowObjectOnLockedLayer = false;
            exampleOfMarkSelection = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(markRes);
            PromptStatus promptStatus = exampleOfMarkSelection.Status;
            if (promptStatus != PromptStatus.OK)
            {
                exampleOfMarkSelection = null;
                exampleOfPointSelection = null;
                return;
            }


            PromptEntityOptions pointRes = new PromptEntityOptions("\nВыберите точку/блок точки, к которому относится отметка");
            pointRes.SetRejectMessage("Это не точка и не блок");
            // The second pick accepts only exact DBPoint or BlockReference objects.
            pointRes.AddAllowedClass(typeof(DBPoint), true);
            pointRes.AddAllowedClass(typeof(BlockReference), true);
            pointRes.AllowObjectOnLockedLayer = false;
            exampleOfPointSelection = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(pointRes);
            if (exampleOfPointSelection.Status != PromptStatus.OK)
            {
                exampleOfPointSelection = null;
                return;
            }
        }

        /// <summary>
        /// Reads layer, DXF name, color, base point, text and style from the sample mark, and
        /// layer, DXF name, color, position and block name from the sample point. Before any branch
        /// runs, every output is given a default: layer "0", empty strings, the origin, and a
        /// single space for the block name. Both samples are opened for write because the mark's
        /// attachment or justification is changed in place.
        /// </summary>
        public static void MarkAndPointPropCreate(Teigha.DatabaseServices.Transaction trans, PromptEntityResult exampleOfMarkSelection, PromptEntityResult exampleOfPointSelection, out string markLayerName, out string markDxfName, out Color markColor, out Point3d markBasePoint, out string markElevation, out string markStyleName, out string pointLayerName, out string pointDxfName, out Color pointColor, out Point3d pointBasePoint, out string pointBasePointBlockName)
        {
            DBObject ex1Obj = exampleOfMarkSelection.ObjectId.GetObject(OpenMode.ForWrite);
            DBObject ex2Obj = exampleOfPointSelection.ObjectId.GetObject(OpenMode.ForWrite);
            markLayerName = "0"; markDxfName = ""; markColor = new Color(); markBasePoint = new Point3d(0, 0, 0); markElevation = ""; markStyleName = "";
            pointDxfName = ""; pointColor = new Color(); pointBasePoint = new Point3d(0, 0, 0); pointLayerName = "0"; pointBasePointBlockName = " ";
            if (exampleOfMarkSelection.ObjectId.ObjectClass.DxfName == "MTEXT")
            {
                MText mtVal = ex1Obj as MText;
                markLayerName = mtVal.Layer;
                markDxfName = exampleOfMarkSelection.ObjectId.ObjectClass.DxfName;
                markColor = mtVal.Color;
                // The MTEXT sample is re-anchored bottom-left without moving it, so markBasePoint
                // is its lower-left corner. This change stays on the entity if the transaction
                // commits.
                mtVal.SetAttachmentMovingLocation(AttachmentPoint.BottomLeft);
                markBasePoint = mtVal.Location;
                // Contents is the raw MTEXT string, formatting codes included. That raw string is
                // what gets stored as the elevation text.
                markElevation = mtVal.Contents;
                markStyleName = mtVal.TextStyleName;
            }
            else if (exampleOfMarkSelection.ObjectId.ObjectClass.DxfName == "TEXT")
            {
                DBText dbtVal = ex1Obj as DBText;
                markLayerName = dbtVal.Layer;
                markDxfName = exampleOfMarkSelection.ObjectId.ObjectClass.DxfName;
                markColor = dbtVal.Color;
                // Setting the justification to left modifies the sample text itself. It is not
                // restored afterwards.
                dbtVal.HorizontalMode = TextHorizontalMode.TextLeft;
                markElevation = dbtVal.TextString;
                markStyleName = dbtVal.TextStyleName;
                double r = dbtVal.Rotation;
                // The base point is the lower-left of the glyph bounds taken at rotation 0, so it
                // can sit below Position when characters have descenders. Rotation is restored
                // right after.
                if (r == 0)
                {
                    markBasePoint = dbtVal.Bounds.Value.MinPoint;
                }
                else
                {
                    dbtVal.Rotation = 0;
                    markBasePoint = dbtVal.Bounds.Value.MinPoint;
                    dbtVal.Rotation = r;
                }
            }

            if (exampleOfPointSelection.ObjectId.ObjectClass.DxfName == "POINT")
            {
                DBPoint dbpVal = ex2Obj as DBPoint;
                pointLayerName = dbpVal.Layer;
                pointDxfName = exampleOfPointSelection.ObjectId.ObjectClass.DxfName;
                pointColor = dbpVal.Color;
                // A DBPoint's base point is simply its Position. Its block name keeps the
                // single-space default.
                pointBasePoint = dbpVal.Position;
            }
            else if (exampleOfPointSelection.ObjectId.ObjectClass.DxfName == "INSERT")
            {
                BlockReference brVal = ex2Obj as BlockReference;
                pointLayerName = brVal.Layer;
                pointDxfName = exampleOfPointSelection.ObjectId.ObjectClass.DxfName;
                pointColor = brVal.Color;
                pointBasePoint = brVal.Position;
                // For a block reference, Name gives the name of the block it references. That name
                // is stored so later selections can filter by it.
                pointBasePointBlockName = brVal.Name;
            }
        }


        /// <summary>
        /// Takes a user-picked sample text and stores its type, color, height, layer and style in
        /// the single BuildingSpecifications row. The color goes into CadColors row 5, which is
        /// then linked to the row. All reads go through ObjectId.GetObject, which needs the
        /// caller's open transaction.
        /// </summary>
        public static void ChooseBuildingSpecificationExample(Teigha.DatabaseServices.Transaction tr)
        {
            using (AldeNia.WPFPallete.Data.ApplicationContext db = new AldeNia.WPFPallete.Data.ApplicationContext())
            {
                PromptEntityResult textExample = null;
                DBObject textObject = null;
                // Only the first row is used. When the table is empty, a new row is built and
                // saved instead.
                var buildSpec = db.BuildingSpecificationsSet.FirstOrDefault();
                if (buildSpec == null)
                    buildSpec = new AldeNia.WPFPallete.Model.GeTRaModel.BuildingSpecifications();

                GetSomeTitleTextOrMtext("Выберите пример подписи характеристики строения. Текст или Мтекст", out textExample);
                // When the user cancels, the method returns before any change is saved.
                if (textExample.Status != PromptStatus.OK)
                    return;
                textObject = textExample.ObjectId.GetObject(OpenMode.ForRead);



                string bfcColorName = "";
                Color cadColor = new Color();
                if (textExample.ObjectId.ObjectClass.DxfName == "TEXT")
                {
                    DBText text = textObject as DBText;
                    buildSpec.Type = "TEXT";
                    cadColor = text.Color;
                    // TEXT uses Height. The MTEXT branch uses the nominal TextHeight, not the
                    // measured ActualHeight.
                    buildSpec.Height = text.Height;
                    buildSpec.Layer = text.Layer;
                    buildSpec.TextStyleName = text.TextStyleName;
                }
                else if (textExample.ObjectId.ObjectClass.DxfName == "MTEXT")
                {
                    MText mText = textObject as MText;
                    buildSpec.Type = "MTEXT";
                    cadColor = mText.Color;
                    buildSpec.Height = mText.TextHeight;
                    buildSpec.Layer = mText.Layer;
                    buildSpec.TextStyleName = mText.TextStyleName;
                }
                // The display name is computed first and then written, together with the RGB and
                // ACI values, into CadColors row 5. That row must already exist for the values to
                // be stored.
                bfcColorName = CadColorNameRussification(cadColor);
                CadColorUpdateByColor(db, cadColor, bfcColorName, 5);
                // Row 5 is read back after its update so the link points at the updated color row.
                buildSpec.Color = db.CadColorsSet.FirstOrDefault(m => m.Id == 5);
                // The same Update call is used whether the row came from the table or was built
                // above. SaveChanges then stores both the row and its color link.
                db.BuildingSpecificationsSet.Update(buildSpec);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Follows the same steps as ChooseBuildingSpecificationExample but fills the
        /// BuildDescriptions row and uses CadColors row 4.
        /// </summary>
        public static void ChooseBuildingDescriptionExample(Teigha.DatabaseServices.Transaction tr)
        {
            using (AldeNia.WPFPallete.Data.ApplicationContext db = new AldeNia.WPFPallete.Data.ApplicationContext())
            {
                PromptEntityResult textExample = null;
                var buildDescr = db.BuildDescriptionsSet.FirstOrDefault();
                DBObject textObject = null;
                if (buildDescr == null)
                    buildDescr = new AldeNia.WPFPallete.Model.GeTRaModel.BuildDescriptions();

                GetSomeTitleTextOrMtext("Выберите пример подписи описания строения. Текст или Мтекст", out textExample);
                if (textExample.Status != PromptStatus.OK)
                    return;
                textObject = textExample.ObjectId.GetObject(OpenMode.ForRead);
                string bfcColorName = "";
                Color cadColor = new Color();
                if (textExample.ObjectId.ObjectClass.DxfName == "TEXT")
                {
                    DBText text = textObject as DBText;
                    buildDescr.Type = "TEXT";
                    cadColor = text.Color;
                    buildDescr.Height = text.Height;
                    buildDescr.Layer = text.Layer;
                    buildDescr.TextStyleName = text.TextStyleName;
                }
                else if (textExample.ObjectId.ObjectClass.DxfName == "MTEXT")
                {
                    MText mText = textObject as MText;
                    buildDescr.Type = "MTEXT";
                    cadColor = mText.Color;
                    buildDescr.Height = mText.TextHeight;
                    buildDescr.Layer = mText.Layer;
                    buildDescr.TextStyleName = mText.TextStyleName;
                }
                bfcColorName = CadColorNameRussification(cadColor);
                // Row 4 holds the building description's color. Each Choose… method writes a
                // different fixed CadColors id, so they do not overwrite each other.
                CadColorUpdateByColor(db, cadColor, bfcColorName, 4);
                buildDescr.Color = db.CadColorsSet.FirstOrDefault(m => m.Id == 4);
                db.BuildDescriptionsSet.Update(buildDescr);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Follows the same steps again, for the BuildNumbers row, with its color in CadColors row
        /// 6.
        /// </summary>
        public static void ChooseBuildingNumberExample(Teigha.DatabaseServices.Transaction tr)
        {
            using (AldeNia.WPFPallete.Data.ApplicationContext db = new AldeNia.WPFPallete.Data.ApplicationContext())
            {
                PromptEntityResult textExample = null;
                var buildNumb = db.BuildNumbersSet.FirstOrDefault();
                DBObject textObject = null;
                string bfcColorName = "";
                if (buildNumb == null)
                    buildNumb = new AldeNia.WPFPallete.Model.GeTRaModel.BuildNumbers();

                GetSomeTitleTextOrMtext("Выберите пример подписи номера дома. Текст или Мтекст", out textExample);
                if (textExample.Status != PromptStatus.OK)
                    return;
                textObject = textExample.ObjectId.GetObject(OpenMode.ForRead);
                Color cadColor = new Color();
                if (textExample.ObjectId.ObjectClass.DxfName == "TEXT")
                {
                    DBText text = textObject as DBText;
                    buildNumb.Type = "TEXT";
                    cadColor = text.Color;
                    buildNumb.Height = text.Height;
                    buildNumb.Layer = text.Layer;
                    buildNumb.TextStyleName = text.TextStyleName;
                }
                else if (textExample.ObjectId.ObjectClass.DxfName == "MTEXT")
                {
                    MText mText = textObject as MText;
                    buildNumb.Type = "MTEXT";
                    cadColor = mText.Color;
                    buildNumb.Height = mText.TextHeight;
                    buildNumb.Layer = mText.Layer;
                    buildNumb.TextStyleName = mText.TextStyleName;
                }
                bfcColorName = CadColorNameRussification(cadColor);
                // Row 6 is the building number's color slot.
                CadColorUpdateByColor(db, cadColor, bfcColorName, 6);
                buildNumb.Color = db.CadColorsSet.FirstOrDefault(m => m.Id == 6);
                db.BuildNumbersSet.Update(buildNumb);
                db.SaveChanges();
            }
        }

        //сбор подписей о строении
        public static void ChooseBuildingTextsExamples(Teigha.DatabaseServices.Transaction tr)
        {
            // The three prompts run in order and each saves on its own. Cancelling a later prompt
            // keeps whatever the earlier ones already stored.
            ChooseBuildingSpecificationExample(tr);
            ChooseBuildingDescriptionExample(tr);
            ChooseBuildingNumberExample(tr);
        }

        /// <summary>
        /// Stores layer, linetype, lineweight, linetype scale and color of a picked sample
        /// polyline. Unlike the other Choose… methods, the settings object comes from
        /// DataWorker.GetCasePoly rather than from this context's set. The color goes to CadColors
        /// row 7.
        /// </summary>
        public static void ChooseCasePolyExample(Teigha.DatabaseServices.Transaction tr)
        {
            using (AldeNia.WPFPallete.Data.ApplicationContext db = new AldeNia.WPFPallete.Data.ApplicationContext())
            {
                PromptEntityResult polyExample = null;
                var casePoly = AldeNia.WPFPallete.Model.DataWorker.GetCasePoly();
                string bfcColorName = "";
                // The polyline starts as a fresh, never-saved Polyline. Its color is what gets
                // recorded when no sample is taken from the drawing.
                Curve polyline = new Polyline();
                    
                GetSomePolyline("\nВыберите полилинию - пример контура футляра.", out polyExample);
                if (polyExample.Status != PromptStatus.OK)
                {
                    // When no sample is picked and settings already exist, the method returns
                    // without saving anything.
                    if (casePoly != null)
                        return;
                    else
                    {
                        casePoly.Layer = "0";
                        casePoly.CadColorID = 7;
                        casePoly.Linetype = "Continuous";
                        casePoly.LineWeight = "0.09";
                        casePoly.LinetypeScale = 1d;
                    }
                }
                else
                {
                    // The sample is read as a Curve, which is enough for every property copied
                    // here.
                    polyline = polyExample.ObjectId.GetObject(OpenMode.ForRead) as Curve;
                    casePoly.Layer = polyline.Layer;
                    casePoly.Linetype = polyline.Linetype;
                    // The special lineweights become text labels. Numeric ones are stored in
                    // hundredths of a millimeter and formatted with a dot decimal separator. For
                    // example, LineWeight025 has the value 25 and becomes "0.25", which matches
                    // the keys LineWeightFromStringConvert expects.
                    casePoly.LineWeight = polyline.LineWeight == LineWeight.ByBlock ? "ПоБлоку" : polyline.LineWeight == LineWeight.ByLayer ? "ПоСлою" : polyline.LineWeight == LineWeight.ByLineWeightDefault ? "По умолчанию"
                        : Math.Round((double)((int)polyline.LineWeight)/100,2).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                    casePoly.LinetypeScale = polyline.LinetypeScale;
                }
                // The color name and CadColors row 7 are updated from the sample polyline's color.
                bfcColorName = CadColorNameRussification(polyline.Color);
                CadColorUpdateByColor(db, polyline.Color, bfcColorName, 7);
                casePoly.Color = db.CadColorsSet.FirstOrDefault(m => m.Id == 7);


                // The settings object obtained outside this context is passed to Update here, so
                // this context saves it.
                db.CasePolysSet.Update(casePoly);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Stores a sample label's type, layer, color, height, style and linetype. For MTEXT it
        /// also stores background-fill settings. The label color goes to CadColors row 8 and the
        /// background color to row 9.
        /// </summary>
        public static void ChooseCaseSpecExample(Teigha.DatabaseServices.Transaction tr)
        {
            using (AldeNia.WPFPallete.Data.ApplicationContext db = new AldeNia.WPFPallete.Data.ApplicationContext())
            {
                PromptEntityResult caseExample = null;
                var caseSpec = db.CaseSpecSet.FirstOrDefault();
                DBObject textObject = null;
                string bfcSpecColorName = "";
                string bfcBackgrColorName = "";
                if (caseSpec == null)
                    caseSpec = new AldeNia.WPFPallete.Model.GeTRaModel.CaseSpec();
                Color caseSpecColor = new Color();
                Color backgroundColor = new Color();
                GetSomeTitleTextOrMtext("\nВыберите пример подписи футляра. Текст или Мтекст", out caseExample);
                if (caseExample.Status != PromptStatus.OK)
                {
                    if (caseSpec != null)
                        return;
                    else
                    {
                        caseSpec.Type = "TEXT";
                        caseSpec.Layer = "0";
                        caseSpecColor = Color.FromRgb(255, 255, 255);
                        caseSpec.Height = 1;
                        caseSpec.TextStyleName = "Standard";
                        caseSpec.Linetype = "ByLayer";
                        caseSpec.BackgroundFill = false;
                        backgroundColor = Color.FromRgb(255, 255, 255);
                        caseSpec.BackgroundScaleFactor = 1;
                        caseSpec.UseBackgroundColor = false;
                    }
                    
                }
                else
                {
                    textObject = caseExample.ObjectId.GetObject(OpenMode.ForRead);
                    if (caseExample.ObjectId.ObjectClass.DxfName == "TEXT")
                    {
                        DBText textVal = textObject as DBText;
                        caseSpec.Type = "TEXT";
                        caseSpec.Layer = textVal.Layer;
                        caseSpecColor = textVal.Color;
                        caseSpec.Height = textVal.Height;
                        caseSpec.TextStyleName = textVal.TextStyleName;
                        // TEXT has no background fill, so fill is recorded as off, with scale 1
                        // and a white background color.
                        caseSpec.Linetype = textVal.Linetype;
                        caseSpec.BackgroundFill = false;
                        backgroundColor = Color.FromRgb(255, 255, 255);
                        caseSpec.BackgroundScaleFactor = 1;
                        caseSpec.UseBackgroundColor = false;
                    }
                    else if (caseExample.ObjectId.ObjectClass.DxfName == "MTEXT")
                    {
                        MText textVal = textObject as MText;
                        caseSpec.Type = "MTEXT";
                        caseSpec.Layer = textVal.Layer;
                        caseSpecColor = textVal.Color;
                        caseSpec.Height = textVal.TextHeight;
                        caseSpec.TextStyleName = textVal.TextStyleName;
                        caseSpec.Linetype = textVal.Linetype;
                        caseSpec.BackgroundFill = textVal.BackgroundFill;
                        // Scale and the drawing-background flag are copied only when fill is on.
                        // Otherwise they keep the row's earlier values.
                        if (caseSpec.BackgroundFill == true)
                        {
                            caseSpec.BackgroundScaleFactor = textVal.BackgroundScaleFactor;
                            caseSpec.UseBackgroundColor = textVal.UseBackgroundColor;
                            // An explicit fill color is read only when the text does not use the
                            // drawing background color. Otherwise backgroundColor stays a default
                            // Color.
                            if (caseSpec.UseBackgroundColor == false)
                            {
                                backgroundColor = textVal.BackgroundFillColor;
                            }
                        }
                    }
                }
                // Both colors are translated and written into their fixed rows, 8 and 9, before
                // those rows are linked to the settings row.
                bfcSpecColorName = CadColorNameRussification(caseSpecColor);
                bfcBackgrColorName = CadColorNameRussification(backgroundColor);
                CadColorUpdateByColor(db, caseSpecColor, bfcSpecColorName, 8);
                CadColorUpdateByColor(db, backgroundColor, bfcBackgrColorName, 9);
                caseSpec.Color = db.CadColorsSet.FirstOrDefault(m => m.Id == 8);
                caseSpec.BackgroundFillColor = db.CadColorsSet.FirstOrDefault(m => m.Id == 9);

                db.CaseSpecSet.Update(caseSpec);
                db.SaveChanges();
            }
        }

        //сбор подписей, контура о футляре
        public static void ChooseCaseExamples(Teigha.DatabaseServices.Transaction tr)
        {
            // The outline sample is asked for first, then the label sample. Each saves
            // independently.
            ChooseCasePolyExample(tr);
            ChooseCaseSpecExample(tr);
        }


        public static Teigha.DatabaseServices.LineWeight LineWeightFromStringConvert(string lineWeightString)
        {
            /*
             0.00 0
             0.05 5
             0.09 9
             0.13 13
             0.15 15
             0.18 18
             0.20 20
             0.25 25
             0.30 30
             0.35 35
             0.40 40
             0.50 50
             0.53 53
             0.60 60
             0.70 70
             0.80 80
             0.90 90
             1.00 100
             1.06 106
             1.20 120
             1.40 140
             1.58 158
             2.00 200
             2.11 211
             */
            LineWeight lineWeight = LineWeight.LineWeight000;
                // Turns the labels written by ChooseCasePolyExample back into LineWeight values.
                // Matching is exact, so "0.3" does not match "0.30". Any unmatched string returns
                // LineWeight000.
                if(lineWeightString == "ПоБлоку")
                    lineWeight = LineWeight.ByBlock;
                else if(lineWeightString == "ПоСлою")
                    lineWeight = LineWeight.ByLayer;
                else if (lineWeightString == "По умолчанию")
                    lineWeight = LineWeight.ByLineWeightDefault;
                else if (lineWeightString == "0.00")
                    lineWeight = LineWeight.LineWeight000;
                else if (lineWeightString == "0.05")
                    lineWeight = LineWeight.LineWeight005;
                else if (lineWeightString == "0.09")
                    lineWeight = LineWeight.LineWeight009;
                else if (lineWeightString == "0.13")
                    lineWeight = LineWeight.LineWeight013;
                else if (lineWeightString == "0.15")
                    lineWeight = LineWeight.LineWeight015;
                else if (lineWeightString == "0.18")
                    lineWeight = LineWeight.LineWeight018;
                else if (lineWeightString == "0.20")
                    lineWeight = LineWeight.LineWeight020;
                else if (lineWeightString == "0.25")
                    lineWeight = LineWeight.LineWeight025;
                else if (lineWeightString == "0.30")
                    lineWeight = LineWeight.LineWeight030;
                else if (lineWeightString == "0.35")
                    lineWeight = LineWeight.LineWeight035;
                else if (lineWeightString == "0.40")
                    lineWeight = LineWeight.LineWeight040;
                else if (lineWeightString == "0.50")
                    lineWeight = LineWeight.LineWeight050;
                else if (lineWeightString == "0.53")
                    lineWeight = LineWeight.LineWeight053;
                else if (lineWeightString == "0.60")
                    lineWeight = LineWeight.LineWeight060;
                else if (lineWeightString == "0.70")
                    lineWeight = LineWeight.LineWeight070;
                else if (lineWeightString == "0.80")
                    lineWeight = LineWeight.LineWeight080;
                else if (lineWeightString == "0.90")
                    lineWeight = LineWeight.LineWeight090;
                else if (lineWeightString == "1.00")
                    lineWeight = LineWeight.LineWeight100;
                else if (lineWeightString == "1.06")
                    lineWeight = LineWeight.LineWeight106;
                else if (lineWeightString == "1.20")
                    lineWeight = LineWeight.LineWeight120;
                else if (lineWeightString == "1.40")
                    lineWeight = LineWeight.LineWeight140;
                else if (lineWeightString == "1.58")
                    lineWeight = LineWeight.LineWeight158;
                else if (lineWeightString == "2.00")
                    lineWeight = LineWeight.LineWeight200;
                else if (lineWeightString == "2.11")
                    lineWeight = LineWeight.LineWeight211;
            
                return lineWeight;
        }

        /// <summary>
        /// Saves the sample mark and sample point properties collected by MarkAndPointPropCreate.
        /// Their colors go into CadColors rows 2 and 3 first, then into the single Mark and Point
        /// rows, which link to those color rows.
        /// </summary>
        public static void AddMarkAndPointToDB(AldeNia.WPFPallete.Data.ApplicationContext db, string markDxfName, string markLayerName, Color markColor, string markStyleName, string pointDxfName, string pointLayerName, Color pointColor, string pointBasePointBlockName, Point3d markBasePoint, string markElevation, Point3d pointBasePoint)
        {

            string markColorName = "";
            string pointColorName = "";
            //заведуем свойства в словарь кадастровой ведомости:
            markColorName = CadColorNameRussification(markColor);
            pointColorName = CadColorNameRussification(pointColor);
            // Each CadColorUpdateByColor call runs its own SaveChanges, so the color rows are
            // stored before the mark and point rows are touched.
            CadColorUpdateByColor(db, markColor,markColorName,2);
            CadColorUpdateByColor(db, pointColor, pointColorName,3);
            var mark = db.MarkSet.FirstOrDefault();
            if (mark == null)
                mark = new AldeNia.WPFPallete.Model.GeTRaModel.Mark();
            var point = db.PointSet.FirstOrDefault();
            if (point == null)
                point = new AldeNia.WPFPallete.Model.GeTRaModel.Point();
            mark.Type = markDxfName;
            mark.Layer = markLayerName;
            mark.TextStyleName = markStyleName;
            mark.Color = db.CadColorsSet.FirstOrDefault(m=>m.Id==2);
            mark.MarkElevation = markElevation;
            // The 3D base point is stored as three separate numeric fields.
            mark.X = markBasePoint.X;
            mark.Y = markBasePoint.Y;
            mark.Z = markBasePoint.Z;

            point.Type = pointDxfName;
            point.Layer = pointLayerName;
            // For a DBPoint sample this is the single-space default set by MarkAndPointPropCreate,
            // not a block name.
            point.BlockName = pointBasePointBlockName;
            point.Color = db.CadColorsSet.FirstOrDefault(m => m.Id == 3);
            point.X = pointBasePoint.X;
            point.Y = pointBasePoint.Y;
            point.Z = pointBasePoint.Z;

            db.MarkSet.Update(mark);
            db.PointSet.Update(point);

            // One SaveChanges stores both the mark row and the point row.
            db.SaveChanges();
        }

        //ФУНКЦИИ ВЫБОРА ПРИМЕРА ПОДПИСЕЙ
        public static string CadColorNameRussification(Color color)
        {
            // An ACI color takes its display name, such as "red" or a number. ByBlock, ByColor
            // (true RGB) and ByLayer get fixed labels. Any other method leaves the name empty.
            string colorName = string.Empty;
            if(color.ColorMethod == ColorMethod.ByAci)
            {
                colorName = color.ColorNameForDisplay;
            }
            else if(color.ColorMethod == ColorMethod.ByBlock)
            {
                colorName = "ПоБлоку";
            }
            else if (color.ColorMethod == ColorMethod.ByColor)
            {
                colorName = "ПоЦвету";
            }
            else if (color.ColorMethod == ColorMethod.ByLayer)
            {
                colorName = "ПоСлою";
            }
            // Standard ACI names or indices 1–9 and 250 are replaced by Russian color names. For
            // example, ACI 1, shown as "1" or "red", becomes the word for red. Any other index,
            // such as 30, keeps its numeric name.
            if (colorName == "1" || colorName == "red")
            {
                colorName = "Красный";
            }
            else if (colorName == "2" || colorName == "yellow")
            {
                colorName = "Жёлтый";
            }
            else if (colorName == "3" || colorName == "green")
            {
                colorName = "Зелёный";
            }
            else if (colorName == "4" || colorName == "cyan")
            {
                colorName = "Голубой";
            }
            else if (colorName == "5" || colorName == "blue")
            {
                colorName = "Синий";
            }
            else if (colorName == "6" || colorName == "magenta")
            {
                colorName = "Фиолетовый";
            }
            else if (colorName == "7" || colorName == "white")
            {
                colorName = "Белый";
            }
            else if (colorName == "8" || colorName == "grey")
            {
                colorName = "Тёмно-серый";
            }
            else if (colorName == "9")
            {
                colorName = "Серый";
            }
            else if (colorName == "250")
            {
                colorName = "Чёрный";
            }
            return colorName;
        }
        //process of filling the vedomost field, where 'Color' means CadColor - таблица словаря КВ
        public static void CadColorUpdateByColor(AldeNia.WPFPallete.Data.ApplicationContext db, Color color, string colorName, int cadColorId)
        {
            // Looks up the CadColors row with the given fixed id and overwrites its name, RGB and
            // ACI index. The row is saved immediately.
            var cadColor = db.CadColorsSet.FirstOrDefault(m => m.Id == cadColorId);
            if(cadColor != null)
            {
                cadColor.Name = colorName;
                cadColor.Red = color.Red;
                cadColor.Green = color.Green;
                cadColor.Blue = color.Blue;
                cadColor.IndexByAci = color.ColorIndex;
            }
            // Update and SaveChanges run even when no row with this id was found.
            db.CadColorsSet.Update(cadColor);
            db.SaveChanges();
        }
        public static void ChooseBlocksToHide()
        {
            // Block names of the picked references are collected, reduced to distinct values, and
            // any name not yet in BlockToHide is added there.
            List<string> blockList = new List<string>();
            // DXF group code 0 filters by entity type, so only block references can be selected.
            SelectionFilter filter = new SelectionFilter(new TypedValue[]
                {
                    new TypedValue(0,"INSERT")
                });

            PromptSelectionOptions pso = new PromptSelectionOptions();
            // Each selected object appears once in the selection result.
            pso.AllowDuplicates = false;

            pso.RejectObjectsOnLockedLayers = false;
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nВыберите блоки которые можно прятать в невидимый слой.");
            PromptSelectionResult psr = Application.DocumentManager.MdiActiveDocument.Editor.GetSelection(pso, filter);
            ObjectIdCollection toAddobjIds = new ObjectIdCollection();
            if (psr.Status == PromptStatus.OK)
            {
                foreach (ObjectId id in psr.Value.GetObjectIds())
                {
                    if (id.ObjectClass.DxfName == "INSERT")
                    {
                        // A short transaction is opened for each block only to read its name.
                        // Disposing it without Commit discards nothing, because nothing was
                        // changed.
                        using (Transaction objTr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                        {
                            var newBlockReference = id.GetObject(OpenMode.ForRead) as BlockReference;
                            blockList.Add(newBlockReference.Name);
                        }
                    }
                }
                // Five references to two different blocks give a list of two names.
                blockList = blockList.Distinct().ToList();
            }
            if (blockList.Count > 0)
            {
                using (AldeNia.WPFPallete.Data.ApplicationContext db = new AldeNia.WPFPallete.Data.ApplicationContext())
                {
                    foreach (var name in blockList)
                    {
                        // The name is checked against the table and saved one at a time, so each
                        // block name gets at most one row.
                        if (!db.BlockToHideSet.Any(el => el.Name == name))
                        {
                            AldeNia.WPFPallete.Model.GeTRaModel.BlockToHide block = new AldeNia.WPFPallete.Model.GeTRaModel.BlockToHide(name);
                            db.BlockToHideSet.Add(block);
                            db.SaveChanges();
                        }
                    }
                }
            }
        }

        //для текста
        public static double RotateAngleFix(double angle)
        {
            // Turns an angle so that text reads left to right. Angles whose cosine is negative are
            // flipped by π. For example, 200° gives 380° (the same direction as 20°), 150° gives
            // −30°, and 30° is unchanged.
            double sin = Math.Sin(angle);
            double cos = Math.Cos(angle);
            if (sin < 0 && cos > 0)
            {
                angle = angle + 0;
            }
            else if (sin > 0 && cos > 0)
            {
                angle = angle + 0;
            }
            else if (sin < 0 && cos < 0)
            {
                angle = angle + Math.PI;
            }
            else if (sin > 0 && cos < 0)
            {
                angle = angle - Math.PI;
            }
            else if(sin == 0)
            {
                // The sine is exactly 0 only for an angle of 0 itself. An angle of π has a tiny
                // positive sine in floating point, so it is handled by the subtraction above and
                // becomes about 0.
                angle = 0;
            }
            else
                angle = 0;

            return angle;
        }

        //для Перерасчёта условного номера в кадастровой ведомости
        public static double RotateAngleFixForCalbevan(double angle)
        {
            // Follows the same quadrant rules as RotateAngleFix, except that an angle with
            // positive sine and negative cosine gets π added instead of subtracted. For example,
            // 150° becomes 330° instead of −30°, so the result is not kept within one turn.
            double sin = Math.Sin(angle);
            double cos = Math.Cos(angle);
            if (sin < 0 && cos > 0)
            {
                angle = angle + 0;
            }
            else if (sin > 0 && cos > 0)
            {
                angle = angle + 0;
            }
            else if (sin < 0 && cos < 0)
            {
                angle = angle + Math.PI;
            }
            else if (sin > 0 && cos < 0)
            {
                angle = angle + Math.PI;
            }
            else if (sin == 0) 
            {
                angle = 0;
            }
            else if (sin == 1 || sin == -1)
            {
                angle = Math.PI/2;
            }
            else
                angle = 0;

            return angle;
        }

        public static Polyline3d StreetAxle3dPolyline()
        {
            // Collects picked points until the prompt ends with anything other than OK, for
            // example Escape, and then builds an open simple 3D polyline. The polyline is not
            // added to the drawing.
            Point3dCollection points = new Point3dCollection();
            Polyline3d polyline = new Polyline3d(); 

            PromptPointResult promRes;
            Point3d point;
            while (true)
            {
                promRes = Application.DocumentManager.MdiActiveDocument.Editor.GetPoint("\nУкажите точку на улице. Нажмите Esc если достаточно");
                if (promRes.Status != PromptStatus.OK)
                {
                    break;
                }
                // Z is kept, unlike in AxlePolyline.
                point = promRes.Value;
                points.Add(point);

            }
            polyline = new Polyline3d(Poly3dType.SimplePoly, points, false);


            return polyline;
        }

        public static Polyline AxlePolyline()
        {
            // Like StreetAxle3dPolyline, but it builds a planar lightweight polyline. Each picked
            // point's Z is dropped and the point is appended as a straight, zero-width vertex.
            Polyline polyline = new Polyline();

            PromptPointResult promRes;
            Point3d point;

            while (true)
            {
                promRes = Application.DocumentManager.MdiActiveDocument.Editor.GetPoint("\nУкажите точку по оси футляра. Нажмите Esc если достаточно");
                if (promRes.Status != PromptStatus.OK)
                {
                    break;
                }
                point = promRes.Value;
                Point2d planarPoint = new Point2d(point.X, point.Y);
                // Passing the current vertex count as the index appends the vertex at the end.
                // This preserves the pick order.
                polyline.AddVertexAt(polyline.NumberOfVertices, planarPoint, 0, 0, 0);
            }
            return polyline;
        }


        public static void CalculationAngleAndPointFromSegment2d(LineSegment2d takelineSegment2DHere, double offsetFromSegment, double objectHeight, out double angleBySegment, out Point3d pointInTheMidleOfSegment)
        {
            // Uses half the segment vector so the start point plus r lands on the midpoint.
            Vector2d r = takelineSegment2DHere.StartPoint.GetVectorTo(takelineSegment2DHere.MidPoint); //вектор из начала в середину сегмента
            Vector2d pr = r.GetPerpendicularVector().GetNormal(); //этот нормальный вектор смотрит из начала отрезка назад внутрь контура, а надо наружу, через середину отрезка

            // The perpendicular length is half the offset plus the object height. For an offset of
            // 2 and a height of 3, the point ends up 4 units from the midpoint.
            pr = pr * ((offsetFromSegment / 2) + objectHeight);// нормальный вектор от начала отрезка, начала координат
            Point2d l0 = takelineSegment2DHere.StartPoint + r; //перейдя в середину отрезка
            l0 = l0 + pr; //на отступ наружу от отрезка

            pointInTheMidleOfSegment = new Point3d(l0.X, l0.Y, 0); //это точка снаружи, в которую будет переведена подпись

            Point3d sp = new Point3d(takelineSegment2DHere.StartPoint.X, takelineSegment2DHere.StartPoint.Y, 0);
            Point3d ep = new Point3d(takelineSegment2DHere.EndPoint.X, takelineSegment2DHere.EndPoint.Y, 0);
            var liv = sp.GetVectorTo(ep);
            // Measuring from the segment to the X axis about −Z gives the segment's
            // counterclockwise angle from X. For example, (0,0)→(0,10) gives 90°. A segment
            // running right to left, such as (10,0)→(0,0), gives π, which RotateAngleFix turns
            // into about 0, so labels on either direction of the segment read the same way.
            double ab = liv.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis);

            angleBySegment = RotateAngleFix(ab);
        }
        /// <summary>
        /// Builds the frame of an MText from its measured size and rotation. The attachment is
        /// switched to bottom-left only for the measurement and is then put back with the original
        /// Location. The MText must therefore be open for write when its attachment is not already
        /// bottom-left.
        /// </summary>
        public static void RamObj(MText mMT, out Point3dCollection ramPoints)
        {
            // ActualHeight and ActualWidth are measured along the text's own axes, before
            // rotation.
            double markHeight = mMT.ActualHeight;
            double markWeight = mMT.ActualWidth;
            double rotateAngle = mMT.Rotation;
            Point3d basePoint = mMT.Location;

            AttachmentPoint attachmentPoint = mMT.Attachment;
            if(attachmentPoint != AttachmentPoint.BottomLeft)
            {
                mMT.SetAttachmentMovingLocation(AttachmentPoint.BottomLeft);
            }
            // After re-anchoring, Location is the lower-left corner, which serves both as the
            // pivot and as the fourth frame point.
            Point3d basePointML = mMT.Location;
            Point3d bottomRightP = new Point3d(basePointML.X + markWeight, basePointML.Y, basePointML.Z);
            Point3d topRightP = new Point3d(bottomRightP.X, bottomRightP.Y + markHeight, basePointML.Z);
            Point3d topLeftP = new Point3d(basePointML.X, basePointML.Y + markHeight, basePointML.Z);

            if (rotateAngle != 0)
            {
                // The three other corners are rotated about the lower-left corner, which stays
                // fixed.
                Matrix3d mx = Matrix3d.Rotation(rotateAngle, Vector3d.ZAxis, basePointML);
                bottomRightP = bottomRightP.TransformBy(mx);
                topRightP = topRightP.TransformBy(mx);
                topLeftP = topLeftP.TransformBy(mx);
            }

            // Attachment is restored first and then the saved Location is written, so the text
            // ends where it started.
            if (attachmentPoint != AttachmentPoint.BottomLeft)
            {
                mMT.Attachment = attachmentPoint;
                mMT.Location = basePoint;
            }
            ramPoints = new Point3dCollection();
            ramPoints.Add(topLeftP);
            ramPoints.Add(topRightP);
            ramPoints.Add(bottomRightP);
            ramPoints.Add(basePointML);
        }
        /// <summary>
        /// Builds the frame of a DBText. Width comes from its bounds measured at rotation 0, and
        /// height from Height with no padding. Fit-aligned text instead uses the distance to its
        /// alignment point as the width. The text must be open for write when it is rotated.
        /// </summary>
        public static void RamObj(DBText text, out Point3dCollection ramPoints)
        {
            Point3d bottomLeftP = new Point3d();
            Point3d bottomRightP = new Point3d();
            Point3d topRightP = new Point3d();
            Point3d topLeftP = new Point3d();

            double markWeight = 0.0;
            double rotateAngle = text.Rotation;
            double markHeight = text.Height;

            if (rotateAngle == 0)
            {
                try
                {
                    // Bounds has no value for some texts, and reading it then throws. In that case
                    // a fallback width of 3 is used.
                    markWeight = text.Bounds.Value.MaxPoint.X - text.Bounds.Value.MinPoint.X;
                }
                catch
                {
                    markWeight = 3;
                }
            }
            else
            {
                // Rotation is zeroed so the bounds measure the text line itself, and it is
                // restored right after.
                text.Rotation = 0;
                try
                {
                    markWeight = text.Bounds.Value.MaxPoint.X - text.Bounds.Value.MinPoint.X;
                }
                catch
                {
                    markWeight = 3;
                }
                text.Rotation = rotateAngle;
            }

            // Baseline-fit text stretches between Position and AlignmentPoint, so that span is
            // used as the width instead of the glyph bounds.
            if (text.VerticalMode == TextVerticalMode.TextBase && text.HorizontalMode == TextHorizontalMode.TextFit)
            {
                if (rotateAngle == 0)
                {
                    markWeight = text.AlignmentPoint.X - text.Position.X;
                }
                else
                {
                    text.Rotation = 0;
                    try
                    {
                        markWeight = text.AlignmentPoint.X - text.Position.X;
                    }
                    catch
                    {
                        markWeight = 3;
                    }
                    text.Rotation = rotateAngle;
                }

                bottomLeftP = new Point3d(text.Position.X, text.Position.Y, text.Position.Z);
                bottomRightP = new Point3d(bottomLeftP.X + markWeight, bottomLeftP.Y, bottomLeftP.Z);
                topRightP = new Point3d(bottomRightP.X, bottomRightP.Y + markHeight, bottomLeftP.Z);
                topLeftP = new Point3d(bottomLeftP.X, topRightP.Y, bottomLeftP.Z);
            }
            else
            {
                bottomLeftP = new Point3d(text.Position.X, text.Position.Y, text.Position.Z);
                bottomRightP = new Point3d(bottomLeftP.X + markWeight, bottomLeftP.Y, bottomLeftP.Z);
                topRightP = new Point3d(bottomRightP.X, bottomRightP.Y + markHeight, bottomLeftP.Z);
                topLeftP = new Point3d(bottomLeftP.X, topRightP.Y, bottomLeftP.Z);
            }
            // Rotation is applied about the lower-left corner after the box is built. For example,
            // Position (10,5), width 12, height 2.5 and 90° give bottom-right (10,17), top-right
            // (7.5,17) and top-left (7.5,5).
            if (rotateAngle != 0)
            {
                Matrix3d mx = Matrix3d.Rotation(rotateAngle, Vector3d.ZAxis, bottomLeftP);
                bottomLeftP = bottomLeftP.TransformBy(mx);
                bottomRightP = bottomRightP.TransformBy(mx);
                topRightP = topRightP.TransformBy(mx);
                topLeftP = topLeftP.TransformBy(mx);
            }
            ramPoints = new Point3dCollection();
            ramPoints.Add(topLeftP);
            ramPoints.Add(topRightP);
            ramPoints.Add(bottomRightP);
            ramPoints.Add(bottomLeftP);
        }
        /// <summary>
        /// Gives a point a fixed 0.3 by 0.3 square centered on it, aligned to world axes. Its size
        /// does not depend on how the point is displayed.
        /// </summary>
        public static void RamObj(DBPoint dBPoint, out Point3dCollection ramPoints)
        {
            Point3d basePoint = dBPoint.Position;
            Point3d leftBottomP = new Point3d(basePoint.X - 0.15, basePoint.Y - 0.15, basePoint.Z);
            Point3d leftTopP = new Point3d(basePoint.X - 0.15, basePoint.Y + 0.15, basePoint.Z);
            Point3d rightBottomP = new Point3d(basePoint.X + 0.15, basePoint.Y - 0.15, basePoint.Z);
            Point3d rightTopP = new Point3d(basePoint.X + 0.15, basePoint.Y + 0.15, basePoint.Z);
            ramPoints = new Point3dCollection();
            ramPoints.Add(leftTopP);
            ramPoints.Add(rightTopP);
            ramPoints.Add(rightBottomP);
            ramPoints.Add(leftBottomP);
        }
       /// <summary>
       /// Frames a block reference with a world-axis-aligned box from its extents. It tries the
       /// best-fit extents first and falls back to Bounds if that call throws.
       /// </summary>
       public static void RamObj(BlockReference block, out Point3dCollection ramPoints)
        {
            Point3d leftBottomP = new Point3d();
            Point3d rightBottomP = new Point3d();
            Point3d rightTopP = new Point3d();
            Point3d leftTopP = new Point3d();
            DBObjectCollection curveBlockObj = new DBObjectCollection();
            ramPoints = new Point3dCollection();
            try
            {
                leftBottomP = block.GeometryExtentsBestFit().MinPoint;
                rightTopP = block.GeometryExtentsBestFit().MaxPoint;

            }
            catch
            {
                leftBottomP = block.Bounds.Value.MinPoint;
                rightTopP = block.Bounds.Value.MaxPoint;
            }
            // The two remaining corners are built from the min and max points, keeping the
            // top-left, top-right, bottom-right, bottom-left order.
            rightBottomP = new Point3d(rightTopP.X, leftBottomP.Y, rightTopP.Z);
            leftTopP = new Point3d(leftBottomP.X, rightTopP.Y, leftBottomP.Z);
            ramPoints.Add(leftTopP);
            ramPoints.Add(rightTopP);
            ramPoints.Add(rightBottomP);
            ramPoints.Add(leftBottomP);
        }

        /// <summary>
        /// Reports whether a frame touches an entity. Curves are tested by true geometric
        /// intersection. Blocks and texts are tested by comparing their frames with
        /// BoundsIntersectCheckWithLineSegment2d. Points use an area test. Hatches are not tested
        /// and give false.
        /// </summary>
        public static bool EntitysBoundIntersectCheck(Point3dCollection ramPoints, Entity objectToIntersectionsCheck)
        {
            bool intersection = false; //изначально предполагаем,что пересечения нет

            // The frame becomes a polyline so it can be passed to IntersectWith. The default Plane
            // used below is the world XY plane.
            Polyline baseObject = new Polyline();
            Plane plain = new Plane();
            for (int ip = 0; ip < ramPoints.Count; ip++)
            {
                baseObject.AddVertexAt(ip, new Point2d(ramPoints[ip].X, ramPoints[ip].Y), 0, 0, 0);
            }

            Point3dCollection intersectPoints = new Point3dCollection(); //объявляем коллекцию, в которую положим точки пересечений

            if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "INSERT" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "POINT" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "TEXT" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "HATCH" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "MTEXT")
            { }
            else
            {
                // Passing zero for both graphics-system markers means whole-entity intersection.
                // Every crossing point is added to intersectPoints.
                baseObject.IntersectWith(objectToIntersectionsCheck, Intersect.OnBothOperands, plain,
                    intersectPoints, new System.IntPtr(0), new System.IntPtr(0));
            }

            if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName =="INSERT")
            {
                Point3dCollection friendRamPoints;
                RamObj(
                    (BlockReference)objectToIntersectionsCheck,
                    out friendRamPoints);
                // For blocks the result of the frame-to-frame test is returned directly, and the
                // curve result is not used.
                intersection = BoundsIntersectCheckWithLineSegment2d(ramPoints, friendRamPoints);
                return intersection;
            }
            else if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "TEXT")
            {
                Point3dCollection friendRamPoints;
                RamObj(
                    (DBText)objectToIntersectionsCheck,
                    out friendRamPoints);
                intersection = BoundsIntersectCheckWithLineSegment2d(ramPoints, friendRamPoints);
                return intersection;
            }
            else if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "MTEXT")
            {
                Point3dCollection friendRamPoints;
                RamObj(
                    (MText)objectToIntersectionsCheck,
                    out friendRamPoints);
                intersection = BoundsIntersectCheckWithLineSegment2d(ramPoints, friendRamPoints);
                return intersection;
            }
            else if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "POINT")
            {
                // Inside test: appending the point as an extra vertex cuts a notch into the frame
                // when the point is inside and adds a triangle when it is outside. For a unit
                // square frame, (0.5,0.5) gives area 0.75 and is counted as inside, while (−1,0.5)
                // gives 1.5 and is not.
                Point3d p = ((DBPoint)objectToIntersectionsCheck).Position;
                double oArea = ((Curve)baseObject).Area;
                baseObject.AddVertexAt(baseObject.NumberOfVertices, new Point2d(p.X, p.Y), 0, 0, 0);
                if (oArea >= ((Curve)baseObject).Area)
                    intersectPoints.Add(p);
            }


            // Any collected point, whether from curve crossings or from the point test, counts as
            // an intersection.
            if (intersectPoints.Count > 0)
            {
                intersection = true; // если точки имеются, значит есть и пересечение границы
            }
            return intersection;
        }

        /// <summary>
        /// Pure-arithmetic check for two four-corner frames. It returns true as soon as any edge of
        /// one frame strictly crosses any edge of the other. Only the first four points of each
        /// collection are read, and at least four are required. Touching, collinear overlap, and
        /// one frame lying wholly inside the other all give false, because no two edges properly
        /// cross.
        /// </summary>
        public static bool EntitysBoundIntersectCheckMathematicalVersion(Point3dCollection ramPoints, Point3dCollection objFencePoints)
        {
            double x1 = 0;
            double y1 = 0;
            double x2 = 0;
            double y2 = 0;

            double x3 = 0;
            double y3 = 0;
            double x4 = 0;
            double y4 = 0;
            for (int i = 0; i < 4; i++)
            {
                // Edge i runs from point i to point i+1. The fourth edge closes the loop back to
                // point 0.
                if (i < 3)
                {
                    x1 = ramPoints[i].X;
                    y1 = ramPoints[i].Y; ;
                    x2 = ramPoints[i + 1].X;
                    y2 = ramPoints[i + 1].Y;
                }
                else
                {
                    x1 = ramPoints[i].X;
                    y1 = ramPoints[i].Y; ;
                    x2 = ramPoints[0].X;
                    y2 = ramPoints[0].Y;
                }

                for (int j = 0; j < 4; j++)
                {
                    if (j < 3)
                    {
                        x3 = objFencePoints[j].X;
                        y3 = objFencePoints[j].Y;
                        x4 = objFencePoints[j + 1].X;
                        y4 = objFencePoints[j + 1].Y;
                    }
                    else
                    {
                        x3 = objFencePoints[j].X;
                        y3 = objFencePoints[j].Y;
                        x4 = objFencePoints[0].X;
                        y4 = objFencePoints[0].Y;
                    }

                    // http://en.wikipedia.org/wiki/Line_segment_intersection#Computing_intersections_of_line_segments
                    // Given two line segments A and B

                    // dA = (xA2 - xA1, yA2 - yA1)
                    // dB = (xB2 - xB1, yB2 - yB1)
                    double dxA = x2 - x1;
                    // Worked example: edge A (0,0)→(2,0) and edge B (1,−1)→(1,1) give c1=−2, c2=2,
                    // d1=2, d2=−2. Both products are negative, so the segments cross.
                    double dyA = y2 - y1;

                    double dxB = x4 - x3;
                    double dyB = y4 - y3;

                    // Points A1 and A2 on line A lie on either side of line B (and vice versa)
                    // that is, the cross products:

                    //(A1 - B1) × dB // (A2 - B1) × dB
                    //(B1 - A1) × dA // (B2 - A1) × dA

                    //Cross product is defined as: r × h = rx * hy - ry * hx
                    // the segments cross if both products have opposite signs

                    double c1 = (x1 - x3) * dyB - (y1 - y3) * dxB;
                    double c2 = (x2 - x3) * dyB - (y2 - y3) * dxB;

                    double d1 = (x3 - x1) * dyA - (y3 - y1) * dxA;
                    double d2 = (x4 - x1) * dyA - (y4 - y1) * dxA;

                    // only strict intersections are assumed, so a zero product means no intersection

                    if (c1 * c2 < 0 && d1 * d2 < 0) // check side test
                    {
                        // The method stops at the first crossing pair. The remaining edges are not
                        // examined.
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Checks overlap by area rather than only by edges. Curves are tested by intersecting the
        /// closed frame with them, and any crossing point or any exception counts as overlap.
        /// Blocks, texts and points are framed, both frames become regions, and a positive area of
        /// their common part means overlap, so containment is caught too. A region that cannot be
        /// created also counts as overlap.
        /// </summary>
        public static bool EntitysRegionBoundIntersectCheck(Point3dCollection ramPoints, Entity objectToIntersectionsCheck)
        {
            bool intersection = false; //изначально предполагаем,что пересечения нет
            Polyline baseObject = new Polyline();
            Plane plain = new Plane();
            Region baseObjectRegion = null;
            Region objectToIntersectionsCheckRegion = null;


            for (int ip = 0; ip < ramPoints.Count; ip++)
            {
                baseObject.AddVertexAt(ip, new Point2d(ramPoints[ip].X, ramPoints[ip].Y), 0, 0, 0);
            }
            // Closing the polyline is required for it to bound a region below.
            baseObject.Closed = (true);

            Point3dCollection intersectPoints = new Point3dCollection(); //объявляем коллекцию, в которую положим точки пересечений

            if (!(objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "INSERT" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "POINT" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "TEXT" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "HATCH" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "MTEXT"))
            {
                try
                {
                    baseObject.IntersectWith(objectToIntersectionsCheck, Intersect.OnBothOperands, plain,
                    intersectPoints, new System.IntPtr(0), new System.IntPtr(0));

                    if (intersectPoints.Count > 0)
                    {
                        intersection = true; // если точки имеются, значит есть и пересечение границы
                    }
                    return intersection;
                }
                catch
                {
                    // Any failure of the curve intersection is treated as an overlap, so the
                    // candidate position is rejected instead of accepted.
                    intersection = true;
                    return intersection;
                }

            }
            else if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "INSERT")
            {
                Polyline forRegion02 = new Polyline();
                DBObjectCollection baseCurves = new DBObjectCollection();
                DBObjectCollection rc2 = new DBObjectCollection();
                DBObjectCollection regionDBOCol = new DBObjectCollection();
                DBObjectCollection regionDBCol = new DBObjectCollection();
                Point3dCollection blockObjectPoints;
                RamObj(
                    (BlockReference)objectToIntersectionsCheck,
                    out blockObjectPoints);

                regionDBOCol.Add(baseObject);
                // CreateFromCurves builds regions from the closed frame polyline. The first region
                // returned is used as the base.
                baseCurves = Region.CreateFromCurves(regionDBOCol);
                if (baseCurves != null)
                    baseObjectRegion = (Region)baseCurves[0];
                else
                    return intersection = true;

                for (int ip = 0; ip < blockObjectPoints.Count; ip++)
                {
                    forRegion02.AddVertexAt(ip, new Point2d(blockObjectPoints[ip].X, blockObjectPoints[ip].Y), 0, 0, 0);
                }
                forRegion02.Closed = (true);
                regionDBCol.Add(forRegion02);
                // The other object's frame is turned into a second region the same way.
                rc2 = Region.CreateFromCurves(regionDBCol);
                if (rc2 != null)
                    objectToIntersectionsCheckRegion = (Region)rc2[0];
                else
                {
                    intersection = true;
                    return intersection;
                }
            }
            else if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "TEXT")
            {
                Polyline forRegion02 = new Polyline();
                DBObjectCollection baseCurves = new DBObjectCollection();
                DBObjectCollection rc2 = new DBObjectCollection();
                DBObjectCollection regionDBOCol = new DBObjectCollection();
                DBObjectCollection regionDBCol = new DBObjectCollection();
                Point3dCollection blockObjectPoints;
                RamObj(
                    (DBText)objectToIntersectionsCheck,
                    out blockObjectPoints);

                regionDBOCol.Add(baseObject);
                baseCurves = Region.CreateFromCurves(regionDBOCol);
                if (baseCurves != null)
                    baseObjectRegion = (Region)baseCurves[0];
                else
                    return intersection = true;

                for (int ip = 0; ip < blockObjectPoints.Count; ip++)
                {
                    forRegion02.AddVertexAt(ip, new Point2d(blockObjectPoints[ip].X, blockObjectPoints[ip].Y), 0, 0, 0);
                }
                forRegion02.Closed = (true);
                regionDBCol.Add(forRegion02);
                rc2 = Region.CreateFromCurves(regionDBCol);
                if (rc2 != null)
                    objectToIntersectionsCheckRegion = (Region)rc2[0];
                else
                {
                    intersection = true;
                    return intersection;
                }
            }
            else if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "MTEXT")
            {
                Polyline forRegion02 = new Polyline();
                DBObjectCollection baseCurves = new DBObjectCollection();
                DBObjectCollection rc2 = new DBObjectCollection();
                DBObjectCollection regionDBOCol = new DBObjectCollection();
                DBObjectCollection regionDBCol = new DBObjectCollection();
                Point3dCollection blockObjectPoints;
                RamObj(
                    (MText)objectToIntersectionsCheck,
                    out blockObjectPoints);

                regionDBOCol.Add(baseObject);
                baseCurves = Region.CreateFromCurves(regionDBOCol);
                if (baseCurves != null)
                    baseObjectRegion = (Region)baseCurves[0];
                else
                    return intersection = true;

                for (int ip = 0; ip < blockObjectPoints.Count; ip++)
                {
                    forRegion02.AddVertexAt(ip, new Point2d(blockObjectPoints[ip].X, blockObjectPoints[ip].Y), 0, 0, 0);
                }
                forRegion02.Closed = (true);
                regionDBCol.Add(forRegion02);
                rc2 = Region.CreateFromCurves(regionDBCol);
                if (rc2 != null)
                    objectToIntersectionsCheckRegion = (Region)rc2[0];
                else
                {
                    intersection = true;
                    return intersection;
                }
            }
            else if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "POINT")
            {
                Polyline forRegion02 = new Polyline();
                DBObjectCollection baseCurves = new DBObjectCollection();
                DBObjectCollection rc2 = new DBObjectCollection();
                DBObjectCollection regionDBOCol = new DBObjectCollection();
                DBObjectCollection regionDBCol = new DBObjectCollection();
                Point3dCollection blockObjectPoints;
                RamObj(
                    (DBPoint)objectToIntersectionsCheck,
                    out blockObjectPoints);

                regionDBOCol.Add(baseObject);
                baseCurves = Region.CreateFromCurves(regionDBOCol);
                if (baseCurves != null)
                    baseObjectRegion = (Region)baseCurves[0];
                else
                    return intersection = true;

                for (int ip = 0; ip < blockObjectPoints.Count; ip++)
                {
                    forRegion02.AddVertexAt(ip, new Point2d(blockObjectPoints[ip].X, blockObjectPoints[ip].Y), 0, 0, 0);
                }
                forRegion02.Closed = (true);
                regionDBCol.Add(forRegion02);
                rc2 = Region.CreateFromCurves(regionDBCol);
                if (rc2 != null)
                    objectToIntersectionsCheckRegion = (Region)rc2[0];
                else
                {
                    intersection = true;
                    return intersection;
                }
            }

            double areaOne = baseObjectRegion.Area;
            // The boolean intersection replaces baseObjectRegion with the common part of both
            // regions, so the area must be read before and after the call. For example, two 2×2
            // frames sharing a 1×2 strip give area 2 and count as overlap, while frames that only
            // touch along an edge give 0.
            baseObjectRegion.BooleanOperation(BooleanOperationType.BoolIntersect, objectToIntersectionsCheckRegion);
            double areaTwo = baseObjectRegion.Area;

            if (areaTwo > 0)
            {
                intersection = true;
                return intersection;
            }
            else
            {
                intersection = false;
                return intersection;
            }
        }

        //проверка пересечения при применении функции перерасчёта условных номеров
        public static bool EntitysIntersectCheck(Entity baseObjectToIntersectionsCheck, Entity objectToIntersectionsCheck, Point3dCollection baseObjectBoundPoints)
        {
            // Variant used when recomputing labels. Curves and multiline texts are intersected
            // with the base entity itself, not its frame. Blocks compare frames. Single-line texts
            // intersect the base frame polyline with the text's frame polyline. Points use the
            // same area test as EntitysBoundIntersectCheck. Hatches give false.
            bool intersection = false; //изначально предполагаем,что пересечения нет
            Point3dCollection intersectPoints = new Point3dCollection(); //объявляем коллекцию, в которую положим точки пересечений
            if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "INSERT" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "HATCH" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "POINT" || objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "TEXT")
            { }
            else
            {
                // For anything not excluded above, including MTEXT, the base entity's real
                // geometry is intersected with the other entity.
                baseObjectToIntersectionsCheck.IntersectWith(objectToIntersectionsCheck, Intersect.OnBothOperands,
                    new Plane(), intersectPoints, new System.IntPtr(0), new System.IntPtr(0));
            }

            if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "INSERT")
            {
                Point3dCollection blockObjectPoints;
                RamObj(
                    (BlockReference)objectToIntersectionsCheck,
                    out blockObjectPoints);
                intersection = BoundsIntersectCheckWithLineSegment2d(baseObjectBoundPoints, blockObjectPoints);
                return intersection;
            }
            else if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "TEXT")
            {
                Polyline baseObject = new Polyline();
                for (int ip = 0; ip < baseObjectBoundPoints.Count; ip++)
                {
                    baseObject.AddVertexAt(ip, new Point2d(baseObjectBoundPoints[ip].X, baseObjectBoundPoints[ip].Y), 0, 0, 0);
                }
                Point3dCollection textBoundPointsCollection;
                RamObj(
                    (DBText)objectToIntersectionsCheck, out textBoundPointsCollection);
                Polyline textBoundObject = new Polyline();
                for (int ip = 0; ip < textBoundPointsCollection.Count; ip++)
                {
                    textBoundObject.AddVertexAt(ip, new Point2d(textBoundPointsCollection[ip].X, textBoundPointsCollection[ip].Y), 0, 0, 0);
                }
                // Both frame polylines are built open from their four corners, and their crossing
                // points are collected.
                baseObject.IntersectWith(textBoundObject, Intersect.OnBothOperands, new Plane(),
                    intersectPoints, new System.IntPtr(0), new System.IntPtr(0));
            }
            else if (objectToIntersectionsCheck.ObjectId.ObjectClass.DxfName == "POINT")
            {
                Polyline baseObject = new Polyline();
                for (int ip = 0; ip < baseObjectBoundPoints.Count; ip++)
                {
                    baseObject.AddVertexAt(ip, new Point2d(baseObjectBoundPoints[ip].X, baseObjectBoundPoints[ip].Y), 0, 0, 0);
                }
                Point3d p = ((DBPoint)objectToIntersectionsCheck).Position;
                double oArea = ((Curve)baseObject).Area;
                // This is the same notch-or-triangle area comparison as in
                // EntitysBoundIntersectCheck: an area that does not grow puts the point inside the
                // frame.
                baseObject.AddVertexAt(baseObject.NumberOfVertices, new Point2d(p.X, p.Y), 0, 0, 0);
                if (oArea >= ((Curve)baseObject).Area)
                    intersectPoints.Add(p);
            }


            if (intersectPoints.Count > 0)
            {
                intersection = true; // если точки имеются, значит есть и пересечение границы
            }


            return intersection;
        }

        //BoundsIntersectCheckWithLineSegment2d проверка пересечения отрезков, чтоб,если есть под точку, не положить
        public static bool BoundsIntersectCheckWithLineSegment2d(Point3dCollection boundPoints,
            Point3dCollection boundPoints2)
        {
            // Compares two four-corner frames in two passes. First, any edge of one meeting any
            // edge of the other, touching included, gives true. If nothing met, rays cast along
            // each edge test containment: a ray starting inside a box leaves it exactly once, so a
            // hit count of exactly one means one frame lies inside the other. At least four points
            // are needed in each collection.
            Point2d[] intersections = new Point2d[] { };
            Point2dCollection pointCollector = new Point2dCollection();
            Point2dCollection boundPointsInPlanarPointsInMethod02 = new Point2dCollection();
            Point2dCollection boundPointsInPlanarPointsInMethod02Two = new Point2dCollection();
            List<LineSegment2d> linesBoundOne = new List<LineSegment2d>();
            List<LineSegment2d> linesBoundTwo = new List<LineSegment2d>();
            List<Ray2d> raysBoundOne = new List<Ray2d>();
            List<Ray2d> raysBoundTwo = new List<Ray2d>();
            for (int i = 0; i < boundPoints.Count; i++)
            {
                boundPointsInPlanarPointsInMethod02.Add(
                    new Point2d(boundPoints[i].X, boundPoints[i].Y));
            }

            for (int i = 0; i < boundPoints2.Count; i++)
            {
                boundPointsInPlanarPointsInMethod02Two.Add(
                    new Point2d(boundPoints2[i].X, boundPoints2[i].Y));
            }


            // Edges are built point i to point i+1 and then point 3 back to point 0, for both
            // frames.
            for (int i = 0; i < 4; i++)
            {
                if (i < 3)
                {
                    linesBoundOne.Add(new LineSegment2d(boundPointsInPlanarPointsInMethod02[i], boundPointsInPlanarPointsInMethod02[i + 1]));
                    linesBoundTwo.Add(new LineSegment2d(boundPointsInPlanarPointsInMethod02Two[i], boundPointsInPlanarPointsInMethod02Two[i + 1]));
                }
                else if (i == 3)
                {
                    linesBoundOne.Add(new LineSegment2d(boundPointsInPlanarPointsInMethod02[i], boundPointsInPlanarPointsInMethod02[0]));
                    linesBoundTwo.Add(new LineSegment2d(boundPointsInPlanarPointsInMethod02Two[i], boundPointsInPlanarPointsInMethod02Two[0]));
                }
            }
            // pointCollector is never cleared in this pass, so any hit on the first edge tested,
            // or on any later one, returns true.
            foreach (var lineRectangleBoundOriginal in linesBoundOne)
            {
                for (int i = 0; i < linesBoundOne.Count; i++)
                {
                    intersections = lineRectangleBoundOriginal.IntersectWith(linesBoundTwo[i]);
                    if (intersections.Length != 0)
                    {
                        pointCollector.Add(intersections[0]);
                    }
                }
                if (pointCollector.Count != 0)
                {
                    return true;
                }
            }
            // If this point is reached, no edge pair met, so the last intersections array is empty
            // and the ray pass always runs.
            if (intersections.Length == 0)
            {
                for (int i = 0; i < 4; i++)
                {

                    if (i < 3)
                    {
                        // Each ray starts at a corner and passes through the next corner, so it
                        // extends beyond that edge into the open.
                        raysBoundOne.Add(new Ray2d(boundPointsInPlanarPointsInMethod02[i], boundPointsInPlanarPointsInMethod02[i + 1]));
                        raysBoundTwo.Add(new Ray2d(boundPointsInPlanarPointsInMethod02Two[i], boundPointsInPlanarPointsInMethod02Two[i + 1]));
                    }
                    else if (i == 3)
                    {
                        raysBoundOne.Add(new Ray2d(boundPointsInPlanarPointsInMethod02[i], boundPointsInPlanarPointsInMethod02[0]));
                        raysBoundTwo.Add(new Ray2d(boundPointsInPlanarPointsInMethod02Two[i], boundPointsInPlanarPointsInMethod02Two[0]));
                    }
                }
                foreach (var rayRectangleBoundOriginal in raysBoundOne)
                {
                    for (int i = 0; i < raysBoundOne.Count; i++)
                    {
                        intersections = rayRectangleBoundOriginal.IntersectWith(linesBoundTwo[i]);
                        if (intersections.Length != 0)
                        {
                            pointCollector.Add(intersections[0]);
                        }
                    }
                    // Exactly one hit means the ray's start lies inside the other frame. Zero or
                    // two hits mean it is outside. A ray through a shared corner hits both
                    // adjoining edges and counts as two. Example: frame A (0,0)–(10,10) and frame
                    // B (4,4)–(6,6). The ray from B's corner (4,6) through (6,6) meets only A's
                    // right edge, at (10,6), so B is inside A.
                    if (pointCollector.Count == 1)
                    {
                        return true;
                    }
                    else pointCollector.Clear();
                    bool checkBoolean = intersections.Length != 0;
                    // B's rays against A's edges are checked inside every iteration over A's rays.
                    // This catches A lying inside B as well as B inside A.
                    foreach (var rayRectangleBoundOriginal2 in raysBoundTwo)
                    {
                        for (int i = 0; i < raysBoundOne.Count; i++)
                        {
                            intersections = rayRectangleBoundOriginal2.IntersectWith(linesBoundOne[i]);
                            if (intersections.Length != 0)
                            {
                                pointCollector.Add(intersections[0]);
                            }
                        }
                        if (pointCollector.Count == 1)
                        {
                            return true;
                        }
                        else pointCollector.Clear();
                        
                    } 

                }
            }
            // The last ray test decides the final result: no hit gives false, any hit gives true.
            if (intersections.Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Places a mark near its point along the curve passing by it. On a spline or arc, the mark
        /// is rotated to the tangent at the closest point and checked once. On a polyline or
        /// multiline, the nearest vertex and its neighbors give two directions, and up to four
        /// candidate positions are tried in turn, above and below each segment. Each try moves and
        /// rotates the mark through intersectWithSomethingCheck, so the mark stays at the last
        /// position tried. The return value is 10 if that position is free and 0 otherwise.
        /// </summary>
        public static int MoveAndRotateMarkAroundPointAlongLine(Transaction transaction, ObjectId markId, ObjectId curveOnPointId, Point3d marksPointCoordinates, Point3d markStartPoint, SelectionFilter filterForSelCheck, double elevation, double deltaXbetwenPointAndMark, double deltaYbetwenPointAndMark, double thisMarkHeight, double thisMarkWeight)
        {
            // go starts at 0 and becomes 10 on the first free candidate. Every further try is
            // nested under a check that go is not 10.
            int go = 0; //контроль прокрутки по условиям сохранения неперекрывающего положения
                        //проверяем линию или полилинию близ точки
                        //далее поступаем по типу линии: ищем ближайшую к точке вершину и поворачиваем отметку вдоль прилегающих сегментов
            string curveType = curveOnPointId.ObjectClass.DxfName;
            double angleToRotate = 0; //обнуляем угол поворота
            double angleToRotateForNextSegm = 0;
            string curveName = curveOnPointId.ObjectClass.Name;
            

            if (curveType == "SPLINE" || curveType == "ARC")
            {
                var curveOnPoint = curveOnPointId.GetObject(OpenMode.ForWrite) as Curve;
                // The closest point is taken on the curve itself, without extending it.
                var closestPointOnCurve = curveOnPoint.GetClosestPointTo(marksPointCoordinates, false);

                // GetFirstDerivative gives the tangent direction at the closest point. Its
                // counterclockwise angle from X is then normalized for reading.
                var perpVect = curveOnPoint.GetFirstDerivative(closestPointOnCurve);
                angleToRotate = perpVect.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis);
                angleToRotate = RotateAngleFixForCalbevan(angleToRotate);

                Point3d markStartPointForRotate = new Point3d();
                //Точка и угол поворота затем соберутся и проверятся вот тут:
                Point3d aroundMarksPointForRotate = new Point3d(0,0,0);
                aroundMarksPointForRotate = marksPointCoordinates;
                
                // The unrotated start position is turned about the point by the tangent angle, so
                // the mark's offset from the point follows the curve.
                markStartPointForRotate = markStartPoint.RotateBy(angleToRotate, Vector3d.ZAxis, aroundMarksPointForRotate);
                go = intersectWithSomethingCheck(markId, markStartPointForRotate, angleToRotate, filterForSelCheck);
                // Arcs and splines get a single try, and that result is returned at once.
                return go; //это чтоб не делать проверку ниже снова
            }

            //другие типы линий: MLINE, LWPOLYLINE, POLYLINE
            Point3d closestPointToMyPoint = new Point3d();
            List<double> distanceBetwenTwoPoint = new List<double>();
            int indexOfMinElementsList = 0;
            List<Point3d> polylineVertexPlist = new List<Point3d>();
            bool Closed = false; //закрыта ли линия
            if (curveType == "MLINE")
            {
                Mline curveOnPoint = curveOnPointId.GetObject(OpenMode.ForRead) as Mline;
                
                // Vertex positions and their distances to the point are stored at matching
                // indices.
                for(int j = 0; j < curveOnPoint.NumberOfVertices; j++)
                {
                    polylineVertexPlist.Insert(j, curveOnPoint.VertexAt(j));
                    distanceBetwenTwoPoint.Insert(j,marksPointCoordinates.DistanceTo(curveOnPoint.VertexAt(j))); //находим расстояния от отметки до вертексов линии
                }

                // The index of the smallest distance selects the vertex nearest to the point.
                double forIndex = distanceBetwenTwoPoint.Min();
                indexOfMinElementsList = distanceBetwenTwoPoint.IndexOf(forIndex);
                if(indexOfMinElementsList < 0)//если такого нету - завершаем подсчёт
                    return go;
                
                closestPointToMyPoint = polylineVertexPlist[indexOfMinElementsList];
                Closed = curveOnPoint.IsClosed;
            }
            else if (curveType == "LWPOLYLINE" || curveType == "POLYLINE")
            {
                var curveOnPoint = curveOnPointId.GetObject(OpenMode.ForRead) as Curve;
                if (curveOnPoint.Closed == false)
                {
                    // Vertex i sits at parameter i. An open polyline with 4 vertices has EndParam
                    // 3, so 0–3 are read. A closed one has EndParam 4, and stopping before it
                    // avoids reading the start point twice.
                    for (int j = 0; j < curveOnPoint.EndParam+1; j++)
                    {
                        polylineVertexPlist.Insert(j, curveOnPoint.GetPointAtParameter(j));
                        
                        distanceBetwenTwoPoint.Insert(j, marksPointCoordinates.DistanceTo(polylineVertexPlist[j])); //находим расстояния от отметки до вертексов полилинии
                    }
                }
                   
                else
                {
                    for (int j = 0; j < curveOnPoint.EndParam; j++)
                    {
                        polylineVertexPlist.Insert(j, curveOnPoint.GetPointAtParameter(j));
                        distanceBetwenTwoPoint.Insert(j, marksPointCoordinates.DistanceTo(polylineVertexPlist[j])); //находим расстояния от отметки до вертексов полилинии
                    }
                }
                   
                // Consecutive equal vertices are removed from both lists together, and j steps
                // back, so indices stay aligned and no segment has zero length.
                for(int j=1; j<polylineVertexPlist.Count; j++)
                {
                    if(polylineVertexPlist[j] == polylineVertexPlist[j-1])
                    {
                        polylineVertexPlist.RemoveAt(j);
                        distanceBetwenTwoPoint.RemoveAt(j);
                        --j;
                    }
                }
                
                double forIndex = distanceBetwenTwoPoint.Min();
                indexOfMinElementsList = distanceBetwenTwoPoint.IndexOf(forIndex);
                if (indexOfMinElementsList < 0)//если такого нету - завершаем подсчёт
                    return go;
                
                closestPointToMyPoint = polylineVertexPlist[indexOfMinElementsList];
                Closed = curveOnPoint.Closed;
                
            } 

            //проработка поворота именно ТЕКСТА ОТМЕТКИ:
            Vector3d rotateVector = new Vector3d();
            Vector3d vectNormalToSegment = new Vector3d();
            Point3d preiouspoint = new Point3d(-159,-159,159);
            Point3d nextpoint = new Point3d(-159, -159, 159);
            Vector3d alongSegmentVector = new Vector3d();
            Vector3d vectToRotateNNlineSegment = new Vector3d();
            Vector3d finalVector = new Vector3d();
            Point3d markStartPointForRotate2 = new Point3d();
            // With fewer than two vertices no direction can be derived, and 0 is returned.
            if (polylineVertexPlist.Count > 1)
            {
                #region логика разворота
                // Both points are rounded to 0.01 before comparing. For example, (100.004,50.001)
                // and a vertex at (100,50) count as the same place, and the vertex cases below are
                // used.
                Point3d mpc = new Point3d(Math.Round(marksPointCoordinates.X, 2), Math.Round(marksPointCoordinates.Y, 2), 0);
                Point3d lwpolycloseTocurvePoint = new Point3d(Math.Round(closestPointToMyPoint.X, 2), Math.Round(closestPointToMyPoint.Y, 2), 0);
                // This branch handles a point that is not on a vertex. The direction comes from
                // the nearest vertex relative to the point's projection onto the polyline.
                if (lwpolycloseTocurvePoint != mpc)
                {
                    Polyline curvePoly = new Polyline();
                    for (int lwp = 0; lwp < polylineVertexPlist.Count; lwp++)
                    {
                        curvePoly.AddVertexAt(lwp, new Point2d(polylineVertexPlist[lwp].X, polylineVertexPlist[lwp].Y), 0, 0, 0);
                    }
                    Curve3d cp3d = curvePoly.GetGeCurve();
                    Point3d marksPointCoordinates2 = new Point3d(marksPointCoordinates.X, marksPointCoordinates.Y, 0);
                    // A temporary polyline through the cleaned vertices gives the projection of
                    // the point onto the line.
                    Point3d closestPointOnPolyline = cp3d.GetClosestPointTo(marksPointCoordinates2).Point;
                    Vector3d fixHorisontall = new Vector3d(0,0,0);
                    // When the point lies off the line, fixHorisontall is the vector from the
                    // point to its projection. It is later used to measure a side offset from the
                    // line instead of from the point.
                    if (!cp3d.IsOn(marksPointCoordinates2))
                    {
                        marksPointCoordinates2 = new Point3d(closestPointOnPolyline.X, closestPointOnPolyline.Y, 0);
                        fixHorisontall = marksPointCoordinates2 - new Point3d(marksPointCoordinates.X, marksPointCoordinates.Y, 0);
                    }

                    Point3d vertex = polylineVertexPlist[indexOfMinElementsList];
                    // A vertex to the right of the projection makes rotateVector point right,
                    // toward it, and gives the other direction the opposite way.
                    if (vertex.X > closestPointOnPolyline.X)
                    {
                        //1.вершина правее ближайшей к отметке точки на линии
                        preiouspoint = new Point3d(vertex.X, vertex.Y, 0);
                        rotateVector = (preiouspoint - marksPointCoordinates2).GetNormal();
                        // Rotating by π reverses the vector, so the two directions are exactly
                        // opposite along the segment.
                        vectNormalToSegment = rotateVector.RotateBy(Math.PI, Vector3d.ZAxis);
                    }
                    else if (vertex.X < closestPointOnPolyline.X)
                    {
                        //2.вершина левее ближайшей к отметке точки на линии
                        nextpoint = new Point3d(vertex.X, vertex.Y, 0);
                        vectNormalToSegment = (nextpoint - marksPointCoordinates2).GetNormal();
                        rotateVector = vectNormalToSegment.RotateBy(Math.PI, Vector3d.ZAxis);
                    }
                    else if (vertex.X == closestPointOnPolyline.X)
                    {
                        //3.ближайший вертекс имеет тот же X, что и отметка
                        if(vertex.Y > closestPointOnPolyline.Y )
                        {
                            preiouspoint = new Point3d(vertex.X, vertex.Y, 0);
                            rotateVector = (preiouspoint - marksPointCoordinates2).GetNormal();
                            vectNormalToSegment = rotateVector.Negate();
                        }
                        else if (vertex.Y < closestPointOnPolyline.Y)
                        {
                            nextpoint = new Point3d(vertex.X, vertex.Y, 0);
                            vectNormalToSegment = (nextpoint - marksPointCoordinates2).GetNormal();
                            rotateVector = vectNormalToSegment.Negate();
                        }
                    }
                    // Each direction gets its counterclockwise angle, normalized so the rotated
                    // text reads left to right.
                    angleToRotate = RotateAngleFixForCalbevan(rotateVector.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                    angleToRotateForNextSegm = RotateAngleFixForCalbevan(vectNormalToSegment.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));

                    // First candidate: dx along the segment, then dy to the left of the direction
                    // (+90°).
                    alongSegmentVector = rotateVector * deltaXbetwenPointAndMark;
                    vectToRotateNNlineSegment = rotateVector.RotateBy(Math.PI / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                    // When the side offset points the same way as the point-to-line vector, that
                    // distance is added. Example: line y=0 and point (5,0.3). A downward offset
                    // (0,−0.5) plus (0,−0.3) gives (0,−0.8), so the mark ends 0.5 below the line
                    // rather than 0.2.
                    if (vectToRotateNNlineSegment.IsCodirectionalTo(fixHorisontall))
                    {
                        vectToRotateNNlineSegment = vectToRotateNNlineSegment + fixHorisontall;
                    }
                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                    if (go != 10)
                    {
                        // Second candidate: the opposite side. The mark's height is added because
                        // its insert point is its lower-left corner.
                        vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                        if (vectToRotateNNlineSegment.IsCodirectionalTo(fixHorisontall))
                        {
                            vectToRotateNNlineSegment = vectToRotateNNlineSegment + fixHorisontall;
                        }
                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                        if (go != 10)
                        {
                            // Third candidate uses the opposite direction. That direction points
                            // toward smaller X, and normalizing its angle flips the text, so the
                            // start is pushed out by dx plus the mark's width. The text then ends
                            // dx from the point.
                            alongSegmentVector = vectNormalToSegment * (deltaXbetwenPointAndMark + thisMarkWeight);
                            vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                            if (vectToRotateNNlineSegment.IsCodirectionalTo(fixHorisontall))
                            {
                                vectToRotateNNlineSegment = vectToRotateNNlineSegment + fixHorisontall;
                            }
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                            if (go != 10)
                            {
                                // Fourth candidate: the opposite side of the opposite direction,
                                // again with the height added.
                                vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                if (vectToRotateNNlineSegment.IsCodirectionalTo(fixHorisontall))
                                {
                                    vectToRotateNNlineSegment = vectToRotateNNlineSegment + fixHorisontall;
                                }
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                            }
                        }
                    }
                }
                else if (indexOfMinElementsList > 0 && indexOfMinElementsList < polylineVertexPlist.Count - 1)
                {
                    Point3d vertex = polylineVertexPlist[indexOfMinElementsList];
                    Point3d previousVertex = polylineVertexPlist[indexOfMinElementsList - 1];
                    Point3d nextVertex = polylineVertexPlist[indexOfMinElementsList + 1];
                    // When the vertex lies between its neighbors in X, rotateVector points toward
                    // the neighbor with larger X and the other direction toward the smaller one.
                    if ((previousVertex.X < vertex.X && vertex.X < nextVertex.X)
                        ||
                        (nextVertex.X < vertex.X && vertex.X < previousVertex.X))
                    {
                        //вершина между соседями по X: основной сегмент - в сторону большего X
                        if (previousVertex.X < vertex.X && vertex.X < nextVertex.X)
                        {
                            preiouspoint = nextVertex;
                            nextpoint = previousVertex;
                        }
                        else
                        {
                            preiouspoint = previousVertex;
                            nextpoint = nextVertex;
                        }
                        //расчёт углов поворотов + сдвиг метки относительно ошибок пересечения с другими элементами (улица, точка, слой подписей, красный - невидимый)
                        rotateVector = (preiouspoint - vertex).GetNormal();
                        vectNormalToSegment = (nextpoint - vertex).GetNormal();

                        angleToRotate = RotateAngleFixForCalbevan(rotateVector.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                        angleToRotateForNextSegm = RotateAngleFixForCalbevan(vectNormalToSegment.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));

                        // Rule used in every vertex case: a direction toward larger X uses offset
                        // dx and +90° for the upper side. A direction toward smaller X uses dx
                        // plus the width and −90°, because the normalized text reads the other
                        // way.
                        alongSegmentVector = rotateVector * deltaXbetwenPointAndMark;
                        vectToRotateNNlineSegment = rotateVector.RotateBy(Math.PI / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                        if (go != 10)
                        {
                            vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                            if (go != 10)
                            {
                                alongSegmentVector = vectNormalToSegment * (deltaXbetwenPointAndMark + thisMarkWeight);
                                vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                                if (go != 10)
                                {
                                    vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                                }
                            }
                        }
                    }
                    else if (previousVertex.X < vertex.X && vertex.X > nextVertex.X)
                    {
                        //вершина правее обоих соседей
                        if (previousVertex.X < nextVertex.X)
                        {
                            preiouspoint = nextVertex;
                            nextpoint = previousVertex;
                        }
                        else
                        {
                            preiouspoint = previousVertex;
                            nextpoint = nextVertex;
                        }
                        rotateVector = (preiouspoint - vertex).GetNormal();
                        vectNormalToSegment = (nextpoint - vertex).GetNormal();

                        angleToRotate = RotateAngleFixForCalbevan(rotateVector.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                        angleToRotateForNextSegm = RotateAngleFixForCalbevan(vectNormalToSegment.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));

                        alongSegmentVector = rotateVector * (deltaXbetwenPointAndMark + thisMarkWeight);
                        vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                        if (go != 10)
                        {
                            vectToRotateNNlineSegment = rotateVector.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                            if (go != 10)
                            {
                                alongSegmentVector = vectNormalToSegment * (deltaXbetwenPointAndMark + thisMarkWeight);
                                vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                                if (go != 10)
                                {
                                    vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                                }
                            }
                        }
                    }
                    else if (previousVertex.X > vertex.X && vertex.X < nextVertex.X)
                    {
                        //вершина левее обоих соседей
                        if (previousVertex.X < nextVertex.X)
                        {
                            preiouspoint = nextVertex;
                            nextpoint = previousVertex;
                        }
                        else
                        {
                            preiouspoint = previousVertex;
                            nextpoint = nextVertex;
                        }
                        rotateVector = (preiouspoint - vertex).GetNormal();
                        angleToRotate = RotateAngleFixForCalbevan(rotateVector.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                        vectNormalToSegment = (nextpoint - vertex).GetNormal();
                        angleToRotateForNextSegm = RotateAngleFixForCalbevan(vectNormalToSegment.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));

                        alongSegmentVector = rotateVector * deltaXbetwenPointAndMark;
                        vectToRotateNNlineSegment = rotateVector.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                        if (go != 10)
                        {
                            vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                            if (go != 10)
                            {
                                alongSegmentVector = vectNormalToSegment * deltaXbetwenPointAndMark;
                                vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                                if (go != 10)
                                {
                                    vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                                }
                            }
                        }
                    }
                }

                else if (indexOfMinElementsList == 0 && polylineVertexPlist.Count > 1)
                {
                    Point3d vertex = polylineVertexPlist[indexOfMinElementsList];
                    Point3d nextVertex = polylineVertexPlist[indexOfMinElementsList + 1];
                    Point3d lastVertex = polylineVertexPlist[polylineVertexPlist.Count - 1];
                    // The first vertex lies between its two neighbors in X, so the first segment
                    // and the one toward the last vertex run in opposite X directions.
                    if ((lastVertex.X < vertex.X && vertex.X < nextVertex.X)
                       || (lastVertex.X > vertex.X && vertex.X > nextVertex.X))
                    {
                        preiouspoint = nextVertex;
                        rotateVector = (preiouspoint - vertex).GetNormal();
                        if (Closed)
                        {
                            nextpoint = lastVertex;
                            vectNormalToSegment = (nextpoint - vertex).GetNormal();
                        }
                        else
                            vectNormalToSegment = rotateVector.Negate();
                        angleToRotate = RotateAngleFixForCalbevan(rotateVector.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                        angleToRotateForNextSegm = RotateAngleFixForCalbevan(vectNormalToSegment.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));

                        if (lastVertex.X < vertex.X && vertex.X < nextVertex.X)
                        {
                            alongSegmentVector = rotateVector * deltaXbetwenPointAndMark;
                            vectToRotateNNlineSegment = rotateVector.RotateBy(Math.PI / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                            if (go != 10)
                            {
                                vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                                if (go != 10)
                                {
                                    alongSegmentVector = vectNormalToSegment * (deltaXbetwenPointAndMark + thisMarkWeight);
                                    vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                                    if (go != 10)
                                    {
                                        vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                                    }
                                }
                            }
                        }
                        else
                        {
                            alongSegmentVector = rotateVector * (deltaXbetwenPointAndMark + thisMarkWeight);
                            vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                            if (go != 10)
                            {
                                vectToRotateNNlineSegment = rotateVector.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                                if (go != 10)
                                {
                                    alongSegmentVector = vectNormalToSegment * deltaXbetwenPointAndMark;
                                    vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                                    if (go != 10)
                                    {
                                        vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                                    }
                                }
                            }
                        }
                    }
                    else if ((lastVertex.X > vertex.X && vertex.X < nextVertex.X)
                        || (lastVertex.X < vertex.X && vertex.X > nextVertex.X))
                    {
                        preiouspoint = nextVertex;
                        rotateVector = (preiouspoint - vertex).GetNormal();
                        angleToRotate = RotateAngleFixForCalbevan(rotateVector.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                        if (Closed)
                        {
                            nextpoint = lastVertex;
                            vectNormalToSegment = (nextpoint - vertex).GetNormal();
                            angleToRotateForNextSegm = RotateAngleFixForCalbevan(vectNormalToSegment.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                        }
                        else
                        {
                            vectNormalToSegment = rotateVector.RotateBy(Math.PI, Vector3d.ZAxis);
                            angleToRotateForNextSegm = angleToRotate;
                        }

                        if (lastVertex.X > vertex.X && vertex.X < nextVertex.X)
                        {
                            alongSegmentVector = rotateVector * deltaXbetwenPointAndMark;
                            vectToRotateNNlineSegment = rotateVector.RotateBy(Math.PI / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                            if (go != 10)
                            {
                                vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                                if (go != 10)
                                {
                                    if (Closed)
                                    {
                                        alongSegmentVector = vectNormalToSegment * deltaXbetwenPointAndMark;
                                        // Closed case: the second direction points toward larger
                                        // X, so dx and +90° put the mark on the upper side. The
                                        // extra 0.1 adds a little clearance.
                                        vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + 0.1);
                                    }
                                    else
                                    {
                                        alongSegmentVector = vectNormalToSegment * (deltaXbetwenPointAndMark + thisMarkWeight);
                                        vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                    }
                                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                                    if (go != 10)
                                    {
                                        if (Closed)
                                            vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                        else
                                            vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                                    }
                                }
                            }
                        }
                        else
                        {
                            alongSegmentVector = rotateVector * (deltaXbetwenPointAndMark + thisMarkWeight);
                            vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                            if (go != 10)
                            {
                                vectToRotateNNlineSegment = rotateVector.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                                if (go != 10)
                                {
                                    if (Closed)
                                    {
                                        alongSegmentVector = vectNormalToSegment * (deltaXbetwenPointAndMark + thisMarkWeight);
                                        vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                    }
                                    else
                                    {
                                        alongSegmentVector = vectNormalToSegment * deltaXbetwenPointAndMark;
                                        vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                    }
                                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                                    if (go != 10)
                                    {
                                        if (Closed)
                                            vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                        else
                                            vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                                    }
                                }
                            }
                        }
                    }
                }

                else if (indexOfMinElementsList == polylineVertexPlist.Count - 1 && polylineVertexPlist.Count > 1)
                {
                    Point3d vertex = polylineVertexPlist[indexOfMinElementsList];
                    Point3d previousVertex = polylineVertexPlist[indexOfMinElementsList - 1];
                    Point3d firstVertex = polylineVertexPlist[0];
                    if ((vertex.X > previousVertex.X && vertex.X < firstVertex.X)
                       || (vertex.X < previousVertex.X && vertex.X > firstVertex.X))
                    {
                        if (vertex.X > previousVertex.X && vertex.X < firstVertex.X)
                        {
                            nextpoint = previousVertex;
                            vectNormalToSegment = (nextpoint - vertex).GetNormal();
                            if (Closed)
                            {
                                preiouspoint = firstVertex;
                                rotateVector = (preiouspoint - vertex).GetNormal();
                            }
                            else
                                rotateVector = vectNormalToSegment.RotateBy(Math.PI, Vector3d.ZAxis);
                        }
                        else
                        {
                            preiouspoint = previousVertex;
                            rotateVector = (preiouspoint - vertex).GetNormal();
                            if (Closed)
                            {
                                nextpoint = firstVertex;
                                vectNormalToSegment = (nextpoint - vertex).GetNormal();
                            }
                            else
                                vectNormalToSegment = rotateVector.RotateBy(Math.PI, Vector3d.ZAxis);
                        }
                        angleToRotate = RotateAngleFixForCalbevan(rotateVector.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                        angleToRotateForNextSegm = RotateAngleFixForCalbevan(vectNormalToSegment.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                        //расчёт углов поворотов + сдвиг метки относительно ошибок пересечения с другими элементами (улица, точка, слой подписей, красный - невидимый)
                        alongSegmentVector = rotateVector * deltaXbetwenPointAndMark;
                        vectToRotateNNlineSegment = rotateVector.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                        if (go != 10)
                        {
                            vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                            if (go != 10)
                            {
                                alongSegmentVector = vectNormalToSegment * (deltaXbetwenPointAndMark + thisMarkWeight);
                                vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                                if (go != 10)
                                {
                                    vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                                }
                            }
                        }
                    }
                    else if ((vertex.X > previousVertex.X && vertex.X > firstVertex.X)
                        || (vertex.X < previousVertex.X && vertex.X < firstVertex.X))
                    {
                        preiouspoint = previousVertex;
                        rotateVector = (preiouspoint - vertex).GetNormal();
                        angleToRotate = RotateAngleFixForCalbevan(rotateVector.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                        if (Closed)
                        {
                            nextpoint = firstVertex;
                            vectNormalToSegment = (nextpoint - vertex).GetNormal();
                            angleToRotateForNextSegm = RotateAngleFixForCalbevan(vectNormalToSegment.GetAngleTo(Vector3d.XAxis, -Vector3d.ZAxis));
                        }
                        else
                        {
                            vectNormalToSegment = rotateVector.RotateBy(Math.PI, Vector3d.ZAxis);
                            angleToRotateForNextSegm = angleToRotate;
                        }

                        if (vertex.X > previousVertex.X && vertex.X > firstVertex.X)
                        {
                            alongSegmentVector = rotateVector * (deltaXbetwenPointAndMark + thisMarkWeight);
                            vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                            if (go != 10)
                            {
                                vectToRotateNNlineSegment = rotateVector.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                                if (go != 10)
                                {
                                    if (Closed)
                                    {
                                        alongSegmentVector = vectNormalToSegment * (deltaXbetwenPointAndMark + thisMarkWeight);
                                        vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                    }
                                    else
                                    {
                                        alongSegmentVector = vectNormalToSegment * deltaXbetwenPointAndMark;
                                        vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                    }
                                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                                    if (go != 10)
                                    {
                                        if (Closed)
                                            vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                        else
                                            vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                                    }
                                }
                            }
                        }
                        else
                        {
                            alongSegmentVector = rotateVector * deltaXbetwenPointAndMark;
                            vectToRotateNNlineSegment = rotateVector.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                            finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                            markStartPointForRotate2 = marksPointCoordinates + finalVector;
                            go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                            if (go != 10)
                            {
                                vectToRotateNNlineSegment = rotateVector.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotate, filterForSelCheck);

                                if (go != 10)
                                {
                                    if (Closed)
                                    {
                                        alongSegmentVector = vectNormalToSegment * deltaXbetwenPointAndMark;
                                        vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                    }
                                    else
                                    {
                                        alongSegmentVector = vectNormalToSegment * (deltaXbetwenPointAndMark + thisMarkWeight);
                                        vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * deltaYbetwenPointAndMark;
                                    }
                                    finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                    markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                    go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);

                                    if (go != 10)
                                    {
                                        if (Closed)
                                            vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((-Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                        else
                                            vectToRotateNNlineSegment = vectNormalToSegment.RotateBy((Math.PI) / 2, Vector3d.ZAxis) * (deltaYbetwenPointAndMark + thisMarkHeight);
                                        finalVector = alongSegmentVector + vectToRotateNNlineSegment;
                                        markStartPointForRotate2 = marksPointCoordinates + finalVector;
                                        go = intersectWithSomethingCheck(markId, markStartPointForRotate2, angleToRotateForNextSegm, filterForSelCheck);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            // The mark stays wherever the last call to intersectWithSomethingCheck put it, free or
            // not.
            return go;
        }


        /// <summary>
        /// Checks only whether anything matching the filter crosses the given polygon. A selection
        /// with no result returns 10, and any hit returns 0.
        /// </summary>
        public static int intersectWithSomethingCheck(Point3dCollection fenceForAll0, SelectionFilter filterForSelCheck)
        {
            int go = 0;
            var selRes = Application.DocumentManager.MdiActiveDocument.Editor.SelectCrossingPolygon(
                fenceForAll0,
                filterForSelCheck);
            if (selRes.Status != PromptStatus.OK)
            {
                go = 10;
            }
            else
            {
                go = 0;
            }

            return go;
        }


        /// <summary>
        /// Moves and rotates the mark to the candidate position in the database, builds its frame,
        /// and selects everything matching the filter that crosses the frame. It returns 10 when
        /// nothing remains after the mark itself is removed and the hits are filtered by region
        /// overlap, and 0 otherwise.
        /// </summary>
        public static int intersectWithSomethingCheck(ObjectId markId, Point3d pointAfterRotate, double angelToRotate, SelectionFilter filterForSelCheck)
        {
            int go = 0;
            Point3dCollection ramPoints = new Point3dCollection();

            if (markId.ObjectClass.DxfName == "MTEXT")
            {
                MText mtextVal = (MText)markId.GetObject(OpenMode.ForWrite);
                // The MTEXT is re-anchored bottom-left first, so the candidate point becomes its
                // lower-left corner, matching how the candidates were computed.
                mtextVal.SetAttachmentMovingLocation(AttachmentPoint.BottomLeft);
                mtextVal.Location = pointAfterRotate;
                mtextVal.Rotation = angelToRotate;
                RamObj(mtextVal, out ramPoints);
            }
            else if (markId.ObjectClass.DxfName == "TEXT")
            {
                DBText dbtextVal = (DBText)markId.GetObject(OpenMode.ForWrite);
                dbtextVal.Position = pointAfterRotate;
                dbtextVal.Rotation = angelToRotate;
                RamObj(dbtextVal, out ramPoints);
            }

            // The frame just built is used as the selection polygon. The filter passed in decides
            // which entity kinds can block the mark.
            PromptSelectionResult selRes = Application.DocumentManager.MdiActiveDocument.Editor.SelectCrossingPolygon(
                    ramPoints,
                    filterForSelCheck);
            if (selRes.Status != PromptStatus.OK)
            {
                go = 10;
            }
            else
            {
                ObjectIdCollection forCheck = new ObjectIdCollection(selRes.Value.GetObjectIds()); //#2 объекты, с которыми метка имеет пересечения
                                                                                                   //убираем отметку из коллекции проверки. Чтоб не проверялась на то, что сама с собой пересекается
                if (forCheck.Contains(markId))
                {
                    forCheck.Remove(markId);
                }
                //идём дальше с коллекцией пересекающихся (а не всех попавших в площадь) - их проверка будет относительно площади ТЕКСТА повёрнутого
                if (forCheck.Count > 0)
                {
                    // A crossing selection also catches objects whose boxes merely touch the
                    // frame. Each remaining hit is re-checked with
                    // EntitysRegionBoundIntersectCheck, and hits without real overlap are removed.
                    SelectionControlMethod(markId, ramPoints, ref forCheck);
                }
                if (forCheck.Count == 0)
                {
                    go = 10;
                }
                else
                {
                    go = 0;
                }
            }

            return go;
        }
        /// <summary>
        /// Checks the mark where it currently stands, using the slightly enlarged fence from
        /// RamMtext. Unlike the overload above, the mark's own id is not removed from the hits, so
        /// whether the mark can block itself depends on the filter.
        /// </summary>
        public static int intersectWithSomethingCheck(ObjectId markId, double deltaXbetwenPointAndMark, double deltaYbetwenPointAndMark, SelectionFilter filterForSelCheck)
        {
            RamMtext(markId, deltaXbetwenPointAndMark, deltaYbetwenPointAndMark, out Point3dCollection fenceForAll0, out Point3dCollection fenceForPoints00,
                out Point3d tLP, out Point3d tRP, out Point3d mRP, out Point3d mLP,
                out Point3d bRP, out Point3d bLP,
                out Point3d bPTL, out Point3d bPTR, out Point3d bPMR, out Point3d bPML,
                out Point3d bPBR, out Point3d bPBL,
                out Point3d cP,
                out double markHeight00, out double markWeight00);
            int go = 0;
            var selRes = Application.DocumentManager.MdiActiveDocument.Editor.SelectCrossingPolygon(
                fenceForAll0,
                filterForSelCheck);
            if (selRes.Status != PromptStatus.OK)
            {
                go = 10;
            }
            else
            {
                go = 0;
            }

            return go;
        }

        public static Polyline correctedPolyline(ObjectId id)
        {
            // Returns a new open lightweight polyline through a polyline's vertices with
            // near-duplicates removed. Any other entity type gives an empty polyline.
            Point2dCollection p2dCol = new Point2dCollection(); //формирование ВЕРТЕКСОВ для полилинии, для которой будет проведен анализ близ точек (если те будут встречены)
            Polyline poly = new Polyline();

            if (id.ObjectClass.DxfName == "POLYLINE" || id.ObjectClass.DxfName == "LWPOLYLINE")
            {
                Curve curve = id.GetObject(OpenMode.ForWrite) as Curve;
                // An open polyline's last vertex sits at EndParam. A closed polyline's EndParam
                // returns to the start, so it is excluded.
                for (int i = 0; i < curve.EndParam + (curve.Closed ? 0 : 1); i++)
                {
                    Point3d vertex = curve.GetPointAtParameter(i);
                    p2dCol.Add(new Point2d(vertex.X, vertex.Y));
                }
                for (int i = 0; i < p2dCol.Count; i++)
                {
                    int k = (i < (p2dCol.Count - 1)) ? (i + 1) : 0;
                    // A vertex closer than 0.1 to the next one, wrapping to the first, is removed,
                    // and i steps back. For example, (0,0),(5,0),(5.05,0),(5,5) drops (5,0). A
                    // last vertex lying near the first is dropped too.
                    if (p2dCol[i].GetDistanceTo(p2dCol[k]) < 0.1)
                    {                        
                        p2dCol.RemoveAt(i);
                        i--;
                    }
                }
                for (int i = 0; i < p2dCol.Count; i++)
                {
                    poly.AddVertexAt(i,p2dCol[i],0,0,0);
                }
                
            }
            return poly;
        }
        /// <summary>
        /// Adds the caller's new record as a gray (ACI 8) layer only when no layer has that name.
        /// The table must be open for write. If the name exists, the passed record is left unused.
        /// </summary>
        public static void LayerAdd(LayerTableRecord newLayer, string newLayerName, Teigha.DatabaseServices.Transaction transaction, LayerTable layerTbl)
        {
            if (layerTbl.Has(newLayerName)==false)
            {
                newLayer.Name = (newLayerName);
                newLayer.Color = ((Color.FromColorIndex(ColorMethod.ByAci, 8)));
                layerTbl.Add(newLayer);
                transaction.AddNewlyCreatedDBObject(newLayer, true);
            }
        }

        /// <summary>
        /// Returns the id of the named layer, creating it with default properties if missing. A
        /// newly created name is also appended to the palette view model's static layer list.
        /// </summary>
        public static ObjectId LayerAddId(LayerTableRecord newLayer, string newLayerName, Teigha.DatabaseServices.Transaction transaction, LayerTable layerTbl)
        {
            ObjectId layerRec;
            if (layerTbl.Has(newLayerName))
            {
                layerRec = layerTbl[newLayerName];
            }
            else
            {
                // The record passed in is replaced by a fresh one here, so the caller's instance
                // is never added.
                newLayer = new LayerTableRecord();
                newLayer.Name = (newLayerName);
                layerRec = layerTbl.Add(newLayer);
                transaction.AddNewlyCreatedDBObject(newLayer, true);
                var mcwvm = new AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel();
                AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel.AllLayers.Add(newLayerName);
            }
            return layerRec;
        }
        /// <summary>
        /// Adds the caller's text style record under the given name only when the name is free. The
        /// record gets only its name.
        /// </summary>
        public static void TextStyleAdd(TextStyleTable textStyleTable, string newTextStyleName, Teigha.DatabaseServices.Transaction transaction, TextStyleTableRecord textStyleTableRecord)
        {
            if (textStyleTable.Has(newTextStyleName) == false)
            {
                textStyleTableRecord.Name = (newTextStyleName);
                textStyleTable.Add(textStyleTableRecord);
                transaction.AddNewlyCreatedDBObject(textStyleTableRecord, true);
            }
        }

        /// <summary>
        /// Returns the id of the named text style, creating it if missing and appending the new
        /// name to the palette's static style list.
        /// </summary>
        public static ObjectId TextStyleAddId(TextStyleTable textStyleTable, string newTextStyleName, Teigha.DatabaseServices.Transaction transaction, TextStyleTableRecord textStyleTableRecord)
        {
            ObjectId textStyleTableR;
            if (textStyleTable.Has(newTextStyleName) == false)
            {
                textStyleTableRecord = new TextStyleTableRecord();
                textStyleTableRecord.Name = (newTextStyleName);
                textStyleTableR = textStyleTable.Add(textStyleTableRecord);
                transaction.AddNewlyCreatedDBObject(textStyleTableRecord, true);
                var mcwvm = new AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel();
                AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel.AllTextStyleNames.Add(newTextStyleName);
            }
            else
                textStyleTableR = textStyleTable[newTextStyleName];
            return textStyleTableR;
        }
        /// <summary>
        /// Reports whether the linetype exists in the drawing and prints a message naming it when
        /// it does not.
        /// </summary>
        public static bool LinetypeCheck(LinetypeTable linetypeTable, string linetypeName, Teigha.DatabaseServices.Transaction transaction, Editor editor)
        {
            bool linetypeCheck = true;
            if (linetypeTable.Has(linetypeName) == false)
            {
                editor.WriteMessage("\nТип линии " + linetypeName + " в чертеже отсутствует.");
                linetypeCheck = false;
            }
            return linetypeCheck;
        }

        /// <summary>
        /// Asks for any entity and repeats the prompt until a TEXT or MTEXT is picked or the prompt
        /// is cancelled. Callers must check Status themselves, and also the type when the loop ends
        /// early.
        /// </summary>
        public static void GetSomeTitleTextOrMtext(string message, out PromptEntityResult textOrMtextResult)
        {
            textOrMtextResult = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(
                "\n" + message);
            // If the first prompt is not confirmed, a message is printed and the unconfirmed
            // result is returned as is.
            if (textOrMtextResult.Status != PromptStatus.OK)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nНичего не выбрано. Программа прекратила работу");
                return;
            }
            if (textOrMtextResult.ObjectId.ObjectClass.DxfName != "TEXT" && textOrMtextResult.ObjectId.ObjectClass.DxfName != "MTEXT")
            {
                // The null-conditional operators stop the loop when the result carries no object,
                // for example when the prompt ends with no pick, because its class is null.
                while (textOrMtextResult.ObjectId.ObjectClass?.DxfName != "TEXT" && textOrMtextResult.ObjectId.ObjectClass?.DxfName != "MTEXT" && textOrMtextResult.ObjectId.ObjectClass?.DxfName != null)
                {
                    if (textOrMtextResult.Status == PromptStatus.Cancel)
                    {
                        return;
                    }
                    textOrMtextResult = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(
                "\n" + message);
                }
            }
        }
        /// <summary>
        /// With exact matching off, every type derived from Curve is accepted.
        /// </summary>
        public static void GetSomeCurve(string message, out PromptEntityResult selectedCurveResult)
        {
            PromptEntityOptions peo = new PromptEntityOptions(message);
            peo.SetRejectMessage("Это не подходит");
            peo.AddAllowedClass(typeof(Curve), false);
            peo.AllowObjectOnLockedLayer = false;
            selectedCurveResult = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(peo);
        }

        public static void GetSomeCurves(string message, out ObjectIdCollection selectedCurvesId)
        {
            selectedCurvesId = new ObjectIdCollection();
            // An OR block of type names, group code 0, limits the selection to the listed curve
            // kinds. Both heavy polyline kinds share the type name POLYLINE.
            SelectionFilter selFilter = new SelectionFilter(
                new TypedValue[]
                {
                    new TypedValue(-4, "<OR"),
                    new TypedValue(0, "CIRCLE"),
                    new TypedValue(0, "ARC"),
                    new TypedValue(0, "ELLIPSE"),
                    new TypedValue(0, "LEADER"),
                    new TypedValue(0, "LINE"),
                    new TypedValue(0, "POLYLINE"),
                    new TypedValue(0, "LWPOLYLINE"),
                    new TypedValue(0, "RAY"),
                    new TypedValue(0, "SPLINE"),
                    new TypedValue(0, "XLINE"),
                    new TypedValue(-4, "OR>")
                });
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(message);
            PromptSelectionResult psr = Application.DocumentManager.MdiActiveDocument.Editor.GetSelection(
                selFilter);
            // On cancel or an empty pick the output stays an empty collection.
            if (psr.Status != PromptStatus.OK)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nНет выбранных объектов");
                return;
            }
            else
            {
                selectedCurvesId = new ObjectIdCollection(psr.Value.GetObjectIds());
            }
        }
        public static void GetSomePolyline(string message, out PromptEntityResult selectedPolylineResult)
        {
            PromptEntityOptions peo = new PromptEntityOptions(message);
            peo.SetRejectMessage("Это не подходит");
            // Lightweight and 2D polylines are accepted, including subtypes, since exact matching
            // is off.
            peo.AddAllowedClass(typeof(Polyline), false);
            peo.AddAllowedClass(typeof(Polyline2d), false);
            peo.AllowObjectOnLockedLayer = false;
            selectedPolylineResult = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(peo);
        }

        /// <summary>
        /// Builds an AND selection filter that matches objects like the sample. It uses type (code
        /// 0), layer (8), color index (62), and a fifth condition by kind: text style (7) for
        /// texts, lineweight (370) for points, or block name (2) for blocks.
        /// </summary>
        public static void CreatFilterListFromObjToChooseOthers(DBObject exampleObject,out TypedValue[] filterListForSelectAll)
        {
            //выделяю свойства подписи
            LayerTableRecord exampleObjectLayer = new LayerTableRecord();
            string exampleObjectDxfName = "";
            Color exampleObjectColor = new Color();
            string exampleObjectBlockName = "";
            string exampleObjectTextStyleName = "";
            int exampleObjectRawLineWeight = 0;
            if (exampleObject.ObjectId.ObjectClass.DxfName == "MTEXT")
            {
                MText text = exampleObject as MText;
                exampleObjectLayer.Name = (text.Layer);
                exampleObjectDxfName = exampleObject.ObjectId.ObjectClass.DxfName;
                exampleObjectColor = text.Color;
                exampleObjectTextStyleName = text.TextStyleName;
            }
            else if (exampleObject.ObjectId.ObjectClass.DxfName == "TEXT")
            {
                DBText text = exampleObject as DBText;
                exampleObjectLayer.Name = (text.Layer);
                exampleObjectDxfName = exampleObject.ObjectId.ObjectClass.DxfName;
                exampleObjectColor = text.Color;
                exampleObjectTextStyleName = text.TextStyleName;
            }
            else if (exampleObject.ObjectId.ObjectClass.DxfName == "POINT")
            {
                DBPoint point = exampleObject as DBPoint;
                exampleObjectLayer.Name = (point.Layer);
                exampleObjectDxfName = exampleObject.ObjectId.ObjectClass.DxfName;
                exampleObjectColor = point.Color;
                exampleObjectRawLineWeight = (int)point.LineWeight;
            }
            
            else if (exampleObject.ObjectId.ObjectClass.DxfName == "INSERT")
            {
                BlockReference br = exampleObject as BlockReference;
                exampleObjectLayer.Name = (br.Layer);
                exampleObjectDxfName = exampleObject.ObjectId.ObjectClass.DxfName;
                exampleObjectColor = br.Color;
                exampleObjectBlockName = br.Name;
            }

            filterListForSelectAll = new TypedValue[6];
            filterListForSelectAll[0] = new TypedValue(-4, "<AND");
            filterListForSelectAll[1] = new TypedValue(0, exampleObjectDxfName);
            filterListForSelectAll[2] = new TypedValue(8, exampleObjectLayer.Name);
            // ColorIndex is the index stored on the sample itself. A ByLayer sample gives 256 and
            // a ByBlock sample gives 0, so only objects with the same color setting match.
            filterListForSelectAll[3] = new TypedValue(62, exampleObjectColor.ColorIndex);
            // For any other sample type the fifth slot stays a default TypedValue.
            if(exampleObject.ObjectId.ObjectClass.DxfName == "TEXT" || exampleObject.ObjectId.ObjectClass.DxfName == "MTEXT")
                filterListForSelectAll[4] = new TypedValue(7, exampleObjectTextStyleName);
            else if (exampleObject.ObjectId.ObjectClass.DxfName == "POINT")
                filterListForSelectAll[4] = new TypedValue(370, exampleObjectRawLineWeight);
            else if (exampleObject.ObjectId.ObjectClass.DxfName == "INSERT")
                filterListForSelectAll[4] = new TypedValue(2, exampleObjectBlockName);
            filterListForSelectAll[5] = new TypedValue(-4, "AND>");

        }

        /// <summary>
        /// Removes from the collection every entity that does not really intersect the base object
        /// according to EntitysIntersectCheck. Entries that are not entities are kept.
        /// </summary>
        public static void SelectionControlMethod(ObjectId baseObjectToSelectId, ref ObjectIdCollection chekCollection, Point3dCollection baseObjectBoundPoints)
        {
            for (int i = 0; i < chekCollection.Count; i++)
            {
                var baseObjectToSelect = baseObjectToSelectId.GetObject(OpenMode.ForWrite) as Entity; //этот объект проверяем по всем ограничениям
                var objectToCheck = chekCollection[i].GetObject(OpenMode.ForWrite) as Entity; //то,с чем сверяемся
                if (objectToCheck != null)
                {
                    if (EntitysIntersectCheck(baseObjectToSelect, objectToCheck, baseObjectBoundPoints) == false)
                    {
                        chekCollection.RemoveAt(i);
                        // Stepping i back after RemoveAt keeps the scan on the element that moved
                        // into the freed slot. For example, in [a,b,c], removing b makes c the
                        // next one checked.
                        --i;
                    }
                }
            }
        }

        /// <summary>
        /// Same filtering, but each remaining entity is judged against the frame points with
        /// EntitysRegionBoundIntersectCheck.
        /// </summary>
        public static void SelectionControlMethod(ObjectId baseObjectToSelectId, Point3dCollection ramPoints, ref ObjectIdCollection chekCollection)
        {
            for (int i = 0; i < chekCollection.Count; i++)
            {
                var baseObjectToSelect = baseObjectToSelectId.GetObject(OpenMode.ForWrite) as Entity; //этот объект проверяем по всем ограничениям
                var objectToCheck = chekCollection[i].GetObject(OpenMode.ForWrite) as Entity; //то,с чем сверяемся
                if (objectToCheck != null)
                {
                    if (EntitysRegionBoundIntersectCheck(ramPoints, objectToCheck) == false)
                    {
                        chekCollection.RemoveAt(i);
                        --i;
                    }
                }
            }
        }
        public static Point3dCollection PointCloudPointsCollect(HostMgd.PointClouds.PointCloudInsertion pointCloudInsertion)
        {
            // Reads every vertex of the point cloud, in iterator order. The count comes from the
            // iterator's cloud information.
            Point3dCollection befPointsColl = new Point3dCollection();
            HostMgd.PointClouds.PointCloudVertexIterator pointCloudVertexIterator = pointCloudInsertion.AllVertexIterator(0, true, true);
            ulong allVerticesCount = pointCloudVertexIterator.CloudInfo().PointsCount;
            for (ulong i = 0; i < allVerticesCount; ++i)
            {
                // The current vertex is read before Next advances the iterator, so the first
                // vertex is included.
                Point3d pointPC = pointCloudVertexIterator.Vertex;
                befPointsColl.Add(pointPC);
                pointCloudVertexIterator.Next();
            }
            return befPointsColl;
        }

        public static Point3dCollection PointCloudPointsCollect(HostMgd.PointClouds.PointCloudInsertion pointCloudInsertion, Point3dCollection pointsForClip, double sphereRadius)
        {
            // Gathers the cloud points that fall inside a sphere of the given radius around each
            // clip point. Overlapping spheres add the same cloud point more than once.
            Point3dCollection befPointsColl = new Point3dCollection();

            for (int i = 0; i < pointsForClip.Count; i++)
            {
                HostMgd.PointClouds.GeometryClippingElement clippingElement = new HostMgd.PointClouds.GeometryClippingElement();
                clippingElement.setSphere(pointsForClip[i], sphereRadius);
                // A new iterator is created for each sphere, and its own point count bounds the
                // inner loop.
                HostMgd.PointClouds.PointCloudVertexIterator pointIterator =
                    pointCloudInsertion.HybridVertexIterator(clippingElement, 0, false, false);
                //обрезка облака точек по объёмной сфере
                ulong allVerticesCount = pointIterator.CloudInfo().PointsCount;

                for (ulong j = 0; j < allVerticesCount; j++) //окончание цикла по количеству точек облака точек
                {
                    Point3d point00 = pointIterator.Vertex;
                    befPointsColl.Add(point00);
                    pointIterator.Next();

                }

            }

            return befPointsColl;

        }


        /// <summary>
        /// Frames the text and paints it red (ACI 1) when the frame meets the other entity
        /// according to EntitysBoundIntersectCheck. Otherwise it is left unchanged.
        /// </summary>
        public static void ChangeTextColorToRedThenInserectObject(ref DBText text, Entity objectToIntersectionsCheck)
        {
            Point3dCollection ramPoints;
            RamObj(text,out ramPoints);
            if (EntitysBoundIntersectCheck(ramPoints, objectToIntersectionsCheck))
            {
                text.Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
            }
        }

        public static void ChangeTextColorToRedThenInserectObject(ref MText  text, Entity objectToIntersectionsCheck)
        {
            // The location is saved before framing and written back afterwards, so the MText ends
            // where it started even though RamObj re-anchors it.
            Point3d insertPointBase = text.Location;
            Point3dCollection ramPoints;
            RamObj(text,out ramPoints);
            if (EntitysBoundIntersectCheck(ramPoints, objectToIntersectionsCheck))
            {
                text.Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
            }
            text.Location = insertPointBase;
        }

        //список имён блоков, присутствующих в чертеже, без повторов
        public static ObservableCollection<string> TakeAllBlockReferencesNames()
        {
            // Lists the names of all blocks referenced in the current drawing, each name once, in
            // first-seen order. When the drawing has no references, a message is printed and an
            // empty list returned.
            var Document = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var Database = Document.Database;



            HostMgd.EditorInput.Editor ed = Document.Editor;
            HostMgd.EditorInput.SelectionFilter filter = new HostMgd.EditorInput.SelectionFilter(
                new TypedValue[]
                {
                    new TypedValue(0,"INSERT")
                });
            // SelectAll scans the whole drawing, limited by the filter to block references.
            HostMgd.EditorInput.PromptSelectionResult selRes = ed.SelectAll(filter);
            if (selRes.Status != PromptStatus.OK)
            {
                ed.WriteMessage("\nБлоки в чертеже не найдены");
                return new ObservableCollection<string>();
            }

            ObjectIdCollection selectedObjectsIdColl = new ObjectIdCollection(selRes.Value.GetObjectIds());
            ObservableCollection<string> collectionOfBlocksNames = new ObservableCollection<string>();
            if (selectedObjectsIdColl != null)
            {
                using (Transaction tr = Database.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in selectedObjectsIdColl)
                    {
                        if (id.ObjectClass.DxfName == "INSERT")
                        {
                            var blockReference = id.GetObject(OpenMode.ForWrite) as BlockReference;
                            collectionOfBlocksNames.Add(blockReference.Name);
                        }
                    }
                    tr.Commit();
                }
                // Distinct keeps the first occurrence of each name, so the palette shows names in
                // the order they were first found.
                ObservableCollection<string> observableCollectionWithoutDublicates = new ObservableCollection<string>(collectionOfBlocksNames.Distinct());
                return observableCollectionWithoutDublicates;
            }

            return collectionOfBlocksNames = new ObservableCollection<string>();
  
        }

        public static ObservableCollection<string> TakeAllTextStyles()
        {
            // Lists every text style name in the current drawing, skipping empty and single-space
            // names. The transaction is only read from and is disposed without Commit.
            ObservableCollection<string> allTxStyleNames = new ObservableCollection<string>();
            using (Transaction tr = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                ObjectId txId = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TextStyleTableId;
                var txTable = tr.GetObject(txId, OpenMode.ForRead) as TextStyleTable;
                foreach (ObjectId id in txTable)
                {
                    TextStyleTableRecord tsTableRecord = id.GetObject(OpenMode.ForRead) as TextStyleTableRecord;
                    string tsName = tsTableRecord.Name;
                    if(tsTableRecord.Name != null && tsTableRecord.Name != "" && tsTableRecord.Name != " ")
                        allTxStyleNames.Add(tsName);
                }
            }
            return allTxStyleNames;
        }

        public static ObservableCollection<string> TakeAllLinetypes()
        {
            // Lists linetype names the same way, with the same blank-name filter.
            ObservableCollection<string> allLinetypeNames = new ObservableCollection<string>();
            using (Transaction tr = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                ObjectId liId = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.LinetypeTableId;
                var liTable = tr.GetObject(liId, OpenMode.ForRead) as LinetypeTable;
                foreach (ObjectId id in liTable)
                {
                    LinetypeTableRecord liTableRecord = id.GetObject(OpenMode.ForRead) as LinetypeTableRecord;
                    string liName = liTableRecord.Name;
                    if (liTableRecord.Name != null && liTableRecord.Name != "" && liTableRecord.Name != " ")
                        allLinetypeNames.Add(liName);
                }
            }
            return allLinetypeNames;
        }

        public static ObservableCollection<string> TakeAllLayers()
        {
            // Lists layer names the same way, with the same blank-name filter.
            ObservableCollection<string> allLayerNames = new ObservableCollection<string>();
            using (Transaction tr = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                ObjectId layerId = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.LayerTableId;
                var layerTable = tr.GetObject(layerId, OpenMode.ForRead) as LayerTable;
                foreach (ObjectId id in layerTable)
                {
                    LayerTableRecord ltRecord = id.GetObject(OpenMode.ForRead) as LayerTableRecord;
                    string ltName = ltRecord.Name;
                    if (ltRecord.Name != null && ltRecord.Name != "" && ltRecord.Name != " ")
                        allLayerNames.Add(ltName);
                }
            }
            return allLayerNames;
        }
        //подписка на событие активации документа
        public static void AddEvents()
        {
            // Subscribes to document activation and to the Modified events of the active drawing's
            // text style, linetype and layer tables. Calling this twice attaches every handler
            // twice. Tables of other drawings are not hooked here.
            HostMgd.ApplicationServices.Application.DocumentManager.DocumentActivated +=
                new HostMgd.ApplicationServices.DocumentCollectionEventHandler(DcDocumentActivated);
            Database db = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                (tr.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable).Modified += new EventHandler(TextTableMod);
                (tr.GetObject(db.LinetypeTableId, OpenMode.ForRead) as LinetypeTable).Modified += new EventHandler(LinetypeTableMod);
                (tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable).Modified += new EventHandler(LayerTableMod);
            }
            
        }

        private static void TextTableMod(object sender, EventArgs e)
        {
            // A new view model instance is created to refresh the text style list when the style
            // table changes.
            AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel mcwvm = new AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel();
            mcwvm.UpdateAllTextStyleNamesList();
        } 
        private static void LinetypeTableMod(object sender, EventArgs e)
        {
            // Refreshes the palette's linetype list when the linetype table changes.
            AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel mcwvm = new AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel();
            mcwvm.UpdateAllLinetypesList();
        }
        
            private static void LayerTableMod(object sender, EventArgs e)
        {
            // Refreshes the palette's layer list when the layer table changes.
            AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel mcwvm = new AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel();
            mcwvm.UpdateAllLayersList();
        }
        //обработчик события активации документа
        public static void DcDocumentActivated(object sender, HostMgd.ApplicationServices.DocumentCollectionEventArgs e)
        {
            // A transaction is opened on the newly activated document's database while all three
            // palette lists are refreshed. It is disposed without Commit.
            using (Transaction tr = e.Document.Database.TransactionManager.StartTransaction())
            {
                var mcwvm = new AldeNia.WPFPallete.ViewModel.MyCommandsWndViewModel();
                mcwvm.UpdateAllTextStyleNamesList();
                mcwvm.UpdateAllLinetypesList();
                mcwvm.UpdateAllLayersList();
            }
        }

    }
}
