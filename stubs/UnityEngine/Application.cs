// A stand-in for the Unity engine: the frame loop, coroutines, time, input and level loading,
// written from the calls that src/ and example/ make. The host calls Start once and then Frame with
// its clock; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Coroutine
    {
        internal IEnumerator routine;
        internal Func<bool> ready;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public static class Time
    {
        public static float realtimeSinceStartup { get; internal set; }
        public static float deltaTime { get; internal set; }
        internal static int frameCount;
    }

    public static class Input
    {
        static HashSet<KeyCode> _fed = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        static bool _clickFed, _click;

        // The host feeds a key press or a mouse click; it counts during the next frame.
        public static void Press(KeyCode key)
        {
            _fed.Add(key);
        }

        public static void Click()
        {
            _clickFed = true;
        }

        internal static void NextFrame()
        {
            (_down, _fed) = (_fed, _down);
            _fed.Clear();
            _click = _clickFed;
            _clickFed = false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _down.Contains(key);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && _click;
        }
    }

    public static class Application
    {
        static Action[] _levels = new Action[0];
        static int _levelToLoad = -1;
        static List<Coroutine> _coroutines = new List<Coroutine>();

        // The host's start: registers the level builders, sets the clock to 0 and loads level 0 at the first frame.
        public static void Start(params Action[] levels)
        {
            _levels = levels;
            Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0;
            Input.NextFrame(); // twice, to drop what was fed before the start
            Input.NextFrame();
            LoadLevel(0);
        }

        public static void LoadLevel(int index)
        {
            _levelToLoad = index;
        }

        // Runs one frame at the given time: a pending level load, Start, Update, then the coroutines.
        public static void Frame(float time)
        {
            Time.deltaTime = time - Time.realtimeSinceStartup;
            Time.realtimeSinceStartup = time;
            Time.frameCount++;
            Input.NextFrame();
            if (_levelToLoad >= 0)
            {
                // Every object is destroyed, and with it its coroutines.
                GameObject.all.Clear();
                _coroutines.Clear();
                int level = _levelToLoad;
                _levelToLoad = -1;
                _levels[level]();
            }

            List<MonoBehaviour> behaviours = GameObject.all.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
                behaviour.Call("Update");

            List<Coroutine> waiting = _coroutines;
            _coroutines = new List<Coroutine>();
            foreach (Coroutine coroutine in waiting)
            {
                if (coroutine.ready()) Resume(coroutine);
                else _coroutines.Add(coroutine);
            }
        }

        // Runs a coroutine to its next yield and keeps it until what it yielded is over.
        internal static void Resume(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext()) return;
            float from = Time.realtimeSinceStartup;
            int frame = Time.frameCount;
            object wait = coroutine.routine.Current;
            if (wait is WaitForSeconds seconds) coroutine.ready = () => Time.realtimeSinceStartup >= from + seconds.seconds;
            else if (wait is WaitForEndOfFrame) coroutine.ready = () => true;
            else coroutine.ready = () => Time.frameCount > frame;
            _coroutines.Add(coroutine);
        }
    }
}
