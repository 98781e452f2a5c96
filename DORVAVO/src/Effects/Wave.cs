/*
 * Plasma: three moving sine waves over u, v and u + v sum to a value in −3..3, which picks each
 * point's hue and brightness. There is only one look.
 */
using System;

namespace DORVAVO.Effects {
    class Wave : IEffect {
        public void SetEffect(int effectNumber) {
        }

        public void Frame() {
            double time = Application.RunningTime();
            Device device = Application.ActiveDevice();

            foreach (ScreenPoint<int> point in device.IterScreen()) {
                double wave = Math.Sin(point.u * 12.0 + time * 2.0) + Math.Sin(point.v * 9.0 - time * 1.5) + Math.Sin((point.u + point.v) * 7.0 + time);
                // A wave of −3 gives hue 0 and value 0.2, and a wave of 3 wraps to hue 0 with
                // value 1.0.
                double[] rgb = ColorConversions.HSVtoRGB((wave + 3.0) % 6.0, 0.8, 0.6 + wave / 7.5);
                device.DrawPoint(ColorData.FromRgb(rgb[0], rgb[1], rgb[2]), point.x, point.y);
            }
        }

        public void HandleNoteEvent(object sender, string track) {
        }
    }
}
