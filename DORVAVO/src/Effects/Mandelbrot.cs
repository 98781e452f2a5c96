/*
 * Draws an animated Mandelbrot set by sampling one point per buffer cell, iterating z = z² + c,
 * and coloring escaped points by iteration count with a hue that drifts over running time. The
 * span of the plane shown, zoom, scales exponentially each frame by zoomFactor and the frame
 * delta, and reverses direction when it leaves the range MIN_ZOOM to MAX_ZOOM. SetEffect can
 * restart from a tiny span that widens. A private routine switches the device between ASCII and
 * GDI and oscillates GDI blend, zoom and the stochastic flag.
 */
using System;

namespace DORVAVO.Effects {
    class Mandelbrot : IEffect {
        private const int MAX_ITERATIONS = 220;
        private const double CENTER_X = 0.010000021392;
        private const double CENTER_Y = 0.720200145;
        private const double ZOOM_SPEED = 0.6;
        private const double MIN_ZOOM = 0.000000000001;
        private const double MAX_ZOOM = 120;
        private int lastNr = -1;
        /// <summary>
        /// A negative factor shrinks the span (zooming in), so starting at MAX_ZOOM the first
        /// frames zoom in.
        /// </summary>
        private double zoomFactor = -ZOOM_SPEED;
        double realMin;
        double realMax;
        double imagMin;
        double imagMax;
        int widthPx = Application.WidthInPx();
        int heightPx = Application.HeightInPx();
        double zoom;

        public Mandelbrot() {
            realMin = -2;
            realMax = 2;
            imagMin = -1.2;
            // Keeps the rectangle's height matched to the screen: with a real width of 4 and
            // aspect ratio 0.75, imagMax = -1.2 + 3 = 1.8.
            imagMax = imagMin + (realMax - realMin) * Application.activeApplication.aspectRatio;
            zoom = MAX_ZOOM;
        }

        public void SetEffect(int effectNumber) {
            if (effectNumber == 1) {
                // lastNr changes only here, so only the first call with 1 resets the zoom; later
                // calls with 1 leave the running animation untouched.
                if (effectNumber != lastNr) {
                    lastNr = effectNumber;
                    zoom = 0.000001;
                    zoomFactor = 0.9;
                }
            }
        }

        private void RenderModeBlenderDemo() {
            var time = Application.RunningTime() * 0.25;
            // time runs at a quarter of real time, so the mode flips every 4 seconds: ASCII while
            // time mod 2 is above 1, GDI otherwise.
            if (time % 2.0 > 1.0) {
                Application.SetActiveRenderMode(RenderMode.ASCII);
                return;
            } else {
                Application.SetActiveRenderMode(RenderMode.GDI);
            }

            var device = (GDIDevice)Application.ActiveDevice();
            // periodicT swings between 0 and 1 every 4 seconds; at 1 the zoom is (8, 12), at 0 it
            // is (2, 2), and stochastic is on in the lower half.
            var periodicT = (Math.Cos(time * Math.PI * 2.0) * 0.5) + 0.5;
            device.SetAsciiBlend(periodicT);
            device.SetZoom(
                (int)(periodicT * 6) + 2,
                (int)(periodicT * 10) + 2);

            if (periodicT > 0.5) {
                device.stochastic = false;
            } else {
                device.stochastic = true;
            }
        }

        public void Frame() {
            for(int xp = 0; xp < widthPx; xp += Application.BufferCellWidth()) {
                for(int yp = 0; yp < heightPx; yp += Application.BufferCellHeight()) {
                    ScreenPoint<int> currPoint = new ScreenPoint<int> {
                        x = xp,
                        y = yp,
                        u = ((double)xp) / widthPx,
                        v = ((double)yp) / heightPx
                    };
                    // Maps uv to the plane around the screen middle with width zoom; the center
                    // offset weight 1 - (zoom*0.1 - 1), clamped to [0,1], is full up to zoom 10,
                    // 0.5 at zoom 15 and 0 from zoom 20.
                    double[] c = new double[] { (currPoint.u - 0.5) * zoom - CENTER_X * Math.Min(Math.Max(0, 1.0 - (zoom * 0.1 - 1.0)), 1.0), (currPoint.v - 0.5) * zoom - CENTER_Y * Math.Min(Math.Max(0, 1.0 - (zoom * 0.1 - 1.0)), 1.0) };

                    int i = 0;
                    // z starts at c, which is one iteration from zero, so i counts the iterations
                    // after that.
                    double[] z = new double[] { c[0], c[1] };
                    for (; i < MAX_ITERATIONS; i++) {
                        double r = z[0] * z[0] - z[1] * z[1] + c[0];
                        double im = z[1] * z[0] + z[0] * z[1] + c[1];
                        // |z|² > 4 means |z| > 2; points that never escape leave i at
                        // MAX_ITERATIONS and get the dark gray.
                        if ((r * r + im * im) > 4) break;
                        z[0] = r;
                        z[1] = im;
                    }

                    ColorData color;
                    if (i == MAX_ITERATIONS) {
                        color = ColorData.FromRgb(0.1, 0.1, 0.1);
                    } else {
                        // hueBase rises by 1 every 60 iterations; value is its fractional part, so
                        // brightness ramps up and drops back every 60 iterations, e.g. i = 90
                        // gives 0.5.
                        double hueBase = (i / (double)60);
                        double hue = (Math.Sin(hueBase + Application.RunningTime() * (1.0 / 6.0))) * 6.0;

                        double sat = 0.5;
                        double value = (hueBase) % 1;

                        double[] rgb = ColorConversions.HSVtoRGB(hue, sat, value);
                        color = ColorData.FromRgb(
                            rgb[0],
                            rgb[1],
                            rgb[2]);
                    }

                    Application.ActiveDevice().DrawPoint(color, currPoint.x, currPoint.y);
                }
            }

            // Each frame multiplies zoom by 1 + DeltaTime·zoomFactor; at 60 fps with factor -0.6
            // it shrinks by 1% per frame.
            zoom += zoom * Application.DeltaTime() * zoomFactor;

            // Clamping and flipping the sign makes the zoom bounce between the limits; SetEffect's
            // 0.9 is replaced by ±ZOOM_SPEED at the first bounce.
            if (zoom < MIN_ZOOM || zoom > MAX_ZOOM) {
                zoom = Math.Min(Math.Max(zoom, MIN_ZOOM), MAX_ZOOM);

                if (zoomFactor < 0) {
                    zoomFactor = ZOOM_SPEED;
                } else {
                    zoomFactor = -ZOOM_SPEED;
                }
            }
        }

        public void HandleNoteEvent(object sender, string track) {
        }
    }
}
