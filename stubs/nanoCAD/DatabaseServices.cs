// Stand-in of nanoCAD's Teigha.DatabaseServices: the drawing database, its tables, ids, transactions and filters' values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite, ForNotify }
    public enum DxfCode { Operator = -4, Start = 0, BlockName = 2, TextStyleName = 7, LayerName = 8, Color = 62, LineWeight = 370 }
    public enum Intersect { OnBothOperands, ExtendThis, ExtendArgument, ExtendBoth }
    public enum BooleanOperationType { BoolUnite, BoolIntersect, BoolSubtract }
    public enum Poly3dType { SimplePoly, QuadSplinePoly, CubicSplinePoly }
    public enum AttachmentPoint { TopLeft = 1, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }
    public enum TextHorizontalMode { TextLeft, TextCenter, TextRight, TextAlign, TextMid, TextFit }
    public enum TextVerticalMode { TextBase, TextBottom, TextVerticalMid, TextTop }
    public enum LineWeight
    {
        ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1, LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9,
        LineWeight013 = 13, LineWeight015 = 15, LineWeight018 = 18, LineWeight020 = 20, LineWeight025 = 25, LineWeight030 = 30,
        LineWeight035 = 35, LineWeight040 = 40, LineWeight050 = 50, LineWeight053 = 53, LineWeight060 = 60, LineWeight070 = 70,
        LineWeight080 = 80, LineWeight090 = 90, LineWeight100 = 100, LineWeight106 = 106, LineWeight120 = 120, LineWeight140 = 140,
        LineWeight158 = 158, LineWeight200 = 200, LineWeight211 = 211
    }

    public struct Handle
    {
        public long Value { get; }
        internal Handle(long value) { Value = value; }
        public override string ToString() => Value.ToString("X");
    }

    /// <summary>The id of a database-resident object; the null id holds nothing.</summary>
    public struct ObjectId
    {
        internal readonly DBObject Target;
        internal ObjectId(DBObject target) { Target = target; }
        public static ObjectId Null => new ObjectId();
        public bool IsNull => Target == null;
        public Handle Handle => Target?.Handle ?? new Handle();
        public RXClass ObjectClass => Target?.Class ?? new RXClass(null, null);
        public DBObject GetObject(OpenMode mode) => Target ?? throw new InvalidOperationException("eNullObjectId");
        public static bool operator ==(ObjectId a, ObjectId b) => a.Target == b.Target;
        public static bool operator !=(ObjectId a, ObjectId b) => a.Target != b.Target;
        public override bool Equals(object o) => o is ObjectId id && id == this;
        public override int GetHashCode() => Target?.GetHashCode() ?? 0;
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }
    }

    public class DBObjectCollection : List<DBObject>
    {
    }

    public struct TypedValue
    {
        public short TypeCode { get; }
        public object Value { get; }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
    }

    public abstract class DBObject : IDisposable
    {
        internal Handle Handle;
        internal abstract RXClass Class { get; }
        public ObjectId ObjectId { get; internal set; }
        public Database Database { get; internal set; }
        public event EventHandler Modified;
        internal void RaiseModified() => Modified?.Invoke(this, EventArgs.Empty);
        public void Dispose() { }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        internal override RXClass Class => new RXClass("LAYER", "AcDbLayerTableRecord");
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);
        public bool IsOff { get; set; }
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        internal override RXClass Class => new RXClass("STYLE", "AcDbTextStyleTableRecord");
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
        internal override RXClass Class => new RXClass("LTYPE", "AcDbLinetypeTableRecord");
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        internal override RXClass Class => new RXClass("BLOCK_RECORD", "AcDbBlockTableRecord");
        internal readonly List<Entity> Entities = new List<Entity>();

        public ObjectId AppendEntity(Entity entity)
        {
            // An entity that is already in a database is added a second time here, under a new
            // handle. nanoCAD refuses it with eAlreadyInDb.
            Entities.Add(entity);
            return Database.Register(entity);
        }

        public IEnumerator<ObjectId> GetEnumerator() => Entities.Select(e => e.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();
        internal override RXClass Class => new RXClass(null, GetType().Name);

        public bool Has(string name) => records.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        public ObjectId this[string name] =>
            records.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))?.ObjectId
            ?? throw new KeyNotFoundException(name);

        public ObjectId Add(SymbolTableRecord record)
        {
            // A blank or duplicate name throws .NET's ArgumentException here. nanoCAD throws its
            // own runtime exception, carrying an error status such as eDuplicateRecordName.
            if (string.IsNullOrEmpty(record.Name) || Has(record.Name)) throw new ArgumentException("eInvalidInput or eDuplicateRecordName: " + record.Name);
            records.Add(record);
            var id = Database.Register(record);
            RaiseModified();
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => records.Select(r => r.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class TextStyleTable : SymbolTable { }
    public class LinetypeTable : SymbolTable { }

    /// <summary>A drawing: its symbol tables, seeded as a new drawing is, and every object by handle.</summary>
    public class Database
    {
        long nextHandle = 1;
        internal readonly Dictionary<long, DBObject> Objects = new Dictionary<long, DBObject>();

        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId LinetypeTableId { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public Database()
        {
            BlockTableId = Register(new BlockTable());
            LayerTableId = Register(new LayerTable());
            TextStyleTableId = Register(new TextStyleTable());
            LinetypeTableId = Register(new LinetypeTable());
            Table(BlockTableId).Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            Table(BlockTableId).Add(new BlockTableRecord { Name = "*Paper_Space" });
            Table(LayerTableId).Add(new LayerTableRecord { Name = "0" });
            Table(TextStyleTableId).Add(new TextStyleTableRecord { Name = "Standard" });
            foreach (var name in new[] { "ByBlock", "ByLayer", "Continuous" })
                Table(LinetypeTableId).Add(new LinetypeTableRecord { Name = name });
        }

        SymbolTable Table(ObjectId id) => (SymbolTable)id.GetObject(OpenMode.ForWrite);

        internal ObjectId Register(DBObject obj)
        {
            obj.Database = this;
            obj.Handle = new Handle(nextHandle++);
            obj.ObjectId = new ObjectId(obj);
            Objects[obj.Handle.Value] = obj;
            return obj.ObjectId;
        }

        /// <summary>The entities of model space.</summary>
        internal IEnumerable<Entity> ModelSpaceEntities =>
            ((BlockTableRecord)((SymbolTable)BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead)).Entities;
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    /// <summary>Objects are changed in place: a transaction only hands them out.</summary>
    public class Transaction : IDisposable
    {
        /// <summary>
        /// Both overloads ignore the open mode and the openErased flag. There is no erased check
        /// and no eOnLockedLayer for write access, though nanoCAD applies both.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => id.GetObject(mode);
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        /// <summary>
        /// Commit and Dispose do nothing here, and neither does AddNewlyCreatedDBObject, so changes
        /// stay even when a transaction is disposed without Commit. nanoCAD aborts and rolls the
        /// changes back in that case.
        /// </summary>
        public void Commit() { }
        public void Dispose() { }
    }
}
