/*
 * Sizes and centres the console window for the requested pixel bounds, builds the render devices
 * and effects, and in Start plays a song and runs the frame loop. Each frame updates the clock and
 * advances the song. It then compares runningTime against a chain of time marks to choose the
 * enabled effects, their variants and the active device. Finally it renders through
 * EffectScheduler.Frame and flushes the device. The loop ends on Escape, when the song stops, or
 * after the last mark. Static accessors expose the single activeApplication to devices and
 * effects, so the constructor sets it before creating any device.
 */
namespace DORVAVO
{
    using System;
    using System.Runtime.InteropServices;
    using System.Drawing;
    using System.Windows.Forms;
    using Audio;

    

    class Application
    {

        [DllImport("kernel32.dll", ExactSpelling = true)]
        static extern IntPtr GetConsoleWindow();


        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags);

        /// <summary>
        /// The one instance that every static accessor below reads. It is null until the
        /// constructor runs.
        /// </summary>
        public static Application activeApplication;
        public double runningTime { get; private set; }

        /// <summary>
        /// Measures time from Start. runningTime is its elapsed time in seconds.
        /// </summary>
        System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
        public double deltaTime { get; private set; }
        public double fps { get; private set; }
        EffectScheduler effectScheduler = new EffectScheduler();
        RenderMode activeRenderMode;
        public Device activeDevice { get; private set; }
        /// <summary>
        /// Three slots indexed by the RenderMode value. The constructor fills only the ASCII and
        /// GDI slots, and the third stays null.
        /// </summary>
        Device[] devices;
        //Audio
        MSongScheduler song;

        //Screen!
        public UInt16 widthInPx { get; private set; }
        public UInt16 heightInPx { get; private set; }
        public int widthBoundsPx { get; private set; }
        public int heightBoundsPx { get; private set; }
        /// <summary>
        /// Height divided by width: 640x480 gives 0.75.
        /// </summary>
        public double aspectRatio => (double)heightInPx / widthInPx;

        /// <summary>
        /// Pixel size of one console character cell. It is used for the window margins and the
        /// buffer size here, and ASCIIDevice reads it.
        /// </summary>
        private int bufferCellWidth = 8, bufferCellHeight = 12;
        /// <summary>
        /// Scale between bounds and logical size, rounded up, for example 640 bounds over 320
        /// logical gives 2. Because the constructor sets both from the same arguments, it works out
        /// to 1 for any nonzero size.
        /// </summary>
        public int globalScaleX = 1, globalScaleY = 1;
        public int globalOffsetX = 0, globalOffsetY = 0;
        public Rectangle screenSize;

