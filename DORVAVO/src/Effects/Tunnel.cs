/*
 * Draws a tunnel by mapping each screen point to its angle around the centre and to a depth of 0.3
 * over its distance, both scrolling with time. Look 1 textures these with crossed sine bands, and
 * any other look with a checkerboard. Hue follows depth, and brightness fades toward the centre.
 */
using System;

namespace DORVAVO.Effects {
    class Tunnel : IEffect {
        private int effectNr = 0;

        public void SetEffect(int effectNumber) {
            effectNr = effectNumber;
        }

        public void Frame() {
            double time = Application.RunningTime();
            double aspectRatio = Application.AspectRatio();
            Device device = Application.ActiveDevice();

            foreach (ScreenPoint<int> point in device.IterScreen()) {
                double dx = point.u - 0.5, dy = (point.v - 0.5) * aspectRatio;
                // The small offset keeps the exact centre from dividing by zero below.
                double distance = Math.Sqrt(dx * dx + dy * dy) + 0.0001;
                // texture coordinates: around the tunnel and into it, scrolled by time
                double around = Math.Atan2(dy, dx) / (Math.PI * 2.0) + 0.5 + time * 0.05;
                double depth = 0.3 / distance + time;

                double pattern, saturation;
                if (effectNr == 1) { // crossed diagonal bands
                    pattern = Math.Abs(Math.Sin((around * 16.0 + depth * 2.0) * Math.PI) * Math.Sin((around * 16.0 - depth * 2.0) * Math.PI));
                    saturation = 0.3;
                } else { // checkerboard
                    // Sixteen cells around and four per depth unit. The low bit of the XOR
                    // alternates between neighbouring cells, so 8 ^ 4 = 12 gives full brightness.
                    pattern = (((int)(around * 16.0) ^ (int)(depth * 4.0)) & 1) == 0 ? 1.0 : 0.35;
                    saturation = 0.8;
                }
                double[] rgb = ColorConversions.HSVtoRGB((depth * 0.5) % 6.0, saturation, pattern * Math.Min(1.0, distance * 2.5));
                device.DrawPoint(ColorData.FromRgb(rgb[0], rgb[1], rgb[2]), point.x, point.y);
            }
        }

        public void HandleNoteEvent(object sender, string track) {
        }
    }
}
