/*
 * Backs the WPF palette window that holds the add-in's tabs, keeping drawing-style settings in
 * step with the database and starting drawing tools on request. When the view model is built, it
 * reads every setting through DataWorker into its own fields. Each scalar setter then writes its
 * one value straight back through a new ApplicationContext and raises a change notification.
 * Composite properties such as CaseSpec fan out into those scalar setters. The RelayCommands let
 * the user pick sample objects in the active drawing through RM, store what was read, run tools
 * directly or queue named commands, and refresh lists. The text style, linetype and layer lists
 * are static, shared by all instances, and refilled in place.
 */
using Teigha.DatabaseServices;
using AldeNia.DifferentCommands;
using AldeNia.GeoCalbevan;
using AldeNia.WPFPallete.Data;
using AldeNia.WPFPallete.Model;
using AldeNia.WPFPallete.Model.GeTRaModel;
using AldeNia.WPFPallete.View;
using GaldeRex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Application = HostMgd.ApplicationServices.Application;
using Point = AldeNia.WPFPallete.Model.GeTRaModel.Point;
using TextStyle = AldeNia.WPFPallete.Model.GeTRaModel.TextStyle;

namespace AldeNia.WPFPallete.ViewModel
{
    /// <summary>
    /// Вью модель для окна со всеми командами
    /// </summary>
    public class MyCommandsWndViewModel : BasicViewModel
    {
        /// <summary>
        /// UHI - User Help Information - Для раздела с помощью пользователю
        /// </summary>
        private UHI _uhi = new UHI();

        /// <summary>
        /// Для получения индекса вкладки выбранного TabItem
        /// </summary>
        public int SelectedTabItemIndex { get; set; } = 1;

        /// <summary>
        /// Переменные вкладки параметры соответствия
        /// </summary>
        #region BuildCommandsProperties

        private BuildingSpecifications _buildingSpecifications = DataWorker.GetBuildingSpecifications();

        /// <summary>
        /// Each settings record is loaded whole here so the composite properties have a starting
        /// object; the scalar fields that follow each make their own DataWorker call.
        /// </summary>
        private BuildDescriptions _buildDescriptions = DataWorker.GetBuildDescriptions();

        private BuildNumbers _buildNumbers = DataWorker.GetBuildNumbers();

        private CasePoly _casePoly = DataWorker.GetCasePoly();

        private CaseSpec _caseSpec = DataWorker.GetCaseSpec();

        /// <summary>
        /// Every field from here to the end of the region is set by a separate DataWorker call, so
        /// one record is read several times while the view model is built. The values are a
        /// snapshot, and they change only through the setters below.
        /// </summary>
        private string _buildingSpecificationsType = DataWorker.GetBuildingSpecifications().Type;

        private string _buildDescriptionsType = DataWorker.GetBuildDescriptions().Type;

        private string _buildNumbersType = DataWorker.GetBuildNumbers().Type;

        private string _caseSpecType = DataWorker.GetCaseSpec().Type;

        private string _buildingSpecificationsTextStyleName = DataWorker.GetBuildingSpecifications().TextStyleName;

        private string _buildDescriptionsTextStyleName = DataWorker.GetBuildDescriptions().TextStyleName;

        private string _buildNumbersTextStyleName = DataWorker.GetBuildNumbers().TextStyleName;

        private string _caseSpecTextStyleName = DataWorker.GetCaseSpec().TextStyleName;

        private string _buildingSpecificationsLayer = DataWorker.GetBuildingSpecifications().Layer;

        private string _buildDescriptionsLayer = DataWorker.GetBuildDescriptions().Layer;

        private string _buildNumbersLayer = DataWorker.GetBuildNumbers().Layer;

        private string _casePolyLayer = DataWorker.GetCasePoly().Layer;

        private string _caseSpecLayer = DataWorker.GetCaseSpec().Layer;

        private double _buildingSpecificationsHeight = DataWorker.GetBuildingSpecifications().Height;

        private double _buildDescriptionsHeight = DataWorker.GetBuildDescriptions().Height;

        private double _buildNumbersHeight = DataWorker.GetBuildNumbers().Height;

        private double _caseSpecHeight = DataWorker.GetCaseSpec().Height;

        private double _caseSpecBackgroundScaleFactor = DataWorker.GetCaseSpec().BackgroundScaleFactor;

        private double _casePolyLinetypeScale = DataWorker.GetCasePoly().LinetypeScale;

        private string _casePolyLinetype = DataWorker.GetCasePoly().Linetype;

        private string _casePolyLineWeight = DataWorker.GetCasePoly().LineWeight;

        private string _caseSpecLinetype = DataWorker.GetCaseSpec().Linetype;

        private bool _caseSpecBackgroundFill = DataWorker.GetCaseSpec().BackgroundFill;

        private bool _caseSpecUseBackgroundColor = DataWorker.GetCaseSpec().UseBackgroundColor;

        /// <summary>
        /// The invisible layer is read by the fixed id 2, and the InvisibleLayerName setter writes
        /// back to that same id, so both must agree.
        /// </summary>
        private string _invisibleLayerName = DataWorker.GetInvisibleLayerById(2).Name;
        #endregion

        /// <summary>
        /// Переменные вкладки СпрячьНаложения
        /// </summary>
        #region GTRACommandsProperties

        /// <summary>
        /// Объект класса BlockToHide для представления во ViewModel
        /// </summary>
        public BlockToHide BlockToHide { get; set; } = new BlockToHide();
        /// <summary>
        /// Replaced with a freshly built list after each add or delete command, never edited in
        /// place, so bindings see the change through the AllBlocksToHide setter.
        /// </summary>
        private List<BlockToHide> _allBlocksToHide = DataWorker.BlocksToHideNamesListCreate();
        #endregion

        #region MarksCommandsProperties
        /// <summary>
        /// MarkMoveCommand treats a null from either getter as a mark or point that has not been
        /// chosen yet, and asks the user to pick one.
        /// </summary>
        private Mark _mark = DataWorker.GetMark();
        private Point _point = DataWorker.GetPoint();
        /// <summary>
        /// Read once here; from then on the NeedMarksRotate setter is what keeps the stored value
        /// up to date.
        /// </summary>
        private bool _needMarksRotate = DataWorker.DoesNeedMarksRotate();
        /// <summary>
        /// Minimum mark step loaded at start; the MinMarksStep setter stores changes as text in the
        /// commands table.
        /// </summary>
        private double _minMarksStep = DataWorker.GetMarksStep();
        #endregion

        #region UserCommandsProperties
        /// <summary>
        /// Reloaded from the database by UpdateAllUserCommandsList after a user command is deleted.
        /// </summary>
        private List<UserCommand> allUserCommands = DataWorker.GetAllUserCommands();
        #endregion

