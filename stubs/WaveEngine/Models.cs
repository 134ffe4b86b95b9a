// Stand-in for the engine's asset and export profile models: the members the viewer reads,
// under one base type so that one JSON asset description can hold any of them.
using System;
using System.Collections.Generic;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Profiles;

namespace WaveEngine.Framework.Models.Profiles
{
    public class ExportProfileModel
    {
        public string Name { get; set; }
    }

    public class ModelProfileModel : ExportProfileModel
    {
    }

    public class SoundProfileModel : ExportProfileModel
    {
    }

    public class SpriteSheetProfileModel : ExportProfileModel
    {
        public bool RequiresPowerOfTwo { get; set; }

        public bool ForceSquare { get; set; }
    }
}

namespace WaveEngine.Framework.Models.Assets
{
    public abstract class AssetModel
    {
        public List<ExportProfileModel> Profiles { get; set; } = new List<ExportProfileModel>();
    }

    public class TextureModel : AssetModel
    {
    }

    public class FontModel : AssetModel
    {
    }

    public class CubeMapModel : AssetModel
    {
    }

    public class SoundModel : AssetModel
    {
        public TimeSpan Duration { get; set; }
    }

    public class AnimationModel
    {
        public string Name { get; set; }

        public int StartFrame { get; set; }

        public int EndFrame { get; set; }
    }

    public class ModelAssetModel : AssetModel
    {
        public bool ExportAnimations { get; set; }

        public int NumFrames { get; set; }

        public float FramesPerSecond { get; set; } = 30;

        public List<AnimationModel> Animations { get; set; } = new List<AnimationModel>();
    }

    public class SpriteSheetModel : AssetModel
    {
        /// <summary>Null until the sheet has been packed once.</summary>
        public Dictionary<string, SpriteSheetResource> Resources { get; set; }

        public Dictionary<string, SpriteSheetAnimation> Animations { get; set; } = new Dictionary<string, SpriteSheetAnimation>();

        public bool Static { get; set; }

        public int MaxWidth { get; set; } = 2048;

        public int MaxHeight { get; set; } = 2048;

        public int Padding { get; set; }

        public bool KeepOrder { get; set; } = true;

        public int Status { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