        //Effects
        DORVAVO.Effects.IEffect tunnel, logo, mandle,
                               wave, logoPB, part, rayt,
                               twood;
        public Application(UInt16 widthInPx, UInt16 heightInPx)
        {

            System.Console.CursorVisible = false;

            widthBoundsPx = widthInPx;
            heightBoundsPx = heightInPx;
            screenSize = new Rectangle(0, 0, widthBoundsPx, heightBoundsPx);
            // Centres the window on the primary screen: a 1920-wide screen with 640 bounds gives x
            // = 960 - 320 = 640.
            int x = Screen.PrimaryScreen.Bounds.Width / 2 - widthBoundsPx / 2, y = Screen.PrimaryScreen.Bounds.Height / 2 - heightBoundsPx / 2;
            // Sizes the window to the bounds plus a two-cell margin, then tries a buffer one cell
            // larger than the bounds (640x480 gives 81x41), then enlarges the window with a
            // twenty-cell margin. If SetBufferSize fails, the exception is swallowed and startup
            // continues.
            SetWindowPos(GetConsoleWindow(), 0, x, y, widthBoundsPx + bufferCellWidth * 2, heightBoundsPx + bufferCellHeight * 2, 0);
            try { Console.SetBufferSize(widthBoundsPx / bufferCellWidth + 1, heightBoundsPx / bufferCellHeight + 1); } catch { }
            SetWindowPos(GetConsoleWindow(), 0, x, y, widthBoundsPx + bufferCellWidth * 20, heightBoundsPx + bufferCellHeight * 20, 0);
            globalScaleX = (int)Math.Ceiling((double)widthBoundsPx / widthInPx);
            globalScaleY = (int)Math.Ceiling((double)heightBoundsPx / heightInPx);

            // Set before the devices are built, because ASCIIDevice's constructor and field
            // initializers read cell size, bounds and scale through activeApplication.
            activeApplication = this;
            this.widthInPx = widthInPx;
            this.heightInPx = heightInPx;
            devices = new Device[3];
            devices[(int)RenderMode.ASCII] = new ASCIIDevice();
            devices[(int)RenderMode.GDI] = new GDIDevice();
            SetActiveRenderMode(RenderMode.ASCII);
            fps = 0;

            tunnel = new DORVAVO.Effects.Tunnel();
            logo = new DORVAVO.Effects.LogoGenerator();
            mandle = new DORVAVO.Effects.Mandelbrot();
            wave = new DORVAVO.Effects.Wave();
            logoPB = new DORVAVO.Effects.LogoPachinko();
            part = new DORVAVO.Effects.Particles();
            rayt = new DORVAVO.Effects.Raytracer();


            // The numbers Start passes to Enable/DisableEffect, paired with SetEffect calls, match
            // positions in this registration order: 0 tunnel, 1 logoPB, 2 logo, 3 mandle.
            effectScheduler.RegisterEffect(tunnel);
            effectScheduler.RegisterEffect(logoPB);
            effectScheduler.RegisterEffect(logo);
            effectScheduler.RegisterEffect(mandle);
            effectScheduler.RegisterEffect(wave);
            effectScheduler.RegisterEffect(part);
            effectScheduler.RegisterEffect(rayt);



        }



        /// <summary>
        /// Only the track name "Bass" acts. It steps the render mode to the next of three values,
        /// wrapping from 2 back to 0.
        /// </summary>
        void SwapRendererOnBeat(object sender, string track)
        {
            if (track == "Bass") { 
                SetActiveRenderMode((RenderMode)(((int)ActiveRenderMode() + 1) % 3)); }
        }