        #region Моя палитра

        /// <summary>
        /// Backing fields for the command properties below. Each property reads its field through
        /// ?? and otherwise returns a newly built RelayCommand.
        /// </summary>
        private RelayCommand _openAddUserCommandWindow;
        private RelayCommand _openEditUserCommandWindow;
        private RelayCommand _deleteUserCommandCmd;
        private RelayCommand _deleteBlockToHideFromListCmd;
        private RelayCommand _enterUserCommandCmd;
        private RelayCommand _takeAllBlockReferencesNamesCommand;
        private RelayCommand _markMoveCommand;
        private RelayCommand _chooseMarkAndPointCmd;
        private RelayCommand _blocksToHideNamesListCreateCmd;
        private RelayCommand _signBuildingsCommand;
        private RelayCommand _chooseBuildingTextsCmd;
        private RelayCommand _chooseCaseExamplesCmd;
        private RelayCommand _caseCreateCommand;
        private RelayCommand _thinBlocksCommand;
        private RelayCommand _thinOutObjectsCommand;
        private RelayCommand _changeDimTextCommand;
        private RelayCommand _curveIntersectExceedingCommand;
        private RelayCommand _openZentelixappSiteCommand;
        private RelayCommand _showColorDlgCommand;
        /// <summary>
        /// Commands that act on a selection compare this tab's Name with "UserCommandsTab" or
        /// "GTRACommands" to decide whether the selection belongs to them.
        /// </summary>
        public TabItem SelectedTabItem { get; set; }
        #endregion

        #region Properties

        public UHI UHI
        {
            get => _uhi;
            set
            {
                _uhi = value;
                NotifyPropertyChanged("UHI");
            }
        }

        /// <summary>
        /// Replacing the whole record pushes each part through its public setter. That gives one
        /// database write for each of Type, Layer, Height and TextStyleName, four in all, plus a
        /// notification for each. Color only updates the view model.
        /// </summary>
        public BuildingSpecifications BuildingSpecifications
        {
            get => _buildingSpecifications;
            set
            {
                _buildingSpecifications = value;
                BuildingSpecificationsType = _buildingSpecifications.Type;
                BuildingSpecificationsLayer = _buildingSpecifications.Layer;
                BuildingSpecificationsColor = _buildingSpecifications.Color;
                BuildingSpecificationsHeight = _buildingSpecifications.Height;
                BuildingSpecificationsTextStyleName = _buildingSpecifications.TextStyleName;
                NotifyPropertyChanged("BuildingSpecifications");
            }
        }

        /// <summary>
        /// Same fan-out as BuildingSpecifications: four database writes (Type, Layer, Height,
        /// TextStyleName) and an in-memory Color update.
        /// </summary>
        public BuildDescriptions BuildDescriptions
        {
            get => _buildDescriptions;
            set
            {
                _buildDescriptions = value;
                BuildDescriptionsType = _buildDescriptions.Type;
                BuildDescriptionsLayer = _buildDescriptions.Layer;
                BuildDescriptionsColor = _buildDescriptions.Color;
                BuildDescriptionsHeight = _buildDescriptions.Height;
                BuildDescriptionsTextStyleName = _buildDescriptions.TextStyleName;
                NotifyPropertyChanged("BuildDescriptions");
            }
        }
        
        /// <summary>
        /// Same fan-out as BuildingSpecifications, applied to the building numbers record.
        /// </summary>
        public BuildNumbers BuildNumbers
        {
            get => _buildNumbers;
            set
            {
                _buildNumbers = value;
                BuildNumbersType = _buildNumbers.Type;
                BuildNumbersLayer = _buildNumbers.Layer;
                BuildNumbersColor = _buildNumbers.Color;
                BuildNumbersHeight = _buildNumbers.Height;
                BuildNumbersTextStyleName = _buildNumbers.TextStyleName;
                NotifyPropertyChanged("BuildNumbers");
            }
        }

        /// <summary>
        /// Fans out into Layer, Linetype, LineWeight and LinetypeScale, which each save on their
        /// own (four writes), plus CasePolyColor, which is only held in memory.
        /// </summary>
        public CasePoly CasePoly
        {
            get => _casePoly;
            set
            {
                _casePoly = value;
                CasePolyLayer = _casePoly.Layer;
                CasePolyColor = _casePoly.Color;
                CasePolyLinetype = _casePoly.Linetype;
                CasePolyLineWeight = _casePoly.LineWeight;
                CasePolyLinetypeScale = _casePoly.LinetypeScale;
                NotifyPropertyChanged("CasePoly");
            }
        }

        /// <summary>
        /// The widest fan-out. Eight of its ten assignments save separately (Type, Layer, Height,
        /// TextStyleName, Linetype, BackgroundFill, BackgroundScaleFactor, UseBackgroundColor), and
        /// the two color assignments only notify.
        /// </summary>
        public CaseSpec CaseSpec
        {
            get => _caseSpec;
            set
            {
                _caseSpec = value;
                CaseSpecType = _caseSpec.Type;
                CaseSpecLayer = _caseSpec.Layer;
                CaseSpecColor = _caseSpec.Color;
                CaseSpecHeight = _caseSpec.Height;
                CaseSpecTextStyleName = _caseSpec.TextStyleName;
                CaseSpecLinetype = _caseSpec.Linetype;
                CaseSpecBackgroundFill = _caseSpec.BackgroundFill;
                CaseSpecBackgroundFillColor = _caseSpec.BackgroundFillColor;
                CaseSpecBackgroundScaleFactor = _caseSpec.BackgroundScaleFactor;
                CaseSpecUseBackgroundColor = _caseSpec.UseBackgroundColor;
                NotifyPropertyChanged("CaseSpec");
            }
        }

        /// <summary>
        /// Every scalar setter follows this order: store the field, open a context, read the
        /// current record fresh, change one column, save, then notify. The record is re-read rather
        /// than taken from _buildingSpecifications, so the other columns carry whatever is stored
        /// at that moment.
        /// </summary>
        public string BuildingSpecificationsType
        {
            get => _buildingSpecificationsType;
            set
            {
                _buildingSpecificationsType = value;
                // The using declaration disposes the context when the setter returns, so nothing
                // is tracked between edits.
                using var db = new ApplicationContext();
                var bsttn = DataWorker.GetBuildingSpecifications();
                bsttn.Type = _buildingSpecificationsType;
                // Update attaches the record obtained through DataWorker to this context and marks
                // it modified, so SaveChanges writes the whole row, not only Type.
                db.BuildingSpecificationsSet.Update(bsttn);
                // If SaveChanges throws, the field already holds the new value and no change
                // notification is raised.
                db.SaveChanges();
                NotifyPropertyChanged("BuildingSpecificationsType");
            }
        }

