// A stand-in for the Unity engine's UI, written from the calls that src/ and example/ make. There is
// no renderer: setting a Text's text prints "name: text" on the console in place of the screen.
using System;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public struct ColorBlock
    {
        public Color normalColor, pressedColor, highlightedColor;
    }

    public class Button : Behaviour
    {
        public ColorBlock colors;
        public Action onClick;
    }

    public class Text : Behaviour
    {
        string _text = "";
        public Color color = Color.white;

        public string text
        {
            get { return _text; }
            set
            {
                _text = value;
                Console.WriteLine(gameObject.name + ": " + value);
            }
        }
    }
}
