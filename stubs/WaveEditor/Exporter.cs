// Working replacement for the editor's asset exporter: turns an asset description into output files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using WaveEditor.Exporter.Helpers;
using WaveEditor.Exporter.Preprocessor;
using WaveEditor.Exporter.Utils;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Sound;

namespace WaveEditor.Exporter
{
    /// <summary>
    /// Exports an asset to a folder of the system temp folder. The source is the file beside the
    /// description with the same name and another extension, or, for sprite sheets and cube maps,
    /// the folder of that name.
    /// </summary>
    public static class AssetExporter
    {
        public static ExportResult Export(AssetModel asset, string assetPath)
        {
            var result = new ExportResult();
            try
            {
                assetPath = Path.GetFullPath(assetPath);
                string name = Path.GetFileNameWithoutExtension(assetPath);
                string sourceFolder = Path.Combine(Path.GetDirectoryName(assetPath), name);
                string outputFolder = Path.Combine(Path.GetTempPath(), "WaveAssetViewer", name);
                Directory.CreateDirectory(outputFolder);

                List<string> outputs;
                if (asset is SpriteSheetModel spriteSheet)
                {
                    outputs = ExportSpriteSheet(spriteSheet, sourceFolder, outputFolder, name);
                }
                else if (asset is CubeMapModel)
                {
                    if (!Directory.Exists(sourceFolder))
                    {
                        throw new DirectoryNotFoundException(string.Format("Cube map folder '{0}' not found.", sourceFolder));
                    }

                    outputs = new List<string> { sourceFolder };
                }
                else
                {
                    outputs = ExportFile(asset, FindSourceFile(assetPath, name), outputFolder, name);
                }

                result.Outputs = outputs.Select(path => new ExportOutput { Path = path }).ToList();
                result.AssetInfo = new AssetInfo { Asset = asset, Path = assetPath };
                result.Success = true;
            }
            catch (Exception e)
            {
                result.Outputs.Clear();
                result.Error = e.Message;
            }

            return result;
        }

        private static string FindSourceFile(string assetPath, string name)
        {
            string source = Directory.GetFiles(Path.GetDirectoryName(assetPath), name + ".*")
                .Where(f => Path.GetFileNameWithoutExtension(f) == name && Path.GetFullPath(f) != assetPath)
                .OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault();
            if (source == null)
            {
                throw new FileNotFoundException(string.Format("No source file '{0}.*' beside the asset description.", name));
            }

            return source;
        }

        private static List<string> ExportFile(AssetModel asset, string source, string outputFolder, string name)
        {
            string copy = Path.Combine(outputFolder, Path.GetFileName(source));
            switch (asset)
            {
                case TextureModel _:
                    // The image is read and written anew, so a file that is no image fails here.
                    string texture = Path.Combine(outputFolder, name + ".png");
                    using (var image = new Bitmap(source))
                    {
                        image.Save(texture, ImageFormat.Png);
                    }

                    return new List<string> { texture };

                case SoundModel sound:
                    File.Copy(source, copy, true);
                    if (sound.Duration == TimeSpan.Zero)
                    {
                        sound.Duration = new SoundInfo(copy).Duration;
                    }

                    return new List<string> { copy };

                case ModelAssetModel model:
                    File.Copy(source, copy, true);
                    var outputs = new List<string> { copy };
                    if (model.ExportAnimations)
                    {
                        string animation = Path.Combine(outputFolder, name + ".animation");
                        File.WriteAllText(animation, JsonConvert.SerializeObject(
                            new { model.FramesPerSecond, model.NumFrames, model.Animations },
                            Formatting.Indented));
                        outputs.Add(animation);
                    }

                    return outputs;

                case FontModel _:
                    string png = Path.Combine(outputFolder, name + ".png");
                    FontAtlas.Render(source, png);
                    return new List<string> { png };

                default:
                    throw new NotSupportedException(string.Format("Assets of type {0} can't be exported.", asset?.GetType().Name ?? "null"));
            }
        }

        /// <summary>
        /// Draws every sprite at its rectangle into name.png and writes name.spritesheet (JSON:
        /// Texture, Width, Height, Sprites by Index, Animations). Sprites with no image are left
        /// blank.
        /// </summary>
        private static List<string> ExportSpriteSheet(SpriteSheetModel asset, string sourceFolder, string outputFolder, string name)
        {
            if (!Directory.Exists(sourceFolder))
            {
                throw new DirectoryNotFoundException(string.Format("Sprite folder '{0}' not found.", sourceFolder));
            }

            if (asset.Resources == null)
            {
                throw new InvalidOperationException("The sprite sheet is not packed.");
            }

            var sprites = asset.Resources.Values.OrderBy(r => r.Index).ToList();
            int width = asset.Width;
            int height = asset.Height;
            if (width == 0 || height == 0)
            {
                width = sprites.Select(s => s.Rectangle.X + s.Rectangle.Width).DefaultIfEmpty(0).Max();
                height = sprites.Select(s => s.Rectangle.Y + s.Rectangle.Height).DefaultIfEmpty(0).Max();
            }

            width = Math.Max(1, width);
            height = Math.Max(1, height);

            // A sheet without sprites has no texture.
            string texture = sprites.Count > 0 ? name + ".png" : null;
            string sheetPath = Path.Combine(outputFolder, name + ".spritesheet");
            var outputs = new List<string> { sheetPath };
            if (texture != null)
            {
                outputs.Add(Path.Combine(outputFolder, texture));
                DrawSheet(sprites, sourceFolder, width, height, outputs[1]);
            }

            var sheetFile = new
            {
                Texture = texture,
                Width = width,
                Height = height,
                Sprites = sprites.Select(s => new { s.Name, s.Index, Rectangle = new { s.Rectangle.X, s.Rectangle.Y, s.Rectangle.Width, s.Rectangle.Height } }),
                asset.Animations,
            };
            File.WriteAllText(sheetPath, JsonConvert.SerializeObject(sheetFile, Formatting.Indented));
            return outputs;
        }

