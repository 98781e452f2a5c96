/*
 * Loads four bitmaps from Assets when constructed and each frame draws one at full size in the
 * top-left corner, advancing every 5 seconds and cycling.
 */
using System.Drawing;

namespace DORVAVO.Effects {
    class TwoDeeArt : IEffect {
        private Bitmap[] artBMPs;
        public TwoDeeArt() {
            artBMPs = new Bitmap[] {
                    new Bitmap("Assets\\octo.bmp"),
                    new Bitmap("Assets\\snake.bmp"),
                    new Bitmap("Assets\\squid.bmp"),
                    new Bitmap("Assets\\oni.bmp")
                    };
        }

        public void SetEffect(int effectNumber) {
        }
        public void Frame() {
            // 0.2 × time changes the index every 5 seconds; the modulo returns to the first image
            // after 20 seconds.
            int bmpIndex = (int)((Application.RunningTime() * 0.2) % (artBMPs.Length));
            Application.ActiveDevice().DrawImage(artBMPs[bmpIndex], 0, 0, artBMPs[bmpIndex].Width, artBMPs[bmpIndex].Height);
        }

        public void HandleNoteEvent(object sender, string track) {
        }
    }
}