        /// <summary>
        /// Same read-modify-save sequence as BuildingSpecificationsType, on the building
        /// descriptions row.
        /// </summary>
        public string BuildDescriptionsType
        {
            get => _buildDescriptionsType;
            set
            {
                _buildDescriptionsType = value;
                using var db = new ApplicationContext();
                var bdttn = DataWorker.GetBuildDescriptions();
                bdttn.Type = _buildDescriptionsType;
                db.BuildDescriptionsSet.Update(bdttn);
                db.SaveChanges();
                NotifyPropertyChanged("BuildDescriptionsType");
            }
        }

        /// <summary>
        /// Same read-modify-save sequence as BuildingSpecificationsType, on the building numbers
        /// row.
        /// </summary>
        public string BuildNumbersType
        {
            get => _buildNumbersType;
            set
            {
                _buildNumbersType = value;
                using var db = new ApplicationContext();
                var bnttn = DataWorker.GetBuildNumbers();
                bnttn.Type = _buildNumbersType;
                db.BuildNumbersSet.Update(bnttn);
                db.SaveChanges();
                NotifyPropertyChanged("BuildNumbersType");
            }
        }

        /// <summary>
        /// Same read-modify-save sequence as BuildingSpecificationsType, on the case label row.
        /// </summary>
        public string CaseSpecType
        {
            get => _caseSpecType;
            set
            {
                _caseSpecType = value;
                using var db = new ApplicationContext();
                var csttn = DataWorker.GetCaseSpec();
                csttn.Type = _caseSpecType;
                db.CaseSpecSet.Update(csttn);
                db.SaveChanges();
                NotifyPropertyChanged("CaseSpecType");
            }
        }

        /// <summary>
        /// A null value is kept in the field and announced to the view, but it is not copied to the
        /// record. The stored name stays as it was, and the row is still saved unchanged.
        /// </summary>
        public string BuildingSpecificationsTextStyleName
        {
            get => _buildingSpecificationsTextStyleName;
            set
            {
                _buildingSpecificationsTextStyleName = value;
                using var db = new ApplicationContext();
                var bsttn = DataWorker.GetBuildingSpecifications();
                // Only a non-null name replaces the stored one. An empty string is not null, so it
                // passes this check and is saved.
                if (_buildingSpecificationsTextStyleName!=null)
                {
                    bsttn.TextStyleName = _buildingSpecificationsTextStyleName;
                }
                db.BuildingSpecificationsSet.Update(bsttn);
                db.SaveChanges();
                NotifyPropertyChanged("BuildingSpecificationsTextStyleName");
            }
        }

        /// <summary>
        /// Same null handling as BuildingSpecificationsTextStyleName: a null is shown but leaves
        /// the stored name untouched.
        /// </summary>
        public string BuildDescriptionsTextStyleName
        {
            get => _buildDescriptionsTextStyleName;
            set
            {
                _buildDescriptionsTextStyleName = value;
                using var db = new ApplicationContext();
                var bsd = DataWorker.GetBuildDescriptions();
                if (_buildDescriptionsTextStyleName!=null)
                {
                    bsd.TextStyleName = _buildDescriptionsTextStyleName;
                }
                db.BuildDescriptionsSet.Update(bsd);
                db.SaveChanges();
                NotifyPropertyChanged("BuildDescriptionsTextStyleName");
            }
        }

        /// <summary>
        /// Same null handling as BuildingSpecificationsTextStyleName, on the building numbers row.
        /// </summary>
        public string BuildNumbersTextStyleName
        {
            get => _buildNumbersTextStyleName;
            set
            {
                _buildNumbersTextStyleName = value;
                using var db = new ApplicationContext();
                var bsbn = DataWorker.GetBuildNumbers();
                if (_buildNumbersTextStyleName!=null)
                {
                    bsbn.TextStyleName = _buildNumbersTextStyleName;
                }
                db.BuildNumbersSet.Update(bsbn);
                db.SaveChanges();
                NotifyPropertyChanged("BuildNumbersTextStyleName");
            }
        }

        /// <summary>
        /// Same null handling as BuildingSpecificationsTextStyleName, on the case label row.
        /// </summary>
        public string CaseSpecTextStyleName
        {
            get => _caseSpecTextStyleName;
            set
            {
                _caseSpecTextStyleName = value;
                using var db = new ApplicationContext();
                var bcs = DataWorker.GetCaseSpec();
                if (_caseSpecTextStyleName!=null)
                {
                    bcs.TextStyleName = _caseSpecTextStyleName;
                }
                db.CaseSpecSet.Update(bcs);
                db.SaveChanges();
                NotifyPropertyChanged("CaseSpecTextStyleName");
            }
        }
        
        /// <summary>
        /// The layer name is saved as given, with no null check, unlike the text style setters. A
        /// null here reaches the record.
        /// </summary>
        public string BuildingSpecificationsLayer
        {
            get => _buildingSpecificationsLayer;
            set
            {
                _buildingSpecificationsLayer = value;
                using var db = new ApplicationContext();
                var bsl = DataWorker.GetBuildingSpecifications();
                bsl.Layer = _buildingSpecificationsLayer;
                db.BuildingSpecificationsSet.Update(bsl);
                db.SaveChanges();
                NotifyPropertyChanged("BuildingSpecificationsLayer");
            }
        }

        /// <summary>
        /// Saves the descriptions layer name exactly as given; null is not filtered.
        /// </summary>
        public string BuildDescriptionsLayer
        {
            get => _buildDescriptionsLayer;
            set
            {
                _buildDescriptionsLayer = value;
                using var db = new ApplicationContext();
                var bdl = DataWorker.GetBuildDescriptions();
                bdl.Layer = _buildDescriptionsLayer;
                db.BuildDescriptionsSet.Update(bdl);
                db.SaveChanges();
                NotifyPropertyChanged("BuildDescriptionsLayer");
            }
        }

        /// <summary>
        /// Saves the numbers layer name exactly as given; null is not filtered.
        /// </summary>
        public string BuildNumbersLayer
        {
            get => _buildNumbersLayer;
            set
            {
                _buildNumbersLayer = value;
                using var db = new ApplicationContext();
                var bnl = DataWorker.GetBuildNumbers();
                bnl.Layer = _buildNumbersLayer;
                db.BuildNumbersSet.Update(bnl);
                db.SaveChanges();
                NotifyPropertyChanged("BuildNumbersLayer");
            }
        }

