// A stand-in for the Unity engine: objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int _nextID;
        readonly int _instanceID = ++_nextID;
        internal bool _destroyed;

        public string name { get; set; }

        public int GetInstanceID() => _instanceID;

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is Material material)
            {
                return (T)(Object)new Material(material);
            }
            var component = (Component)(Object)original;
            return Instantiate(original, component.transform.position, component.transform.rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(source, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.SetActive(true);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy._activeSelf = false;
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform._localPosition = source.transform._localPosition;
            copy.transform._localRotation = source.transform._localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source._components.Skip(1))
            {
                var added = (Component)Activator.CreateInstance(component.GetType(), true);
                added.gameObject = copy;
                copy._components.Add(added);
                map[component] = added;
            }
            foreach (var child in source.transform._children)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy._activeSelf = child.gameObject._activeSelf;
                childCopy.transform._parent = copy.transform;
                copy.transform._children.Add(childCopy.transform);
            }
            return copy;
        }

        static void CopyFields(Object source, Object copy, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        continue;
                    }
                    var value = field.GetValue(source);
                    if (value is Object reference && map.TryGetValue(reference, out var counterpart))
                    {
                        value = counterpart;
                    }
                    field.SetValue(copy, value);
                }
            }
        }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject || obj is Component)
            {
                Engine.destroyQueue.Add(obj);
            }
            else if (obj != null)
            {
                obj._destroyed = true;
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            var aNull = a is null || a._destroyed;
            var bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => _instanceID;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            _components.Add(new Transform { gameObject = this });
            Engine.gameObjects.Add(this);
        }

        public Transform transform => (Transform)_components[0];
        public bool activeSelf => _activeSelf;
        internal bool activeInHierarchy => _activeSelf && !_destroyed && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            foreach (var behaviour in transform.SelfAndDescendants().SelectMany(t => t.gameObject._components).OfType<MonoBehaviour>())
            {
                if (value)
                {
                    Engine.Awake(behaviour);
                }
                else
                {
                    behaviour._coroutines.Clear();
                }
            }
        }

        public T GetComponent<T>() => _components.Where(c => !c._destroyed).OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Awake(behaviour);
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => transform.SelfAndDescendants()
            .Where(t => t.gameObject.activeInHierarchy)
            .SelectMany(t => t.gameObject._components).Where(c => !c._destroyed).OfType<T>().ToArray();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awoken;
        [NonSerialized] internal bool _started;
        [NonSerialized] internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine, owner = this };
            if (coroutine.MoveNext())
            {
                _coroutines.Add(coroutine);
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            _coroutines.Remove(coroutine);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;

        public Vector3 localScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Transform parent
        {
            get { return _parent; }
            set
            {
                var worldPosition = position;
                var worldRotation = rotation;
                _parent?._children.Remove(this);
                _parent = value;
                _parent?._children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Transform Find(string name) => _children.FirstOrDefault(c => c.gameObject.name == name);

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;

        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        internal IEnumerable<Transform> SelfAndDescendants() =>
            new[] { this }.Concat(_children.ToList().SelectMany(c => c.SelfAndDescendants()));
    }
}
