/*
 * Runs rounds until one leader is left. Start seats two zombie players and calls StartGame, which
 * spawns a leader per connected seat. ReportElimination counts leaders down, shows the winner or
 * the no-win animation, and starts WaitForReset, which runs WipeAway and then StartGame again.
 * Before every round but the first, WipeOldGame drops idle players and destroys leaders and
 * trails. Update seats an unclaimed active input channel and drives music layer 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameStateManager : MonoBehaviour
{
    public static GameStateManager instance;

    private enum GameState
    {
        boot,
        playing,
        waitForReset,
    }

    public Collider rearCollider;
    public Leader playerLeaderPrefab;
    public List<Player> players;
    public float radius = 5.0f;
    public InputManager input;
    public MusicController music;
    
    /// <summary>
    /// Counts the seats at the front of players that get a leader each round; WipeOldGame keeps it
    /// at 2 or more by filling seats with zombies.
    /// </summary>
    private int _connectedPlayers;
    private GameState _state;
    public VictorZoom zoom;
    public UISlide winnerName;
    public UISlide winMessage;
    public Sprite normalWin;
    public Sprite dominatingWin;
    public Animation noWin;

    private Player _lastWinner;
    private int _winStreak;

    private int _zombieCount;

    private float _lastActiveTime;
    private int _activityScore;

    /// <summary>
    /// Reset by StartGame, lowered per elimination, and raised for mid-round joins.
    /// </summary>
    private int _activePlayers;

    private List<Leader> _leaders = new List<Leader>();

    public float _winTime;

    public bool CanEjectPlayer()
    {
        // WipeOldGame keeps a minimum of two seats, so ejection needs more than two connected.
        return _connectedPlayers > 2;
    }
    
    void Awake()
    {
        // A second manager destroys its own GameObject and leaves the first as instance.
        if (instance != null)
        {
            Debug.LogWarning("Somehow we have two GameStateManagers...");
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    void Start()
    {
        foreach (var player in players)
        {
            // Every player starts on the none channel, and the first two become zombie seats, so
            // players needs at least two entries.
            player.input = input.none;
        }

        _connectedPlayers = 2;
        players[0].state = Player.PlayerState.zombie;
        players[1].state = Player.PlayerState.zombie;
        _zombieCount = 2;
        StartGame();
    }

    public void ReportActivity()
    {
        if (_state != GameState.playing)
        {
            return;
        }
        // Calls less than a second apart build a streak, and a longer gap restarts it at 1. Calls
        // every half second pass 20 after about ten seconds.
        if (Time.time - _lastActiveTime < 1.0f)
        {
            _activityScore++;
        }
        else
        {
            _activityScore = 1;
        }
        _lastActiveTime = Time.time;
        
        if (_activityScore > 20)
        {
            music.FadeLayer(1, 1.0f, 1.0f);
        }
    }

    public void StartGame()
    {
        // _state is boot only before the first round, so the first StartGame skips the wipe.
        if (_state != GameState.boot)
        {
            WipeOldGame();
        }
        music.FadeLayer(1, 1.0f, 5.0f);

        // Spreads leaders evenly on a circle, 10 units up and facing the centre. With two players
        // the angles are -90 and 90 degrees, placing them at x = -radius and +radius; with three
        // they are 0, 120 and 240 degrees.
        var start = (_connectedPlayers == 2) ? -Mathf.PI * 0.5f : 0.0f;
        var arc = Mathf.PI * 2.0f / _connectedPlayers;
        _activePlayers = 0;
        while (_activePlayers < _connectedPlayers)
        {
            var angle = start + _activePlayers * arc;
            var n = new Vector3(Mathf.Sin(angle), 0.0f, Mathf.Cos(angle));
            SpawnLeader(players[_activePlayers], transform.position + n * radius + Vector3.up * 10.0f, Quaternion.LookRotation(-n));
            _activePlayers++;
        }
        _state = GameState.playing;
    }

    public void ReportElimination(Leader eliminated)
    {
        _activePlayers--;
        if (_activePlayers >= 2)
        {
            return;
        }
        if (_activePlayers > 0)
        {
            Leader winner = null;
            // The winner must be the only leader whose isPlaying is true; finding a second clears
            // it, and then no winner is shown.
            foreach (var leader in _leaders)
            {
                if (leader.isPlaying)
                {
                    if (winner != null)
                    {
                        winner = null;
                        break;
                    }
                    winner = leader;
                }
            }
            if (winner != null)
            {
                // Consecutive wins by one player build a streak, and the third win in a row and
                // later ones show the dominating sprite.
                if (winner.player == _lastWinner)
                {
                    _winStreak++;
                    winMessage.image.sprite = _winStreak >= 3 ? dominatingWin : normalWin;
                }
                else
                {
                    _lastWinner = winner.player;
                    _winStreak = 1;
                    winMessage.image.sprite = normalWin;
                }
                _winTime = Time.time;
                winnerName.image.sprite = winner.player.victoryText;
                zoom.zoomTarget = winner.transform;
                winMessage.Animate(3.8f);
                winnerName.Animate(4.0f);
            }
        }
        else
        {
            // With nobody left, the no-win animation plays if the state is still playing or a win
            // was shown under three seconds ago; otherwise the winner UI is just dropped.
            if (_state == GameState.playing || (Time.time - _winTime) < 3.0f)
            {
                noWin.gameObject.SetActive(true);
                noWin.Play();
                noWin.GetComponent<AudioSource>().Play();
                _lastWinner = null;
                _winStreak = 0;
            }
            zoom.zoomTarget = null;
            winMessage.Drop();
            winnerName.Drop();
        }
        // Later eliminations during the wait do not start a second WaitForReset.
        if (_state != GameState.waitForReset)
        {
            _resetCoroutine = StartCoroutine(WaitForReset());
        }
    }

    void SpawnLeader(Player player, Vector3 position, Quaternion orientation)
    {
        var leader = Instantiate(playerLeaderPrefab, position, orientation);
        leader.player = player;
        player.leader = leader;
        leader.gameObject.name = "Leader " + player.name;
        _leaders.Add(leader);
    }

    private Coroutine _resetCoroutine;

    private List<Rigidbody> _bodiesToClear = new List<Rigidbody>();

    private Coroutine _wipeCoroutine;

    /// <summary>
    /// Collects leader bodies and the trail bodies from Leader.GetTrailBodies, turns the rear
    /// collider off, and pushes each body backwards every physics step; the null check skips
    /// destroyed bodies.
    /// </summary>
    IEnumerator WipeAway()
    {
        rearCollider.enabled = false;
        foreach (var leader in _leaders)
        {
            leader.enabled = false;
            _bodiesToClear.Add(leader.GetComponent<Rigidbody>());
        }
        Leader.GetTrailBodies(_bodiesToClear);

        // WipeOldGame stops this coroutine before _state leaves waitForReset, which is why
        // WipeOldGame repeats the cleanup done after the loop.
        while (_state == GameState.waitForReset)
        {
            foreach (var body in _bodiesToClear)
            {
                if (body == null)
                {
                    continue;
                }
                body.AddForce(Vector3.back * 10.0f);
            }
            yield return new WaitForFixedUpdate();
        }
        _bodiesToClear.Clear();
        rearCollider.enabled = true;
        _wipeCoroutine = null;
    }
    
    IEnumerator WaitForReset()
    {
        _state = GameState.waitForReset;

        // When a winner was shown, the camera is released first and gets an extra second, so the
        // next round starts six seconds after this coroutine begins instead of five.
        yield return new WaitForSeconds(4.0f);
        if (zoom.zoomTarget != null)
        {
            zoom.zoomTarget = null;
            _wipeCoroutine = StartCoroutine(WipeAway());
            yield return new WaitForSeconds(1.0f);
        }
        else
        {
            _wipeCoroutine = StartCoroutine(WipeAway());
        }
        yield return new WaitForSeconds(1.0f);
        _resetCoroutine = null;
        StartGame();
    }

    private List<Player> _removedPlayers = new List<Player>();

    void WipeOldGame()
    {
        // Clean up any pending coroutines
        if (_resetCoroutine != null)
        {
            StopCoroutine(_resetCoroutine);
            _resetCoroutine = null;
        }
        if (_wipeCoroutine != null)
        {
            StopCoroutine(_wipeCoroutine);
            _wipeCoroutine = null;
            _bodiesToClear.Clear();
            rearCollider.enabled = true;
        }

        foreach (var player in players)
        {
            if (player.state == Player.PlayerState.playing)
            {
                // A playing player whose last input came more than 10 seconds before their
                // leader's elimination time is removed.
                var idleTime = player.leader.GetEliminationTime() - player.input.lastActiveTime;
                if (idleTime > 10.0f)
                {
                    player.state = Player.PlayerState.removed;
                    _removedPlayers.Add(player);
                    _connectedPlayers--;
                }
            }
        }
        // Removed players move to the end in order, so connected seats stay at the front: [A, B,
        // C, D] with B removed becomes [A, C, D, B], and _connectedPlayers drops to 3.
        players.RemoveAll(p => p.state == Player.PlayerState.removed);
        players.AddRange(_removedPlayers);
        _removedPlayers.Clear();
        
        zoom.zoomTarget = null;
        Leader.DestroyAllTrails();
        foreach (var l in _leaders)
        {
            Destroy(l.gameObject);
        }
        _leaders.Clear();
        foreach (var player in players)
        {
            player.leader = null;
            // Removed players become absent and their channel is unlinked, so InputManager can
            // offer it as a joining channel again.
            if (player.state == Player.PlayerState.removed)
            {
                player.state = Player.PlayerState.absent;
                player.input.player = null;
                player.input = input.none;
            }
        }
        // Refills seats 0 and 1 with zombies when fewer than two remain: with one connected,
        // players[1] becomes a zombie.
        if (_connectedPlayers < 2)
        {
            for (var i = _connectedPlayers; i < 2; i++)
            {
                var player = players[i];
                if (player.state != Player.PlayerState.zombie)
                {
                    player.state = Player.PlayerState.zombie;
                    _zombieCount++;
                }
            }
            _connectedPlayers = 2;
        }
    }

    void Update()
    {
        if (input.joiningChannel != null)
        {
            // A channel can claim a zombie seat at any time, but it can take a new seat only while
            // a round is playing.
            var canJoinNow = _zombieCount > 0 || _state == GameState.playing;
            if (canJoinNow)
            {
                if (_zombieCount > 0)
                {
                    // Takes the first zombie seat, whose leader StartGame already spawned, and
                    // wakes that leader with Unzombie.
                    for (int i = 0; i < _connectedPlayers; i++)
                    {
                        var player = players[i];
                        if (player.state == Player.PlayerState.zombie)
                        {
                            player.state = Player.PlayerState.playing;
                            player.input = input.joiningChannel;
                            input.joiningChannel.player = player;
                            player.leader.Unzombie();
                            _zombieCount--;
                            break;
                        }
                    }
                }
                else if (_connectedPlayers < players.Count)
                {
                    var player = players[_connectedPlayers];
                    player.input = input.joiningChannel;
                    player.state = Player.PlayerState.playing;
                    input.joiningChannel.player = player;
                    var spawnPosition = Vector3.zero;
                    // Tries up to 10 random points within radius for a spot where a 10 by 19.8 by
                    // 10 box overlaps no collider; if every try fails, the last point is used.
                    for (var i = 0; i < 10; i++)
                    {
                        var p = Random.insideUnitCircle * radius;
                        spawnPosition = transform.position + new Vector3(p.x, 10.0f, p.y);
                        if (!Physics.CheckBox(spawnPosition, new Vector3(5.0f, 9.9f, 5.0f)))
                        {
                            break;
                        }
                    }
                    SpawnLeader(player, spawnPosition, Quaternion.AngleAxis(180.0f, Vector3.up));
                    _connectedPlayers++;
                    _activePlayers++;
                }
            }
        }
        // During the reset wait, and after five seconds without ReportActivity, layer 1 is passed
        // 0.0 instead of the 1.0 used in ReportActivity.
        if (_state == GameState.waitForReset)
        {
            music.FadeLayer(1, 0.0f, 100.0f);
        }
        else if (Time.time - _lastActiveTime > 5.0f)
        {
            _activityScore = 0;
            music.FadeLayer(1, 0.0f, 1.0f);
        }
    }
}
