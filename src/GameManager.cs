/*
 * Runs a two-player rhythm game as a state machine. Assigning CurrentState performs each state's
 * setup and starts coroutines for the pre-game countdown, the switch into the final "Its On" level
 * and the game-over animation. Update drives the beat: it animates the bars and incoming keys from
 * the time elapsed in the current beat. At each beat boundary it counts down the level's steps,
 * alternates Send and Move phases and penalises players who did not act. Keypad presses arrive
 * through each Player's OnMove callback, which this class swaps between send and move handlers;
 * sends set the opponent's TargetMove and moves are scored against it by MeasureSuccess.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class GameManager : MonoBehaviour 
{
    /// <summary>
    /// None is the main-menu state that Update handles until the first click; the CurrentState
    /// setter acts on each of the other five values.
    /// </summary>
    public enum GameState
    {
        None = 0,
        Starting = 1,
        Playing,
        ItsOn,
        ChanginToItsOn,
        Over
    }

    /// <summary>
    /// During a Send beat a press picks the move the opponent must copy; during a Move beat a press
    /// is checked against the move the opponent sent.
    /// </summary>
    public enum PlayerAction
    {
        Move,
        Send
    }

    [System.Serializable]
    public class Level
    {
        /// <summary>
        /// Marks the final level: running out of its steps ends the game, and advancing into it
        /// starts the ChanginToItsOn sequence.
        /// </summary>
        public bool itsOn = false;
        /// <summary>
        /// Number of beats the level lasts; Update decrements _stepsLeft once per beat and acts
        /// only when it reaches exactly zero.
        /// </summary>
        public int lenght;
        public int buttonCount;
        /// <summary>
        /// Read as beats per minute: one beat lasts 60 / tempo seconds, so a tempo of 120 gives 0.5
        /// s beats.
        /// </summary>
        public float tempo;
        public AudioClip soundTrack;
    }

    public Level[] levels;
    /// <summary>
    /// Index into levels, advanced by Update when a non-final level runs out of steps.
    /// </summary>
    private int _currentLevel = 0;

    /// <summary>
    /// Filled in Start; every handler assumes both keys are present.
    /// </summary>
    private Dictionary<Players, Player> _players;
    public Image backGround;
    public Image[] dividers;
    public Color buttonHighlight;
    public Color itsOnColor;
    public Color barSendColor;
    public Color barMoveColor;
    public Color barDefaultColor;
    public Color sendColor;
    public Color moveColor;
    public Color winColor;
    public Color loseColor;
    public AudioSource music;
    public AudioSource tempoClip;
    public AudioSource itsOn;

    public Text actionText;
    /// <summary>
    /// Real-time bounds of the current beat; Update derives the 0-to-1 beat progress from them and
    /// starts a new beat once realtimeSinceStartup passes _nextTempoTime.
    /// </summary>
    private float _nextTempoTime = 0;
    private float _lastTempoTime = 0;
    /// <summary>
    /// Beats remaining in the current level.
    /// </summary>
    private int _stepsLeft = 0;
    /// <summary>
    /// Starts as Send, so the first beat after the countdown is a Send beat.
    /// </summary>
    private PlayerAction _currentPlayerAction = PlayerAction.Send;
    private GameState _currentState = GameState.None;

    /// <summary>
    /// Each assignment, even of the current value, reruns that state's setup below; the Starting
    /// and ChanginToItsOn cases launch coroutines that later assign the next state themselves.
    /// </summary>
    public GameState CurrentState
    {
        get { return _currentState; }
        set
        {
            _currentState = value;
            print("Game State : " + _currentState);
            switch(_currentState)
            {
                case GameState.Starting:
                    StartCoroutine("Starting");
                break;
                case GameState.Playing:
                    // Loads the current level, hooks both keypads to the send handlers and times
                    // the first beat from now.
                    music.clip = levels[_currentLevel].soundTrack;
                    _stepsLeft = levels[_currentLevel].lenght;
                    _players[Players.Player1].OnMove = OnPlayer1Send;
                    _players[Players.Player2].OnMove = OnPlayer2Send;
                    _players[Players.Player1].Action = _currentPlayerAction;
                    _players[Players.Player2].Action = _currentPlayerAction;
                    music.Play();
                    _lastTempoTime = Time.realtimeSinceStartup;
                    // The first beat ends one beat length from now; at tempo 100 that is 0.6 s
                    // later.
                    _nextTempoTime = Time.realtimeSinceStartup + (1f * (60f / levels[_currentLevel].tempo));
                    actionText.color = sendColor;
                    actionText.text = _currentPlayerAction.ToString();

                break;
                case GameState.Over:
                    // Shows the results panel cached in Start; the higher score wins, and equal
                    // scores fall to the else branch, so Player2 is then labelled Winner.
                    _gameOver.gameObject.SetActive(true);
                    _gameOver.FindChild("Player1 - Score").GetComponent<Text>().text = _players[Players.Player1].Score.ToString();
                    _gameOver.FindChild("Player2 - Score").GetComponent<Text>().text = _players[Players.Player2].Score.ToString();
                    if(_players[Players.Player1].Score > _players[Players.Player2].Score)
                    {
                        StartCoroutine(GameOver(Players.Player1, Players.Player2));
                        _gameOver.FindChild("Player1 - Status").GetComponent<Text>().text = "Winner";
                        _gameOver.FindChild("Player2 - Status").GetComponent<Text>().text = "Loser";
                        _gameOver.FindChild("Player1 - Status").GetComponent<Text>().color = winColor;
                        _gameOver.FindChild("Player2 - Status").GetComponent<Text>().color = loseColor;
                    }
                    else
                    {
                        StartCoroutine(GameOver(Players.Player2, Players.Player1));
                        _gameOver.FindChild("Player1 - Status").GetComponent<Text>().text = "Loser";
                        _gameOver.FindChild("Player2 - Status").GetComponent<Text>().text = "Winner";                        
                        _gameOver.FindChild("Player1 - Status").GetComponent<Text>().color = loseColor;
                        _gameOver.FindChild("Player2 - Status").GetComponent<Text>().color = winColor;                        
                    }
                break;
                case GameState.ChanginToItsOn:
                    // Plays the its-on sound and hands over to ChangeToItsOn, which assigns ItsOn
                    // itself after its countdown.
                    itsOn.Play();
                    StartCoroutine("ChangeToItsOn");
                break;
                case GameState.ItsOn:
                    // SwitchActions is only called in Playing, so the final level stays in Move
                    // for its whole length and players only copy targets.
                    _currentPlayerAction = PlayerAction.Move;
                    _players[Players.Player1].OnMove = OnPlayer1Move;
                    _players[Players.Player2].OnMove = OnPlayer2Move;
                    _players[Players.Player1].Action = _currentPlayerAction;
                    _players[Players.Player2].Action = _currentPlayerAction;
                    _lastTempoTime = Time.realtimeSinceStartup;
                    _nextTempoTime = Time.realtimeSinceStartup + (1f * (60f / levels[_currentLevel].tempo));
                    actionText.color = moveColor;
                    actionText.text = _currentPlayerAction.ToString();
                    // Random.Range with int bounds excludes the upper bound, so targets run 0 to
                    // 8. Because the state is already ItsOn, the send handlers only set the
                    // opponent's TargetMove and score nothing.
                    OnPlayer1Send(Random.Range(0, 9));
                    OnPlayer2Send(Random.Range(0, 9));
                break;
            }
        }
    }

    /// <summary>
    /// Restyles both players for the final level, then waits 2.5 s and counts 3, 2, 1 in one-second
    /// steps before restarting the music and entering ItsOn, about 5.5 s in all.
    /// </summary>
    private IEnumerator ChangeToItsOn()
    {
        foreach(Player player in _players.Values)
        {        
            Transform keypad = GameObject.Find("Canvas/" + player.gameObject.name + " - Key Pad").transform; 
            // Assumes each key pad has at least nine children, the first nine being its buttons.
            for(int i = 0; i < 9; i++)
            {
                keypad.transform.GetChild(i).GetComponent<Image>().color = itsOnColor;
            }

            actionText.color = itsOnColor;
            // Overwriting these fields means every later Move colouring, in Update and
            // SwitchActions, uses itsOnColor.
            moveColor = itsOnColor;
            barMoveColor = itsOnColor;
            player.character.sprite = player.itsOnIdle;        
            player.ghost.sprite = player.itsOnIdle;

            GameObject.Find("Canvas/" + player.gameObject.name + " - Score").GetComponent<Text>().color = itsOnColor;
        }
 
        backGround.color = new Color(0.1f,0.1f,0.1f);
        GameObject.Find("Canvas/Its On").GetComponent<Animator>().enabled = true;

        yield return new WaitForSeconds(2.5f);

        for(int i = 3; i > 0; i--)
        {
            GameObject.Find("Canvas/Its On").GetComponent<Text>().text = i.ToString();
            GameObject.Find("Canvas/Its On").GetComponent<Animator>().SetTrigger("Number");
            tempoClip.Play();            
            yield return new WaitForSeconds(1f);
        }

        // Update stops the music right after assigning ChanginToItsOn, so it restarts here with
        // the clip Update loaded for the final level.
        music.Play();
        CurrentState = GameState.ItsOn;
    }

    /// <summary>
    /// Fades the menu music out at two volume units per second, so from full volume it is silent
    /// after about 0.5 s. Volume is then restored to 1 for later playback and the source is
    /// stopped.
    /// </summary>
    private IEnumerator Starting()
    {
        while(music.volume > 0f)
        {
            music.volume -= Time.deltaTime * 2f;
            if(music.volume < 0f) music.volume = 0f;
            yield return null;
        }
        music.volume = 1f;
        music.Stop();

        // Sets both keypads up for the first level's button count.
        _players[Players.Player1].SetKeyPadButtons(levels[_currentLevel].buttonCount, buttonHighlight);
        _players[Players.Player2].SetKeyPadButtons(levels[_currentLevel].buttonCount, buttonHighlight);

        foreach(KeyValuePair<Players,Player> player in _players)
        {        
            Transform keypad = GameObject.Find("Canvas/" + player.Value.gameObject.name + " - Key Pad").transform; 
            for(int i = 0; i < 9; i++)
            {
                // ColorBlock is a struct, so it is copied, edited and assigned back; only the RGB
                // of normalColor changes and its alpha is kept.
                ColorBlock cb = keypad.transform.GetChild(i).GetComponent<Button>().colors;
                cb.normalColor = new Color(sendColor.r, sendColor.g, sendColor.b, cb.normalColor.a);
                keypad.transform.GetChild(i).GetComponent<Button>().colors = cb;
            }
        }

        foreach(KeyValuePair<Players, Player> player in _players)
        {
            // Every game starts both scores from zero.
            player.Value.Score = 0;
        }

        // Counts 3, 2, 1 on the action label with a tick each second, then enters Playing.
        for(int i = 3; i > 0; i--)
        {
            actionText.text = i.ToString();
            tempoClip.Play();            
            yield return new WaitForSeconds(1f);
        }

        CurrentState = GameState.Playing;
    }

    /// <summary>
    /// Plays a frame-by-frame dance on the results panel. Every 0.1 s it sets each character image
    /// from that player's moves list, the winner following animOrderWin and the loser
    /// animOrderLose, then plays the its-on sound.
    /// </summary>
    private IEnumerator GameOver(Players winner, Players loser)
    {
        int[] animOrderLose = new int[]{4,1,0,1,2,1,0,1,2
                                    ,4,3,4,5,1,0,1,2
                                    ,4,3,4,5,4,1,0,1,0,4,3,4,5,6,6,6
                                    ,3};   
        int[] animOrderWin = new int[]{4,1,0,1,2,1,0,1,2
            ,4,3,4,5,1,0,1,2
            ,4,3,4,5,4,1,0,1,0,4,3,4,5,8,5,3,5};                                 
        // The loop length comes from the win table while the lose table is read at the same index,
        // so the two tables must stay the same length; both hold 34 entries, about 3.4 s of
        // animation.
        for(int i = 0; i < animOrderWin.Length; i++)
        {
            _gameOver.FindChild(_players[winner].gameObject.name+" - Character").GetComponent<Image>().sprite = _players[winner].moves[animOrderWin[i]].character;
            _gameOver.FindChild(_players[loser].gameObject.name+" - Character").GetComponent<Image>().sprite = _players[loser].moves[animOrderLose[i]].character;
            // On the last three frames the loser tips over, rotated to 30, then 60, then 90
            // degrees and lowered 25 units each time, 75 in total.
            if(i == animOrderWin.Length-3)
            {
                _gameOver.FindChild(_players[loser].gameObject.name+" - Character").GetComponent<RectTransform>().rotation = Quaternion.Euler(0f,0f,30f);
                _gameOver.FindChild(_players[loser].gameObject.name+" - Character").GetComponent<RectTransform>().anchoredPosition -= new Vector2(0f, 25f);
            }
            else if(i == animOrderWin.Length-2)
            {
                _gameOver.FindChild(_players[loser].gameObject.name+" - Character").GetComponent<RectTransform>().rotation = Quaternion.Euler(0f,0f,60f);
                _gameOver.FindChild(_players[loser].gameObject.name+" - Character").GetComponent<RectTransform>().anchoredPosition -= new Vector2(0f, 25f);
            }
            else if(i == animOrderWin.Length-1)
            {
                _gameOver.FindChild(_players[loser].gameObject.name+" - Character").GetComponent<RectTransform>().rotation = Quaternion.Euler(0f,0f,90f);
                _gameOver.FindChild(_players[loser].gameObject.name+" - Character").GetComponent<RectTransform>().anchoredPosition -= new Vector2(0f, 25f);
            }

            yield return new WaitForSeconds(.1f);
        }
        itsOn.Play();
    }

    public void OnRestart()
    {
        // Loads the scene at build index 0.
        Application.LoadLevel(0);
    }

    /// <summary>
    /// Cached because GameObject.Find only finds active objects, and Start deactivates the panel
    /// right after finding it.
    /// </summary>
    Transform _gameOver;

    void Start () 
    {
        _gameOver = GameObject.Find("Game Over").transform;
        _gameOver.gameObject.SetActive(false);
        _players = new Dictionary<Players, Player>();
        // Both players must exist as active scene objects named Player1 and Player2 that carry a
        // Player component.
        _players.Add(Players.Player1, GameObject.Find("Player1").GetComponent<Player>()); 
        _players.Add(Players.Player2, GameObject.Find("Player2").GetComponent<Player>());                 

        string[] names = new string[]{ "Alex Rowan", "Sam Tilden", "Jordan Ashby Vale", "Casey Morrow" };
        // Credits are shuffled on every launch, then appended one per line.
        names = Shuffle(names);
        for(int i=0; i< names.Length; i++)
        {
            Text credits = GameObject.Find("Main Menu/Credits").GetComponent<Text>();
            credits.text += names[i] + System.Environment.NewLine;
        }
    }

    /// <summary>
    /// Returns a new array in random order: each element is filed in a SortedList under a random
    /// int key, and reading the values back in key order gives the shuffle. The input array is not
    /// modified, and an empty input gives an empty array.
    /// </summary>
    T[] Shuffle<T> (T[] OriginalArray)
    {
        System.Collections.SortedList sList = new System.Collections.SortedList();
        System.Random rand = new System.Random();
        for (int i = 0; i <= OriginalArray.GetUpperBound(0); i++)
        {
            int newRandNumber = rand.Next();
            // SortedList rejects duplicate keys, so an already used key is redrawn until it is
            // free.
            while (sList.ContainsKey(newRandNumber))
                newRandNumber = rand.Next();
            sList.Add(newRandNumber, OriginalArray[i]);
        }
        T[] outputVals = new T[OriginalArray.Length];
        sList.Values.CopyTo(outputVals, 0);
        return outputVals;
    }

    /// <summary>
    /// Keys of _players.
    /// </summary>
    private enum Players
    {
        Player1 = 0,
        Player2 = 1
    }

    /// <summary>
    /// Handles a Player1 press during a Move beat. It shows the pressed move, in its its-on form on
    /// the final level, then scores the press by timing if it matches the move Player2 sent, and
    /// with failScore otherwise.
    /// </summary>
    private void OnPlayer1Move(int move)
    {
        print("Player 1 Move");
        if(_currentState == GameState.ItsOn)
        {
            _players[Players.Player1].character.sprite = _players[Players.Player1].moves[move].itsOn;
        }
        else
        {
            _players[Players.Player1].character.sprite = _players[Players.Player1].moves[move].character;
        }

        // TargetMove is -1 when nothing was sent, so any press then counts as wrong.
        if(_players[Players.Player1].TargetMove == move)
        {
            MeasureSuccess(Players.Player1, Players.Player2);
        }
        else
        {
            _players[Players.Player1].Score += failScore;     
            _players[Players.Player1].TriggerFeedback("Lame","lame");
        }

        // Marks the beat as answered so the beat-end check in Update does not penalise this player
        // for it.
        _players[Players.Player1].IsActionTaken = true;
    }        

    /// <summary>
    /// Mirror of OnPlayer1Move, checked against the move Player1 sent.
    /// </summary>
    private void OnPlayer2Move(int move)
    {
        print("Player 2 Move");
        if(_currentState == GameState.ItsOn)
        {
            _players[Players.Player2].character.sprite = _players[Players.Player2].moves[move].itsOn;
        }
        else
        {
            _players[Players.Player2].character.sprite = _players[Players.Player2].moves[move].character;
        }

        if(_players[Players.Player2].TargetMove == move)
        {
            MeasureSuccess(Players.Player2, Players.Player1);
        }
        else
        {
            _players[Players.Player2].Score += failScore;   
            _players[Players.Player2].TriggerFeedback("Lame","lame");
        }
        _players[Players.Player2].IsActionTaken = true; 
    }

    /// <summary>
    /// Points added to Score per result; failScore is negative, so misses lower it.
    /// </summary>
    public float perfectScore =  100f;
    public float goodScore = 50f;
    public float failScore = -25f;
    /// <summary>
    /// Distances in anchored-position units. Perfect is tested first, so a press within
    /// minPerfectDistance that fails the height test falls through to the Good test.
    /// </summary>
    public float minPerfectDistance;
    public float minGoodDistance;

    /// <summary>
    /// Scores a timed press by the distance between the player's target key and its incoming key,
    /// which Update slides across each beat. Perfect needs the distance under minPerfectDistance
    /// while the incoming key is still above TargetKeyPos; Good needs only the distance under
    /// minGoodDistance. For example, with limits 10 and 30, a distance of 8 gives Perfect (+100)
    /// before the key passes the target and Good (+50) after it.
    /// </summary>
    private void MeasureSuccess(Players player, Players otherPlayer)
    {
        float diff = Vector3.Distance(_players[player].targetKey.anchoredPosition, 
        _players[player].incomingKey.anchoredPosition);

        print (player + " : " + diff+ " : " + _players[player].incomingKey.anchoredPosition.y +
        " : " + _players[player].TargetKeyPos.y);

        string score = string.Empty;
        string feedback = string.Empty;
        if(diff < minPerfectDistance && _players[player].incomingKey.anchoredPosition.y > _players[player].TargetKeyPos.y)
        {
            print("Perfect " + _currentPlayerAction);
            _players[player].Score += perfectScore;
            feedback = "perfect";
            score = "Perfect";
        }
        else if(diff < minGoodDistance)
        {
            print("Good " + _currentPlayerAction);
            _players[player].Score += goodScore;   
            feedback = "good";
            score = "Good";
        }
        else
        {
            print("Fail " + _currentPlayerAction);
            _players[player].Score += failScore;  
            feedback = "too late";  
            score = "Lame";
        }
        _players[player].TriggerFeedback(score,feedback);
    }

    /// <summary>
    /// Player1's pick becomes Player2's TargetMove. In Playing the send is also scored on timing
    /// and counts as the beat's action; in ItsOn it only sets the target.
    /// </summary>
    private void OnPlayer1Send(int move)
    {
        print("Player 1 Send");
        _players[Players.Player2].TargetMove = move;
        if(_currentState == GameState.Playing)
        {            
            MeasureSuccess(Players.Player1, Players.Player2);            
            _players[Players.Player1].IsActionTaken = true;
        }
    }   

    /// <summary>
    /// Mirror of OnPlayer1Send: Player2's pick becomes Player1's TargetMove.
    /// </summary>
    private void OnPlayer2Send(int move)
    {
        print("Player 2 Send");
        _players[Players.Player1].TargetMove = move;
        if(_currentState == GameState.Playing)
        {
            MeasureSuccess(Players.Player2, Players.Player1);        
            _players[Players.Player2].IsActionTaken = true;
        }
    }
  
    void Update () 
    {
        if(_currentState == GameState.None)
        {
            // A click on the menu starts the game and hides the menu.
            if(Input.GetMouseButtonUp(0))
            {
                CurrentState = GameState.Starting;
                GameObject.Find("Main Menu").SetActive(false);
            }
            else if(Time.realtimeSinceStartup > 1.66f)
            {
                // After 1.66 s of real time the menu music starts and fades in at three volume
                // units per second, reaching full volume about a third of a second after silence,
                // and the menu figures' animators are switched on.
                if(music.isPlaying == false)
                    music.Play();


                foreach(Animator anim in GameObject.Find("Main Menu/Guys").transform.GetComponentsInChildren<Animator>())
                {
                    anim.enabled = true;
                }

                music.volume += Time.deltaTime * 3f;
                if(music.volume > 1f) music.volume = 1f;
            }       
        }

        if(_currentState == GameState.Playing || _currentState == GameState.ItsOn)
        {
            // The bar and incoming key are driven by elapsed time divided by the full beat: 0 at
            // the start of a beat and 1 at its end.
            float duration = _nextTempoTime - _lastTempoTime;
            // Not clamped: the value exceeds 1 between the end of a beat and the frame that
            // notices it.
            float diff = Time.realtimeSinceStartup - _lastTempoTime;
            float normalizedTime = diff / duration;
            for (int i = 0; i < dividers.Length; i++)
            {
                switch(_currentPlayerAction)
                {
                    case PlayerAction.Move:
                        // Lerp clamps its factor, so the *2 makes the bar reach full colour
                        // halfway through the beat.
                        dividers[i].color = Color.Lerp(barDefaultColor, barMoveColor, normalizedTime*2f);
                    break;
                    case PlayerAction.Send:
                        dividers[i].color = Color.Lerp(barDefaultColor, barSendColor, normalizedTime*2f);
                    break;
                }
            }

            

            foreach(Player player in _players.Values)
            {
                // The incoming key slides from its start height to the mirrored height.
                player.incomingKey.anchoredPosition = new Vector3(player.IncomingKeyInitPos.x, Mathf.Lerp(player.IncomingKeyInitPos.y,-player.IncomingKeyInitPos.y, normalizedTime), player.IncomingKeyInitPos.z);
                // The target key fades in the same way as the bars.
                switch(_currentPlayerAction)
                {
                    case PlayerAction.Move:
                        player.targetKey.GetComponent<Image>().color = Color.Lerp(barDefaultColor, barMoveColor, normalizedTime*2f);
                    break;
                    case PlayerAction.Send:
                        player.targetKey.GetComponent<Image>().color = Color.Lerp(barDefaultColor, barSendColor, normalizedTime*2f);
                    break;
                }
            }

            // Beat boundary: step counting, level changes, phase switching and miss penalties all
            // happen here, once per beat.
            if(Time.realtimeSinceStartup > _nextTempoTime)
            {
                // _stepsLeft hits zero once per level; on the final level that ends the game,
                // otherwise the next level's clip, step count and button count are loaded.
                _stepsLeft--;
                if(_stepsLeft == 0)
                {   
                    if(levels[_currentLevel].itsOn)
                    {
                        CurrentState = GameState.Over;
                    }
                    else
                    {
                        // Assumes a next level exists, so the last entry of levels must be an
                        // itsOn level.
                        _currentLevel++;
                        music.clip = levels[_currentLevel].soundTrack;
                        music.Play();
                        _stepsLeft = levels[_currentLevel].lenght;                        
                        _players[Players.Player1].SetKeyPadButtons(levels[_currentLevel].buttonCount, buttonHighlight);
                        _players[Players.Player2].SetKeyPadButtons(levels[_currentLevel].buttonCount, buttonHighlight);
                        if(levels[_currentLevel].itsOn)
                        {
                            // Clearing the callbacks makes presses do nothing during the
                            // ChanginToItsOn countdown; the ItsOn setup installs the move handlers
                            // again.
                            _players[Players.Player1].OnMove = null;
                            _players[Players.Player2].OnMove = null;
                            CurrentState = GameState.ChanginToItsOn;
                            music.Stop();
                        }
                    }
                }

                // Only Playing alternates phases, so ItsOn stays in Move.
                if(_currentState == GameState.Playing)
                {
                    SwitchActions();
                }

                // This loop runs after SwitchActions, so _currentPlayerAction here already names
                // the phase of the beat that is starting.
                foreach(Player player in _players.Values)
                {                    
                    // A player who did not act during the beat just ended loses failScore, and in
                    // Send the player's own TargetMove is cleared to -1.
                    if(_nextTempoTime > 0f && player.IsActionTaken == false)
                    {
                        print(player + " Failed to " + _currentPlayerAction);                        
                        player.Score += failScore;
                        player.TriggerFeedback("Lame","press keys");  

                        if(_currentPlayerAction == PlayerAction.Send)
                        {
                            player.TargetMove = -1;
                        }             
                    }

                    // At the start of a Send beat both keys are reset: the target key turns white
                    // and the incoming key and both icons are hidden.
                    if(_currentPlayerAction == PlayerAction.Send)
                    {
                        player.targetKey.GetComponent<Image>().color = Color.white;
                        player.targetKey.transform.GetChild(0).GetComponent<Image>().color = Color.clear;
                        player.incomingKey.GetComponent<Image>().color = Color.clear;
                        player.incomingKey.transform.GetChild(0).GetComponent<Image>().color = Color.clear;
                    }

                    foreach (Image divider in dividers)
                    {
                        divider.color = barDefaultColor;
                    }       

                    // Clears the flag for the new beat.
                    player.IsActionTaken = false;                   
                }

                // The next beat is timed from the moment this one was noticed, so frame lag at
                // each boundary lengthens that beat slightly rather than being made up later.
                _lastTempoTime = Time.realtimeSinceStartup;
                _nextTempoTime = Time.realtimeSinceStartup + (1f * (60f / levels[_currentLevel].tempo));

                // On the final level nobody sends, so new random targets are dealt every beat.
                if(_currentState == GameState.ItsOn)
                {
                    OnPlayer1Send(Random.Range(0, 9));
                    OnPlayer2Send(Random.Range(0, 9));
                }
            }
        }
        else if( _currentState == GameState.ItsOn)
        {
            if(Time.realtimeSinceStartup > _nextTempoTime)
            {
                _lastTempoTime = Time.realtimeSinceStartup;
                _nextTempoTime = Time.realtimeSinceStartup + (1f * (60f / levels[_currentLevel].tempo));
            }
        }
    }

    /// <summary>
    /// Flips the phase and rewires both keypads. Entering Send clears each player's target and its
    /// icon and routes presses to the send handlers. Entering Move routes presses to the move
    /// handlers and shows the sent move's icon on both keys, or hides the incoming key when nothing
    /// was sent. It then recolours the keypads and the action label.
    /// </summary>
    private void SwitchActions()
    {
        print("Switch");
        switch(_currentPlayerAction)
        {
            case PlayerAction.Move:
                _currentPlayerAction = PlayerAction.Send;
                _players[Players.Player1].Action = _currentPlayerAction;
                _players[Players.Player2].Action = _currentPlayerAction;

                _players[Players.Player1].TargetMove = -1;
                _players[Players.Player2].TargetMove = -1;

                _players[Players.Player1].targetKey.transform.GetChild(0).GetComponent<Image>().color = Color.clear;    
                _players[Players.Player2].targetKey.transform.GetChild(0).GetComponent<Image>().color = Color.clear;

                _players[Players.Player1].targetKey.transform.GetChild(0).GetComponent<Image>().sprite = null;
                _players[Players.Player2].targetKey.transform.GetChild(0).GetComponent<Image>().sprite = null;
            
                _players[Players.Player1].OnMove = OnPlayer1Send;
                _players[Players.Player2].OnMove = OnPlayer2Send;
            break;
            case PlayerAction.Send:
                _currentPlayerAction = PlayerAction.Move;
                _players[Players.Player1].Action = _currentPlayerAction;
                _players[Players.Player2].Action = _currentPlayerAction;
                _players[Players.Player1].OnMove = OnPlayer1Move;
                _players[Players.Player2].OnMove = OnPlayer2Move;

                foreach(KeyValuePair<Players, Player> player in _players)
                {
                    // -1 means the opponent sent nothing this round.
                    if(player.Value.TargetMove != -1)
                    {
                        player.Value.incomingKey.transform.GetChild(0).GetComponent<Image>().sprite = _players[Players.Player2].moves[player.Value.TargetMove].sprite;
                        player.Value.incomingKey.GetComponent<Image>().color = moveColor;
                        player.Value.incomingKey.transform.GetChild(0).GetComponent<Image>().color = Color.white;

                        player.Value.targetKey.transform.GetChild(0).GetComponent<Image>().sprite = _players[Players.Player2].moves[player.Value.TargetMove].sprite;
                        player.Value.targetKey.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                    }
                    else
                    {
                        player.Value.incomingKey.GetComponent<Image>().color = Color.clear;
                        player.Value.incomingKey.transform.GetChild(0).GetComponent<Image>().color = Color.clear;
                    }
                }
            break;
        }
        
        // Label colour for the new phase; both actions are covered, so the white default is always
        // replaced.
        Color c = Color.white;
        switch(_currentPlayerAction)
        {
            case PlayerAction.Move:
                c = moveColor;
            break;
            case PlayerAction.Send:
                c = sendColor;
            break;
        }

        foreach(KeyValuePair<Players,Player> player in _players)
        {        
            // Assumes each key pad has nine buttons as its first children.
            Transform keypad = GameObject.Find("Canvas/" + player.Value.gameObject.name + " - Key Pad").transform; 
            for(int i = 0; i < 9; i++)
            {
                ColorBlock cb = keypad.transform.GetChild(i).GetComponent<Button>().colors;
                cb.normalColor = new Color(sendColor.r, sendColor.g, sendColor.b, cb.normalColor.a);
                keypad.transform.GetChild(i).GetComponent<Button>().colors = cb;
            }
        }

        actionText.color = c;
        actionText.text = _currentPlayerAction.ToString();
    }
}