        /// <summary>
        /// Blocks until the show ends, then stops and disposes the song.
        /// </summary>
        public void Start()
        {
            timer.Start();
            song = new MSongScheduler("Dependencies/bendeMuziek.mp3");
            song.Play();

            // When set, the device buffer is cleared after each flush, so the next frame starts
            // blank.
            bool clearScreenOnEffectChange = false; // if true, will clear the global screen after every frame, usually set to false 
            bool renderSwapToggle = true; // if true, will swap render modes at render start and render end triggers
            bool shouldSwapMidroll= false;
            double timestamp = -1; //timestamp, used to keep track of when events happen

            //Time constants:
            int toggleAtStart = 29;
            // All marks are seconds of runningTime. The phases run 0–29, 29–79, 79–114, 114–134,
            // 134–144 and 144–169, and the loop exits after 169. Inner marks fall at 5, 15, 56
            // (strobe start), 84 (second logo), 136 (tunnel cross-out), 146, 154 and 164 (fade).
            int toLogoDemoscene = 5;
            int smashInAfterDemo = 15;
            int renderModeTog1 = toggleAtStart + 50;
            int startStrobeTog1 = toggleAtStart + 27;
            int toMandleA = renderModeTog1 + 35;
            int toLogoDemoscene2 = renderModeTog1 + 5;
            int renderModeTog2 = toMandleA + 20;
            int toTunnel = renderModeTog2 + 10;
            int toXOutTunnel = renderModeTog2 + 2;
            int renderModeTog3 = toTunnel + 25;

            //timestamps, easy access
            double lastToggle = 0;


            // Minimum gap between strobe flips, about 0.444 s. Phases multiply it by 5 (about 2.22
            // s) or halve it (about 0.222 s).
            double activeToggleCooldown = 1 / 2.25;
            double normalToggleCooldown = activeToggleCooldown;

            // The strobe sets the mode to 1 minus this value and stores that, so it alternates
            // between the modes numbered 0 and 1.
            int startingModeAtOutro = (int)ActiveRenderMode();
            SetActiveRenderMode(RenderMode.ASCII);
            // A key is read only when one is waiting. Keys other than Escape are consumed and
            // ignored.
            while ((!Console.KeyAvailable || Console.ReadKey(true).Key != ConsoleKey.Escape)
                                         && song.IsPlaying())
            {


                // The clock is updated first so that song.Update and every time check in this
                // frame see this frame's time.
                UpdateTimer();

                song.Update(deltaTime);

                // Runs before the phase logic, so a phase that sets the mode in the same frame
                // overrides this flip for the frame.
                if (shouldSwapMidroll && runningTime - lastToggle > activeToggleCooldown)
                {
                    lastToggle = runningTime;
                    SetActiveRenderMode((RenderMode)(1 - startingModeAtOutro));
                    startingModeAtOutro = 1 - startingModeAtOutro;
                }
                if (renderSwapToggle)
                {
                    // 0–29 s: logoPB on. After 5 s logo variant 0 is also on, and after 15 s the
                    // GDI device is forced each frame.
                    if (runningTime < toggleAtStart)
                    {
                        activeToggleCooldown = normalToggleCooldown * 5;
                        effectScheduler.EnableEffect(1);
                        if (runningTime > toLogoDemoscene)
                        {
                            logo.SetEffect(0);
                            effectScheduler.EnableEffect(2);

                        }
                        if (runningTime > smashInAfterDemo)
                        {
                            SetActiveRenderMode(RenderMode.GDI);
                        }
                    }

                    else if (runningTime < renderModeTog1)
                    {
                        // 29–79 s: the logos are swapped for mandle and the screen is cleared each
                        // frame. GDI is forced until 56 s, and after that the strobe starts at the
                        // normal gap.
                        clearScreenOnEffectChange = true;
                        effectScheduler.DisableEffect(1);
                        effectScheduler.DisableEffect(2);
                        effectScheduler.EnableEffect(3);
                        if (runningTime > startStrobeTog1)
                        {
                            activeToggleCooldown = normalToggleCooldown;
                            shouldSwapMidroll = true;
                        }
                        else
                        {
                            SetActiveRenderMode(RenderMode.GDI);
                        }

                    }
                    else if (runningTime < toMandleA)
                    {
                        // 79–114 s: tunnel with the strobe running. Logo variant 1 joins after 84
                        // s.
                        clearScreenOnEffectChange = true;
                        shouldSwapMidroll = true;
                        effectScheduler.DisableEffect(3);
                        effectScheduler.EnableEffect(0);

                        if (runningTime > toLogoDemoscene2)
                        {
                            logo.SetEffect(1);

                            effectScheduler.EnableEffect(2);
                        }
                    }
                    else if (runningTime < renderModeTog2)
                    {

                        // 114–134 s: mandle variant 1. ASCII is set after the strobe flip in each
                        // frame, so this phase renders in ASCII.
                        SetActiveRenderMode(RenderMode.ASCII);
                        effectScheduler.DisableEffect(0);
                        effectScheduler.DisableEffect(2);

                        mandle.SetEffect(1);
                        effectScheduler.EnableEffect(3);
                    }
                    else if (runningTime < toTunnel)
                    {
                        // 134–144 s: tunnel with the strobe at half the gap. After 136 s tunnel
                        // variant 1 and logo variant 2 are shown.
                        clearScreenOnEffectChange = true;
                        shouldSwapMidroll = true;
                        activeToggleCooldown = normalToggleCooldown / 2;
                        effectScheduler.DisableEffect(3);
                        effectScheduler.EnableEffect(0);
                        if (runningTime > toXOutTunnel)
                        {
                            tunnel.SetEffect(1);
                            logo.SetEffect(2);
                            effectScheduler.EnableEffect(2);
                        }

                    }
                    else if (runningTime < renderModeTog3)
                    {
                        // 144–169 s: the first frame stops the strobe and returns to ASCII once.
                        // After that, logoPB variant 1 runs, logo variant 3 joins after 146 s and
                        // GDI is forced after 154 s.
                        if (shouldSwapMidroll)
                        {
                            shouldSwapMidroll = false;
                            SetActiveRenderMode(RenderMode.ASCII);
                        }
                        clearScreenOnEffectChange = false;
                        effectScheduler.DisableEffect(0);
                        effectScheduler.DisableEffect(2);
                        logoPB.SetEffect(1);
                        effectScheduler.EnableEffect(1);
                        if (runningTime > toTunnel + 2)
                        {
                            logo.SetEffect(3);
                            effectScheduler.EnableEffect(2);
                        }
                        if (runningTime > toTunnel + 10)
                        {
                            SetActiveRenderMode(RenderMode.GDI);

                        }
                        if (runningTime > toTunnel + 20)
                        {
                            // timestamp marks the first frame past 164 s. Volume is then 1 -
                            // 0.2*(seconds since), floored at 0, so it reaches silence after 5 s;
                            // 2.5 s in gives 0.5.
                            if (timestamp == -1)
                            {
                                timestamp = runningTime;
                                song.SetVolume(1);
                            }
                            song.SetVolume((float)Math.Max(1 - (runningTime - timestamp) * 0.2, 0));
                        }
                    }
                    else
                    {
                        // Past the last mark the loop ends even if the song is still playing.
                        break;
                    }
                }
                // Runs after phase selection so this frame's effect and device choices apply. Any
                // exception from Flush is swallowed and the loop continues.
                effectScheduler.Frame();
                try
                {
                    activeDevice.Flush();
                }
                catch { }
                if (clearScreenOnEffectChange)
                {
                    activeDevice.ClearBuffer();
                }


            }
            // Reached on every exit path: Escape, song end, or the break after the last mark.
            song.Stop();
            song.Dispose();
            return;
        }