        private static void DrawSheet(List<WaveEngine.Framework.Graphics.SpriteSheetResource> sprites, string sourceFolder, int width, int height, string texturePath)
        {
            using (var sheet = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (var graphics = Graphics.FromImage(sheet))
                {
                    graphics.Clear(Color.Transparent);
                    graphics.CompositingMode = CompositingMode.SourceCopy;
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    graphics.PixelOffsetMode = PixelOffsetMode.Half;
                    foreach (var sprite in sprites)
                    {
                        string file = Directory.GetFiles(sourceFolder, sprite.Name + ".*")
                            .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == sprite.Name
                                && TexturePreprocessor.TextureExtension.Contains(Path.GetExtension(f).ToLowerInvariant()));
                        if (file == null)
                        {
                            continue;
                        }

                        var r = sprite.Rectangle;
                        using (var image = Image.FromFile(file))
                        {
                            graphics.DrawImage(
                                image,
                                new Rectangle(r.X, r.Y, r.Width, r.Height),
                                new Rectangle(0, 0, r.Width, r.Height),
                                GraphicsUnit.Pixel);
                        }
                    }
                }

                sheet.Save(texturePath, ImageFormat.Png);
            }
        }
    }
}

namespace WaveEditor.Exporter.Preprocessor
{
    public static class TexturePreprocessor
    {
        /// <summary>
        /// The image extensions, lower case with their dot.
        /// </summary>
        public static readonly List<string> TextureExtension = new List<string> { ".png", ".jpg", ".jpeg", ".bmp" };
    }
}

namespace WaveEditor.Exporter.Helpers
{
    /// <summary>
    /// Renders a font's glyph atlas.
    /// </summary>
    public static class FontAtlas
    {
        private const int PixelSize = 32;
        private const int AtlasWidth = 512;

        /// <summary>
        /// Draws printable ASCII (32..126) from the font file, white on transparent, in rows, into
        /// a PNG.
        /// </summary>
        public static void Render(string fontPath, string pngPath)
        {
            using (var collection = new PrivateFontCollection())
            {
                collection.AddFontFile(fontPath);
                if (collection.Families.Length == 0)
                {
                    throw new InvalidDataException(string.Format("'{0}' holds no font.", fontPath));
                }

                // Mono's libgdiplus can't measure or size a font of a private collection, so there
                // the file is added to fontconfig and the family is looked up by name.
                var family = collection.Families[0];
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    FcConfigAppFontAddFile(IntPtr.Zero, Path.GetFullPath(fontPath));
                    family = new FontFamily(family.Name);
                }

                using (var font = new Font(family, PixelSize, ReadStyle(fontPath), GraphicsUnit.Pixel))
                using (var format = (StringFormat)StringFormat.GenericTypographic.Clone())
                {
                    format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                    var glyphs = Enumerable.Range(32, 95).Select(c => ((char)c).ToString()).ToList();
                    var positions = new List<Point>();
                    int lineHeight;
                    int atlasHeight;
                    using (var measure = new Bitmap(1, 1))
                    using (var graphics = Graphics.FromImage(measure))
                    {
                        lineHeight = (int)Math.Ceiling(font.GetHeight(graphics));
                        int x = 0, y = 0;
                        foreach (string glyph in glyphs)
                        {
                            int glyphWidth = (int)Math.Ceiling(graphics.MeasureString(glyph, font, PointF.Empty, format).Width) + 2;
                            if (x + glyphWidth > AtlasWidth)
                            {
                                x = 0;
                                y += lineHeight;
                            }

                            positions.Add(new Point(x, y));
                            x += glyphWidth;
                        }

                        atlasHeight = y + lineHeight;
                    }

                    using (var atlas = new Bitmap(AtlasWidth, atlasHeight, PixelFormat.Format32bppArgb))
                    {
                        using (var graphics = Graphics.FromImage(atlas))
                        using (var brush = new SolidBrush(Color.White))
                        {
                            graphics.Clear(Color.Transparent);
                            graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                            for (int i = 0; i < glyphs.Count; i++)
                            {
                                graphics.DrawString(glyphs[i], font, brush, positions[i].X + 1, positions[i].Y, format);
                            }
                        }

                        atlas.Save(pngPath, ImageFormat.Png);
                    }
                }
            }
        }

        /// <summary>
        /// The style that the font file holds: bold and italic are bits 0 and 1 of the macStyle of
        /// its 'head' table, as in FontStyle. A family looked up by name answers for all its files.
        /// </summary>
        private static FontStyle ReadStyle(string fontPath)
        {
            byte[] data = File.ReadAllBytes(fontPath);
            int tables = (data[4] << 8) | data[5];
            for (int record = 12; record < 12 + (16 * tables); record += 16)
            {
                if (System.Text.Encoding.ASCII.GetString(data, record, 4) == "head")
                {
                    int head = (data[record + 8] << 24) | (data[record + 9] << 16) | (data[record + 10] << 8) | data[record + 11];
                    return (FontStyle)(data[head + 45] & 3);
                }
            }

            return FontStyle.Regular;
        }

        [DllImport("libfontconfig.so.1")]
        private static extern int FcConfigAppFontAddFile(IntPtr config, string file);
    }
}
