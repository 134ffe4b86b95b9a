// Working replacement for the editor exporter's result types and its TexturePacker XML model.
using System.Collections.Generic;
using System.Xml.Serialization;
using WaveEngine.Framework.Models.Assets;

namespace WaveEditor.Exporter.Utils
{
    public class ExportResult
    {
        public bool Success { get; set; }

        public AssetInfo AssetInfo { get; set; }

        public List<ExportOutput> Outputs { get; set; } = new List<ExportOutput>();

        public string Error { get; set; }
    }

    public class AssetInfo
    {
        public AssetModel Asset { get; set; }

        /// <summary>
        /// Path of the asset description file.
        /// </summary>
        public string Path { get; set; }
    }

    public class ExportOutput
    {
        public string Path { get; set; }
    }

    /// <summary>
    /// TexturePacker's generic XML: &lt;TextureAtlas imagePath width height&gt; with
    /// &lt;sprite n x y w h/&gt; children.
    /// </summary>
    [XmlRoot("TextureAtlas")]
    public class TexturePackerModel
    {
        [XmlAttribute("imagePath")]
        public string ImagePath { get; set; }

        [XmlAttribute("width")]
        public int Width { get; set; }

        [XmlAttribute("height")]
        public int Height { get; set; }

        [XmlElement("sprite")]
        public List<TexturePackerSprite> Sprites { get; set; } = new List<TexturePackerSprite>();
    }

    public class TexturePackerSprite
    {
        [XmlAttribute("n")]
        public string Name { get; set; }

        [XmlAttribute("x")]
        public int X { get; set; }

        [XmlAttribute("y")]
        public int Y { get; set; }

        [XmlAttribute("w")]
        public int Width { get; set; }

        [XmlAttribute("h")]
        public int Height { get; set; }
    }
}
