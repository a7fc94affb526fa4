using UnityEngine;
using System;

[Serializable]
public class Player
{
    public enum PlayerState
    {
        absent,
        /// <summary>
        /// A zombie holds a slot with a leader but no controller, until someone joins and takes it
        /// over.
        /// </summary>
        zombie,
        playing,
        removed,
    }
    //fields that can be assigned to in the Inspector
    public string name;
    public Color32 color;
    public Sprite victoryText;
    //state
    [NonSerialized] public PlayerState state;
    [NonSerialized] public Leader leader;
    [NonSerialized] public InputManager.Channel input;
}
