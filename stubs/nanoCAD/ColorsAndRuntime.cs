// Stand-in of nanoCAD's Teigha.Colors (ACI and RGB colours) and Teigha.Runtime (commands, extension applications, progress).
using System;
using System.Linq;

namespace Teigha.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, None = 200 }

    public class Color
    {
        static readonly string[] names = { null, "red", "yellow", "green", "cyan", "blue", "magenta", "white" };
        static readonly byte[][] palette = Enumerable.Range(0, 256).Select(AciToRgb).ToArray();

        public ColorMethod ColorMethod { get; private set; } = ColorMethod.ByLayer;
        public byte Red { get; private set; } = 255;
        public byte Green { get; private set; } = 255;
        public byte Blue { get; private set; } = 255;
        short index = 256;

        /// <summary>The ACI index: 0 by block, 256 by layer, the nearest palette entry for an RGB colour.</summary>
        public short ColorIndex => index;
        public string ColorNameForDisplay =>
            ColorMethod == ColorMethod.ByAci ? (index < names.Length ? names[index] : index.ToString())
            : ColorMethod == ColorMethod.ByColor ? $"{Red},{Green},{Blue}" : ColorMethod.ToString().ToUpperInvariant();

        public static Color FromColorIndex(ColorMethod method, short colorIndex)
        {
            var c = new Color { ColorMethod = method, index = method == ColorMethod.ByBlock ? (short)0 : method == ColorMethod.ByLayer ? (short)256 : colorIndex };
            var rgb = palette[c.index % 256];
            c.Red = rgb[0]; c.Green = rgb[1]; c.Blue = rgb[2];
            return c;
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            int nearest = Enumerable.Range(1, 255).OrderBy(i =>
                Math.Pow(palette[i][0] - red, 2) + Math.Pow(palette[i][1] - green, 2) + Math.Pow(palette[i][2] - blue, 2)).First();
            return new Color { ColorMethod = ColorMethod.ByColor, Red = red, Green = green, Blue = blue, index = (short)nearest };
        }

        /// <summary>The AutoCAD colour index palette: 1-9 named, 10-249 hue steps of 15° in five shades and their pastels, 250-255 greys.</summary>
        static byte[] AciToRgb(int i)
        {
            byte[][] basic = { new byte[] { 0, 0, 0 }, new byte[] { 255, 0, 0 }, new byte[] { 255, 255, 0 }, new byte[] { 0, 255, 0 }, new byte[] { 0, 255, 255 },
                new byte[] { 0, 0, 255 }, new byte[] { 255, 0, 255 }, new byte[] { 255, 255, 255 }, new byte[] { 128, 128, 128 }, new byte[] { 192, 192, 192 } };
            if (i < 10) return basic[i];
            if (i >= 250) { byte g = (byte)(51 + (i - 250) * 40.8); return new[] { g, g, g }; }
            double hue = (i - 10) / 10 * 15.0, value = new[] { 255, 165, 127, 76, 38 }[(i - 10) % 10 / 2];
            bool pastel = (i - 10) % 2 == 1;
            Func<double, byte> channel = n =>
            {
                double k = (n + hue / 60) % 6, full = value * (1 - Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1)));
                return (byte)(pastel ? full + (value - full) / 2 : full);
            };
            return new[] { channel(5), channel(3), channel(1) };
        }

        public override bool Equals(object o) => o is Color c && c.ColorMethod == ColorMethod && c.index == index
            && (ColorMethod != ColorMethod.ByColor || (c.Red == Red && c.Green == Green && c.Blue == Blue));
        public override int GetHashCode() => (int)ColorMethod ^ index;
        public static bool operator ==(Color a, Color b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Color a, Color b) => !(a == b);
    }
}

namespace Teigha.Runtime
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public string GlobalName { get; }
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public class RXClass
    {
        public string DxfName { get; }
        public string Name { get; }
        internal RXClass(string dxfName, string name) { DxfName = dxfName; Name = name; }
    }

    /// <summary>The host's progress bar: prints its progress on standard output.</summary>
    public class ProgressMeter
    {
        int limit, done;
        /// <summary>
        /// In this stub Start, SetLimit and MeterProgress only write lines such as "3/10" to
        /// standard output, and Stop does nothing. nanoCAD instead draws a meter in its status bar
        /// and removes it again.
        /// </summary>
        public void Start(string displayString) { done = 0; Console.WriteLine(displayString); }
        public void SetLimit(int max) { limit = max; }
        public void MeterProgress() { done++; Console.WriteLine($"{done}/{limit}"); }
        public void Stop() { }
    }
}
