/*
 * Tests the demo against a real window, using one 320x240 Application made in the static
 * constructor and shared by the tests. Parallel runs are turned off at assembly level because all
 * tests go through its static state. Shown reads back a single screen pixel to check what Flush
 * put in the window, and Picture samples the GDI buffer to tell effect looks apart. The tests
 * cover playback to the song's end, both devices' output, ASCII cell layout, colour conversions,
 * the effect scheduler and each effect's looks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Screen = System.Windows.Forms.Screen;
using DORVAVO;
using DORVAVO.Effects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Needs an X display (xvfb-run) of 24 bits: the console window is the stand-in in stubs/win32.c
    public class DemoTests
    {
        const int width = 320, height = 240;
        static readonly Application app;

        static DemoTests() // before the first test: the effects and devices draw through Application's statics
        {
            app = new Application(width, height);
        }

        // the frame is drawn at the top-left of the console window, which Application centres on the screen
        static Color Shown(int x, int y)
        {
            using (var pixel = new Bitmap(1, 1))
            using (var graphics = Graphics.FromImage(pixel))
            {
                // The frame's top-left sits half a frame left of and above the screen centre, for
                // example at x = 960 − 160 on a 1920 px screen.
                graphics.CopyFromScreen(Screen.PrimaryScreen.Bounds.Width / 2 - width / 2 + x, Screen.PrimaryScreen.Bounds.Height / 2 - height / 2 + y, 0, 0, new Size(1, 1));
                return pixel.GetPixel(0, 0);
            }
        }

        static byte[] Picture(GDIDevice device)
        {
            var picture = new List<byte>();
            // Samples every second pixel each way, 160 by 120 in all.
            for (int y = 0; y < height; y += 2)
                for (int x = 0; x < width; x += 2)
                    picture.AddRange(device.GetPixel(x, y));
            return picture.ToArray();
        }

        [Fact]
        public void StartPlaysTheTimelineUntilTheSongEnds()
        {
            // Start runs from a fresh temp folder that holds Dependencies/bendeMuziek.mp3, here a
            // copy of the short test mp3.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "Dependencies"));
            File.Copy("data/short.mp3", Path.Combine(folder, "Dependencies", "bendeMuziek.mp3"));
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            var timer = System.Diagnostics.Stopwatch.StartNew();
            // The finally block restores the working directory even if Start throws, since other
            // tests open data/ paths relative to it.
            try { app.Start(); }
            finally { Environment.CurrentDirectory = previous; }

            Assert.InRange(timer.Elapsed.TotalSeconds, 1.4, 10);
            Assert.Equal(RenderMode.ASCII, Application.ActiveRenderMode());
            Assert.True(Application.RunningTime() >= 1.4);
        }

        [Fact]
        public void BothDevicesShowTheirFrameInTheWindow()
        {
            Application.SetActiveRenderMode(RenderMode.ASCII);
            Application.ActiveDevice().ClearBuffer();
            // Console cells are 8x12 px, so this fills the top-left 2x2 cells, and Shown(4, 6) is
            // the middle of the first one.
            Application.ActiveDevice().FillRect(ColorData.FromRgb(1.0, 0.0, 0.0), 0, 0, 16, 24);
            // Row 228 starts the last of the 20 cell rows.
            Application.ActiveDevice().DrawPoint(ColorData.FromRgb(1.0, 0.0, 0.0), 0, height - 12);
            // This covers cells 4 to 7 of the first row. At alpha 128 over black, both the first
            // and the last of these show (128, 0, 0).
            Application.ActiveDevice().FillRect(ColorData.FromArgb((byte)128, (byte)255, (byte)0, (byte)0), 32, 0, 32, 12); // half red over black
            using (var image = new Bitmap(1, 1))
            {
                image.SetPixel(0, 0, Color.White);
                // Cell (8, 2) spans x 64–71 and y 24–35, and (68, 30) lies inside it.
                Application.ActiveDevice().DrawImage(image, 64, 24, 8, 12);
            }
            Application.ActiveDevice().Flush();
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), Shown(4, 6).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), Shown(20, 6).ToArgb());
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), Shown(4, height - 6).ToArgb()); // DrawPoint reaches the last row
            Assert.Equal(Color.FromArgb(128, 0, 0).ToArgb(), Shown(36, 6).ToArgb());
            Assert.Equal(Color.FromArgb(128, 0, 0).ToArgb(), Shown(60, 6).ToArgb()); // every cell blends the same colour
            Assert.Equal(Color.White.ToArgb(), Shown(68, 30).ToArgb()); // the image fills the cell it is drawn at

            Application.SetActiveRenderMode(RenderMode.GDI);
            var device = (GDIDevice)Application.ActiveDevice();
            device.ClearBuffer();
            device.DrawPoint(ColorData.FromRgb(0.0, 0.0, 1.0), 8, 8);
            device.Flush();
            Color blue = Color.FromArgb(0, 0, 254); // DrawPoint's alpha is a / 255.9999
            Assert.Equal(blue.ToArgb(), Shown(8, 8).ToArgb());
            // In GDI mode a point is one pixel, so its diagonal neighbour stays black.
            Assert.Equal(Color.Black.ToArgb(), Shown(9, 9).ToArgb());

            // blocks of 4x4 show their top-left pixel
            device.SetZoom(4, 4);
            // Block 8..11 shows pixel (8, 8), which is the point. (12, 12) starts the next block,
            // whose top-left pixel is black. Zoom is reset before the asserts so later flushes are
            // unzoomed, while the window still holds the zoomed frame.
            device.Flush();
            device.SetZoom(1, 1);
            Assert.Equal(blue.ToArgb(), Shown(11, 11).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), Shown(12, 12).ToArgb());
        }

        [Fact]
        public void AsciiScreenPointsCoverEveryCell()
        {
            var points = Application.AllDevices()[(int)RenderMode.ASCII].IterScreen().Cast<ScreenPoint<int>>().ToList();
            // One point per cell at its top-left: x is 0, 8, …, 312 and y is 0, 12, …, 228.
            Assert.Equal(Enumerable.Range(0, width / 8).Select(i => i * 8), points.Select(p => p.x).Distinct());
            Assert.Equal(Enumerable.Range(0, height / 12).Select(i => i * 12), points.Select(p => p.y).Distinct());
        }

        [Fact]
        public void ColorDataPathsAgreeOnTheConsoleCell()
        {
            CharInfo red = ColorData.FromColor(Color.Red).charInfo;
            // Double, byte and Color inputs must map to the same cell, whose foreground is pure
            // red. Dark red at 0.2 maps to a different cell.
            Assert.Equal(red, ColorData.FromRgb(1.0, 0.0, 0.0).charInfo);
            Assert.Equal(red, ColorData.FromRgb((byte)255, (byte)0, (byte)0).charInfo);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), ColorUtils.RGBToColor(red.Attributes).ToArgb());
            Assert.NotEqual(ColorData.FromRgb(0.2, 0.0, 0.0).charInfo, red);
        }

        [Fact]
        public void ColorConversionsAndMergeKeepTheColour()
        {
            double[] hsv = ColorConversions.RGBtoHSV(0.2, 0.4, 0.8);
            // Rounding to six places absorbs floating-point error in the round trip.
            Assert.Equal(new[] { 0.2, 0.4, 0.8 }, ColorConversions.HSVtoRGB(hsv[0], hsv[1], hsv[2]).Select(c => Math.Round(c, 6)));
            Assert.Equal(new[] { 0.0, 0.0, 0.5 }, ColorConversions.RGBtoHSV(0.5, 0.5, 0.5)); // grey has no hue

            // half of one colour over another: each channel halfway
            ColorData merged = ColorData.AlphaMerge(ColorData.FromRgb((byte)0, (byte)0, (byte)200), ColorData.FromArgb((byte)128, (byte)100, (byte)50, (byte)0));
            // Alpha 128 is about half. Blue goes to 200 − 200 × 128 / 255 ≈ 99.6, kept as 99, and
            // red to 100 × 128 / 255 ≈ 50.2, kept as 50.
            Assert.Equal(ColorData.FromRgb((byte)50, (byte)25, (byte)99), merged);
        }

        /// <summary>
        /// Records the order of Frame calls by appending its index to a shared list.
        /// </summary>
        class Recorder : IEffect
        {
            public List<int> frames;
            public int index;
            public void SetEffect(int effectNumber) { }
            public void Frame() { frames.Add(index); }
            public void HandleNoteEvent(object sender, string track) { }
        }

        [Fact]
        public void SchedulerRunsEnabledEffectsInRegistrationOrder()
        {
            var frames = new List<int>();
            var scheduler = new EffectScheduler();
            for (int i = 0; i < 3; ++i)
                scheduler.RegisterEffect(new Recorder() { frames = frames, index = i });
            // Effects are enabled out of order and effect 1 is disabled again. The scheduler still
            // runs them in registration order and skips 1.
            scheduler.EnableEffect(2);
            scheduler.EnableEffect(0);
            scheduler.EnableEffect(1);
            scheduler.DisableEffect(1);
            scheduler.Frame();
            Assert.Equal(new[] { 0, 2 }, frames);
        }

        /// <summary>
        /// The second value is how many looks each effect is asked to draw, numbered from 0.
        /// </summary>
        [Theory]
        [InlineData(typeof(Tunnel), 2)]
        [InlineData(typeof(LogoGenerator), 4)]
        [InlineData(typeof(LogoPachinko), 2)]
        [InlineData(typeof(Wave), 1)]
        [InlineData(typeof(Raytracer), 1)]
        public void EffectDrawsEachOfItsLooks(Type effectType, int looks)
        {
            Application.SetActiveRenderMode(RenderMode.GDI);
            var device = (GDIDevice)Application.ActiveDevice();
            device.ClearBuffer();
            byte[] blank = Picture(device);
            var effect = (IEffect)Activator.CreateInstance(effectType);
            // The blank picture is in the list, so every look must also draw something visible.
            var pictures = new List<byte[]> { blank };
            for (int look = 0; look < looks; ++look)
            {
                effect.SetEffect(look);
                // Clearing before each frame keeps one look's drawing from showing through in the
                // next.
                device.ClearBuffer();
                effect.Frame();
                byte[] picture = Picture(device);
                Assert.DoesNotContain(pictures, p => p.SequenceEqual(picture));
                pictures.Add(picture);
            }
        }
    }
}
