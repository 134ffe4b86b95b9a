// Stand-in for the engine's sprite sheet asset: read from the sheet file that the exporter writes
// (JSON: Texture, Width, Height, Sprites, Animations).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    public class SpriteSheetResource
    {
        public string Name { get; set; }

        public int Index { get; set; }

        public Rectangle Rectangle { get; set; }
    }

    public class SpriteSheetAnimation
    {
        public int First { get; set; }

        public int End { get; set; }

        public int FramesPerSecond { get; set; } = 30;

        [JsonIgnore]
        public int Length => this.End - this.First;
    }

    public class SpriteSheet
    {
        public SpriteSheet(string path)
        {
            var file = JsonConvert.DeserializeObject<SheetFile>(File.ReadAllText(path));
            this.Sprites = file.Sprites.OrderBy(s => s.Index).ToArray();
            this.SpriteDictionary = this.Sprites.ToDictionary(s => s.Name);
            this.SpriteAnimations = file.Animations ?? new Dictionary<string, SpriteSheetAnimation>();
            string texturePath = Path.Combine(Path.GetDirectoryName(path), file.Texture ?? string.Empty);
            this.Texture = File.Exists(texturePath) ? new Texture2D(texturePath) : null;
        }

        public Texture2D Texture { get; private set; }

        public SpriteSheetResource[] Sprites { get; private set; }

        public Dictionary<string, SpriteSheetResource> SpriteDictionary { get; private set; }

        public Dictionary<string, SpriteSheetAnimation> SpriteAnimations { get; private set; }

        private class SheetFile
        {
            public string Texture { get; set; }

            public List<SpriteSheetResource> Sprites { get; set; } = new List<SpriteSheetResource>();

            public Dictionary<string, SpriteSheetAnimation> Animations { get; set; }
        }
    }
}
