// Stands in for Unity's UI, which these machines lack: the values that the game's scripts set. Nothing is drawn.
namespace UnityEngine.UI
{
    public class Slider : Component
    {
        float shown;
        public float maxValue = 1.0f;

        // As Unity's, from 0 (the least value, left as it is in the scene) to maxValue.
        public float value
        {
            get => shown;
            set => shown = System.Math.Clamp(value, 0.0f, maxValue);
        }
    }

    public class Image : Component
    {
        public Color color;
    }

    public class Text : Component
    {
        public string text = string.Empty;
    }
}
