// Stand-in for the game's routed RPC method wrappers (the host game's assembly, not available here).
using System;

public interface RoutedMethodBase
{
    void Invoke(long rpc, ZPackage pkg);
}

public class RoutedMethod : RoutedMethodBase
{
    private readonly Action<long> m_action;

    public RoutedMethod(Action<long> action)
    {
        m_action = action;
    }

    public void Invoke(long rpc, ZPackage pkg) => m_action(rpc);
}

public class RoutedMethod<T> : RoutedMethodBase
{
    private readonly Action<long, T> m_action;

    public RoutedMethod(Action<long, T> action)
    {
        m_action = action;
    }

    public void Invoke(long rpc, ZPackage pkg) => m_action(rpc, (T)pkg.ReadObject(typeof(T)));
}

public class RoutedMethod<T, U> : RoutedMethodBase
{
    private readonly Action<long, T, U> m_action;

    public RoutedMethod(Action<long, T, U> action)
    {
        m_action = action;
    }

    public void Invoke(long rpc, ZPackage pkg) =>
        m_action(rpc, (T)pkg.ReadObject(typeof(T)), (U)pkg.ReadObject(typeof(U)));
}

public class RoutedMethod<T, U, V, B> : RoutedMethodBase
{
    public delegate void Method(long sender, T p0, U p1, V p2, B p3);

    private readonly Method m_action;

    public RoutedMethod(Method action)
    {
        m_action = action;
    }

    public void Invoke(long rpc, ZPackage pkg) =>
        m_action(rpc, (T)pkg.ReadObject(typeof(T)), (U)pkg.ReadObject(typeof(U)), (V)pkg.ReadObject(typeof(V)), (B)pkg.ReadObject(typeof(B)));
}
