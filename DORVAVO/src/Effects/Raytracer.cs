/*
 * Ray-traces one sphere of radius 0.35 at z = 2, seen from an eye at the origin, for every screen
 * point. The light direction circles over time. Rays that miss get a dark blue gradient down the
 * screen, and hits get diffuse shading.
 */
using System;

namespace DORVAVO.Effects {
    class Raytracer : IEffect {
        private const double RADIUS = 0.35;
        private Vector3 center = new Vector3(0, 0, 2);

        public void SetEffect(int effectNumber) {
        }

        public void Frame() {
            double time = Application.RunningTime();
            double aspectRatio = Application.AspectRatio();
            Device device = Application.ActiveDevice();
            Vector3 toLight = new Vector3(Math.Cos(time), Math.Sin(time * 0.7), -1).Normalized();

            foreach (ScreenPoint<int> point in device.IterScreen()) {
                // a ray from the eye through the point on the screen at z = 1, against the sphere
                Vector3 ray = new Vector3(point.u - 0.5, (point.v - 0.5) * aspectRatio, 1).Normalized();
                double along = ray.x * center.x + ray.y * center.y + ray.z * center.z;
                // The ray has unit length, so hits lie at along ± √discriminant. For the centre
                // ray, along = 2 and discriminant = 4 − 4 + 0.1225, which gives a hit at 1.65.
                double discriminant = along * along - (center.x * center.x + center.y * center.y + center.z * center.z) + RADIUS * RADIUS;

                ColorData color;
                if (discriminant < 0) {
                    color = ColorData.FromRgb(0.0, 0.0, 0.15 + point.v * 0.3);
                } else {
                    // The nearer root is the visible surface. Its point minus the centre gives the
                    // normal, (0, 0, −1) for the centre ray.
                    Vector3 normal = (ray * (along - Math.Sqrt(discriminant)) - center).Normalized();
                    double diffuse = Math.Max(0, normal.x * toLight.x + normal.y * toLight.y + normal.z * toLight.z);
                    color = ColorData.FromRgb(0.1 + diffuse * 0.9, 0.1 + diffuse * 0.5, 0.1 + diffuse * 0.1);
                }
                device.DrawPoint(color, point.x, point.y);
            }
        }

        public void HandleNoteEvent(object sender, string track) {
        }
    }
}
