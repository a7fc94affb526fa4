/*
 * Polls named Unity input axes and buttons for each configured channel every frame and merges them
 * into a shared any channel, which holds the strongest stick and the union of button flags. The
 * since-last-fixed-update flags persist across frames until a FixedUpdate has run and the next
 * wipe clears them, so physics-step code sees presses made between steps. Update also marks the
 * last active channel with no player as joiningChannel.
 */
using System;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    [Flags]
    public enum ButtonState : byte
    {
        inactive                    = 0 << 0,

        pressed                     = 1 << 0,
        down                        = 1 << 1,
        up                          = 1 << 2,

        /// <summary>
        /// These two bits survive until WipeFixed clears them, while pressed, down and up are
        /// recomputed every frame.
        /// </summary>
        downSinceLastFixedUpdate    = 1 << 3,
        upSinceLastFixedUpdate      = 1 << 4,
    }

    public enum ButtonID
    {
        Action,
        Count,  // Count must be last
    }

    [Serializable]
    public class Channel
    {
        public string name;
        
        private string _horizontalAxisID;
        private string _verticalAxisID;
        private string[] _buttonIDs = new string[(int)ButtonID.Count];
        private static string[] _buttonSuffixes;
        private ButtonState[] _buttonStates = new ButtonState[(int)ButtonID.Count];

        public Vector2 direction;
        public float stickMagnitude;

        public float lastActiveTime;
        public bool currentlyActive;

        [NonSerialized] public Player player;

        public bool GetButtonState(ButtonID button, ButtonState state = ButtonState.pressed)
        {
            // Returns true when any of the given flags is set, so several flags can be tested at
            // once.
            return (_buttonStates[(int)button] & state) != 0;
        }

        public void Initialize()
        {
            // Suffixes are shared by all channels and built once from the enum names, so a channel
            // named P1 reads P1_Horizontal, P1_Vertical and P1_Action.
            if (_buttonSuffixes == null)
            {
                _buttonSuffixes = Enum.GetNames(typeof(ButtonID));
                for (var i = 0; i < (int)ButtonID.Count; i++)
                {
                    _buttonSuffixes[i] = "_" + _buttonSuffixes[i];
                }
            }

            _horizontalAxisID = name + "_Horizontal";
            _verticalAxisID = name + "_Vertical";
            for (var i = 0; i < (int)ButtonID.Count; i++)
            {
                _buttonIDs[i] = name + _buttonSuffixes[i];
            }
        }

        public void WipeAll()
        {
            direction = Vector2.zero;
            stickMagnitude = 0.0f;
            for (var i = 0; i < (int)ButtonID.Count; i++)
            {
                _buttonStates[i] = 0;
            }
        }

        public void WipeFixed()
        {
            for (var i = 0; i < _buttonStates.Length; i++)
            {
                _buttonStates[i] &= ~ButtonState.downSinceLastFixedUpdate;
                _buttonStates[i] &= ~ButtonState.upSinceLastFixedUpdate;
            }
        }

        public void Update(Channel any)
        {
            direction.x = Input.GetAxis(_horizontalAxisID);
            direction.y = Input.GetAxis(_verticalAxisID);
            stickMagnitude = direction.magnitude;
            // Diagonal input is clamped to unit length: (1, 1) has magnitude 1.41 and becomes
            // (0.71, 0.71).
            if (stickMagnitude > 1.0f)
            {
                direction /= stickMagnitude;
                stickMagnitude = 1.0f;
            }
            // any is wiped before each polling pass, so it ends the frame with the largest stick
            // of all channels.
            if (stickMagnitude > any.stickMagnitude)
            {
                any.direction = direction;
                any.stickMagnitude = stickMagnitude;
            }

            var active = stickMagnitude > 0.0f;
            for (var i = 0; i < _buttonStates.Length; i++)
            {
                // Keeps only the carried since-last-fixed-update bits before adding this frame's
                // readings.
                var state = _buttonStates[i] & (ButtonState.downSinceLastFixedUpdate | ButtonState.upSinceLastFixedUpdate);
                if (Input.GetButton(_buttonIDs[i]))
                {
                    state |= ButtonState.pressed;
                }
                if (Input.GetButtonDown(_buttonIDs[i]))
                {
                    state |= ButtonState.down | ButtonState.downSinceLastFixedUpdate;
                }
                if (Input.GetButtonUp(_buttonIDs[i]))
                {
                    state |= ButtonState.up | ButtonState.upSinceLastFixedUpdate;
                }
                _buttonStates[i] = state;
                any._buttonStates[i] |= state;
                // A channel counts as active with any stick deflection or any set flag, including
                // the carried ones.
                active |= state != 0;
            }

            if (active)
            {
                any.lastActiveTime = lastActiveTime = Time.time;
                any.currentlyActive = true;
            }

            currentlyActive = active;
        }
    }

    [SerializeField]
    private Channel[] channels;

    [NonSerialized]
    public Channel any;
    [NonSerialized]
    public Channel none;
    [NonSerialized]
    public Channel joiningChannel;

    void Awake()
    {
        foreach (var channel in channels)
        {
            channel.Initialize();
        }
        any = new Channel();
        // none is not among the polled channels, so nothing here updates it.
        none = new Channel();
    }

    private bool _lastUpdateWasFixed;

    void FixedUpdate()
    {
        // When two FixedUpdates run with no Update between them, the flags are cleared here, so
        // the second physics step does not see the same press again.
        if (WipeFixed())
        {
            any.WipeFixed();
        }
        _lastUpdateWasFixed = true;
    }

    bool WipeFixed()
    {
        if (!_lastUpdateWasFixed)
        {
            return false;
        }
        foreach (var channel in channels)
        {
            channel.WipeFixed();
        }
        _lastUpdateWasFixed = false;
        return true;
    }

    void Update()
    {
        // Clears the since flags only if a FixedUpdate ran since the last clear, so presses from
        // frames without a physics step are kept.
        WipeFixed();
        any.WipeAll();
        joiningChannel = null;
        foreach (var channel in channels)
        {
            channel.Update(any);
            if (channel.currentlyActive)
            {
                if (channel.player == null)
                {
                    joiningChannel = channel;
                }
            }
        }
    }
}
