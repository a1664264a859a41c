/*
 * Carries an ordered set of untyped event arguments. Get casts directly and throws on a bad index
 * or type, while TryGet returns false with a default result.
 */
using System;

public class GameEventData : EventArgs{

    private readonly object[] args;

    public GameEventData(params object[] _args)
    {
        args = _args;
    }

    public T Get<T>(int index)
    {
        return (T)args[index];
    }

    public bool TryGet<T>(int index, out T result)
    {
        result = default;

        if (args == null || index < 0 || index >= args.Length)
        {
            return false;
        }

        try
        {
            object value = args[index];

            // A null element fails the type test, so TryGet returns false rather than a null
            // result.
            if (value is T typedValue)
            {
                result = typedValue;
                return true;
            }

            return false;
        }
        catch
        {
            return false;
        }
    }
}
