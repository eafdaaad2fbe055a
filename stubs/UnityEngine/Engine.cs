// Stand-in for the Unity engine's classes that the mod names (not the Unity engine): plain classes with
// no rendering, physics or message loop.
using System;

namespace UnityEngine
{
    public class Object { }
    public class Component : Object { }
    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public class GameObject : Object { }
    public class Collider : Component { }
    public class Collider2D : Behaviour { }
    public class Joint2D : Behaviour { }
    public class RenderTexture : Object { }
    public class Font : Object { }
    public class Collision { }
    public class Collision2D { }
    public class ControllerColliderHit { }

    public static class Graphics
    {
        /// <summary>
        /// An empty body in this stub; Unity's Graphics.Blit copies the source texture into the
        /// destination.
        /// </summary>
        public static void Blit(RenderTexture source, RenderTexture dest) { }
    }

    public enum SystemLanguage { English }

    public struct Color
    {
        public float r, g, b, a;
        public static Color black => new Color { a = 1 };
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public Font font;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        /// <summary>
        /// Copies only the font and the normal text color, while Unity's copy constructor copies
        /// the whole style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
    }

    public static class Application
    {
        /// <summary>Prints the address instead of opening a browser.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }
}