        /// <summary>
        /// Writes through CasePolysSet; the polyline record uses the plural set name, unlike the
        /// other records.
        /// </summary>
        public string CasePolyLayer
        {
            get => _casePolyLayer;
            set
            {
                _casePolyLayer = value;
                using var db = new ApplicationContext();
                var cpl = DataWorker.GetCasePoly();
                cpl.Layer = _casePolyLayer;
                db.CasePolysSet.Update(cpl);
                db.SaveChanges();
                NotifyPropertyChanged("CasePolyLayer");
            }
        }

        /// <summary>
        /// Saves the case label layer name exactly as given; null is not filtered.
        /// </summary>
        public string CaseSpecLayer
        {
            get => _caseSpecLayer;
            set
            {
                _caseSpecLayer = value;
                using var db = new ApplicationContext();
                var csl = DataWorker.GetCaseSpec();
                csl.Layer = _caseSpecLayer;
                db.CaseSpecSet.Update(csl);
                db.SaveChanges();
                NotifyPropertyChanged("CaseSpecLayer");
            }
        }

        /// <summary>
        /// Any double is saved as given. There is no range check, so zero or a negative height
        /// reaches the database unchanged.
        /// </summary>
        public double BuildingSpecificationsHeight
        {
            get => _buildingSpecificationsHeight;
            set
            {
                _buildingSpecificationsHeight = value;
                using var db = new ApplicationContext();
                var bsh = DataWorker.GetBuildingSpecifications();
                bsh.Height = _buildingSpecificationsHeight;
                db.BuildingSpecificationsSet.Update(bsh);
                db.SaveChanges();
                NotifyPropertyChanged("BuildingSpecificationsHeight");
            }
        }

        /// <summary>
        /// Same unchecked height save as BuildingSpecificationsHeight, on the descriptions row.
        /// </summary>
        public double BuildDescriptionsHeight
        {
            get => _buildDescriptionsHeight;
            set
            {
                _buildDescriptionsHeight = value;
                using var db = new ApplicationContext();
                var bdt = DataWorker.GetBuildDescriptions();
                bdt.Height = _buildDescriptionsHeight;
                db.BuildDescriptionsSet.Update(bdt);
                db.SaveChanges();
                NotifyPropertyChanged("BuildDescriptionsHeight");
            }
        }

        /// <summary>
        /// Same unchecked height save as BuildingSpecificationsHeight, on the numbers row.
        /// </summary>
        public double BuildNumbersHeight
        {
            get => _buildNumbersHeight;
            set
            {
                _buildNumbersHeight = value;
                using var db = new ApplicationContext();
                var bnh=  DataWorker.GetBuildNumbers();
                bnh.Height = _buildNumbersHeight;
                db.BuildNumbersSet.Update(bnh);
                db.SaveChanges();
                NotifyPropertyChanged("BuildNumbersHeight");
            }
        }

        /// <summary>
        /// Same unchecked height save, on the case label row.
        /// </summary>
        public double CaseSpecHeight
        {
            get => _caseSpecHeight;
            set
            {
                _caseSpecHeight = value;
                using var db = new ApplicationContext();
                var csh = DataWorker.GetCaseSpec();
                csh.Height = _caseSpecHeight;
                db.CaseSpecSet.Update(csh);
                db.SaveChanges();
                NotifyPropertyChanged("CaseSpecHeight");
            }
        }

        /// <summary>
        /// Saved without range checks, like the heights. The scale factor applies to the case label
        /// background.
        /// </summary>
        public double CaseSpecBackgroundScaleFactor
        {
            get => _caseSpecBackgroundScaleFactor;
            set
            {
                _caseSpecBackgroundScaleFactor = value;
                using var db = new ApplicationContext();
                var csbsf = DataWorker.GetCaseSpec();
                csbsf.BackgroundScaleFactor = _caseSpecBackgroundScaleFactor;
                db.CaseSpecSet.Update(csbsf);
                db.SaveChanges();
                NotifyPropertyChanged("CaseSpecBackgroundScaleFactor");
            }
        }

        /// <summary>
        /// Linetype scale for the case polyline, saved as given.
        /// </summary>
        public double CasePolyLinetypeScale
        {
            get => _casePolyLinetypeScale;
            set
            {
                _casePolyLinetypeScale = value;
                using var db = new ApplicationContext();
                var cpcltp = DataWorker.GetCasePoly();
                cpcltp.LinetypeScale = _casePolyLinetypeScale;
                db.CasePolysSet.Update(cpcltp);
                db.SaveChanges();
                NotifyPropertyChanged("CasePolyLinetypeScale");
            }
        }

        /// <summary>
        /// A null linetype is shown but not stored, the same rule the text style setters keep.
        /// </summary>
        public string CasePolyLinetype
        {
            get => _casePolyLinetype;
            set
            {
                _casePolyLinetype = value;
                using var db = new ApplicationContext();
                var cpcl = DataWorker.GetCasePoly();
                if (_casePolyLinetype != null)
                {
                    cpcl.Linetype = _casePolyLinetype;

                }
                db.CasePolysSet.Update(cpcl);
                db.SaveChanges();
                NotifyPropertyChanged("CasePolyLinetype");
            }
        }

        /// <summary>
        /// The line weight is kept as a string. Null is skipped, and any other text is stored
        /// without parsing.
        /// </summary>
        public string CasePolyLineWeight
        {
            get => _casePolyLineWeight;
            set
            {
                _casePolyLineWeight = value;
                using var db = new ApplicationContext();
                var cplw = DataWorker.GetCasePoly();
                if (_casePolyLineWeight!=null)
                {
                    cplw.LineWeight = _casePolyLineWeight;
                }
                db.CasePolysSet.Update(cplw);
                db.SaveChanges();
                NotifyPropertyChanged("CasePolyLineWeight");
            }
        }

        /// <summary>
        /// A null linetype is shown but not stored; the case label row is still saved.
        /// </summary>
        public string CaseSpecLinetype
        {
            get => _caseSpecLinetype;
            set
            {
                _caseSpecLinetype = value;
                using var db = new ApplicationContext();
                var csl = DataWorker.GetCaseSpec();
                if (_caseSpecLinetype!=null)
                {
                    csl.Linetype = _caseSpecLinetype;
                }
                db.CaseSpecSet.Update(csl);
                db.SaveChanges();
                NotifyPropertyChanged("CaseSpecLinetype");
            }
        }

        /// <summary>
        /// The flag is written straight into the record. Other background options such as
        /// UseBackgroundColor are separate columns with their own setters.
        /// </summary>
        public bool CaseSpecBackgroundFill
        {
            get => _caseSpecBackgroundFill;
            set
            {
                _caseSpecBackgroundFill = value;
                using var db = new ApplicationContext();
                var csbf = DataWorker.GetCaseSpec();
                csbf.BackgroundFill = _caseSpecBackgroundFill;
                db.CaseSpecSet.Update(csbf);
                db.SaveChanges();
                NotifyPropertyChanged("CaseSpecBackgroundFill");
            }
        }

