/*
 * Each class wraps one Action<T> callback; GameAction also requires T to have a parameterless
 * constructor.
 */
using System;

public class GameAction<T> where T : new()
{
    public Action<T> Action { get; set; }
}
public class LocalGameAction<T>
{
    public Action<T> Action { get; set; }
}
