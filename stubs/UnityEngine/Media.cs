// A stand-in for the Unity engine: sprites and audio clips are named blank placeholders, and
// nothing is drawn, sounded or animated.
namespace UnityEngine
{
    public class Sprite
    {
        public string name;
    }

    public class AudioClip
    {
        public string name;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Animator : Behaviour
    {
        // There are no animations to trigger.
        public void SetTrigger(string name)
        {
        }
    }
}
