// The host's part: builds in code the scene that the scripts look up, in place of an engine scene
// file. Sprites and clips are blank placeholders.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Build is handed to Application.Start as level 0, so it runs at each load of that level after
/// every earlier object is gone; the names it gives are the paths passed to GameObject.Find.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Row p - 1 belongs to Player p and entry i is the key for move i; each row reads as a 3 by 3
    /// grid from top left, so W and Alpha8 both give move 1 and Alpha9 move 2.
    /// </summary>
    static readonly KeyCode[][] hotKeys =
    {
        new[] { KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.Z, KeyCode.X, KeyCode.C },
        new[] { KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3 }
    };

    public static void Build()
    {
        GameObject managerObject = new GameObject("Game Manager");
        // AddComponent runs a MonoBehaviour's Awake at once, before any field below is set; Start
        // waits for the first frame after Build returns, when the fields are filled.
        GameManager manager = managerObject.AddComponent<GameManager>();
        // The canvas has no parent, so its name starts each path under it, such as "Canvas/Player2
        // - Score".
        Transform canvas = Make("Canvas", null);
        ((RectTransform)canvas).rect.height = 800f;

        // Three rounds in play order: lenght counts beats, so the match is 4 + 4 beats at 60 bpm
        // (1 s each) and then 6 frenzy beats at 90 bpm (about 0.667 s each); buttonCount 3, 6 and
        // 9 sets how many of the nine moves each round allows.
        manager.levels = new[]
        {
            new GameManager.Level { lenght = 4, buttonCount = 3, tempo = 60f, soundTrack = new AudioClip { name = "Level 1" } },
            new GameManager.Level { lenght = 4, buttonCount = 6, tempo = 60f, soundTrack = new AudioClip { name = "Level 2" } },
            new GameManager.Level { itsOn = true, lenght = 6, buttonCount = 9, tempo = 90f, soundTrack = new AudioClip { name = "Its On" } }
        };
        manager.buttonHighlight = new Color(1f, 0.9f, 0.2f);
        manager.itsOnColor = new Color(1f, 0.2f, 0.2f);
        manager.barSendColor = new Color(0.2f, 0.6f, 1f);
        manager.barMoveColor = new Color(0.2f, 1f, 0.4f);
        manager.barDefaultColor = new Color(0.3f, 0.3f, 0.3f);
        manager.sendColor = new Color(0.1f, 0.4f, 1f);
        manager.moveColor = new Color(0.1f, 0.8f, 0.3f);
        manager.winColor = new Color(1f, 0.8f, 0f);
        manager.loseColor = new Color(0.5f, 0.5f, 0.5f);
        manager.music = managerObject.AddComponent<AudioSource>();
        manager.music.clip = new AudioClip { name = "Menu" };
        // The menu music starts silent; the main menu test expects its volume to rise from here
        // once it plays.
        manager.music.volume = 0f;
        manager.tempoClip = managerObject.AddComponent<AudioSource>();
        manager.tempoClip.clip = new AudioClip { name = "Tempo" };
        manager.itsOn = managerObject.AddComponent<AudioSource>();
        manager.itsOn.clip = new AudioClip { name = "Its On" };
        manager.backGround = Add<Image>("Background", canvas);
        manager.dividers = new[] { Add<Image>("Divider 1", canvas), Add<Image>("Divider 2", canvas) };
        manager.actionText = Add<Text>("Action", canvas);

        // p runs 1 and 2, giving the objects Player1 and Player2 and picking row p - 1 of hotKeys.
        for (int p = 1; p <= 2; p++)
        {
            string name = "Player" + p;
            Player player = new GameObject(name).AddComponent<Player>();
            player.idle = new Sprite { name = name + " idle" };
            player.itsOnIdle = new Sprite { name = name + " its on idle" };
            // The incoming key sits at y 0 and the target key 300 below it at -300.
            player.incomingKey = Key(name + " - Incoming Key", canvas, 0f);
            player.targetKey = Key(name + " - Target Key", canvas, -300f);
            player.character = Add<Image>(name + " - Character", canvas);
            player.ghost = Add<Image>(name + " - Ghost", canvas);
            player.scoreText = Add<Text>(name + " - Score", canvas);
            player.feedbackText = Add<Text>(name + " - Feedback", canvas);
            player.feedbackText2 = Add<Text>(name + " - Feedback 2", canvas);
            player.feedbackText.gameObject.AddComponent<Animator>();
            player.feedbackText2.gameObject.AddComponent<Animator>();
            player.moves = new Player.Moves[9];
            // Buttons are named 0 to 8 and added in order, so "Player1 - Key Pad/2" and
            // GetChild(2) both reach the button for move 2.
            Transform keyPad = Make(name + " - Key Pad", canvas);
            for (int i = 0; i < 9; i++)
            {
                // A copy per pass: the lambda captures move, while the loop's i is one variable
                // shared by all passes and would be 9 by the time any click runs.
                int move = i;
                player.moves[i] = new Player.Moves { sprite = new Sprite { name = name + " move " + i }, character = new Sprite { name = name + " character " + i }, itsOn = new Sprite { name = name + " its on " + i }, hotKey = hotKeys[p - 1][i] };
                Button button = Add<Button>(i.ToString(), keyPad);
                // The button's own Image carries its colour, which the tests read back from the
                // pad's children.
                button.gameObject.AddComponent<Image>();
                button.onClick = () => player.OnKeyPadPress(move);
                Add<Image>("Move", button.transform);
            }
        }

        // The frenzy countdown text; its Animator starts disabled.
        Add<Text>("Its On", canvas).gameObject.AddComponent<Animator>().enabled = false;

        // The Game Over panel holds per player a score, a status and a character image, plus
        // Restart, which calls OnRestart.
        Transform gameOver = Make("Game Over", canvas);
        foreach (string name in new[] { "Player1", "Player2" })
        {
            Add<Text>(name + " - Score", gameOver);
            Add<Text>(name + " - Status", gameOver);
            Add<Image>(name + " - Character", gameOver);
        }
        Add<Button>("Restart", gameOver).onClick = manager.OnRestart;

        // The main menu holds the credits text and four Guy animators that start disabled.
        Transform mainMenu = Make("Main Menu", canvas);
        Add<Text>("Credits", mainMenu);
        Transform guys = Make("Guys", mainMenu);
        for (int i = 1; i <= 4; i++)
            Add<Animator>("Guy " + i, guys).enabled = false;
    }

    // A key 100 high with one child Image; the target key stands straight below the incoming key.
    static RectTransform Key(string name, Transform canvas, float y)
    {
        // Each key is its own Image object under the canvas, with a Move image as its child 0.
        RectTransform key = (RectTransform)Add<Image>(name, canvas).transform;
        key.anchoredPosition = new Vector2(0f, y);
        key.rect.height = 100f;
        Add<Image>("Move", key);
        return key;
    }

    static Transform Make(string name, Transform parent)
    {
        // The GameObject constructor has already listed the object among all objects; a null
        // parent leaves it a root.
        Transform transform = new GameObject(name).transform;
        transform.parent = parent;
        return transform;
    }

    static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        // Every component gets an object of its own named as given, so a path is always the
        // parent's name then this name.
        return Make(name, parent).gameObject.AddComponent<T>();
    }
}
