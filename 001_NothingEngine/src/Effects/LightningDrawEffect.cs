/*
 * Wraps the lightning shader asset as an Effect with typed properties for its world, view and
 * projection matrices, start and end colors and falloff power. The constructor loads the asset
 * through the game's content manager, looks each parameter up once by name and selects Technique1,
 * so the shader must declare all of those names.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace NothingEngine.Effects
{
    public class LightningDrawEffect : Effect
    {
        private const string EffectAsset = @"Shaders\LightningDraw";
        EffectParameter worldParam, viewParam, projectionParam, startColor, endColor, fallOffPower;

        public LightningDrawEffect()
            : base(Component.Game.Content.Load<Effect>(EffectAsset))
        {
            // The handles are cached here so the properties below need no name lookups on each
            // access.
            worldParam = Parameters["World"];
            viewParam = Parameters["View"];
            projectionParam = Parameters["Projection"];
            startColor = Parameters["StartColor"];
            endColor = Parameters["EndColor"];
            fallOffPower = Parameters["FallOffPower"];

            CurrentTechnique = Techniques["Technique1"];
        }

        public Matrix World
        {
            get { return worldParam.GetValueMatrix(); }
            set { worldParam.SetValue(value); }
        }
        public Matrix View
        {
            get { return viewParam.GetValueMatrix(); }
            set { viewParam.SetValue(value); }
        }
        public Matrix Projection
        {
            get { return projectionParam.GetValueMatrix(); }
            set { projectionParam.SetValue(value); }
        }
        /// <summary>
        /// Colors travel to the shader as Vector3, so alpha is not sent; reading one back gives a
        /// fully opaque color.
        /// </summary>
        public Color StartColor
        {
            get { return new Color(startColor.GetValueVector3()); }
            set { startColor.SetValue(value.ToVector3()); }
        }
        public Color EndColor
        {
            get { return new Color(endColor.GetValueVector3()); }
            set { endColor.SetValue(value.ToVector3()); }
        }
        public float FallOffPower
        {
            get { return fallOffPower.GetValueSingle(); }
            set { fallOffPower.SetValue(value); }
        }
    }
}
