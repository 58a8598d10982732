/*
 * Handles one player's moves from keyboard hotkeys or on-screen keypad buttons, passing each
 * chosen move index to whatever is subscribed to OnMove. It reads the current state of the
 * GameManager, found by object name, and writes hit-distance thresholds into it. The Action and
 * TargetMove setters swap the character and ghost sprites depending on that state. Prepare runs
 * once at the end of the first frame to measure the layout and fill the keypad icons.
 * SetKeyPadButtons later decides how many move indices are accepted.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour {
	private GameManager.PlayerAction _action;
	public GameManager.PlayerAction Action { 
		get { return _action; }
		set {
			// Only Send changes the sprite here; any other action just stores the value.
			if (value == GameManager.PlayerAction.Send) {
				if (GameObject.Find("Game Manager").GetComponent<GameManager>().CurrentState == GameManager.GameState.ItsOn)
					character.sprite = itsOnIdle; else
					character.sprite = idle;
			}
			
			_action = value;
		}
	}

	public Sprite idle, itsOnIdle;
	public RectTransform incomingKey, targetKey;
	public Image character, ghost;
	public Action<int> OnMove;
	public Text scoreText, feedbackText, feedbackText2;

	private int _lastFeedbackText = 0;

	public void TriggerFeedback(string trigger, string text) {
		// Alternates between the two labels, so the first call uses feedbackText2, the second
		// feedbackText, and so on, hiding the other one each time.
		if (_lastFeedbackText == 0) {
			_lastFeedbackText = 1;
			feedbackText.gameObject.SetActive(false);
			feedbackText2.gameObject.SetActive(true);
			feedbackText2.GetComponent<Animator>().SetTrigger(trigger);
			feedbackText2.text = text;
		} else {
			_lastFeedbackText = 0;
			feedbackText.gameObject.SetActive(true);
			feedbackText2.gameObject.SetActive(false);
			feedbackText.GetComponent<Animator>().SetTrigger(trigger);
			feedbackText.text = text;
		}

	}

	private int _targetMove = -1;
	public int TargetMove {
		get { return _targetMove; }
		set {
			// A value of -1 means there is no target, and both sprites return to idle; any other
			// value indexes moves and must be below moves.Length.
			if (value == -1) {
				GameManager.GameState state = GameObject.Find("Game Manager").GetComponent<GameManager>().CurrentState;
				if (state == GameManager.GameState.ItsOn || state == GameManager.GameState.ChanginToItsOn) {
					character.sprite = itsOnIdle;
					ghost.sprite = itsOnIdle;
				}
				else {
					character.sprite = idle;
					ghost.sprite = idle;
				}
			} else {
				GameManager.GameState state = GameObject.Find("Game Manager").GetComponent<GameManager>().CurrentState;
				// ChanginToItsOn counts as ItsOn here, so the ghost already shows the ItsOn pose
				// during the change.
				if (state == GameManager.GameState.ItsOn || state == GameManager.GameState.ChanginToItsOn)
					ghost.sprite = moves[value].itsOn;
				else 
					ghost.sprite = moves[value].character;
			}


			
			_targetMove = value;
		}
	}

	private int _activeKeyCount = 0;
	private float _score = 0f;
	public float Score {
		get { return _score; }
		// "N0" rounds to a whole number with group separators, so 1234.6 shows as "1,235" in an
		// English culture.
		set { _score = value; scoreText.text = _score.ToString("N0"); }
	}
	
	private bool _isActionTaken = false;
	public bool IsActionTaken {
		get { return _isActionTaken; }
		set { _isActionTaken = value; }
	}

	private Vector3 _incomingKeyInitPos;
	public Vector3 IncomingKeyInitPos { get { return _incomingKeyInitPos; } }
	private Vector3 _targetKeyPos;
	public Vector3 TargetKeyPos { get { return _targetKeyPos; } }
	
	[Serializable]
	public class Moves {
		public Sprite sprite, character, itsOn;
		public KeyCode hotKey;
	}
	[SerializeField]
	public Moves[] moves;

	// Use this for initialization
	void Awake () {
		StartCoroutine("Prepare");
	}

	IEnumerator Prepare() {
		// Waiting lets the layout settle so that rect sizes are valid.
		yield return new WaitForEndOfFrame();
		
		_incomingKeyInitPos = incomingKey.anchoredPosition;
		// The y value is half the canvas height plus half the key height, so a 1080 canvas and a
		// 100 key give 590.
		_incomingKeyInitPos.y = GameObject.Find("Canvas").GetComponent<RectTransform>().rect.height * 0.5f + incomingKey.rect.height * 0.5f;
		
		_targetKeyPos = targetKey.anchoredPosition;
		
		// Both thresholds scale with the key height: a 100-unit key gives 75 for perfect and 300
		// for good.
		GameObject.Find("Game Manager").GetComponent<GameManager>().minPerfectDistance = incomingKey.rect.height * 0.75f;
		GameObject.Find("Game Manager").GetComponent<GameManager>().minGoodDistance = incomingKey.rect.height * 3;

		// Needs a "<name> - Key Pad" object under Canvas with at least moves.Length children.
		Transform keypad = GameObject.Find("Canvas/" + gameObject.name + " - Key Pad").transform;
		for (int i = 0; i < moves.Length; i++)
			keypad.transform.GetChild(i).GetChild(0).GetComponent<Image>().sprite = moves[i].sprite;
	}

	// Update is called once per frame
	void Update () {
		if (!_isActionTaken)
			for (int i = 0; i < moves.Length; i++)
				if (Input.GetKeyDown(moves[i].hotKey) && i < _activeKeyCount && !_isActionTaken)
					MakeMove(i);
	}

	public void SetKeyPadButtons(int keyCount, Color itsOnColor) {
		// keyCount must not exceed moves.Length or the keypad's child count; keys above it keep
		// their earlier colors.
		_activeKeyCount = keyCount;

		Transform keypad = GameObject.Find("Canvas/" + gameObject.name + " - Key Pad").transform;
		for (int i = 0; i < _activeKeyCount; i++) {
			Color c = keypad.transform.GetChild(i).GetComponent<Image>().color;
			ColorBlock cb = keypad.transform.GetChild(i).GetComponent<Button>().colors;
			cb.normalColor = new Color(c.r, c.g, c.b, 1f);
			cb.pressedColor = cb.normalColor;
			cb.highlightedColor = itsOnColor;
			keypad.transform.GetChild(i).GetChild(0).GetComponent<Image>().sprite = moves[i].sprite;
			keypad.transform.GetChild(i).GetComponent<Button>().colors = cb;
		}
	}

	public void OnKeyPadPress(int i) {
		// Uses the same gate as keyboard input.
		if (!_isActionTaken && i < _activeKeyCount)
			MakeMove(i);
	}

	private void MakeMove(int i) {
		// With no subscriber, the move is dropped.
		if (OnMove != null)
			OnMove(i);
	}
}
