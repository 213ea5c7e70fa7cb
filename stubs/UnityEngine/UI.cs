// Stands in for the Unity engine's UI: Text, Image and InputField keep what the scripts set; typed
// text goes to the InputField that last asked for focus.
namespace UnityEngine.UI
{
    public class CanvasRenderer
    {
        internal float alpha = 1;

        public void SetAlpha(float alpha)
        {
            this.alpha = alpha;
        }
    }

    public class Text : Component
    {
        public string text = string.Empty;
        public CanvasRenderer canvasRenderer { get; } = new CanvasRenderer();
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class InputField : Component
    {
        internal static InputField focused;

        public string text = string.Empty;

        public void Select()
        {
            ActivateInputField();
        }

        public void ActivateInputField()
        {
            focused = this;
        }
    }
}