        /// <summary>
        /// Stored independently of BackgroundFill, so both flags can be set in any combination.
        /// </summary>
        public bool CaseSpecUseBackgroundColor
        {
            get => _caseSpecUseBackgroundColor;
            set
            {
                _caseSpecUseBackgroundColor = value;
                using var db = new ApplicationContext();
                var csubc = DataWorker.GetCaseSpec();
                csubc.UseBackgroundColor = _caseSpecUseBackgroundColor;
                db.CaseSpecSet.Update(csubc);
                db.SaveChanges();
                NotifyPropertyChanged("CaseSpecUseBackgroundColor");
            }
        }

        /// <summary>
        /// Renames the invisible layer record with the fixed id 2, the same id the field
        /// initialiser reads.
        /// </summary>
        public string InvisibleLayerName
        {
            get => _invisibleLayerName;
            set
            {
                _invisibleLayerName = value;
                using var db = new ApplicationContext();
                var il = DataWorker.GetInvisibleLayerById(2);
                il.Name = _invisibleLayerName;
                db.InvisibleLayerSet.Update(il);
                db.SaveChanges();
                NotifyPropertyChanged("InvisibleLayerName");
            }
        }

        /// <summary>
        /// Assigning a new list notifies the view; changing the list's contents in place would not.
        /// </summary>
        public List<BlockToHide> AllBlocksToHide
        {
            get => _allBlocksToHide;
            set
            {
                _allBlocksToHide = value;
                NotifyPropertyChanged("AllBlocksToHide");
            }
        }

        /// <summary>
        /// Set by the view's selection and read by DeleteBlockToHideFromListCmd; null means nothing
        /// is selected.
        /// </summary>
        public BlockToHide SelectedBlocksToHide { get; set; }
        
        /// <summary>
        /// View представления марки из БД
        /// </summary>
        public Mark Mark
        {
            // The value must not be null, because the setter reads CadColorID from it to reload
            // MarkColor.
            get => _mark;
            set
            {
                _mark = value;
                // The color is looked up by the mark's own CadColorID, replacing the fixed-id
                // color loaded when the view model was built.
                MarkColor = DataWorker.GetCadColorById(_mark.CadColorID);
                NotifyPropertyChanged("Mark");
            }
        }

        /// <summary>
        /// View представления точки из БД 
        /// </summary>
        public Point Point
        {
            get => _point;
            set
            { 
                _point = value;
                // Same pattern as Mark: PointColor follows the point's CadColorID on each
                // assignment.
                PointColor = DataWorker.GetCadColorById(_point.CadColorID);
                NotifyPropertyChanged("Point");
            }
        }

        /// <summary>
        /// The setter raises no notification, so TakeAllBlockReferencesNamesCommand announces the
        /// change itself after replacing the list.
        /// </summary>
        public ObservableCollection<string> PointBlockNameList { get; set; }

        /// <summary>
        /// always Updated NeedMarksRotate value По нему определяется
        /// нужно ли при определенных условиях поворачивать Марки или нет 
        /// (условия вычисляются)
        /// </summary>
        public bool NeedMarksRotate
        {
            get => _needMarksRotate;
            set
            {
                _needMarksRotate = value;
                using var db = new ApplicationContext();
                // The flag lives as a text row in the commands table, found by its title
                // "NeedMarksRotate".
                var cmd = db.ZenteLixAppCommandsSet.FirstOrDefault(c => c.ComandTitle == "NeedMarksRotate");
                // true is stored as "1" and false as "0"; for example, unticking the option writes
                // "0".
                if (_needMarksRotate)
                {
                    cmd.CommandString = "1";
                }
                else
                {
                    cmd.CommandString = "0";
                }
                db.ZenteLixAppCommandsSet.Update(cmd);
                db.SaveChanges();
                NotifyPropertyChanged("NeedMarksRotate");
            }
        }

        public double MinMarksStep
        {
            get => _minMarksStep;
            set
            {
                _minMarksStep = value;
                using var db = new ApplicationContext();
                // Like NeedMarksRotate, the step is stored as text in the commands table under the
                // title "MinMarksStep".
                var cmd = db.ZenteLixAppCommandsSet.FirstOrDefault(c => c.ComandTitle == "MinMarksStep");
                // ToString uses the current culture, so under a culture with a comma decimal
                // separator 2.5 is written as "2,5". Whatever reads the row must parse it the same
                // way.
                cmd.CommandString = _minMarksStep.ToString();
                db.ZenteLixAppCommandsSet.Update(cmd);
                db.SaveChanges();
                NotifyPropertyChanged("MinMarksStep");
            }
        }

        /// <summary>
        /// Reassigned by UpdateAllUserCommandsList and the delete command; the setter only
        /// notifies.
        /// </summary>
        public List<UserCommand> AllUserCommands
        {
            get => allUserCommands;
            set
            {
                allUserCommands = value;
                NotifyPropertyChanged("AllUserCommands");
            }
        }


        /// <summary>
        /// Команда для открытия окна для добавления пользовательской команды.
        /// </summary>
        public RelayCommand OpenAddUserCommandWindow =>
            _openAddUserCommandWindow ?? new RelayCommand(obj =>
            {
                // Opens the add window modally; the call returns only after the window closes.
                OpenAddUserCommandMethod();
            });


        /// <summary>
        /// Команда для открытия окна для редактирования пользовательской команды.
        /// Предварительно выбирается редактируемая команда во вкладке 
        /// </summary>
        public RelayCommand OpenEditUserCommanddWindow =>
            _openEditUserCommandWindow ?? new RelayCommand(obj =>
            {
                // The edit window opens only when the user commands tab is active and a command is
                // selected; otherwise the command does nothing.
                if (SelectedTabItem.Name == "UserCommandsTab" 
                    && SelectedUserCommand != null)
                {
                    OpenEditUserCommandMethod(SelectedUserCommand);
                }
            });

        /// <summary>
        /// Метод для открытия окна для добавления пользовательской команды.
        /// </summary>
        private void OpenAddUserCommandMethod()
        {
            // A new add window is created on each request; it is never reused.
            AddUserCommand addUc = new();
            SetCenterPositionAndOpen(addUc);
        }

        /// <summary>
        /// Метод для выбранной пользовательской команды.
        /// </summary>
        /// <param name="userCommand"></param>
        private void OpenEditUserCommandMethod(UserCommand userCommand)
        {
            // The edit window receives the selected command object itself, not a copy made here.
            EditUserCommand editUcWnd = new(userCommand);
            SetCenterPositionAndOpen(editUcWnd);
        }

