/// <summary>
/// Declares void event delegates taking zero, one or two generic arguments.
/// </summary>
public delegate void StandardEvent();
public delegate void StandardEvent<T>(T a);
public delegate void StandardEvent<T, U>(T a1, U a2);
