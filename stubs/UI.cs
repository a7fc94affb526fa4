// A stand-in for the Unity engine's UI, event system and the Standard Assets depth of field: nothing is
// drawn; the event system moves the selection and presses buttons as the engine's menu navigation does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> _listeners = new List<Action>();

        public void AddListener(Action call) => _listeners.Add(call);

        public void Invoke() => _listeners.ToList().ForEach(call => call());
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();

        public void Select() => EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        float _lastVertical;

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        void Awake()
        {
            current = this;
        }

        void Update()
        {
            var selected = currentSelectedGameObject;
            var vertical = Input.GetAxis("Vertical");
            var moved = vertical != 0 && _lastVertical == 0;
            _lastVertical = vertical;
            if (selected == null || !selected.activeInHierarchy)
            {
                return;
            }
            if (moved)
            {
                var buttons = Engine.gameObjects.Where(g => g.activeInHierarchy && g.GetComponent<Button>() != null).ToList();
                var index = buttons.IndexOf(selected) + (vertical < 0 ? 1 : -1);
                if (index >= 0 && index < buttons.Count)
                {
                    currentSelectedGameObject = buttons[index];
                }
            }
            if (Input.GetButtonDown("Submit"))
            {
                currentSelectedGameObject.GetComponent<Button>()?.onClick.Invoke();
            }
        }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    public class DepthOfField : UnityEngine.MonoBehaviour
    {
        public float focalLength = 10;
    }
}
