/*
 * Part of the small replacement for MonoMod.Cil (MonoMod library), which hands on to Harmony: the
 * delegates of ILCursor.EmitDelegate are kept here, and the emitted code calls them through these
 * invokers with the delegate's id as the last argument.
 */
using System;
using System.Collections.Generic;

namespace MonoMod.Cil
{
    public static class DelegateInvokers
    {
        public static List<Delegate> Registry = new List<Delegate>();

        public static int Register(Delegate callback)
        {
            Registry.Add(callback);
            return Registry.Count - 1;
        }

        public static void Action0(int id)
        {
            ((Action)Registry[id])();
        }

        public static void Action1<T1>(T1 a, int id)
        {
            ((Action<T1>)Registry[id])(a);
        }

        public static void Action2<T1, T2>(T1 a, T2 b, int id)
        {
            ((Action<T1, T2>)Registry[id])(a, b);
        }

        public static void Action3<T1, T2, T3>(T1 a, T2 b, T3 c, int id)
        {
            ((Action<T1, T2, T3>)Registry[id])(a, b, c);
        }

        public static void Action4<T1, T2, T3, T4>(T1 a, T2 b, T3 c, T4 d, int id)
        {
            ((Action<T1, T2, T3, T4>)Registry[id])(a, b, c, d);
        }

        public static TR Func0<TR>(int id)
        {
            return ((Func<TR>)Registry[id])();
        }

        public static TR Func1<T1, TR>(T1 a, int id)
        {
            return ((Func<T1, TR>)Registry[id])(a);
        }

        public static TR Func2<T1, T2, TR>(T1 a, T2 b, int id)
        {
            return ((Func<T1, T2, TR>)Registry[id])(a, b);
        }

        public static TR Func3<T1, T2, T3, TR>(T1 a, T2 b, T3 c, int id)
        {
            return ((Func<T1, T2, T3, TR>)Registry[id])(a, b, c);
        }

        public static TR Func4<T1, T2, T3, T4, TR>(T1 a, T2 b, T3 c, T4 d, int id)
        {
            return ((Func<T1, T2, T3, T4, TR>)Registry[id])(a, b, c, d);
        }
    }
}
