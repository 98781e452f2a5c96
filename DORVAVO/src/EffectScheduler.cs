namespace DORVAVO
{
    using System.Collections.Generic;
    using DORVAVO.Effects;


    /// <summary>
    /// Keeps the registered effects and runs the enabled ones every frame, in the order they were registered
    /// </summary>
    class EffectScheduler
    {
        /// <summary>
        /// effects and enabled are parallel lists, and an effect's index is its registration
        /// position.
        /// </summary>
        List<IEffect> effects = new List<IEffect>();
        List<bool> enabled = new List<bool>();

        public void RegisterEffect(IEffect effect)
        {
            effects.Add(effect);
            // New effects start disabled.
            enabled.Add(false);
        }

        public void EnableEffect(int index)
        {
            // index must be one already registered, or the list throws
            // ArgumentOutOfRangeException.
            enabled[index] = true;
        }

        public void DisableEffect(int index)
        {
            enabled[index] = false;
        }

        public void Frame()
        {
            for (int i = 0; i < effects.Count; ++i)
            {
                if (enabled[i])
                {
                    effects[i].Frame();
                }
            }
        }
    }
}
