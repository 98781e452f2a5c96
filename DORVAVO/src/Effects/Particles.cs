/*
 * Builds 100 particles on random directions and radii around a point 5 units toward negative y,
 * all sharing gravity, a one-second life and a fade from clamped white to red. Each Frame clears
 * to black, asks every particle for its state at the running time, projects it with a perspective
 * divide and draws a 4×4 square.
 */
using System;
using System.Linq;

namespace DORVAVO.Effects {
    class Particles : IEffect {
        Particle[] particles;

        public void SetEffect(int effectNumber) {
            
        }

        public Particles() {
            particles = new Particle[100];
            Random random = new Random();
            Vector3 gravity = new Vector3(0, 9.81, 0);
            Vector3 colStart = new Vector3(3, 2.5, 1);
            Vector3 colEnd = new Vector3(1, 0, 0);

            for (int i = 0; i < particles.Length; i++) {
                // With azimuth X and angle ρ, Sx² + Sz² + Sw² = sin²ρ + cos²ρ = 1, so (Sx, Sz, Sw)
                // is a unit direction.
                double rndDoX = random.NextDouble() * Math.PI * 2.0;

                double halfLat = random.NextDouble() * Math.PI;
                double rndDoRho = Math.Sin(halfLat) * Math.PI * 2.0;
                
                double rndDoSy = Math.Sin(rndDoRho);
                double rndDoSx = Math.Cos(rndDoX) * rndDoSy;
                double rndDoSz = Math.Sin(rndDoX) * rndDoSy;
                double rndDoSw = Math.Cos(rndDoRho);

                // The cube root spreads radii through the ball's volume; the 0.1 floor keeps every
                // start position nonzero for Normalized.
                double rndPr = Math.Max(0.1, (Math.Pow(random.NextDouble(), 1.0/3.0)));
                particles[i].startPosition = new Vector3(1 * rndPr * rndDoSx, 1 * rndPr * rndDoSz, 1 * rndPr * rndDoSw);
                // Outward speed starts at 2 and ends at 0.5 before the offsets below are applied.
                particles[i].velocityStart = particles[i].startPosition.Normalized() * 2;
                particles[i].velocityEnd = particles[i].startPosition.Normalized() * 0.5;

                // Negative y maps toward the top of the screen, while gravity pulls along positive
                // y.
                particles[i].startPosition -= new Vector3(0, 5, 0);
                particles[i].velocityStart -= new Vector3(0, 2, 0);
                particles[i].velocityEnd -= new Vector3(0, 0, 0);
                particles[i].acceleration = gravity;
                particles[i].lifeSpan = 1.0;
                // Offsets stay within a quarter of the one-second life, so particles restart in a
                // loose wave.
                particles[i].lifeOffset = random.NextDouble() * 0.25;
                particles[i].colorStart = colStart;
                particles[i].colorEnd = colEnd;
            }
        }

        public void Frame() {
            double globalTime = Application.RunningTime();
            int width = Application.ActiveDevice().widthInPx;
            int height = Application.ActiveDevice().heightInPx;

            Application.activeApplication.activeDevice.FillRect(ColorData.FromArgb(255, 0, 0, 0), 0, 0, width, height);
            for (int i = 0; i < particles.Length; i++) {
                Vector3 position;
                ColorData color;
                particles[i].Update(globalTime, out position, out color);
                
                // Divides by depth with the viewpoint 10 units behind z = 0; x = 2 at z = 0 gives
                // xScr 0.2, which lands 60% across the width.
                double xScr = ((position.x) / (position.z + 10));
                double yScr = ((position.y) / (position.z + 10));

                int x = (int) (((xScr) * 0.5 + 0.5) * width);
                int y = (int) (((yScr) * 0.5 + 0.5) * height);

                Application.activeApplication.activeDevice.FillRect(color, x - 2, y - 2, 4, 4);
            }
        }

        public void HandleNoteEvent(object sender, string track) {
        }
    }
}
