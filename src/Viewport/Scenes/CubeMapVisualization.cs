/*
 * Bit flags for cube map display; Sphere and Skybox can be combined.
 */
using System;

namespace WaveAssetViewer.Viewport.Scenes
{
    [Flags]
    public enum CubeMapVisualization
    {
        Sphere = 0x1,
        Skybox = 0x2,
    }
}
