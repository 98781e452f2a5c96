/*
 * Drops 150 balls under gravity onto pegs made of the logo's pixels, laid out and tested through
 * LogoGenerator's Placement and LogoPixel. Each frame clears the device to black and draws the
 * pegs in dark blue, but only in look 0. It then steps every ball: a step that would enter a peg
 * is refused, and the ball bounces instead. Balls leaving the sides or bottom are dropped again at
 * random between the top of the screen and the logo, and look 1 colours each ball by its index.
 */
using System;

namespace DORVAVO.Effects {
    class LogoPachinko : IEffect {
        private const int BALL_COUNT = 150;
        private const double GRAVITY = 400; // px per second per second
        private int effectNr = 0;
        private Random random = new Random();
        private double[] ballX = new double[BALL_COUNT], ballY = new double[BALL_COUNT];
        private double[] speedX = new double[BALL_COUNT], speedY = new double[BALL_COUNT];
        int widthPx = Application.WidthInPx();
        int heightPx = Application.HeightInPx();
        // the pegs are the logo's pixels, laid out as LogoGenerator lays them out
        int block, left, top;

        public LogoPachinko() {
            LogoGenerator.Placement(out block, out left, out top);
            for (int i = 0; i < BALL_COUNT; i++) {
                Drop(i);
            }
        }

        private void Drop(int i) {
            ballX[i] = 2 + random.NextDouble() * (widthPx - 4);
            ballY[i] = 2 + random.NextDouble() * top;
            speedX[i] = 0;
            speedY[i] = 0;
        }

        private bool Peg(double x, double y) {
            // Floor rather than an int cast: 2 px left of the logo with 5 px blocks, (−2) / 5
            // floors to −1, which is off the grid, whereas truncation gives 0 and a false peg.
            return LogoGenerator.LogoPixel((int)Math.Floor((x - left) / block), (int)Math.Floor((y - top) / block));
        }

        public void SetEffect(int effectNumber) {
            effectNr = effectNumber;
        }

        public void Frame() {
            // Capped at 0.05 s so that one slow frame cannot add a large burst of gravity and
            // carry balls far in a single step.
            double deltaTime = Math.Min(Application.DeltaTime(), 0.05);
            Device device = Application.ActiveDevice();
            device.FillRect(ColorData.FromRgb(0, 0, 0), 0, 0, widthPx, heightPx);

            if (effectNr == 0) {
                for (int y = 0; y < LogoGenerator.LOGO_HEIGHT; y++) {
                    for (int x = 0; x < LogoGenerator.LOGO_WIDTH; x++) {
                        if (LogoGenerator.LogoPixel(x, y)) {
                            device.FillRect(ColorData.FromRgb(0.1, 0.1, 0.35), left + x * block, top + y * block, block, block);
                        }
                    }
                }
            }

            for (int i = 0; i < BALL_COUNT; i++) {
                speedY[i] += GRAVITY * deltaTime;
                double nextX = ballX[i] + speedX[i] * deltaTime, nextY = ballY[i] + speedY[i] * deltaTime;
                // If a purely vertical move would also land in a peg, the hit is from above or
                // below, and the vertical speed flips at half size. Otherwise the horizontal speed
                // flips. Either way the ball keeps its position this frame.
                if (Peg(nextX, nextY)) { // bounce off the peg, a little to either side
                    if (Peg(ballX[i], nextY)) {
                        speedY[i] *= -0.5;
                    } else {
                        speedX[i] *= -0.5;
                    }
                    // Adds a sideways kick of up to ±4 blocks a second, for example ±20 px/s with
                    // 5 px blocks.
                    speedX[i] += (random.NextDouble() - 0.5) * block * 8;
                } else {
                    ballX[i] = nextX;
                    ballY[i] = nextY;
                }
                if (ballX[i] < 2 || ballX[i] > widthPx - 3 || ballY[i] > heightPx - 3) {
                    Drop(i);
                }

                ColorData color;
                if (effectNr == 1) { // the outro: coloured balls, no pegs shown
                    // Hue runs from 0 to 6 across the balls, so ball 75 gets hue 3.
                    double[] rgb = ColorConversions.HSVtoRGB(i * 6.0 / BALL_COUNT, 1.0, 1.0);
                    color = ColorData.FromRgb(rgb[0], rgb[1], rgb[2]);
                } else {
                    color = ColorData.FromRgb(1.0, 1.0, 1.0);
                }
                device.FillRect(color, (int)ballX[i] - 1, (int)ballY[i] - 1, 3, 3);
            }
        }

        public void HandleNoteEvent(object sender, string track) {
        }
    }
}