        /// <summary>
        /// Метод устанавливает для открываемого окна его положение по центру.
        /// </summary>
        /// <param name="window">Принимает окно, открытие которого описывается в методе, из которого происходит вызов.</param>
        private void SetCenterPositionAndOpen(Window window)
        {
            // The start location must be set before ShowDialog, because it only takes effect when
            // the window first appears.
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the window closes, so callers resume after the user has
            // finished adding or editing.
            window.ShowDialog();
        }
        
        /// <summary>
        /// Обновление списка пользовательских команд.
        /// </summary>
        public void UpdateAllUserCommandsList()
        {
            // Reloads the list from the database, then rebinds the window's list view, reached
            // through MyCommandsWnd.
            AllUserCommands = DataWorker.GetAllUserCommands();
            // WPF rejects Items.Clear while ItemsSource is set, so the source is detached first.
            MyCommandsWnd.AllUserCommandsView.ItemsSource = null;
            MyCommandsWnd.AllUserCommandsView.Items.Clear();
            // Reattaches the reloaded list and forces a refresh. The list is a plain List, so it
            // raises no collection change events of its own.
            MyCommandsWnd.AllUserCommandsView.ItemsSource = AllUserCommands;
            MyCommandsWnd.AllUserCommandsView.Items.Refresh();
        }
        
        /// <summary>
        /// Удаление пользовательской команды из списка.
        /// </summary>
        public RelayCommand DeleteUserCommandCmd =>
            _deleteUserCommandCmd ?? new RelayCommand(obj =>
            {
                // Used only inside the branch. When nothing is selected, no message is written and
                // nothing changes.
                string cmdError = "Ничего не выбрано";
                if (SelectedTabItem.Name == "UserCommandsTab" && SelectedUserCommand != null)
                {
                    // DataWorker returns the text to report, and it is written to the active
                    // document's command line.
                    cmdError = DataWorker.DeleteUserCommand(SelectedUserCommand);
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(cmdError);
                    // Reloads and rebinds the list view; the next line then reads the list from
                    // the database once more through the property.
                    UpdateAllUserCommandsList();
                    AllUserCommands = DataWorker.GetAllUserCommands();
                    SetNullPropertiesValue();
                }
            });
        

        public RelayCommand DeleteBlockToHideFromListCmd =>
            _deleteBlockToHideFromListCmd ?? new RelayCommand(obj =>
            {
                string cmdError = "Ничего не выбрано";
                // Acts only while the tab named "GTRACommands" is active and a block is selected.
                // The list is then rebuilt from the database.
                if (SelectedTabItem.Name == "GTRACommands" && SelectedBlocksToHide != null)
                {
                    cmdError = DataWorker.DeleteBlockToHideFromList(SelectedBlocksToHide);
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(cmdError);
                    AllBlocksToHide = DataWorker.BlocksToHideNamesListCreate();
                }
            });

        public RelayCommand EnterUserCommandCmd =>
            _enterUserCommandCmd ?? new RelayCommand(obj =>
            {
                string cmdError = "Ничего не выбрано";
                if (SelectedTabItem.Name == "UserCommandsTab" 
                    && SelectedUserCommand != null)
                {
                    // Runs the selected user command through DataWorker and shows the returned
                    // text on the command line, then clears the selection state.
                    cmdError = DataWorker.EnterUserCommand(SelectedUserCommand);
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(cmdError);
                    SetNullPropertiesValue();
                }
            });

        public RelayCommand TakeAllBlockReferencesNamesCommand =>
            _takeAllBlockReferencesNamesCommand ?? new RelayCommand(obj =>
            {
                // Reads block reference names from the current drawing through RM and replaces the
                // list, then notifies by hand because the property's setter does not.
                PointBlockNameList = RM.TakeAllBlockReferencesNames();
                NotifyPropertyChanged("PointBlockNameList");
            });

        /// <summary>
        /// Команда, запускающая команду `MarkMove`
        /// и заполняющая данные о марке из базы данных.
        /// </summary>
        public RelayCommand MarkMoveCommand =>
            _markMoveCommand ?? new RelayCommand(obj =>
            {
                // The tool object is created before the checks, but its MarkMove runs only if a
                // mark and point exist or the user picks them.
                MarkMoveMain markMove = new();
                _mark = DataWorker.GetMark();
                _point = DataWorker.GetPoint();
                // If either stored object is missing, the user is asked to pick both in the
                // drawing before the move can run.
                if (_mark == null || _point == null)
                {
                    using Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
                    // If the user picks nothing, a message is shown and the whole command stops,
                    // so MarkMove does not run.
                    RM.MarkAndPointSelection(out var promptMarkEntityResult, out var promptPointEntityResult);
                    if (promptMarkEntityResult == null || promptPointEntityResult == null)
                    {
                        Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nНет выбранных объектов.");
                        return;
                    }
                    // Reads the name, layer, color, base point, text style and heights of the
                    // picked mark and point inside the transaction opened above.
                    RM.MarkAndPointPropCreate(tr, promptMarkEntityResult, promptPointEntityResult,
                        out var markName, out var markLayerName, out var markCadColor, out var markBasePoint,
                        out var markTextStyle, out var markTextHeight, out var markNumberText,
                        out var markNumberStyle, out var markNumberHeight, out var pointBasePoint, out var pointLayer);
                    using var db = new ApplicationContext();
                    // Saves the properties just read as the new mark and point records.
                    RM.AddMarkAndPointToDB(db, markLayerName, markName, markCadColor, markTextHeight, markNumberStyle,
                        markNumberText, markNumberHeight, pointLayer, markBasePoint, markTextStyle, pointBasePoint);
                    // Assigned through the properties, not the fields, so MarkColor and PointColor
                    // follow the new records and the view is notified. The transaction is disposed
                    // when this block ends.
                    Mark = DataWorker.GetMark();
                    Point = DataWorker.GetPoint();
                }
                // Runs the move itself, then re-reads the records into the fields. This bypasses
                // the setters, so the colors and notifications stay as they were.
                markMove.MarkMove();
                _mark = DataWorker.GetMark();
                _point = DataWorker.GetPoint();
            });