        /// <summary>
        /// Uses the stopwatch's whole milliseconds. Two frames inside the same millisecond give
        /// deltaTime 0 and fps PositiveInfinity.
        /// </summary>
        private void UpdateTimer()
        {
            double oldTime = runningTime;
            runningTime = timer.ElapsedMilliseconds * 0.001;
            deltaTime = runningTime - oldTime;
            fps = 1.0 / deltaTime;
        }
        public static Device ActiveDevice() => activeApplication.activeDevice;
        public static double RunningTime() => activeApplication.runningTime;
        public static double DeltaTime() => activeApplication.deltaTime;
        public static UInt16 WidthInPx() => activeApplication.widthInPx;
        public static UInt16 HeightInPx() => activeApplication.heightInPx;
        public static int WidthBoundsPx() => activeApplication.widthBoundsPx;
        public static int HeightBoundsPx() => activeApplication.heightBoundsPx;
        public static double AspectRatio() => activeApplication.aspectRatio;
        public static int BufferCellWidth() => activeApplication.bufferCellWidth;
        public static int BufferCellHeight() => activeApplication.bufferCellHeight;
        public static double FPS() => activeApplication.fps;

        public static RenderMode ActiveRenderMode() => activeApplication.activeRenderMode;
        /// <summary>
        /// Looks up the device by the mode's integer value. Choosing the third value makes
        /// activeDevice null.
        /// </summary>
        public static void SetActiveRenderMode(RenderMode value)
        {
            activeApplication.activeRenderMode = value;
            activeApplication.activeDevice = activeApplication.devices[(int)value];
        }
        public static Device[] AllDevices() => activeApplication.devices;
    }
}
