/*
 * Effects pick a numbered look, draw frames and receive note events.
 */
namespace DORVAVO.Effects {
    interface IEffect {
        void SetEffect(int effectNumber);
        void Frame();
        void HandleNoteEvent(object sender, string track);
    }
}
