// Stand-in of nanoCAD's HostMgd.ApplicationServices, HostMgd.Windows and HostMgd.PointClouds: documents, palettes, the colour dialog, point clouds.
using System;
using System.Collections.Generic;
using System.Linq;
using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace HostMgd.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class Document
    {
        public Database Database { get; } = new Database();
        public Editor Editor { get; }
        public Document() { Editor = new Editor(this); }

        /// <summary>Queues the string; the host runs the commands that it names when the current one ends.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) => NanoCadHost.Host.Enqueue(command);
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        public Document Document { get; }
        internal DocumentCollectionEventArgs(Document document) { Document = document; }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }
        public event DocumentCollectionEventHandler DocumentActivated;

        internal void Activate(Document document)
        {
            MdiActiveDocument = document;
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(document));
        }
    }
}

namespace HostMgd.Windows
{
    [Flags]
    public enum PaletteSetStyles { ShowPropertiesMenu = 1, ShowAutoHideButton = 2, ShowCloseButton = 8, NameEditable = 16, Snappable = 32, UsageAllowDocked = 64, UsageAllowFloating = 128 }

    public class Window
    {
        public enum State { Normal, Minimized, Maximized, Hidden, Restore }
    }

    public class Palette
    {
        public string Name { get; }
        internal Palette(string name) { Name = name; }
    }

    /// <summary>Keeps its name, style, visibility and window state; it draws nothing.</summary>
    public class PaletteSet
    {
        public string Name { get; }
        public string Text { get; set; }
        public PaletteSetStyles Style { get; set; }
        public bool Visible { get; set; }
        public Window.State WindowState { get; set; }
        /// <summary>
        /// The cmd and toolId arguments are ignored here, while nanoCAD uses them for the palette
        /// set's command and its saved state.
        /// </summary>
        public PaletteSet(string name, string cmd, Guid toolId) { Name = name; Text = name; }
        /// <summary>
        /// The control is dropped and the palette is not added to the set, unlike nanoCAD, where
        /// the palette shows the control inside the set.
        /// </summary>
        public Palette AddVisual(string name, object control) => new Palette(name);
    }

    /// <summary>Asks for an ACI index on standard input: an empty answer cancels.</summary>
    public class ColorDialog
    {
        public Teigha.Colors.Color Color { get; private set; } = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, 7);

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            while (true)
            {
                Console.Write("\nЦвет (номер ACI 1-255): ");
                string line = Console.In.ReadLine();
                Console.WriteLine(line);
                if (string.IsNullOrWhiteSpace(line)) return System.Windows.Forms.DialogResult.Cancel;
                if (short.TryParse(line.Trim(), out short index) && index >= 1 && index <= 255)
                {
                    Color = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, index);
                    return System.Windows.Forms.DialogResult.OK;
                }
            }
        }
    }
}

namespace HostMgd.PointClouds
{
    public class PointCloudInfo
    {
        public ulong PointsCount { get; internal set; }
    }

    public class GeometryClippingElement
    {
        internal Point3d Center;
        internal double Radius = double.PositiveInfinity;
        public void setSphere(Point3d center, double radius) { Center = center; Radius = radius; }
    }

    public class PointCloudVertexIterator
    {
        readonly List<Point3d> points;
        int position;
        internal PointCloudVertexIterator(List<Point3d> points) { this.points = points; }
        public PointCloudInfo CloudInfo() => new PointCloudInfo { PointsCount = (ulong)points.Count };
        public Point3d Vertex => points[position];
        public void Next() => position++;
    }

    /// <summary>A point cloud: the points it holds, iterated whole or clipped by a sphere.</summary>
    public class PointCloudInsertion
    {
        readonly List<Point3d> points;
        public PointCloudInsertion(Point3dCollection points) { this.points = points.ToList(); }
        public PointCloudVertexIterator AllVertexIterator(int lod, bool useRgb, bool useIntensity) => new PointCloudVertexIterator(points);
        public PointCloudVertexIterator HybridVertexIterator(GeometryClippingElement clip, int lod, bool useRgb, bool useIntensity) =>
            new PointCloudVertexIterator(points.Where(p => p.DistanceTo(clip.Center) <= clip.Radius).ToList());
    }
}
