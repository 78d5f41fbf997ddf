using System;
using System.Collections.Generic;

/// <summary>
/// Handlers by event name, one table per delegate type. Several handlers may share a name; removing
/// a delegate equal to an added one (same method and target) takes that one out.
/// </summary>
static class EventRegistry<D> where D : Delegate
{
    private static Dictionary<string, D> _events = new Dictionary<string, D>();

    public static void Add(string name, D handler)
    {
        D current;
        _events.TryGetValue(name, out current);
        _events[name] = (D)Delegate.Combine(current, handler);
    }

    public static void Remove(string name, D handler)
    {
        D current;
        if (_events.TryGetValue(name, out current))
        {
            _events[name] = (D)Delegate.Remove(current, handler);
        }
    }

    /// <summary>Null when nothing listens, so invoking such a name does nothing.</summary>
    public static D Get(string name)
    {
        D handler;
        _events.TryGetValue(name, out handler);
        return handler;
    }
}

public static class EventManager
{
    public static void AddEvent(string name, StandardEvent handler) { EventRegistry<StandardEvent>.Add(name, handler); }
    public static void RemoveEvent(string name, StandardEvent handler) { EventRegistry<StandardEvent>.Remove(name, handler); }
    public static void Invoke(string name) { EventRegistry<StandardEvent>.Get(name)?.Invoke(); }
}

public static class EventManager<T>
{
    public static void AddEvent(string name, StandardEvent<T> handler) { EventRegistry<StandardEvent<T>>.Add(name, handler); }
    public static void RemoveEvent(string name, StandardEvent<T> handler) { EventRegistry<StandardEvent<T>>.Remove(name, handler); }
    public static void Invoke(string name, T value) { EventRegistry<StandardEvent<T>>.Get(name)?.Invoke(value); }
}

public static class EventManager<T, U>
{
    public static void AddEvent(string name, StandardEvent<T, U> handler) { EventRegistry<StandardEvent<T, U>>.Add(name, handler); }
    public static void RemoveEvent(string name, StandardEvent<T, U> handler) { EventRegistry<StandardEvent<T, U>>.Remove(name, handler); }
    public static void Invoke(string name, T value1, U value2) { EventRegistry<StandardEvent<T, U>>.Get(name)?.Invoke(value1, value2); }
}
