using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Management;

namespace AldeNia.GeoCalbevan
{
	/// <summary>
	/// Moves elevation marks (TEXT or MTEXT) off the objects they overlap, optionally turns them
	/// along a nearby line, hides marks that cannot be placed on a layer that is switched off, and
	/// then thins out marks that lie too close together.
	/// </summary>
	public class MarkMoveMain
	{

		//Список имен блоков, которые скрываются при размещении отметок
		public static List<string> blocksToHideNames = new List<string>();
		/// <summary>
		/// Both command names run the same method.
		/// </summary>
		[Teigha.Runtime.CommandMethod("MarkMove")]
		[Teigha.Runtime.CommandMethod("РазмещениеОтметок")]
		public void MarkMove()
		{
			HostMgd.ApplicationServices.Document acDoc = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			Teigha.DatabaseServices.Database acCurDb = acDoc.Database;

			HostMgd.EditorInput.Editor ed = acDoc.Editor;
			
			// This returns before the message filter is added, so there is nothing to remove on
			// this path.
			if (GaldeRex.RMLic.licenseChekLMFWM() == false)
			{
				return;
			}
			
			string markLayerName = "0";
			string markType = "";

			string markText = "";

			Teigha.Colors.Color markColor = new Teigha.Colors.Color();
			// This is the colour given to marks that could not be placed. It changes to ACI 20
			// only when a new sample mark has ACI 1. When stored samples are reused, it stays ACI
			// 1.
			Teigha.Colors.Color oldRamColor = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, 1);
			Teigha.Geometry.Point3d markPoint = new Teigha.Geometry.Point3d(0, 0, 0);
			Teigha.Geometry.Point3d markPointPoint = new Teigha.Geometry.Point3d(0, 0, 0);
			string markTextStyleName = "";

			Teigha.DatabaseServices.ObjectId markId = new Teigha.DatabaseServices.ObjectId();

			string markPointLayerName = "0";
			string markPointType = "";

			Teigha.Colors.Color markPointColor = new Teigha.Colors.Color();
			
			Teigha.Geometry.Point3d markPointPointPoint = new Teigha.Geometry.Point3d(0, 0, 0);
			// A single space means the mark's point is a POINT entity rather than a block. The
			// search filter and the block-name checks below depend on this exact value.
			string markPointBlockName = " ";

			Teigha.DatabaseServices.ObjectIdCollection idCollection = new Teigha.DatabaseServices.ObjectIdCollection();

			//Фильтр сообщений для прерывания процесса
			GaldeRex.RM.MyMessageFilter filter = new GaldeRex.RM.MyMessageFilter();
			// Every exit path below removes this filter again, including the early returns and the
			// cancel branches.
			System.Windows.Forms.Application.AddMessageFilter(filter);

			//Получаем имя слоя невидимых блоков
			string NoPlotLayerName = WPFPallete.Model.DataWorker.GetInvisibleLayerById(2).Name;
			double turnAngle = 0;
			double detActualHeigth = 0;
			double XOffset = 0;
			double YOffset = 0;

			//Получаем значение необходимости метку поворачивать по линии точку
			bool isMarkRotateNessassary = WPFPallete.Model.DataWorker.DoesNeedMarksRotate();

			//получение значения необходимости метки прорежать
			double thinningStep = WPFPallete.Model.DataWorker.GetMarksStep();

			//Создаем коллецию перемещенных меток
			Teigha.DatabaseServices.ObjectIdCollection movedMarksIds = new Teigha.DatabaseServices.ObjectIdCollection();
			Teigha.DatabaseServices.ObjectIdCollection movedMarksPointsIds = new Teigha.DatabaseServices.ObjectIdCollection();

			//Метод за заполнения пар перемещенных меток
			void FillMovedMarksIdsCollection(Teigha.DatabaseServices.ObjectId marksPointId)
			{
				movedMarksIds.Add(markId);
				if (marksPointId.IsNull != true)
				{
					movedMarksPointsIds.Add(marksPointId);
				}
				else
				{
					movedMarksPointsIds.Add(markId);
				}
			}

