/*
 * An AlphaLayer whose device setup sets the cull mode to cull counterclockwise-wound faces.
 */
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;

namespace WaveAssetViewer.Viewport.Layers
{
    public class TextureLayer : AlphaLayer
    {
        public TextureLayer(RenderManager renderManager)
            : base(renderManager)
        {
        }

        protected override void SetDevice()
        {
            // Base SetDevice is not called, so the cull mode is the only state this layer sets.
            this.renderState.CullMode = CullMode.CullCounterClockwiseFace;
        }
    }
}