        /// <summary>
        /// Always asks the user to pick a mark and point, whether or not records already exist, and
        /// stores them as the new samples.
        /// </summary>
        public RelayCommand ChooseMarkAndPointCmd =>
            _chooseMarkAndPointCmd ?? new RelayCommand(obj =>
            {
                using Transaction tr = 
                    Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
                // The transaction opened above stays open for the whole lambda, through the
                // database save.
                RM.MarkAndPointSelection(out var promptMarkEntityResult, out var promptPointEntityResult);
                if (promptMarkEntityResult == null || promptPointEntityResult == null)
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nНет выбранных объектов.");
                    // With no selection, the stored mark and point are left unchanged.
                    return;
                }
                RM.MarkAndPointPropCreate(tr, promptMarkEntityResult, promptPointEntityResult, 
                    out var markName, out var markLayerName, out var markCadColor, out var markBasePoint,
                    out var markTextStyle, out var markTextHeight, out var markNumberText, 
                    out var markNumberStyle, out var markNumberHeight, out var pointBasePoint, out var pointLayer);
                using var db = new ApplicationContext();
                RM.AddMarkAndPointToDB(db, markLayerName, markName, markCadColor, markTextHeight, markNumberStyle,
                    markNumberText, markNumberHeight, pointLayer, markBasePoint, markTextStyle, pointBasePoint);
                // Going through the setters refreshes MarkColor and PointColor from the new
                // records' color ids.
                Mark = DataWorker.GetMark();
                Point = DataWorker.GetPoint();
            });

        public RelayCommand BlocksToHideNamesListCreateCmd =>
            _blocksToHideNamesListCreateCmd ?? new RelayCommand(obj =>
            {
                // The user chooses blocks in the drawing, and RM records them. The list is then
                // rebuilt from the database.
                RM.ChooseBlocksToHide();
                AllBlocksToHide = DataWorker.BlocksToHideNamesListCreate();
                // The setter above already notified, so this raises the same notification a second
                // time.
                NotifyPropertyChanged("AllBlocksToHide");
            });

        public RelayCommand SignBuildingsCommand =>
            _signBuildingsCommand ?? new RelayCommand(obj =>
            {
                // Runs the building labelling tool with whatever settings are currently stored.
                SignBuildings signBuildings = new ();
                signBuildings.SigningBuildings();
            });

        public RelayCommand ChooseBuildingTextsCmd =>
            _chooseBuildingTextsCmd ?? new RelayCommand(obj =>
            {
                using Transaction transaction = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
                // The user picks sample texts in the drawing inside this transaction, and RM
                // stores their settings.
                RM.ChooseBuildingTextsExamples(transaction);
                // Reassigning each record fans out through the scalar setters, so every column is
                // read back and saved again. For example, this line alone triggers four saves of
                // the building specifications row.
                BuildingSpecifications = DataWorker.GetBuildingSpecifications();
                BuildDescriptions = DataWorker.GetBuildDescriptions();
                BuildNumbers = DataWorker.GetBuildNumbers();
            });

        public RelayCommand ChooseCaseExamplesCmd =>
            _chooseCaseExamplesCmd ?? new RelayCommand(obj =>
            {
                using Transaction transaction = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
                // The user picks a sample polyline and label; the two assignments after it then
                // refresh, and re-save, every case setting.
                RM.ChooseCaseExamples(transaction);
                CasePoly = DataWorker.GetCasePoly();
                CaseSpec = DataWorker.GetCaseSpec();
            });

        public RelayCommand CaseCreateCommand =>
            _caseCreateCommand ?? new RelayCommand(obj =>
            {
                // Builds a case from the current case polyline and label settings.
                CommunicationCase commCase = new();
                commCase.ComunicationCaseCreate();
            });

        public RelayCommand ThinBlocksCommand =>
            _thinBlocksCommand ?? new RelayCommand(obj =>
            {
                // The command name is queued on the active document's command line, and the
                // trailing newline submits it. The command therefore runs after this handler
                // returns, not inside it.
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ПрячемНаложения" + "\n", false, false, true);
            });

        public RelayCommand ThinOutObjectsCommand =>
            _thinOutObjectsCommand ?? new RelayCommand(obj =>
            {
                // Queued the same way as ThinBlocksCommand, with a trailing newline to submit it.
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ПроредитьОбъекты" + "\n", false, false, true);
            });

        public RelayCommand ChangeDimTextCommand =>
            _changeDimTextCommand ?? new RelayCommand(obj =>
            {
                // Queued the same way, with a trailing newline to submit it.
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ДополнитьРазмерныйТекст" + "\n", false, false, true);
            });

        public RelayCommand CurveIntersectExceedingCommand =>
            _curveIntersectExceedingCommand ?? new RelayCommand(obj =>
            {
                // Queued the same way, with a trailing newline to submit it.
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ПревышениеНаПересечениях" + "\n", false, false, true);
            });

        
        public RelayCommand OpenZentelixappSiteCommand =>
            _openZentelixappSiteCommand ?? new RelayCommand(obj =>
            {
                // UseShellExecute lets the operating system open the address with its default
                // handler instead of treating it as an executable path.
                Process.Start(new ProcessStartInfo("https://product-site.example/")
                {
                    UseShellExecute = true
                });
            });

        /// <summary>
        /// Поддержка команды взаимодействия со всеми цветами
        /// </summary>
        #region ColorPickerCommandProperties

        private static string _colorString = "Red";

        private static bool _showingColorDlg = false;

        /// <summary>
        /// The backing field is static, so every instance reads and writes the same value, which
        /// starts as "Red".
        /// </summary>
        public string ColorString
        {
            get => _colorString;
            set
            {
                // A value equal to the current one is ignored, and no notification is raised. Any
                // different value ends with the flag false, stored and announced.
                if (_colorString != value)
                {
                    if (!_showingColorDlg && value.Contains("Выберите"))
                    {
                        _showingColorDlg = true;
                    }
                    _showingColorDlg = false;
                    _colorString = value;
                    NotifyPropertyChanged("ColorString");
                }
            }
        }

        /// <summary>
        /// The command parameter names the color property to fill. DataWorker shows the dialog for
        /// that name, and its result is assigned to the matching property.
        /// </summary>
        public RelayCommand ShowColorDlgCommand =>
            _showColorDlgCommand ?? new RelayCommand(obj =>
            {
                // A parameter that is not a string becomes null and matches no branch, so no
                // dialog opens. An unknown name is ignored the same way.
                string colorCell = obj as string;
                if (colorCell == "BuildDescriptionsColor")
                    BuildDescriptionsColor = DataWorker.ShowColorDlg(colorCell);
                else if (colorCell == "BuildingSpecificationsColor")
                    BuildingSpecificationsColor = DataWorker.ShowColorDlg(colorCell);
                else if (colorCell == "BuildNumbersColor")
                    BuildNumbersColor = DataWorker.ShowColorDlg(colorCell);
                else if (colorCell == "CasePolyColor")
                    CasePolyColor = DataWorker.ShowColorDlg(colorCell);
                else if (colorCell == "CaseSpecColor")
                    CaseSpecColor = DataWorker.ShowColorDlg(colorCell);
                else if (colorCell == "CaseSpecBackgroundFillColor")
                    CaseSpecBackgroundFillColor = DataWorker.ShowColorDlg(colorCell);
            });
        /// <summary>
        /// Each color is loaded by its own fixed id. The Mark and Point setters later replace the
        /// first two with the colors their records point to.
        /// </summary>
        private CadColor _markColor = DataWorker.GetCadColorById(2);
        private CadColor _pointColor = DataWorker.GetCadColorById(3);
        private CadColor _buildingSpecificationsColor = DataWorker.GetCadColorById(5);
        private CadColor _buildDescriptionsColor = DataWorker.GetCadColorById(4);
        private CadColor _buildNumbersColor = DataWorker.GetCadColorById(6);
        private CadColor _casePolyColor = DataWorker.GetCadColorById(7);
        private CadColor _caseSpecColor = DataWorker.GetCadColorById(8);
        private CadColor _caseSpecBackgroundFillColor = DataWorker.GetCadColorById(9);

