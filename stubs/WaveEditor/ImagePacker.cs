// Working replacement for the editor's sprite sheet packer: a shelf packer over the images' pixel sizes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.Exporter.Utils
{
    public class ImagePacker
    {
        /// <summary>Status when every sprite was placed.</summary>
        private const int Success = 0;

        /// <summary>Status when the sprites don't fit in the maximum size.</summary>
        private const int DoesNotFit = 1;

        /// <summary>Status when an image file can't be read.</summary>
        private const int UnreadableFile = 2;

        /// <summary>
        /// Places the images in rows ("shelves"), <paramref name="padding"/> pixels apart. The
        /// resources are named after the files without extension and inserted in placement order,
        /// which is also their Index. Files whose name repeats one already placed are skipped.
        /// </summary>
        /// <returns>0 on success; otherwise non-zero with null resources and a 0x0 size.</returns>
        public int Pack(
            List<string> files,
            bool powerOfTwo,
            bool square,
            int maxWidth,
            int maxHeight,
            int padding,
            bool keepOrder,
            out Dictionary<string, SpriteSheetResource> resources,
            out int width,
            out int height)
        {
            resources = null;
            width = 0;
            height = 0;
            padding = Math.Max(0, padding);

            var sprites = new List<Sprite>();
            var names = new HashSet<string>();
            foreach (string file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (!names.Add(name))
                {
                    continue;
                }

                try
                {
                    var image = new Texture2D(file);
                    sprites.Add(new Sprite { Name = name, Width = image.Width, Height = image.Height });
                }
                catch (Exception)
                {
                    return UnreadableFile;
                }
            }

            if (!keepOrder)
            {
                sprites = sprites.OrderByDescending(s => s.Height).ThenByDescending(s => s.Width * s.Height).ToList();
            }

            if (sprites.Count > 0)
            {
                // Starts near a square layout and widens the rows until the height fits.
                long area = sprites.Sum(s => (long)(s.Width + padding) * (s.Height + padding));
                int limit = Math.Max(sprites.Max(s => s.Width), (int)Math.Ceiling(Math.Sqrt(area)));
                limit = Math.Min(limit, maxWidth);
                while (true)
                {
                    Place(sprites, limit, padding, out width, out height);
                    if (width <= maxWidth && height <= maxHeight)
                    {
                        break;
                    }

                    if (limit >= maxWidth)
                    {
                        width = height = 0;
                        return DoesNotFit;
                    }

                    limit = (int)Math.Min(maxWidth, limit * 2L);
                }

                if (powerOfTwo)
                {
                    width = NextPowerOfTwo(width);
                    height = NextPowerOfTwo(height);
                }

                if (square)
                {
                    width = height = Math.Max(width, height);
                }

                if (width > maxWidth || height > maxHeight)
                {
                    width = height = 0;
                    return DoesNotFit;
                }
            }

            resources = new Dictionary<string, SpriteSheetResource>();
            int index = 0;
            foreach (var sprite in sprites)
            {
                resources.Add(sprite.Name, new SpriteSheetResource
                {
                    Name = sprite.Name,
                    Index = index++,
                    Rectangle = new Rectangle(sprite.X, sprite.Y, sprite.Width, sprite.Height),
                });
            }

            return Success;
        }

        /// <summary>
        /// Lays the sprites out left to right in rows no wider than limit (a sprite wider than
        /// limit gets a row of its own) and gives the used extent.
        /// </summary>
        private static void Place(List<Sprite> sprites, int limit, int padding, out int width, out int height)
        {
            int x = 0, y = 0, rowHeight = 0;
            width = height = 0;
            foreach (var sprite in sprites)
            {
                if (x > 0 && x + sprite.Width > limit)
                {
                    x = 0;
                    y += rowHeight + padding;
                    rowHeight = 0;
                }

                sprite.X = x;
                sprite.Y = y;
                x += sprite.Width + padding;
                rowHeight = Math.Max(rowHeight, sprite.Height);
                width = Math.Max(width, sprite.X + sprite.Width);
                height = Math.Max(height, sprite.Y + sprite.Height);
            }
        }

        private static int NextPowerOfTwo(int value)
        {
            int result = 1;
            while (result < value)
            {
                result <<= 1;
            }

            return result;
        }

        private class Sprite
        {
            public string Name;
            public int Width;
            public int Height;
            public int X;
            public int Y;
        }
    }
}
