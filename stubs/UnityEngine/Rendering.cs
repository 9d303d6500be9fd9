/*
 * Stand-in for Unity's rendering components (not a renderer): they only hold what the game sets,
 * so that the host can print the screen's texts.
 */
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum TextAlignment { Left, Center, Right }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public TextAnchor anchor;
        public TextAlignment alignment;
    }

    public class AudioClip : Object { }
}
