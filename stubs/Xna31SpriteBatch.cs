// Stand-in for the XNA 3.1 sprite batch members that MonoGame (the XNA 4 API) does not have:
// SpriteBlendMode, SaveStateMode, SpriteBatch.Begin(SpriteBlendMode) and
// SpriteBatch.Begin(SpriteBlendMode, SpriteSortMode, SaveStateMode).
// They hand on to MonoGame's SpriteBatch.Begin(SpriteSortMode, BlendState); XNA 3.1 blended
// colours without premultiplied alpha, so AlphaBlend is BlendState.NonPremultiplied.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }

    public enum SaveStateMode { None, SaveState }

    public static class Xna31SpriteBatch
    {
        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, ToBlendState(blendMode));
        }

        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            spriteBatch.Begin(sortMode, ToBlendState(blendMode));
        }

        static BlendState ToBlendState(SpriteBlendMode blendMode)
        {
            switch (blendMode)
            {
                case SpriteBlendMode.Additive:
                    return BlendState.Additive;
                case SpriteBlendMode.None:
                    return BlendState.Opaque;
                default:
                    return BlendState.NonPremultiplied;
            }
        }
    }
}