        /// <summary>
        /// Color setters only store and notify; they do not write to the database themselves.
        /// </summary>
        public CadColor MarkColor
        {
            get => _markColor;
            set
            {
                _markColor = value;
                NotifyPropertyChanged("MarkColor");
            }
        }

        public CadColor PointColor
        {
            get => _pointColor;
            set
            {
                _pointColor = value;
                NotifyPropertyChanged("PointColor");
            }
        }

        /// <summary>
        /// Set from the record by the BuildingSpecifications setter, or from the dialog by
        /// ShowColorDlgCommand with the parameter "BuildingSpecificationsColor".
        /// </summary>
        public CadColor BuildingSpecificationsColor
        {
            get => _buildingSpecificationsColor;
            set
            {
                _buildingSpecificationsColor = value;
                NotifyPropertyChanged("BuildingSpecificationsColor");
            }
        }

        public CadColor BuildDescriptionsColor
        {
            get => _buildDescriptionsColor;
            set
            {
                _buildDescriptionsColor = value;
                NotifyPropertyChanged("BuildDescriptionsColor");
            }
        }

        public CadColor BuildNumbersColor
        {
            get => _buildNumbersColor;
            set
            {
                _buildNumbersColor = value;
                NotifyPropertyChanged("BuildNumbersColor");
            }
        }

        public CadColor CasePolyColor
        {
            get => _casePolyColor;
            set
            {
                _casePolyColor = value;
                NotifyPropertyChanged("CasePolyColor");
            }
        }

        public CadColor CaseSpecColor
        {
            get => _caseSpecColor;
            set
            {
                _caseSpecColor = value;
                NotifyPropertyChanged("CaseSpecColor");
            }
        }

        /// <summary>
        /// Filled by ShowColorDlgCommand with "CaseSpecBackgroundFillColor", or copied from the
        /// record when CaseSpec is replaced.
        /// </summary>
        public CadColor CaseSpecBackgroundFillColor
        {
            get => _caseSpecBackgroundFillColor;
            set
            {
                _caseSpecBackgroundFillColor = value;
                NotifyPropertyChanged("CaseSpecBackgroundFillColor");
            }
        }

        #endregion

        #region TextStyle&LinetypesComboBox

        /// <summary>
        /// These static lists are read from the drawing through RM once, when the class is first
        /// used, and then shared by every instance.
        /// </summary>
        private static ObservableCollection<string> _allTextStyleNames = RM.TakeAllTextStyles();
        private static ObservableCollection<string> _allLinetypes = RM.TakeAllLinetypes();
        private static ObservableCollection<string> _allLayers = RM.TakeAllLayers();
        /// <summary>
        /// WPF listens for an event with this name to track static properties, but it is raised
        /// only when a whole list is assigned, not when items change.
        /// </summary>
        public static event EventHandler<System.ComponentModel.PropertyChangedEventArgs> StaticPropertyChanged;
        /// <summary>
        /// Setting a new collection raises StaticPropertyChanged. The Update methods below keep the
        /// same instance and change its items instead.
        /// </summary>
        public static ObservableCollection<string> AllTextStyleNames
        {
            get => _allTextStyleNames;
            set
            {
                _allTextStyleNames = value;
                StaticPropertyChanged?.Invoke(null, new System.ComponentModel.PropertyChangedEventArgs("AllTextStyleNames"));
            }
        }

        public TextStyle TextStyle { get; set; } = new TextStyle();

        /// <summary>
        /// Список типов линий из базы данных
        /// </summary>
        public static ObservableCollection<string> AllLinetypes
        {
            get => _allLinetypes;
            set
            {
                _allLinetypes = value;
                StaticPropertyChanged?.Invoke(null, new System.ComponentModel.PropertyChangedEventArgs("AllLinetypes"));
            }
        }

        public static ObservableCollection<string> AllLayers
        {
            get => _allLayers;
            set
            {
                _allLayers = value;
                StaticPropertyChanged?.Invoke(null, new System.ComponentModel.PropertyChangedEventArgs("AllLayers"));
            }
        }
        
        /// <summary>
        /// Empties the shared collection and adds the names read from the current drawing. Bound
        /// controls keep the same instance and follow the ObservableCollection change events.
        /// </summary>
        public void UpdateAllTextStyleNamesList()
        {
            AllTextStyleNames.Clear();
            ObservableCollection<string> allTextStylesName = RM.TakeAllTextStyles();
            foreach (var name in allTextStylesName) AllTextStyleNames.Add(name);
            // Raises the instance notification under the static property's name; the item changes
            // above already reach bound controls through the collection's own events.
            NotifyPropertyChanged("AllTextStyleNames");
        }

        /// <summary>
        /// Обновление выводимого списка имён типов линий из базы данных
        /// </summary>
        public void UpdateAllLinetypesList()
        {
            // Same in-place refill as UpdateAllTextStyleNamesList, using the drawing's linetypes.
            AllLinetypes.Clear();
            ObservableCollection<string> allLinetypesNames = RM.TakeAllLinetypes();
            foreach (var linetypeName in allLinetypesNames) AllLinetypes.Add(linetypeName);
            NotifyPropertyChanged("AllLinetypes");
        }

        /// <summary>
        /// Refills the shared layer list in place, for example after layers are added to the
        /// drawing, so every open view sees the new names.
        /// </summary>
        public void UpdateAllLayersList()
        {
            AllLayers.Clear();
            ObservableCollection<string> allLayersName = RM.TakeAllLayers();
            foreach (var layerName in allLayersName) AllLayers.Add(layerName);
            NotifyPropertyChanged("AllLayers");
        }

        #endregion
        #endregion
    }
}
