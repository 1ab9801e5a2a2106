// A plain stand-in for Unity's UI Image and Text: they hold what they show and draw nothing.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Behaviour
    {
        public string text { get; set; }
    }
}
