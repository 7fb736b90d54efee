// Stand-in for Unity's engine (UnityEngine): assets. Resources.Load returns objects the host
// registered (EngineHost.RegisterResource); Texture2D/ImageConversion.LoadImage read a PNG's size from
// its header (pixels are not decoded: nothing is drawn); Sprite.Create checks the rect like Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            Object obj;
            return registered.TryGetValue(path, out obj) && obj ? obj : null;
        }

        /// <summary>A registered GameObject also loads as one of its component types.</summary>
        public static T Load<T>(string path) where T : Object
        {
            Object obj = Load(path);
            if (obj is T) return (T)obj;
            GameObject go = obj as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            return null;
        }
    }

    public class Texture : Object
    {
        internal int _width;
        internal int _height;

        public virtual int width { get { return _width; } }
        public virtual int height { get { return _height; } }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            _width = width;
            _height = height;
        }
    }

    public static class ImageConversion
    {
        static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>Takes the image's size from its PNG header. Data that is not a PNG leaves an 8x8
        /// texture and returns false, as Unity does with unreadable data.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            bool png = data != null && data.Length >= 24;
            for (int i = 0; png && i < PngSignature.Length; i++) png = data[i] == PngSignature[i];
            png = png && data[12] == 'I' && data[13] == 'H' && data[14] == 'D' && data[15] == 'R';
            if (!png)
            {
                tex._width = tex._height = 8;
                return false;
            }
            tex._width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            tex._height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        Texture2D _texture;
        Rect _rect;

        Sprite()
        {
        }

        public Texture2D texture { get { return _texture; } }
        public Rect rect { get { return _rect; } }

        /// <summary>Throws when the rect reaches outside the texture, as Unity does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                throw new ArgumentException(string.Format("Could not create sprite ({0}, {1}, {2}, {3}) from a {4}x{5} texture.",
                    rect.x, rect.y, rect.width, rect.height, texture.width, texture.height));
            }
            return new Sprite { _texture = texture, _rect = rect, _name = texture.name };
        }
    }
}
