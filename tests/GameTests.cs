/*
 * xUnit tests that play the game through the stub engine with simulated time in place of a clock.
 * Each test object calls Application.Start with the example's builder and runs a first frame, then
 * steps time with At, RunTo, Until and NextBeat, which all hand the next time to
 * Application.Frame. Keys and clicks fed through Input count only in the next frame, so Press
 * feeds a key and then runs the frame at a chosen fraction of the current beat, while Click calls
 * a button's handler directly. Results are read back from found objects, the players' fields and
 * the printed texts.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = GameManager.GameState;

// The stand-in for Unity keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the scene with the start's builder and runs frames at times of its own. At 60 bpm a beat lasts
// 1 s; the incoming key falls from 450 to -450 over a beat, so pressed 0.8 of a beat after it starts, it is 30 above
// the target key at -300 (Perfect).
public class GameTests
{
    /// <summary>
    /// _time is the time of the last frame run; _beat is when the current beat began, set by Until
    /// and NextBeat and used by Press as its base.
    /// </summary>
    float _time, _beat;

    /// <summary>
    /// xUnit makes a new instance for each test, so each one starts from a clock at 0; Start only
    /// queues level 0, and the frame at 0.02 s builds the scene and runs the first Start and
    /// Update.
    /// </summary>
    public GameTests()
    {
        Application.Start(Scene.Build);
        At(0.02f);
    }

    /// <summary>
    /// Looked up anew on each use, since a level load replaces every object with a new one.
    /// </summary>
    static GameManager Manager => GameObject.Find("Game Manager").GetComponent<GameManager>();
    static Player Player1 => GameObject.Find("Player1").GetComponent<Player>();
    static Player Player2 => GameObject.Find("Player2").GetComponent<Player>();
    static Text TextOf(string path) => GameObject.Find(path).GetComponent<Text>();
    /// <summary>
    /// Calls the handler at once, without waiting for a frame as Input.Click does.
    /// </summary>
    static void Click(string path) => GameObject.Find(path).GetComponent<Button>().onClick();

    void At(float time)
    {
        Application.Frame(_time = time);
    }

    // Runs frames 0.01 s apart up to the time.
    void RunTo(float time)
    {
        // Stops at the first frame at or past the time; float steps can land a little past it.
        while (_time < time)
            At(_time + 0.01f);
    }

    // Runs frames 0.01 s apart until the state comes; the beat starts there.
    void Until(State state)
    {
        // The 60 s cap ends the loop if the state never comes.
        while (Manager.CurrentState != state && _time < 60f)
            At(_time + 0.01f);
        _beat = _time;
    }

    void StartMatch()
    {
        // The click is fed after the frame at 2 s, so it counts in the first frame that Until
        // runs.
        At(2f);
        Input.Click();
        Until(State.Playing);
    }

    /// <summary>
    /// The fed key is down only in the frame run here, part of a beat of the given length past
    /// _beat; at 90 bpm a beat is 60/90 s, so part 0.8 lands about 0.533 s in.
    /// </summary>
    void Press(KeyCode key, float part, float beat = 1f)
    {
        Input.Press(key);
        At(_beat + part * beat);
    }

    void NextBeat(float beat = 1f)
    {
        // 0.001 s past the beat's end, so the next beat has begun; that frame's time becomes the
        // new beat start.
        At(_beat + beat + 0.001f);
        _beat = _time;
    }

    // From the first beat to Game Over: 8 beats at 60 bpm, the change to the frenzy round, 6 beats at 90 bpm.
    void ToGameOver()
    {
        // Levels 0 and 1 last 4 beats each.
        for (int i = 0; i < 8; i++)
            NextBeat();
        Until(State.ItsOn);
        for (int i = 0; i < 6; i++)
            NextBeat(60f / 90f);
    }

    [Fact]
    public void MainMenuShowsTheCreditsThenPlaysTheMusicAndTheGuys()
    {
        // Sorted, since the order of the credits is not checked.
        string[] lines = TextOf("Main Menu/Credits").text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "Alex Rowan", "Casey Morrow", "Jordan Ashby Vale", "Sam Tilden" }, lines.OrderBy(n => n));
        At(1.65f);
        Assert.False(Manager.music.isPlaying);
        At(1.7f);
        // Music is off at 1.65 s and on by 1.75 s; the volume sampled here must be above 0.01 and
        // at least 0.01 under the later value, so it is rising.
        float volume = Manager.music.volume;
        At(1.75f);
        Assert.True(Manager.music.isPlaying);
        Assert.InRange(volume, 0.01f, Manager.music.volume - 0.01f);
        Assert.All(GameObject.Find("Main Menu/Guys").transform.GetComponentsInChildren<Animator>(), a => Assert.True(a.enabled));
    }

    [Fact]
    public void AClickStartsTheMatchAfterACountdown()
    {
        At(2f);
        Input.Click();
        At(2.1f);
        // Within 0.1 s of the click the menu is gone and the music volume is part way, between 0.1
        // and 0.9.
        Assert.Null(GameObject.Find("Main Menu"));
        Assert.InRange(Manager.music.volume, 0.1f, 0.9f);
        RunTo(2.8f);
        // The countdown shows 3, 2 and 1 about a second apart, and play begins between 5.5 and 5.6
        // s.
        Assert.Equal("3", Manager.actionText.text);
        Assert.False(Manager.music.isPlaying);
        Assert.Equal(0f, Player1.Score);
        Assert.Equal("0", TextOf("Canvas/Player2 - Score").text);
        Transform keyPad = GameObject.Find("Canvas/Player1 - Key Pad").transform;
        // Level 0 allows 3 moves, so pad button 2 is highlighted and button 3 is not.
        Assert.Equal(Manager.buttonHighlight, keyPad.GetChild(2).GetComponent<Button>().colors.highlightedColor);
        Assert.NotEqual(Manager.buttonHighlight, keyPad.GetChild(3).GetComponent<Button>().colors.highlightedColor);
        RunTo(3.7f);
        Assert.Equal("2", Manager.actionText.text);
        RunTo(4.7f);
        Assert.Equal("1", Manager.actionText.text);
        Until(State.Playing);
        Assert.InRange(_time, 5.5f, 5.6f);
        Assert.Equal("Send", Manager.actionText.text);
        Assert.True(Manager.music.isPlaying);
        Assert.Same(Manager.levels[0].soundTrack, Manager.music.clip);
    }

    [Fact]
    public void ASendBecomesTheOtherPlayersTargetAndIsGraded()
    {
        StartMatch();
        Assert.Equal(75f, Manager.minPerfectDistance);
        Assert.Equal(300f, Manager.minGoodDistance);
        Assert.Equal(450f, Player1.IncomingKeyInitPos.y);
        // Half a beat in, the key has fallen half of 900, from 450 to 0.
        At(_beat + 0.5f);
        Assert.InRange(Player1.incomingKey.anchoredPosition.y, -1f, 1f);
        // W is Player1's move 1; sent at 0.8 it becomes Player2's target and shows as Player2's
        // ghost.
        Press(KeyCode.W, 0.8f);
        Assert.Equal(1, Player2.TargetMove);
        Assert.Same(Player2.moves[1].character, Player2.ghost.sprite);
        Assert.Equal(100f, Player1.Score);
        Assert.Equal("perfect", Player1.feedbackText2.text);
        // Player2 sends with pad button 2, so Player1's target becomes 2.
        Click("Player2 - Key Pad/2");
        Assert.Equal(2, Player1.TargetMove);
        Assert.Equal(100f, Player2.Score);
    }

    [Fact]
    public void TheMoveSentIsRepeatedOnTheNextBeat()
    {
        StartMatch();
        NextBeat();
        NextBeat();
        // Beat 3 is a send beat again; these late sends still set the targets, move 1 for Player2
        // and Player2's move 2 (Alpha9) for Player1.
        Press(KeyCode.W, 0.3f);
        Press(KeyCode.Alpha9, 0.3f);
        NextBeat();
        Assert.Equal("Move", Manager.actionText.text);
        Assert.Same(Player2.moves[2].sprite, Player1.targetKey.GetChild(0).GetComponent<Image>().sprite);
        Assert.Equal(Color.white, Player1.targetKey.GetChild(0).GetComponent<Image>().color);
        float score = Player1.Score;
        // On the move beat each player repeats the move sent to it: E is move 2 for Player1,
        // Alpha8 move 1 for Player2.
        Press(KeyCode.E, 0.8f);
        Assert.Equal(score + 100f, Player1.Score);
        Assert.Same(Player1.moves[2].character, Player1.character.sprite);
        score = Player2.Score;
        Press(KeyCode.Alpha8, 0.8f);
        Assert.Equal(score + 100f, Player2.Score);
    }

    [Fact]
    public void LevelsSpeedUpToTheItsOnRound()
    {
        StartMatch();
        for (int i = 0; i < 4; i++)
            NextBeat();
        // After level 0's 4 beats the level 1 soundtrack plays and button 5 of its 6 is lit.
        Assert.Same(Manager.levels[1].soundTrack, Manager.music.clip);
        Transform keyPad = GameObject.Find("Canvas/Player2 - Key Pad").transform;
        Assert.Equal(Manager.buttonHighlight, keyPad.GetChild(5).GetComponent<Button>().colors.highlightedColor);
        for (int i = 0; i < 4; i++)
            NextBeat();
        // After 4 more beats the change to the frenzy round is under way, with its colours and
        // sprites set at once.
        Assert.Equal(State.ChanginToItsOn, Manager.CurrentState);
        Assert.Equal(Manager.itsOnColor, keyPad.GetChild(8).GetComponent<Image>().color);
        Assert.Equal(Manager.itsOnColor, TextOf("Canvas/Player1 - Score").color);
        Assert.Same(Player2.itsOnIdle, Player2.ghost.sprite);
        Assert.Equal(new Color(0.1f, 0.1f, 0.1f), Manager.backGround.color);
        // The frenzy countdown: blank until 2.5 s, 3 at 2.5 s, 1 by 4.5 s, play from 5.5 s.
        float start = _time;
        RunTo(start + 2.49f);
        Assert.Equal("", TextOf("Canvas/Its On").text);
        RunTo(start + 2.51f);
        Assert.Equal("3", TextOf("Canvas/Its On").text);
        RunTo(start + 4.51f);
        Assert.Equal("1", TextOf("Canvas/Its On").text);
        Until(State.ItsOn);
        Assert.InRange(_time, start + 5.5f, start + 5.53f);
        for (int i = 0; i < 2; i++)
        {
            // In the frenzy round a target is there with no send, so the test reads it and presses
            // its key; the character shows that move's itsOn sprite and each beat is a Move beat.
            Assert.InRange(Player1.TargetMove, 0, 8);
            float score = Player1.Score;
            Press(Player1.moves[Player1.TargetMove].hotKey, 0.8f, 60f / 90f);
            Assert.Equal(score + 100f, Player1.Score);
            Assert.Same(Player1.moves[Player1.TargetMove].itsOn, Player1.character.sprite);
            NextBeat(60f / 90f);
            Assert.Equal("Move", Manager.actionText.text);
        }
    }

    [Fact]
    public void GameOverNamesTheWinnerAndTheLoserFalls()
    {
        StartMatch();
        Press(KeyCode.Q, 0.8f);
        ToGameOver();
        // The panel is filled before the last beat's -25 for doing nothing: Player1 had +100 then 12 misses, Player2 13.
        Assert.Equal(State.Over, Manager.CurrentState);
        // 100 - 12 × 25 = -200 for Player1 and -13 × 25 = -325 for Player2.
        Assert.Equal("-200", TextOf("Game Over/Player1 - Score").text);
        Assert.Equal("-325", TextOf("Game Over/Player2 - Score").text);
        Assert.Equal("Winner", TextOf("Game Over/Player1 - Status").text);
        Assert.Equal(Manager.winColor, TextOf("Game Over/Player1 - Status").color);
        Assert.Equal("Loser", TextOf("Game Over/Player2 - Status").text);
        Assert.Equal(Manager.loseColor, TextOf("Game Over/Player2 - Status").color);
        RectTransform loser = GameObject.Find("Game Over/Player2 - Character").GetComponent<RectTransform>();
        // The loser's character turns 60 degrees 3.25 s after Game Over, then 90 degrees at y -75
        // by 0.1 s later.
        RunTo(_time + 3.25f);
        Assert.Equal(60f, loser.rotation.eulerAngles.z);
        RunTo(_time + 0.1f);
        Assert.Equal(90f, loser.rotation.eulerAngles.z);
        Assert.Equal(-75f, loser.anchoredPosition.y);
        Assert.Same(Player1.moves[5].character, GameObject.Find("Game Over/Player1 - Character").GetComponent<Image>().sprite);
        Assert.True(Manager.itsOn.isPlaying);
    }

    [Fact]
    public void OnATiePlayer2WinsAndRestartBuildsTheSceneAnew()
    {
        StartMatch();
        ToGameOver();
        // No one presses, so both end with the same score, and the tie goes to Player2.
        Assert.Equal(TextOf("Game Over/Player1 - Score").text, TextOf("Game Over/Player2 - Score").text);
        Assert.Equal("Loser", TextOf("Game Over/Player1 - Status").text);
        Assert.Equal("Winner", TextOf("Game Over/Player2 - Status").text);
        // Restart queues level 0; the next frame rebuilds everything, giving a new manager in
        // state None and the main menu back.
        Click("Game Over/Restart");
        At(_time + 0.01f);
        Assert.Equal(State.None, Manager.CurrentState);
        Assert.Null(GameObject.Find("Game Over"));
        Assert.Equal(4, TextOf("Main Menu/Credits").text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Length);
        Input.Click();
        Until(State.Playing);
        Assert.Equal(0f, Player1.Score);
        Assert.Equal(0f, Player2.Score);
    }

    [Fact]
    public void ASendIsGoodWithin300OrWhenCloseButPastTheTargetElseTooLate()
    {
        StartMatch();
        // At 0.6 of the beat the key is at 450 - 540 = -90, 210 from the target at -300: within
        // 300, so good.
        Press(KeyCode.W, 0.6f);
        Assert.Equal(50f, Player1.Score);
        Assert.Equal("good", Player1.feedbackText2.text);
        // At 0.9 the key is at -360, only 60 away but past the target, which gives good rather
        // than perfect.
        Press(KeyCode.Alpha8, 0.9f);
        Assert.Equal(50f, Player2.Score);
        NextBeat();
        NextBeat();
        float score = Player1.Score;
        // At 0.3 the key is at 180, 480 from the target, so too late and -25.
        Press(KeyCode.W, 0.3f);
        Assert.Equal(score - 25f, Player1.Score);
        Assert.Equal("too late", Player1.feedbackText2.text);
    }

    [Fact]
    public void AWrongMoveCostsAtOnceAndAMissedBeatAtItsEnd()
    {
        StartMatch();
        // Both send at 0.8 for 100 each: Player1 move 1, Player2 move 0 (Alpha7).
        Press(KeyCode.W, 0.8f);
        Press(KeyCode.Alpha7, 0.8f);
        NextBeat();
        // On the move beat Player1 owes move 0 but presses W: -25 at once with lame; Player2
        // presses nothing and loses its 25 only when the beat ends.
        Press(KeyCode.W, 0.8f);
        Assert.Equal(75f, Player1.Score);
        Assert.Equal("lame", Player1.feedbackText.text);
        Assert.Equal(100f, Player2.Score);
        NextBeat();
        Assert.Equal(75f, Player1.Score);
        Assert.Equal(75f, Player2.Score);
        Assert.Equal("press keys", Player2.feedbackText.text);
    }

    [Fact]
    public void KeysBeyondTheLevelsCountAndASecondPressInABeatDoNothing()
    {
        StartMatch();
        // A is move 3, past level 0's 3 moves, so neither it nor pad button 3 sends anything.
        Press(KeyCode.A, 0.3f);
        Click("Player1 - Key Pad/3");
        Assert.Equal(-1, Player2.TargetMove);
        Assert.Equal(0f, Player1.Score);
        // E and Q are down in the same frame and move 0 (Q) is what gets sent; the later W and
        // button 2 in that beat change nothing.
        Input.Press(KeyCode.E);
        Press(KeyCode.Q, 0.8f);
        Press(KeyCode.W, 0.81f);
        Click("Player1 - Key Pad/2");
        Assert.Equal(0, Player2.TargetMove);
        Assert.Equal(100f, Player1.Score);
    }
}
