/*
 * Gives one particle's looping position and color at a given time, its life repeating every
 * lifeSpan seconds shifted by lifeOffset.
 */
using System;
using System.Linq;

namespace DORVAVO.Effects {
    struct Particle {
        public Vector3 startPosition;

        public Vector3 velocityStart;
        public Vector3 velocityEnd;

        public Vector3 acceleration;

        public double lifeSpan;
        public double lifeOffset;

        public Vector3 colorStart;
        public Vector3 colorEnd;

        public void SetEffect(int effectNumber) {
            
        }

        public void Update(double time, out Vector3 position, out ColorData color) {
            // Wraps time into [0, lifeSpan) for non-negative input; a zero lifeSpan gives NaN.
            double localTime = (time + lifeOffset) % lifeSpan;
            double localAlpha = localTime / lifeSpan;
            // Velocity moves from start toward end but reaches only their midpoint at alpha 1.
            Vector3 localVelocity = (((velocityEnd - velocityStart) * localAlpha) * 0.5) + velocityStart;

            localVelocity += acceleration * localTime;
            
            position = startPosition + localVelocity * localTime;

            Vector3 rgb = ((colorEnd - colorStart) * localAlpha) + colorStart;
            // Components are clamped to [0,1] because colorStart may hold values above 1.
            double r = Math.Min(Math.Max(rgb.x, 0), 1);
            double g = Math.Min(Math.Max(rgb.y, 0), 1);
            double b = Math.Min(Math.Max(rgb.z, 0), 1);
            color = ColorData.FromRgb(r, g, b);
        }
    }
}