			using (Teigha.DatabaseServices.Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
			{
				Teigha.DatabaseServices.BlockTable acBlkTbl;
				acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTable;

				Teigha.DatabaseServices.BlockTableRecord acBlkTblRec;
				acBlkTblRec = acTrans.GetObject(acBlkTbl[Teigha.DatabaseServices.BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.BlockTableRecord;

				Teigha.DatabaseServices.LayerTable acLayerTbl;
				acLayerTbl = acTrans.GetObject(acCurDb.LayerTableId, Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.LayerTable;

				//Устанавливаем свойства невыводимого на печать слоя
				//Если он есть. Если нет, – создаём его.
				//Свойства слоя:
				//Слой отключен - включена
				Teigha.DatabaseServices.ObjectId layerId;
				layerId = GaldeRex.RM.LayerAddId(new Teigha.DatabaseServices.LayerTableRecord(), NoPlotLayerName, acTrans, acLayerTbl);
				Teigha.DatabaseServices.LayerTableRecord data = (Teigha.DatabaseServices.LayerTableRecord)acTrans.GetObject(layerId, Teigha.DatabaseServices.OpenMode.ForWrite, false);
				// The no-plot layer is created if it is missing and then switched off, so anything
				// moved onto it disappears from view.
				data.IsOff = true;

				using (WPFPallete.Data.ApplicationContext db = new WPFPallete.Data.ApplicationContext())
				{

					foreach (var Block in WPFPallete.Model.DataWorker.BlocksToHideNamesListCreate())
					{
						string blockHideName = Block.Name;
						// Names are added on every run and never cleared here. Duplicates only
						// make the list longer, since it is only queried with Contains.
						blocksToHideNames.Add(blockHideName);
					}

					// The user is asked for a sample mark and point only when either stored set is
					// empty. In either case the values used below are read back from storage, so
					// only the first stored sample counts.
					if (db.MarkSet.Count() == 0 || db.PointSet.Count() == 0)
					{
						GaldeRex.RM.MarkAndPointSelection(out HostMgd.EditorInput.PromptEntityResult markEntityResult, out HostMgd.EditorInput.PromptEntityResult pointEntityResult);

						if (markEntityResult == null || pointEntityResult == null)
						{
							HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nНет выбранных объектов. Программа завершила работу.");
							
							//Функция выгрузки сообщений без блокировки
							System.Windows.Forms.Application.DoEvents();

							//Интерфейс IMessageFilter обеспечивает один метод — PreFilterMessage, обрабатывающий сообщения перед их отправкой приложению или программе платформы .NET Framework,
							//вызывающим метод DispatchMessage Win32. Поэтому метод PreFilterMessage должен обеспечивать обработку сообщений Windows,  на которые следует отреагировать
							//до того, как их смогут обработать элементы управления в приложении.
							System.Windows.Forms.Application.RemoveMessageFilter(filter);
							// Returns before the commit, so the layer changes made above are
							// rolled back.
							return;
						}

						//Метод определения свойств выбранных меток и точки, атрибуция их в переменные
						GaldeRex.RM.MarkAndPointPropCreate(acTrans, markEntityResult, pointEntityResult,
															out markLayerName, out markType, out markColor,
															out markPoint, out markText, out markTextStyleName,
															out markPointLayerName, out markPointType, out markPointColor,
															out markPointPointPoint, out string pointBlockName);

						//Присваиваем найденное имя блока отметочной точки или пробел
						markPointBlockName = pointBlockName;

						//Присваиваем для невыбранного цвета перекрытия значение 20 цвет вместо красного
						if (markColor == Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, 1))
						{
							oldRamColor = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, 20);
						}
						
						//Метод добавления найденных метки и отметочной точки в БД
						GaldeRex.RM.AddMarkAndPointToDB(db, markType, markLayerName, markColor, markTextStyleName, markPointType, markPointLayerName, markPointColor, markPointBlockName, markPoint, markText, markPointPointPoint);
						//Создание экземпляра ViewModel для вызова метода обновления датагрида в WPFPallete.View.MyCommandsWnd
						WPFPallete.ViewModel.MyCommandsWndViewModel myCommandsWndViewModel = new WPFPallete.ViewModel.MyCommandsWndViewModel();

						// Обновление датагридов окона MyCommandsWnd
						myCommandsWndViewModel.Mark = WPFPallete.Model.DataWorker.GetMark();					
						myCommandsWndViewModel.Point = WPFPallete.Model.DataWorker.GetPoint();					
					}

					//Метод заполнения выбранного объекта меток точек
					WPFPallete.Model.GeTRaModel.Mark markEx = db.MarkSet.FirstOrDefault();
					WPFPallete.Model.GeTRaModel.Point pointEx = db.PointSet.FirstOrDefault();
					markLayerName = markEx.Layer;
					markType = markEx.Type;
					// Colours are rebuilt from the stored ACI index only.
					markColor = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, markEx.Color.IndexByAci);
					markPoint = new Teigha.Geometry.Point3d(markEx.X, markEx.Y, markEx.Z);
					markText = markEx.MarkElevation;
					markTextStyleName = markEx.TextStyleName;
					markPointLayerName = pointEx.Layer;
					markPointType = pointEx.Type;
					markPointColor = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, pointEx.Color.IndexByAci);
					markPointPointPoint = new Teigha.Geometry.Point3d(pointEx.X, pointEx.Y, pointEx.Z);
					markPointBlockName = pointEx.BlockName;
				}

				// Used only as a pause, and the result is ignored. Crossing-polygon selections
				// only find objects visible in the current view, so the whole plan must be on
				// screen.
				acDoc.Editor.GetEntity("\nОтмасштабируйте вид так что бы было видно весь план.Нажмите Enter, что бы продолжить.");

				//Вычисление смещений меток относительно точек для первой итеррации
				XOffset = markPoint.X - markPointPointPoint.X;
				YOffset = markPoint.Y - markPointPointPoint.Y;

				//Функция выгрузки сообщений без блокировки
				System.Windows.Forms.Application.DoEvents();

				// Создаем фильтр для выбора всех меток с заданными свойствами
				HostMgd.EditorInput.SelectionFilter layerFilter = new HostMgd.EditorInput.SelectionFilter(new Teigha.DatabaseServices.TypedValue[] {
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Operator, "<AND"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Start, markType),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.LayerName, markLayerName),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Color, markColor.ColorIndex),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.TextStyleName, markTextStyleName),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Operator, "<NOT"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Color, (short)3),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Operator, "NOT>"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Operator, "<NOT"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Color, (short)1),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Operator, "NOT>"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Operator, "AND>")
				});

				//Выбираем все метки
				HostMgd.EditorInput.PromptSelectionResult idResult = ed.SelectAll(layerFilter);
				
				if (idResult.Status != HostMgd.EditorInput.PromptStatus.OK)
				{
					ed.WriteMessage("\nВыбранные объекты отработаны");
					System.Windows.Forms.Application.RemoveMessageFilter(filter);
					// Exits without committing, so the no-plot layer changes are rolled back here
					// too.
					return;
				}

				//Загружаем список выбранных объектов в коллекцию
				idCollection = new Teigha.DatabaseServices.ObjectIdCollection(idResult.Value.GetObjectIds());
				// This commit keeps the layer setup. Each mark then gets its own transaction, so
				// work done on earlier marks survives a cancel.
				acTrans.Commit();
			}

			// These are declared outside the loop. Each pass overwrites only the variable that
			// matches the current mark's type.
			Teigha.DatabaseServices.MText acMText = new Teigha.DatabaseServices.MText();
			Teigha.DatabaseServices.DBText acDBText = new Teigha.DatabaseServices.DBText();
			bool isValueString = true;
			double valueDouble = 0;
			string valueString = null;
			double actualHeigth = 1;
			double actualWidth = 3;

			// Запускаем индикатор для растаскивания отметок
			Teigha.Runtime.ProgressMeter pm = new Teigha.Runtime.ProgressMeter();
			pm.Start("Растаскиваем отметки");
			int i = idCollection.Count;
			pm.SetLimit(i);

			//Атрибуция процесса растаскивания отметок
			for (int obj = 0; obj < idCollection.Count; obj++)
			{
				//атрибуция свойств по номеру из коллекции с использованием транзакций
				Teigha.Geometry.Point3d XYofMarkPoint = new Teigha.Geometry.Point3d(0,0,0);

				// markId has to be current before FillMovedMarksIdsCollection is called anywhere
				// in this pass.
				markId = idCollection[obj];
				using (Teigha.DatabaseServices.Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
				{
					//Основной каркас проги
					//Устанавливаем фильтры для выбора текста
					//нужна, что бы отменить выделение объектов штриховки в дальнейшем
					HostMgd.EditorInput.SelectionFilter typedValueListFOR3 = new HostMgd.EditorInput.SelectionFilter(new Teigha.DatabaseServices.TypedValue[]{
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Operator, "<NOT"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Start, "HATCH"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Operator, "NOT>")
					}
					);

					//для выделения линейных объектов
					HostMgd.EditorInput.SelectionFilter typedValueListFOR4 = new HostMgd.EditorInput.SelectionFilter(new Teigha.DatabaseServices.TypedValue[]{
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Operator, "<OR"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Start, "POLYLINE"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Start, "MLINE"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Start, "SPLINE"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Start, "LWPOLYLINE"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Start, "ARC"),
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Operator, "OR>")
					}
					);

					//Если нажата кнопка прерывания
					if (filter.bCanceled == true)
					{
						//прекратить
						pm.Stop();
						ed.WriteMessage("\nПроцесс прерван!");
						//Интерфейс IMessageFilter обеспечивает один метод — PreFilterMessage, обрабатывающий сообщения перед их отправкой приложению или программе платформы .NET Framework,
						//вызывающим метод DispatchMessage Win32. Поэтому метод PreFilterMessage должен обеспечивать обработку сообщений Windows,  на которые следует отреагировать
						//до того, как их смогут обработать элементы управления в приложении.
						System.Windows.Forms.Application.RemoveMessageFilter(filter);
						// Nothing has been changed yet in this pass, so the commit keeps only
						// earlier marks. bCanceled stays set, so the thinning loop also stops on
						// its first pass.
						acTrans.Commit();
						break;
					}

					#region Определяем свойства метки и устанавливаем матрицу перемещения		
					markId = idCollection[obj];

					//Переменная границы отработанных пунктов
					//если элемент обработан за заной границу (метка закреплена)
					int markClosedPoint = 0;				

					//Получаем свойства объекта из коллекции
					Teigha.DatabaseServices.DBObject dbObj = markId.GetObject(Teigha.DatabaseServices.OpenMode.ForWrite);
					markId = dbObj.ObjectId;

					//Высотой и шириной метки
					double textObjectActualHeigth = 1;
					double textObjectActualWidth = 3;

					//если тип объекта текст
					if (markId.ObjectClass.DxfName == "TEXT")
					{
						acDBText = (Teigha.DatabaseServices.DBText)dbObj;
						//узнаем свойства для того, что бы...
						isValueString = double.TryParse(acDBText.TextString, out valueDouble);
						valueString = acDBText.TextString;

						//Узнаем точку метки текста, что бы потом...
						markPointPoint = acDBText.Position;
						// A margin is added to the height: a height of 2.0 becomes 2.1.
						textObjectActualHeigth = acDBText.Height * 1.05;

						//Для определения целой метки текущего типа пробуем
						//откорректировать ее на 0 градусов,

						//для начала узнаем угол поворота
						turnAngle = acDBText.Rotation;

						//Установить угол ноль
						if (turnAngle == 0)
						{
							//узнаем ширину без коррекции
							textObjectActualWidth = (acDBText.Bounds.Value.MaxPoint.X - acDBText.Bounds.Value.MinPoint.X) * 1.04;
						}
						else
						{
							acDBText.Rotation = 0;

							//изначальную ширину метки для растягивания довесочной меты
							//устанавливаем с запасом для компенсации неровностей
							textObjectActualWidth = (acDBText.Bounds.Value.MaxPoint.X - acDBText.Bounds.Value.MinPoint.X) * 1.04;

							//и вернуть потом
							acDBText.Rotation = turnAngle;
						}
					}		
					else
					{
						if (markId.ObjectClass.DxfName == "MTEXT")
						{
							acMText = (Teigha.DatabaseServices.MText)dbObj;
							//узнаем свойства для того, что бы...
							isValueString = double.TryParse(acMText.Text, out valueDouble);
							valueString = acMText.Text;

							// Switches the attachment to bottom-left without moving the text on
							// screen, so from here on Location is the lower-left corner. The
							// change stays on the mark after the command.
							acMText.SetAttachmentMovingLocation(Teigha.DatabaseServices.AttachmentPoint.BottomLeft);

							//Узнаем уголок и текст целой метки
							//Узнаем точку метки многострочного текста, что бы потом...
							markPointPoint = acMText.Location;

							//Для определения целой метки текста пробуем
							//откорректировать ее на 0 градусов,
							//для начала установлена в левый низ штолзец вместо центра,
							//что бы оставался на месте

							//Получаем угол поворота
							turnAngle = acMText.Rotation;

							// MText sizes are taken as they are, without the margins added for
							// TEXT.
							textObjectActualHeigth = acMText.ActualHeight;
							textObjectActualWidth = acMText.ActualWidth;
						}
					}
					if (isValueString == true)
					{
						detActualHeigth = double.Parse(valueString);
					}
					else
					{
						detActualHeigth = double.NaN;
					}

					//Условия проверки совпадающих точек в округе

					//Фильтр для проверки...
					Teigha.DatabaseServices.TypedValue[] filterList;

					if (markPointBlockName == " ")
					{
						//...совпадающий объект "POINT"
						filterList = new Teigha.DatabaseServices.TypedValue[] {
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Start, "POINT") 	};
					}
					else
					{
						//...совпадающий объект "INSERT"
						filterList = new Teigha.DatabaseServices.TypedValue[] {
							new Teigha.DatabaseServices.TypedValue((int)Teigha.DatabaseServices.DxfCode.Start, "INSERT") };
					}

					//Создаем фильтр после проверки свойств отметки и точки
					HostMgd.EditorInput.SelectionFilter layerFilter = new HostMgd.EditorInput.SelectionFilter(filterList);

					//Координаты угла билижайшего пробного массива
					Teigha.Geometry.Point3dCollection acPts3dColl = new Teigha.Geometry.Point3dCollection();
					//атрибутируем значения смещений
					double XOffsetForTrying = XOffset;
					double YOffsetForTrying = YOffset;

					//Если входящее значение равно 0, то присваиваем 0.15
					if (XOffsetForTrying == 0)
					{
						XOffsetForTrying = 0.15;
					}
					if (YOffsetForTrying == 0)
					{
						YOffsetForTrying = 0.15;
					}

					//Попытка создания четырех точек по периметру, выходящим за точку метки
					Teigha.Geometry.Point3d radiusPoint = new Teigha.Geometry.Point3d(markPointPoint.X - XOffsetForTrying, markPointPoint.Y - YOffsetForTrying, detActualHeigth);
					Teigha.Geometry.Point3d point1 = new Teigha.Geometry.Point3d(radiusPoint.X - XOffsetForTrying, radiusPoint.Y - YOffsetForTrying, 0);
					Teigha.Geometry.Point3d point2 = new Teigha.Geometry.Point3d(radiusPoint.X - XOffsetForTrying, radiusPoint.Y + YOffsetForTrying, 0);
					Teigha.Geometry.Point3d point3 = new Teigha.Geometry.Point3d(radiusPoint.X + XOffsetForTrying, radiusPoint.Y + YOffsetForTrying, 0);
					Teigha.Geometry.Point3d point4 = new Teigha.Geometry.Point3d(radiusPoint.X + XOffsetForTrying, radiusPoint.Y - YOffsetForTrying, 0);

					//Создаем список точек для CSel
					acPts3dColl.Add(point1);
					acPts3dColl.Add(point2);
					acPts3dColl.Add(point3);
					acPts3dColl.Add(point4);

					//Выделяем метку и точку в CSel
					HostMgd.EditorInput.PromptSelectionResult acSSPrompt = ed.SelectCrossingPolygon(acPts3dColl, layerFilter);

					//Опорные значения для точки отметки, что бы если не найдет точку в будущем так что и было
					Teigha.DatabaseServices.ObjectId markPointId = new Teigha.DatabaseServices.ObjectId();
					Teigha.Geometry.Point3d markPointVolatilePoint = new Teigha.Geometry.Point3d(0, 0, 0);

					// A point is accepted when its Z, rounded to 2 places, equals the mark's value
					// or differs from it by 0.01. For a mark of 152.34, a Z of 152.3449 or 152.351
					// matches. For POINT entities the loop goes on, so the last match wins. A
					// block must also have the sample block name, and the first match stops the
					// loop.
					if (acSSPrompt.Status == HostMgd.EditorInput.PromptStatus.OK && acSSPrompt.Value.Count > 0)
					{
						//Если нашелся объект в выделенной зоне, то...
						//Атрибутируем id найденного объекта
						Teigha.DatabaseServices.ObjectIdCollection markPointIdCollection = new Teigha.DatabaseServices.ObjectIdCollection(acSSPrompt.Value.GetObjectIds());
						//1,перебираем наденные объекты

						for (int areaIdCounter = 0; areaIdCounter < markPointIdCollection.Count; areaIdCounter++)
						{
							//Если это точка
							if (markPointIdCollection[areaIdCounter].ObjectClass.DxfName == "POINT")
							{
								//1,3 если находим точку под буфером,
								//проверяем её отметку
								Teigha.DatabaseServices.DBPoint dbPoint = markPointIdCollection[areaIdCounter].GetObject(Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.DBPoint;

								markPointVolatilePoint = dbPoint.Position;
								//и округляем, что бы сделать проверку,
								//но сначало - два знака после запятой
								double zOfMarkPointPoint = Math.Round(markPointVolatilePoint.Z,2);
									//если совпадает по Z
									if (zOfMarkPointPoint == detActualHeigth)
									{
										//атрибутируем найденые id точки в переменную отметки точки
										markPointId = markPointIdCollection[areaIdCounter];
										XYofMarkPoint = dbPoint.Position;
									}
									else
									{
										//В округе может находится точка подписи точки,
										//у которой координаты будут +- 0,01 метр
										if (zOfMarkPointPoint == Math.Round(detActualHeigth - 0.01, 2) || zOfMarkPointPoint == Math.Round(detActualHeigth + 0.01, 2))
										{
											//атрибутируем найденые id точки в переменную отметки точки
											markPointId = markPointIdCollection[areaIdCounter];
											XYofMarkPoint = dbPoint.Position;
										}
									}
							}
							else
							{
								//или если это блок
								if (markPointIdCollection[areaIdCounter].ObjectClass.DxfName == "INSERT")
								{
									//1,3 если находим блок под буфером,
									//проверяем его отметку
									Teigha.DatabaseServices.BlockReference dbBlockReference = markPointIdCollection[areaIdCounter].GetObject(Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.BlockReference;

									markPointVolatilePoint = dbBlockReference.Position;
									//и округляем, что бы сделать проверку,
									//но сначало - два знака после запятой
									double zOfMarkPointPoint = Math.Round(markPointVolatilePoint.Z,2);
									//если совпадает по Z
									if (zOfMarkPointPoint == detActualHeigth && dbBlockReference.Name == markPointBlockName)
									{
										//атрибутируем найденые id точки в переменную отметки точки
										markPointId = markPointIdCollection[areaIdCounter];
										XYofMarkPoint = dbBlockReference.Position;										
										break;
									}
									else
									{
										//В округе может находится точка подписи точки,
										//у которой координаты будут +- 0,01 метр
										if (zOfMarkPointPoint == Math.Round(detActualHeigth - 0.01, 2) && dbBlockReference.Name == markPointBlockName || zOfMarkPointPoint == Math.Round(detActualHeigth + 0.01, 2) && dbBlockReference.Name == markPointBlockName)
										{
											//атрибутируем найденые id точки в переменную отметки точки
											markPointId = markPointIdCollection[areaIdCounter];
											XYofMarkPoint = dbBlockReference.Position;
											break;
										}
									}
								}
							}
						}
					}

					#endregion

					//1) Если нужен поворот по линии-точка для метки
					//Проверяем, что точка метки есть
					if (isMarkRotateNessassary != false && markPointId != new Teigha.DatabaseServices.ObjectId())
					{
						//атрибутируемый ИД подходящей кривой
						Teigha.DatabaseServices.ObjectId curveId = new Teigha.DatabaseServices.ObjectId();

						//Загружаем в матрицу из 4-х точек, что вокруг точки XYofMarkPoint, что бы чекнуть на пересечение
						Teigha.Geometry.Point3dCollection pointsCollection = new Teigha.Geometry.Point3dCollection();
						// A 0.3 x 0.3 square around the matched point. Only the first linear
						// object it crosses is used.
						Teigha.Geometry.Point3d point1v = new Teigha.Geometry.Point3d(XYofMarkPoint.X - 0.15, XYofMarkPoint.Y - 0.15, 0);
						Teigha.Geometry.Point3d point2v = new Teigha.Geometry.Point3d(XYofMarkPoint.X - 0.15, XYofMarkPoint.Y + 0.15, 0);
						Teigha.Geometry.Point3d point3v = new Teigha.Geometry.Point3d(XYofMarkPoint.X + 0.15, XYofMarkPoint.Y + 0.15, 0);
						Teigha.Geometry.Point3d point4v = new Teigha.Geometry.Point3d(XYofMarkPoint.X + 0.15, XYofMarkPoint.Y - 0.15, 0);

						//Создаем список точек для CSel
						pointsCollection.Add(point1v);
						pointsCollection.Add(point2v);
						pointsCollection.Add(point3v);
						pointsCollection.Add(point4v);

						HostMgd.EditorInput.PromptSelectionResult acSSPromptId = ed.SelectCrossingPolygon(pointsCollection, typedValueListFOR4);
						//Если получили результат подходящий
						if (acSSPromptId.Status == HostMgd.EditorInput.PromptStatus.OK)
						{									
							Teigha.DatabaseServices.ObjectIdCollection curveIdCollection = new Teigha.DatabaseServices.ObjectIdCollection(acSSPromptId.Value.GetObjectIds());							
							curveId = curveIdCollection[0];
							//вызываем метод для поворота метки
							//				1.1знаем id отметки точки
							//				1.2знаем иед подходящей кривой
							//				1.3знаем XYofMarkPoint - точку метки наиболее приближенную точку отметочной точки
							//				1.4знаем detActualHeigth - отметку метки 
							//				1.5знаем typedValueListFOR3  - фильтр для выделения объектов для определения обработанных пунктов
							//				1.6знаем markPointPoint - изначальную точку метки
							markClosedPoint = GaldeRex.RM.MoveAndRotateMarkAroundPointAlongLine(acTrans, idCollection[obj], curveId, XYofMarkPoint, markPointPoint, typedValueListFOR3, detActualHeigth, XOffset, YOffset, textObjectActualHeigth, textObjectActualWidth);								
						}

						// первая букву сдесь - 1
						//				1.7знаем idCollection[obj] - id отметки (метки) текста
						//Если элемент обработан как нето (метка закреплена)		
						if (markClosedPoint != 10)
						{
							//Ставим метку обратно
							if (markId.ObjectClass.DxfName == "MTEXT")
							{
								acMText.Rotation = turnAngle;
								acMText.Location = markPointPoint;
							}
							else
							{
								if (markId.ObjectClass.DxfName == "TEXT")
								{
									acDBText.Position = markPointPoint;
									acDBText.Rotation = turnAngle;
								}
							}
						} else
						{
							//досрочное происхождение это хорошо
							//но фильтруем объекты точки и меток,
							//чтобы сделать коррекцию меток по количеству перемещенных объектов
							if (markId.ObjectClass.DxfName == "MTEXT")
							{
								movedMarksIds.Add(idCollection[obj]);
								movedMarksPointsIds.Add(markPointId);
							}
							else
							{
								if (markId.ObjectClass.DxfName == "TEXT")
								{
									movedMarksIds.Add(idCollection[obj]);
									movedMarksPointsIds.Add(markPointId);
								}
							}
						}	
					}

					//если после первого поворота не сработало, то следует приступить на вторую букву - 2
					while (markClosedPoint != 10)
					{
						markClosedPoint++;

						#region общий раздел для всех типов перемещения

						//раздел для текста
						Teigha.Geometry.Point3dCollection lowerPolygonPoints;
						Teigha.Geometry.Point3dCollection repairPolygonPoints;
						Teigha.Geometry.Point3d startUp = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startLeftDown = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startRightDown = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startDown = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startLeftUp = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startRightUp = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startLeftDownRepair = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startRightDownRepair = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startDownRepair = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startLeftUpRepair = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startRightUpRepair = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startMarkRepair = new Teigha.Geometry.Point3d(0, 0, 0);
						Teigha.Geometry.Point3d startCurveCheck = new Teigha.Geometry.Point3d(0, 0, 0);

						//п1. перебираем 6 условий
						//Если это текст
						GaldeRex.RM.RamMtext(idCollection[obj], XOffset, YOffset, out lowerPolygonPoints, out repairPolygonPoints, out startUp, out startDown, out startRightUp, out startLeftUp,
					out startRightDown, out startLeftDown, out startLeftUpRepair, out startRightUpRepair, out startLeftDownRepair, out startRightDownRepair, out startDownRepair, out startMarkRepair,
					out startCurveCheck, out actualWidth, out actualHeigth);
						// The lower-left corner is saved before any trial move, so a rejected
						// turned trial can be undone.
						Teigha.Geometry.Point3d startPoint = startLeftDown;

						//Проверка пересечений в нижнем буфере
						HostMgd.EditorInput.SelectionFilter acSSNOTHatch = typedValueListFOR3;
						HostMgd.EditorInput.PromptSelectionResult selectionCollection = ed.SelectCrossingPolygon(lowerPolygonPoints, acSSNOTHatch);


						// Any status other than OK, including an empty crossing, is treated as a
						// free lower buffer, and the mark stays where it is.
						if (selectionCollection.Status != HostMgd.EditorInput.PromptStatus.OK)
						{
							//Если каким то образом произошло выделение пустоты
							FillMovedMarksIdsCollection(markPointId);
							markClosedPoint = 10;
						}
						else
						{						
							// 2)условие проверки перемещения метки, если пересечений в нижем буфере нет, то...
							//Если коллекция не содержит ни одного элемента, то есть пересечение ни с чем произошло
							//получаем Id выделенных объектов в коллекцию
							Teigha.DatabaseServices.ObjectIdCollection selectedObjectsIds = new Teigha.DatabaseServices.ObjectIdCollection(selectionCollection.Value.GetObjectIds());

							//Убиваем ID отметки из списка и заносим в список оставшихся для восполнения подстановкой
							Teigha.DatabaseServices.ObjectIdCollection tempSelectedObjectsIds = new Teigha.DatabaseServices.ObjectIdCollection();
							//если коллекция содержит id выделяемой метки
							if (selectedObjectsIds.Contains(idCollection[obj]))
							{
								selectedObjectsIds.Remove(idCollection[obj]);
							}

							//если коллекция содержит id выделяемой точки
							if (selectedObjectsIds.Contains(markPointId))
							{
								selectedObjectsIds.Remove(markPointId);
							}

							//поступающее в дальнейшем заносим в 
							foreach (Teigha.DatabaseServices.ObjectId objId in selectedObjectsIds)
							{
								tempSelectedObjectsIds.Add(objId);
							}

							//листаем рамку вверх - 3
							if (selectedObjectsIds.Count > 0)
							{
								GaldeRex.RM.SelectionControlMethod(idCollection[obj], lowerPolygonPoints, ref selectedObjectsIds);
							}
							if (selectedObjectsIds.Count > 0)
							{
								// Blocks named in blocksToHideNames do not count as obstacles. The
								// index goes back after RemoveAt so the element that moves into
								// this slot is not skipped.
								for (int objIs = 0; objIs < selectedObjectsIds.Count; objIs++)
								{
									//На блоках программу обнуляем
									Teigha.DatabaseServices.ObjectId objId = selectedObjectsIds[objIs];
									if (objId.ObjectClass.DxfName == "INSERT")
									{
										Teigha.DatabaseServices.ObjectId objectId = selectedObjectsIds[objIs];
										Teigha.DatabaseServices.BlockReference blockReference = objectId.GetObject(Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.BlockReference;
										string blockName = blockReference.Name;

										if (blocksToHideNames.Contains(blockName))
										{
											selectedObjectsIds.RemoveAt(objIs);
											objIs--;
										}										
									}
								}

								//Если вдруг окажется, что осталась коллекция перечеркивания атрибутов блока,
								if (selectedObjectsIds.Count == 0) {
             						//то
             								
									for (int selectedId = 0; selectedId < tempSelectedObjectsIds.Count; selectedId++)
									{
										//На блоках выбранных объектов проги обнуляем блоки
										Teigha.DatabaseServices.ObjectId objId = tempSelectedObjectsIds[selectedId];
										if (objId.ObjectClass.DxfName == "INSERT")
										{
											Teigha.DatabaseServices.ObjectId objectId = tempSelectedObjectsIds[selectedId];
											Teigha.DatabaseServices.BlockReference blockReference = objectId.GetObject(Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.BlockReference;
											string blockName = blockReference.Name;

											if (blocksToHideNames.Contains(blockName))
											{
												//ложим в невайдимый слой
												blockReference.Layer = NoPlotLayerName;
											}
										}
									}
									FillMovedMarksIdsCollection(markPointId);
									markClosedPoint = 10;
								}
								else
								{
									//Проверка пересечений в верхнем буфере с линейными объектами
									HostMgd.EditorInput.PromptSelectionResult selectionCollectionHigh = ed.SelectCrossingPolygon(repairPolygonPoints, typedValueListFOR4);
									//если вдруг не нашлось ничего, сбрасываем и ложимся
									if (selectionCollectionHigh.Status != HostMgd.EditorInput.PromptStatus.OK || isMarkRotateNessassary == false)

									{
										//точку верхнего гнезда определяем
										//соответственно номеру буквы
										Teigha.Geometry.Point3d repairPoint = new Teigha.Geometry.Point3d(0, 0, 0);

										//то закладываем прогу выбора новой точки
										GaldeRex.RM.MoveMt(idCollection[obj], XOffset, YOffset,
																startUp, startDown, startRightDown, startLeftDown,
																markClosedPoint, actualWidth, actualHeigth,
																out repairPoint);

										if (idCollection[obj].ObjectClass.DxfName == "MTEXT")
										{
											acMText.Location = repairPoint;

											//На кнопке 6 закладываем в закладку проверки перебора
											//3,4 Если пересечений всёшки нету,
											if (markClosedPoint == 6)
											{
												//то закрашиваем метку и точку
												acMText.Color = oldRamColor;
												acMText.Layer = NoPlotLayerName;
												acMText.Location = markPointPoint;
												if (markPointId.IsNull != true)
												{
													Teigha.DatabaseServices.Entity point = (Teigha.DatabaseServices.Entity)markPointId.GetObject(Teigha.DatabaseServices.OpenMode.ForWrite);
													point.Color = oldRamColor;
													point.Layer = NoPlotLayerName;
												}
												//и идем на выгуливание
												markClosedPoint = 10;
											}
										}
										else
										{
											if (idCollection[obj].ObjectClass.DxfName == "TEXT")
											{
												acDBText.Position = repairPoint;

												//На кнопке 6 закладываем в закладку проверки перебора
												//3,4 Если пересечений всёшки нету,
												if (markClosedPoint == 6)
												{
													//то закрашиваем метку и точку
													acDBText.Color = oldRamColor;
													acDBText.Layer = NoPlotLayerName;
													acDBText.Position = markPointPoint;
													if (markPointId.IsNull != true)
													{
														Teigha.DatabaseServices.Entity point = (Teigha.DatabaseServices.Entity)markPointId.GetObject(Teigha.DatabaseServices.OpenMode.ForWrite);
														point.Color = oldRamColor;
														point.Layer = NoPlotLayerName;
													}
													//и идем на выгуливание
													markClosedPoint = 10;
												}
											}
										}
									}
									else
									{
										//4. пересечения в верхнем буфере обнаружились, то есть
										//просматриваем найденные объекты
										Teigha.DatabaseServices.ObjectIdCollection selectedHighObjectsIds = new Teigha.DatabaseServices.ObjectIdCollection(selectionCollectionHigh.Value.GetObjectIds());

										//этот список расстояний между точкой метки и возможными объектами
										List<double> curvesDistanceFromCenterPoint = new List<double>();
										List<Teigha.Geometry.Point3d> lineVertices = new List<Teigha.Geometry.Point3d>();
										List<double> lineDistance = new List<double>();

										//поворот по прямой SPLINE, POLYLINE, LWPOLYLINE, ARC и MLINE
										Teigha.Geometry.Vector3d turnVector = new Teigha.Geometry.Vector3d();
										if (selectedHighObjectsIds.Count == 0)
										{
											//то закладываем прогу выбора новой точки
											Teigha.Geometry.Point3d repairPoint = new Teigha.Geometry.Point3d(0, 0, 0);

											//то закладываем прогу выбора новой точки
											GaldeRex.RM.MoveMt(idCollection[obj], XOffset, YOffset,
																	startUp, startDown, startRightDown, startLeftDown,
																	markClosedPoint, actualWidth, actualHeigth,
																	out repairPoint);

											if (idCollection[obj].ObjectClass.DxfName == "MTEXT")
											{
												acMText.Location = repairPoint;

												//На кнопке 6 закладываем в закладку проверки перебора
												//3,4 Если пересечений всёшки нету,
												if (markClosedPoint == 6)
												{
													//то закрашиваем метку и точку
													acMText.Color = oldRamColor;
													acMText.Layer = NoPlotLayerName;
													acMText.Location = markPointPoint;
													if (markPointId.IsNull != true)
													{
														Teigha.DatabaseServices.Entity point = (Teigha.DatabaseServices.Entity)markPointId.GetObject(Teigha.DatabaseServices.OpenMode.ForWrite);
														point.Color = oldRamColor;
														point.Layer = NoPlotLayerName;
													}
													//и идем на выгуливание
													markClosedPoint = 10;
												}
											}
											else
											{
												if (idCollection[obj].ObjectClass.DxfName == "TEXT")
												{
													acDBText.Position = repairPoint;

													//На кнопке 6 закладываем в закладку проверки перебора
													//3,4 Если пересечений всёшки нету,
													if (markClosedPoint == 6)
													{
														//то закрашиваем метку и точку
														acDBText.Color = oldRamColor;
														acDBText.Layer = NoPlotLayerName;
														acDBText.Position = markPointPoint;
														if (markPointId.IsNull != true)
														{
															Teigha.DatabaseServices.Entity point = (Teigha.DatabaseServices.Entity)markPointId.GetObject(Teigha.DatabaseServices.OpenMode.ForWrite);
															point.Color = oldRamColor;
															point.Layer = NoPlotLayerName;
														}
														//и идем на выгуливание
														markClosedPoint = 10;
													}
												}
											}
										}
										else
										{
											// Distances are inserted at the selection index. This
											// keeps the two lists aligned only while every
											// selected object is one of the types allowed by
											// typedValueListFOR4.
											for (int curveIndex = 0; curveIndex < selectedHighObjectsIds.Count; curveIndex++)
											{
												//для sPLINE, POLYLINE, LWPOLYLINE, ARC
												string objValues = selectedHighObjectsIds[curveIndex].ObjectClass.DxfName;
												if (
														(objValues == "POLYLINE")
														||
														(objValues == "LWPOLYLINE")
														||
														(objValues == "SPLINE")
														||
														(objValues == "ARC")
													)
												{
													Teigha.Geometry.Point3d nearestPoint = (selectedHighObjectsIds[curveIndex].GetObject(Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.Curve).GetClosestPointTo(startCurveCheck, false);
													double min = startCurveCheck.DistanceTo(nearestPoint);
													curvesDistanceFromCenterPoint.Insert(curveIndex, min);
												}
												//для MLine
												else
												{
													if (objValues == "MLINE")
													{
														Teigha.DatabaseServices.Mline mLine = selectedHighObjectsIds[curveIndex].GetObject(Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.Mline;
														double min = startCurveCheck.DistanceTo(mLine.GetClosestPointTo(startCurveCheck, false, false));
														curvesDistanceFromCenterPoint.Insert(curveIndex, min);
													}
												}
											}


											//атрибутируем минимальное число из списка кривых
											//Ищем - находим id кривой с минимальном важным расстоянием до кривой
											int indexFromCurvesList = curvesDistanceFromCenterPoint.IndexOf	(curvesDistanceFromCenterPoint.Min());
											Teigha.DatabaseServices.ObjectId idFromCurvesList = selectedHighObjectsIds[indexFromCurvesList];
											if (
														(idFromCurvesList.ObjectClass.DxfName == "POLYLINE")
														||
														(idFromCurvesList.ObjectClass.DxfName == "SPLINE")
														||
														(idFromCurvesList.ObjectClass.DxfName == "ARC")
														||
														(idFromCurvesList.ObjectClass.DxfName == "LWPOLYLINE")
												)
											{
												Teigha.DatabaseServices.Curve curve = (selectedHighObjectsIds[indexFromCurvesList]).GetObject(Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.Curve;
												Teigha.Geometry.Point3d nearestPoint = curve.GetClosestPointTo(startCurveCheck, false);

												// The derivative at a point can throw. continue here
												// skips to the next pass of the while loop, so this
												// attempt leaves the mark unmoved and the attempt
												// count has already gone up.
												try
												{
													//на случай если полилинию не получится сделать прямой
													turnVector = curve.GetFirstDerivative(nearestPoint);
												}
												catch
												{
													//сырую полилинию не поворачиваем
													if (idFromCurvesList.ObjectClass.DxfName == "POLYLINE")
													{
														continue;
													}
													//или полилинию выравниваем
													try
													{
														turnVector = (GaldeRex.RM.correctedPolyline(selectedHighObjectsIds[indexFromCurvesList])).GetFirstDerivative(nearestPoint);
													}
													catch
													{
														continue;
													}
												}
											}

											else
											{
												if (idFromCurvesList.ObjectClass.DxfName == "MLINE")
												{
													Teigha.DatabaseServices.Mline mLine1 = selectedHighObjectsIds[indexFromCurvesList].GetObject(Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.Mline;
													//для MLine через определение вектора касательной линии
													for (int mLineVerticeNumber = 0; mLineVerticeNumber < mLine1.NumberOfVertices; mLineVerticeNumber++)
													{
														lineVertices.Insert(mLineVerticeNumber, mLine1.VertexAt(mLineVerticeNumber));
														lineDistance.Insert(mLineVerticeNumber, startCurveCheck.DistanceTo(mLine1.VertexAt(mLineVerticeNumber)));
													}

													//атрибутируем минимальное число из списка кривых
													//Ищем - находим id кривой с минимальном важным расстоянием до кривой
													int mLineIndexFromCurvesList = lineDistance.IndexOf(lineDistance.Min());
													if (mLineIndexFromCurvesList <= 0)
													{
														mLineIndexFromCurvesList *= -1;
													}

													//определяем конец вектора касательной возможной линии
													Teigha.Geometry.Point3d turnVectorTip = lineVertices[mLineIndexFromCurvesList];

													//удаляем найденные и вытягиваем оставшиеся
													lineVertices.RemoveAt(mLineIndexFromCurvesList);
													lineDistance.RemoveAt(mLineIndexFromCurvesList);
													mLineIndexFromCurvesList = lineDistance.IndexOf(lineDistance.Min());
													if (mLineIndexFromCurvesList <= 0)
													{
														mLineIndexFromCurvesList *= -1;
													}
													turnVector = lineVertices[mLineIndexFromCurvesList] - turnVectorTip;
												}
											}

											//чекнул, что по часовой стрелке вектор возвращает отрицательное значение,строго до 180/-180'C
											double theTurnAngle = GaldeRex.RM.RotateAngleFixForCalbevan(turnVector.GetAngleTo(Teigha.Geometry.Vector3d.XAxis, -Teigha.Geometry.Vector3d.ZAxis));

											Teigha.Geometry.Point3d repairRoof = new Teigha.Geometry.Point3d(0, 0, 0);
											Teigha.Geometry.Point3d predefabPoint = new Teigha.Geometry.Point3d(0,0,0);
											// The turn is made about the matched point. A point
											// lying exactly at the origin looks the same as no
											// match, and then the pivot is picked by attempt
											// number.
											if (XYofMarkPoint != predefabPoint)
											{
												predefabPoint = XYofMarkPoint;
											}
											else
											{
												switch (markClosedPoint)
												{
													case 1:
														predefabPoint = startMarkRepair;
														break;
													case 2:
														predefabPoint = startDownRepair;
														break;
													case 3:
														predefabPoint = startLeftDownRepair;
														break;
													case 4:
														predefabPoint = startRightUpRepair;
														break;
													case 5:
														predefabPoint = startLeftUpRepair;
														break;
													case 6:
														predefabPoint = startRightDownRepair;
														break;
												}
											}
											//получаем repairRoof из startLeftDown
											repairRoof = (startLeftDown.RotateBy(theTurnAngle, Teigha.Geometry.Vector3d.ZAxis, predefabPoint));

											//и просто присваиваем точку верхнего гнезда найденную
											if (idCollection[obj].ObjectClass.DxfName == "MTEXT")
											{
												acMText.Location = repairRoof;
												acMText.Rotation = theTurnAngle;
											}
											else
											{
												if (idCollection[obj].ObjectClass.DxfName == "TEXT")
												{
													acDBText.Position = repairRoof;
													acDBText.Rotation = theTurnAngle;
												}
											}
											
											// The buffers are rebuilt for the turned mark before
											// the lower buffer is checked again.
											GaldeRex.RM.RamMtext(idCollection[obj], XOffset, YOffset, out lowerPolygonPoints, out repairPolygonPoints, out startUp, out startDown, out startRightUp, out startLeftUp,
											out startRightDown, out startLeftDown, out startLeftUpRepair, out startRightUpRepair, out startLeftDownRepair, out startRightDownRepair, out startDownRepair, out startMarkRepair,
											out startCurveCheck, out actualWidth, out actualHeigth);

											//СНОВА Проверка пересечений в нижнем буфере
											HostMgd.EditorInput.PromptSelectionResult selectionCollectionRepeat = ed.SelectCrossingPolygon(lowerPolygonPoints, acSSNOTHatch);
											if (selectionCollectionRepeat.Status != HostMgd.EditorInput.PromptStatus.OK)
											{
												//Если каким то образом произошло выделение пустоты
												FillMovedMarksIdsCollection(markPointId);
												markClosedPoint = 10;
											}
											else
											{
												//получаем Id выделенных объектов в коллекцию
												Teigha.DatabaseServices.ObjectIdCollection selecteNewdObjectsIds = new Teigha.DatabaseServices.ObjectIdCollection(selectionCollectionRepeat.Value.GetObjectIds());
												
												//Убиваем ID отметки из списка и заносим в список оставшихся для восполничения подстановкой
												Teigha.DatabaseServices.ObjectIdCollection newTempSelectedObjectsIds = new Teigha.DatabaseServices.ObjectIdCollection();
												//если коллекция содержит id выделяемой метки
												if (selecteNewdObjectsIds.Contains(idCollection[obj]))
												{
													selecteNewdObjectsIds.Remove(idCollection[obj]);
												}

												//если коллекция содержит id выделяемой точки
												if (selecteNewdObjectsIds.Contains(markPointId))
												{
													selecteNewdObjectsIds.Remove(markPointId);
												}

												//поступающее в дальнейшем заносим в 
												foreach (Teigha.DatabaseServices.ObjectId objId in selecteNewdObjectsIds)
												{
													newTempSelectedObjectsIds.Add(objId);
												}

												if (selecteNewdObjectsIds.Count > 0)
												{
													GaldeRex.RM.SelectionControlMethod(idCollection[obj], lowerPolygonPoints, ref selecteNewdObjectsIds);
												}

												if (selecteNewdObjectsIds.Count > 0)
												{
													for (int objIs = 0; objIs < selecteNewdObjectsIds.Count; objIs++)
													{
														//На блоках программу обнуляем
														if (selecteNewdObjectsIds[objIs].ObjectClass.DxfName == "INSERT")
														{
															string blockName = (selecteNewdObjectsIds[objIs].GetObject(Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.BlockReference).Name;

															if (blocksToHideNames.Contains(blockName))
															{
																selecteNewdObjectsIds.RemoveAt(objIs);
																objIs--;
															}
														}
													}

													//Если вдруг окажется, что осталась коллекция перечеркивания атрибутов блока, 
													if (selecteNewdObjectsIds.Count == 0)
													{
														for (int selectedId = 0; selectedId < newTempSelectedObjectsIds.Count; selectedId++)
														{
															//На блоках выбранных объектов проги обнуляем блоки
															Teigha.DatabaseServices.ObjectId objId = newTempSelectedObjectsIds[selectedId];
															if (objId.ObjectClass.DxfName == "INSERT")
															{
																Teigha.DatabaseServices.ObjectId objectId = newTempSelectedObjectsIds[selectedId];
																Teigha.DatabaseServices.BlockReference blockReference = objectId.GetObject(Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.BlockReference;
																string blockName = blockReference.Name;

																if (blocksToHideNames.Contains(blockName))
																{
																	//ложим в невайдимый слой
																	blockReference.Layer = NoPlotLayerName;
																}
															}
														}

														FillMovedMarksIdsCollection(markPointId);
														markClosedPoint = 10;
													}
													else
													{
														//Важно, что бы значения совпадали, что бы не поехали при последующих перемещениях
														//то возвращаем его приличному месту
														if (idCollection[obj].ObjectClass.DxfName == "MTEXT")
														{
															acMText.Rotation = turnAngle;
															acMText.Location = startPoint;
														}
														else
														{
															if (idCollection[obj].ObjectClass.DxfName == "TEXT")
															{
																acDBText.Position = startPoint;
																acDBText.Rotation = turnAngle;
															}
														}

														Teigha.Geometry.Point3dCollection lowerPolygonPointsForMover = new Teigha.Geometry.Point3dCollection();
														Teigha.Geometry.Point3dCollection repairPolygonPointsForMover = new Teigha.Geometry.Point3dCollection();
														Teigha.Geometry.Point3d startUpForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startLeftDownForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startRightDownForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startDownForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startLeftUpForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startRightUpForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startLeftDownRepairForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startRightDownRepairForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startDownRepairForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startLeftUpRepairForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startRightUpRepairForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startMarkRepairForMover = new Teigha.Geometry.Point3d(0, 0, 0);
														Teigha.Geometry.Point3d startCurveCheckForMover = new Teigha.Geometry.Point3d(0, 0, 0);

														//уточняем метку по новым углам для расположения которых забиваем новые координаты
														GaldeRex.RM.RamMtext(idCollection[obj], XOffset, YOffset, out lowerPolygonPointsForMover, out repairPolygonPointsForMover, out startUpForMover, out startDownForMover, out startRightUpForMover, out startLeftUpForMover,
													out startRightDownForMover, out startLeftDownForMover, out startLeftUpRepairForMover, out startRightUpRepairForMover, out startLeftDownRepairForMover, out startRightDownRepairForMover, out startDownRepairForMover, out startMarkRepairForMover,
													out startCurveCheckForMover, out actualWidth, out actualHeigth);

														//затем вычисляем новую позицию метки
														Teigha.Geometry.Point3d moverPoint = new Teigha.Geometry.Point3d(0, 0, 0);

														//п2. То закладываем прогу выбора новой точки
														GaldeRex.RM.MoveMt(idCollection[obj], XOffset, YOffset,
																				startUpForMover, startDownForMover, startRightDownForMover, startLeftDownForMover,
																				markClosedPoint, actualWidth, actualHeigth,
																				out moverPoint);

														if (idCollection[obj].ObjectClass.DxfName == "MTEXT")
														{
															if (markClosedPoint == 6)
															{
																acMText.Color = oldRamColor;
																acMText.Layer = NoPlotLayerName;
																acMText.Location = markPointPoint;

																if (markPointId.IsNull != true)
																{
																	Teigha.DatabaseServices.Entity point = (Teigha.DatabaseServices.Entity)markPointId.GetObject(Teigha.DatabaseServices.OpenMode.ForWrite);
																	point.Color = oldRamColor;
																	point.Layer = NoPlotLayerName;
																}
																markClosedPoint = 10;
															}
															else
															{
																//и просто присваиваем найденную точку
																acMText.Location = moverPoint;
															}
														}
														else
														{
															if (idCollection[obj].ObjectClass.DxfName == "TEXT")
															{
																if (markClosedPoint == 6)
																{
																	acDBText.Color = oldRamColor;
																	acDBText.Layer = NoPlotLayerName;
																	acDBText.Position = markPointPoint;

																	if (markPointId.IsNull != true)
																	{
																		Teigha.DatabaseServices.Entity point = (Teigha.DatabaseServices.Entity)markPointId.GetObject(Teigha.DatabaseServices.OpenMode.ForWrite);
																		point.Color = oldRamColor;
																		point.Layer = NoPlotLayerName;
																	}
																	markClosedPoint = 10;
																}
																else
																{
																	acDBText.Position = moverPoint;
																}
															}
														}

														if (acMText.Color == oldRamColor || acDBText.Color == oldRamColor)
														{
															markClosedPoint = 10;
														}
													}
												}
												else
												{
													FillMovedMarksIdsCollection(markPointId);
													markClosedPoint = 10;
												}
											}
										}
									}
								}
							}
							else
							{
								FillMovedMarksIdsCollection(markPointId);
								markClosedPoint = 10;
							}
						}
						#endregion
					}

					//Выгуливание цикла
					pm.MeterProgress();
					System.Windows.Forms.Application.DoEvents();
					// Commits after every mark, so a cancel keeps all marks handled up to that
					// point.
					acTrans.Commit();
				}
			}
			pm.Stop();

			if (thinningStep != 0) {
				Teigha.Runtime.ProgressMeter pmm = new Teigha.Runtime.ProgressMeter();
				pmm.Start("Прорежаем отметки");
				i = movedMarksIds.Count;
				pmm.SetLimit(i);

				//атрибутируем квадрат шага
				double thinningStepSqr = thinningStep * thinningStep;  

				using (Teigha.DatabaseServices.Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
				{
					// This list runs parallel to movedMarksIds and movedMarksPointsIds. All three
					// must have the same index removed together.
					Teigha.Geometry.Point2dCollection movedMarksIdsCount = new Teigha.Geometry.Point2dCollection();
					if (markType == "MTEXT")
					{
						foreach (Teigha.DatabaseServices.ObjectId movedMarksId in movedMarksIds)
						{
							// The cast needs every moved mark to be of the sample type markType.
							Teigha.DatabaseServices.MText movedMark = (Teigha.DatabaseServices.MText)movedMarksId.GetObject(Teigha.DatabaseServices.OpenMode.ForRead);
							Teigha.Geometry.Point2d movedMarkPoit = new Teigha.Geometry.Point2d(movedMark.Location.X, movedMark.Location.Y);
							movedMarksIdsCount.Add(movedMarkPoit);
						}
					}
					else
					{
						if (markType == "TEXT")
						{
							foreach (Teigha.DatabaseServices.ObjectId movedMarksId in movedMarksIds)
							{
								Teigha.DatabaseServices.DBText movedMark = (Teigha.DatabaseServices.DBText)movedMarksId.GetObject(Teigha.DatabaseServices.OpenMode.ForRead);
								Teigha.Geometry.Point2d movedMarkPoit = new Teigha.Geometry.Point2d(movedMark.Position.X, movedMark.Position.Y);
								movedMarksIdsCount.Add(movedMarkPoit);
							}
						}
					}

					for (int i1 = 0; i1 < movedMarksIdsCount.Count; i1++)
					{
						if (filter.bCanceled == true)
						{
							//прекратить
							pmm.Stop();
							ed.WriteMessage("\nПроцесс прерван!");
							//Интерфейс IMessageFilter обеспечивает один метод — PreFilterMessage, обрабатывающий сообщения перед их отправкой приложению или программе платформы .NET Framework,
							//вызывающим метод DispatchMessage Win32. Поэтому метод PreFilterMessage должен обеспечивать обработку сообщений Windows,  на которые следует отреагировать
							//до того, как их смогут обработать элементы управления в приложении.
							System.Windows.Forms.Application.RemoveMessageFilter(filter);
							break;
						}

						// A square test runs first, then the exact distance. With a step of 5, a
						// neighbour 3 and 4 away gives 25, which is not below 25, so it stays. One
						// 3 and 3 away gives 18 and is hidden.
						double movedMarkRamXStart = movedMarksIdsCount[i1].X - thinningStep;
						double movedMarkRamXEnd = movedMarksIdsCount[i1].X + thinningStep;
						double movedMarkRamYStart = movedMarksIdsCount[i1].Y - thinningStep;
						double movedMarkRamYEnd = movedMarksIdsCount[i1].Y + thinningStep;
						for (int i2 = 0; i2 < movedMarksIdsCount.Count; i2++)
						{
							// Neighbours of the mark visited first are the ones hidden, so that
							// mark survives.
							if (movedMarksIds[i2] != movedMarksIds[i1] && movedMarksIdsCount[i2].X >= movedMarkRamXStart && (movedMarksIdsCount[i2].X <= movedMarkRamXEnd && (movedMarksIdsCount[i2].Y >= movedMarkRamYStart && movedMarksIdsCount[i2].Y <= movedMarkRamYEnd)))
							{

								double dx = movedMarksIdsCount[i1].X - movedMarksIdsCount[i2].X;
								double dy = movedMarksIdsCount[i1].Y - movedMarksIdsCount[i2].Y;
								if (dx * dx + dy * dy < thinningStepSqr)
								{
									//Заполняем слой у метки
									((Teigha.DatabaseServices.Entity)movedMarksIds[i2].GetObject(Teigha.DatabaseServices.OpenMode.ForWrite)).Layer = NoPlotLayerName;

									//и у точки
									if (movedMarksIds[i2] != movedMarksPointsIds[i2])
									{
										((Teigha.DatabaseServices.Entity)movedMarksPointsIds[i2].GetObject(Teigha.DatabaseServices.OpenMode.ForWrite)).Layer = NoPlotLayerName;
									}

									//удаляем объект
									movedMarksIds.RemoveAt(i2);
									// The index goes back so the element that moves into this slot
									// is still checked.
									movedMarksPointsIds.RemoveAt(i2);
									movedMarksIdsCount.RemoveAt(i2);
									//восполняем сместом цикла
									i2--;

								}
							}
						}

						//Выгуливание цикла
						pmm.MeterProgress();
						System.Windows.Forms.Application.DoEvents();
					}
					// Commits even after a cancel, which keeps the marks already hidden.
					acTrans.Commit();
				}
				pmm.Stop();
			}
			//Интерфейс IMessageFilter обеспечивает один метод — PreFilterMessage, обрабатывающий сообщения перед их отправкой приложению или программе платформы .NET Framework,
			//вызывающим метод DispatchMessage Win32. Поэтому метод PreFilterMessage должен обеспечивать обработку сообщений Windows,  на которые следует отреагировать
			//до того, как их смогут обработать элементы управления в приложении.
			System.Windows.Forms.Application.RemoveMessageFilter(filter);
			ed.WriteMessage("Программа окончила работу.");
		}
	}
}
