// Stand-in for UnityEngine, the game's engine, which can't be had here. Only the members that the
// plugin and its host call, kept plain: objects are tracked while alive, and Awake runs as Unity runs it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal static readonly List<Object> live = new();
    bool destroyed;

    public Object() => live.Add(this);

    public virtual string name { get; set; }

    /// <summary>
    /// As in Unity, null and a destroyed object both read as false.
    /// </summary>
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;

    /// <summary>
    /// Acts at once; a GameObject takes its components with it.
    /// </summary>
    public static void Destroy(Object o)
    {
        o.destroyed = true;
        live.Remove(o);
        if (o is GameObject go) go.components.ForEach(Destroy);
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    bool active = true;

    public GameObject(string name) => this.name = name;

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        if (active) Wake(c);
        return c;
    }

    /// <summary>
    /// Setting an inactive object active wakes the components added while it was inactive, so their
    /// fields can be set before Awake.
    /// </summary>
    public void SetActive(bool value)
    {
        active = value;
        if (active) components.ForEach(Wake);
    }

    static void Wake(Component c)
    {
        if (c.awake) return;
        c.awake = true;
        c.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
    }
}

public class Component : Object
{
    internal bool awake;
    public GameObject gameObject { get; internal set; }

    /// <summary>
    /// A component's name is its GameObject's.
    /// </summary>
    public override string name { get => gameObject.name; set => gameObject.name = value; }
}

public class MonoBehaviour : Component { }

public class ScriptableObject : Object { }

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
}
