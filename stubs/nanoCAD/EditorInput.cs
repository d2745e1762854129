// Stand-in of nanoCAD's HostMgd.EditorInput: the command line reads answers from standard input, selections evaluate their filters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HostMgd.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace HostMgd.EditorInput
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public class PromptResult
    {
        public PromptStatus Status { get; internal set; }
        public string StringResult { get; internal set; } = "";
    }

    public class PromptEntityResult : PromptResult
    {
        public ObjectId ObjectId { get; internal set; }
    }

    public class PromptPointResult : PromptResult
    {
        public Point3d Value { get; internal set; }
    }

    public class SelectionSet
    {
        readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public int Count => ids.Length;
        public ObjectId[] GetObjectIds() => ids.ToArray();
    }

    public class PromptSelectionResult
    {
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
        internal PromptSelectionResult(PromptStatus status, ObjectId[] ids)
        {
            Status = status;
            Value = ids == null ? null : new SelectionSet(ids);
        }
    }

    public class PromptEntityOptions
    {
        internal readonly string Message;
        internal string RejectMessage = "";
        internal readonly List<(Type type, bool exact)> Allowed = new List<(Type, bool)>();
        public bool AllowObjectOnLockedLayer { get; set; }
        public PromptEntityOptions(string message) { Message = message; }
        public void SetRejectMessage(string message) { RejectMessage = message; }
        public void AddAllowedClass(Type type, bool exactMatch) { Allowed.Add((type, exactMatch)); }
    }

    public class PromptSelectionOptions
    {
        public bool AllowDuplicates { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
    }

    /// <summary>A DXF filter: group codes 0, 2, 7, 8, 62, 370 under an implicit AND, with the -4 operators &lt;AND, &lt;OR, &lt;NOT.</summary>
    public class SelectionFilter
    {
        readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value; }

        internal bool Matches(Entity e)
        {
            int position = 0;
            return Group(e, ref position, "AND", null);
        }

        bool Group(Entity e, ref int i, string op, string end)
        {
            var results = new List<bool>();
            while (i < values.Length)
            {
                var v = values[i++];
                if (v.TypeCode == -4)
                {
                    string s = ((string)v.Value).ToUpperInvariant();
                    if (s == end) break;
                    string inner = s.Trim('<', '>');
                    results.Add(Group(e, ref i, inner, inner + ">"));
                }
                else results.Add(Test(e, v));
            }
            // Any operator other than OR and NOT is combined here as AND, so <XOR acts as <AND. In
            // nanoCAD, <XOR is an exclusive or.
            return op == "OR" ? results.Any(r => r) : op == "NOT" ? !results.All(r => r) : results.All(r => r);
        }

        static bool Test(Entity e, TypedValue v)
        {
            // Values are compared as whole strings, ignoring case. nanoCAD also reads wildcards
            // and comma lists such as "LINE,ARC" in these values, but this stub treats them as
            // literal text.
            bool Same(string a) => string.Equals(a, Convert.ToString(v.Value, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            switch (v.TypeCode)
            {
                case 0: return Same(e.ObjectId.ObjectClass.DxfName);
                case 2: return e is BlockReference b && Same(b.Name);
                case 7: return (e is DBText t && Same(t.TextStyleName)) || (e is MText m && Same(m.TextStyleName));
                case 8: return Same(e.Layer);
                case 62: return e.Color.ColorIndex == Convert.ToInt32(v.Value, CultureInfo.InvariantCulture);
                case 370: return (int)e.LineWeight == Convert.ToInt32(v.Value, CultureInfo.InvariantCulture);
                default: throw new NotSupportedException("DXF group code " + v.TypeCode);
            }
        }
    }

    public class Editor
    {
        readonly Document document;
        internal Editor(Document document) { this.document = document; }

        public event EventHandler EnteringQuiescentState;
        internal void RaiseEnteringQuiescentState() => EnteringQuiescentState?.Invoke(this, EventArgs.Empty);

        public void WriteMessage(string message) => Console.Write(message);

        /// <summary>Prints the prompt and reads one line: null for end of input or *Cancel*.</summary>
        static string Ask(string message)
        {
            // Typing *Cancel* or reaching the end of input stands in for pressing Esc at a nanoCAD
            // prompt.
            Console.Write(message + " ");
            string line = Console.In.ReadLine();
            Console.WriteLine(line);
            return line == null || line.Trim() == "*Cancel*" ? null : line.Trim();
        }

        static PromptStatus StatusOf(string line) => line == null ? PromptStatus.Cancel : PromptStatus.None;

        public PromptResult GetString(string message)
        {
            string line = Ask(message);
            return new PromptResult { Status = line == null ? PromptStatus.Cancel : line == "" ? PromptStatus.None : PromptStatus.OK, StringResult = line ?? "" };
        }

        public PromptPointResult GetPoint(string message)
        {
            while (true)
            {
                string line = Ask(message);
                if (string.IsNullOrEmpty(line)) return new PromptPointResult { Status = StatusOf(line) };
                var c = line.Split(',').Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN).ToArray();
                if ((c.Length == 2 || c.Length == 3) && !c.Any(double.IsNaN))
                    return new PromptPointResult { Status = PromptStatus.OK, Value = new Point3d(c[0], c[1], c.Length == 3 ? c[2] : 0) };
                WriteMessage("\nТочка задаётся как x,y или x,y,z.");
            }
        }

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

        /// <summary>Takes an entity's handle (hexadecimal) in the active drawing.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            // The entity is named by its hexadecimal handle rather than picked, and this stub
            // ignores AllowObjectOnLockedLayer.
            while (true)
            {
                string line = Ask(options.Message);
                if (string.IsNullOrEmpty(line)) return new PromptEntityResult { Status = StatusOf(line) };
                var entity = Find(line);
                if (entity == null) WriteMessage("\nОбъект не найден.");
                else if (options.Allowed.Count > 0 && !options.Allowed.Any(a => a.exact ? entity.GetType() == a.type : a.type.IsInstanceOfType(entity)))
                    WriteMessage("\n" + options.RejectMessage);
                else return new PromptEntityResult { Status = PromptStatus.OK, ObjectId = entity.ObjectId };
            }
        }

        Entity Find(string handle) =>
            long.TryParse(handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h)
            && document.Database.Objects.TryGetValue(h, out var obj) && obj is Entity e && document.Database.ModelSpaceEntities.Contains(e) ? e : null;

        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);

        /// <summary>Takes handles separated by spaces or commas and keeps the entities that pass the filter.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            string line = Ask("\nВыберите объекты:");
            if (string.IsNullOrEmpty(line)) return new PromptSelectionResult(StatusOf(line), null);
            // The PromptSelectionOptions are not consulted. Result drops duplicates with Distinct
            // whatever AllowDuplicates says, and locked layers are not checked.
            var found = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Find).Where(e => e != null && filter.Matches(e));
            return Result(found);
        }

        public PromptSelectionResult SelectAll(SelectionFilter filter) => Result(document.Database.ModelSpaceEntities.Where(filter.Matches));

        /// <summary>The entities whose extents lie inside the polygon or cross it.</summary>
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            Result(document.Database.ModelSpaceEntities.Where(e => filter.Matches(e) && Crosses(polygon, e.Bounds.Value)));

        static PromptSelectionResult Result(IEnumerable<Entity> entities)
        {
            var ids = entities.Distinct().Select(e => e.ObjectId).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, ids);
        }

        /// <summary>
        /// Crossing is judged on the entity's extents box, so an entity whose box reaches the
        /// polygon is selected even where its own geometry does not. nanoCAD tests the geometry
        /// itself.
        /// </summary>
        static bool Crosses(Point3dCollection polygon, Extents3d box)
        {
            var p = polygon.Select(q => new Point2d(q.X, q.Y)).ToList();
            var r = new List<Point2d> { new Point2d(box.MinPoint.X, box.MinPoint.Y), new Point2d(box.MaxPoint.X, box.MinPoint.Y),
                new Point2d(box.MaxPoint.X, box.MaxPoint.Y), new Point2d(box.MinPoint.X, box.MaxPoint.Y) };
            bool inBox(Point2d q) => q.X >= box.MinPoint.X && q.X <= box.MaxPoint.X && q.Y >= box.MinPoint.Y && q.Y <= box.MaxPoint.Y;
            bool inPolygon(Point2d q)
            {
                bool inside = false;
                for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
                    if ((p[i].Y > q.Y) != (p[j].Y > q.Y) && q.X < (p[j].X - p[i].X) * (q.Y - p[i].Y) / (p[j].Y - p[i].Y) + p[i].X)
                        inside = !inside;
                return inside;
            }
            return r.Any(inPolygon) || p.Any(inBox) || Enumerable.Range(0, p.Count).Any(i => Enumerable.Range(0, 4).Any(j =>
                new LineSegment2d(p[i], p[(i + 1) % p.Count]).IntersectWith(new LineSegment2d(r[j], r[(j + 1) % 4])).Length > 0));
        }
    }
}
