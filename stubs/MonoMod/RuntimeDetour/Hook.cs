/*
 * Small replacement for MonoMod.RuntimeDetour's Hook (MonoMod library). It hands on to Harmony: one
 * shared Harmony instance patches the hooked method with a prefix that runs the hooks instead of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.ExceptionServices;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    /// <summary>
    /// From its creation on, a call of Method runs Handler. The handler's first parameter is orig, a
    /// delegate of whatever type the handler declares there, then come the instance (for instance
    /// methods) and the method's parameters. Several hooks on one method chain: the newest runs
    /// first, its orig runs the next one, and the last orig runs the original body.
    /// </summary>
    public class Hook : IDisposable
    {
        public static Harmony Harmony = new Harmony("MonoMod.RuntimeDetour");
        public static Dictionary<RuntimeMethodHandle, List<Hook>> Chains = new Dictionary<RuntimeMethodHandle, List<Hook>>();
        /// <summary>
        /// Set just before the original body is called, so that the prefix lets that one call through.
        /// </summary>
        [ThreadStatic]
        public static MethodBase Bypass;

        public MethodBase Method;
        public Delegate Handler;
        public Delegate Orig;
        public Func<object, object[], object> Original;

        public Hook(MethodBase method, Delegate to)
        {
            Method = method;
            Handler = to;
            Orig = MakeOrig(to.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType);
            Original = MakeOriginal(method);
            if (!Chains.TryGetValue(method.MethodHandle, out List<Hook> chain))
            {
                Harmony.Patch(method, prefix: new HarmonyMethod(PrefixFor(method)));
                chain = new List<Hook>();
                Chains[method.MethodHandle] = chain;
            }
            chain.Add(this);
        }

        public void Dispose()
        {
            if (Chains.TryGetValue(Method.MethodHandle, out List<Hook> chain) && chain.Remove(this) && chain.Count == 0)
            {
                Chains.Remove(Method.MethodHandle);
                Harmony.Unpatch(Method, PrefixFor(Method));
            }
        }

        public static MethodInfo PrefixFor(MethodBase method)
        {
            bool returnsValue = method is MethodInfo info && info.ReturnType != typeof(void);
            return typeof(Hook).GetMethod(returnsValue ? nameof(PrefixResult) : nameof(PrefixVoid));
        }

        public static bool PrefixVoid(object __instance, object[] __args, MethodBase __originalMethod)
        {
            object result = null;
            return PrefixResult(__instance, __args, __originalMethod, ref result);
        }

        public static bool PrefixResult(object __instance, object[] __args, MethodBase __originalMethod, ref object __result)
        {
            if (Bypass != null && Bypass.MethodHandle == __originalMethod.MethodHandle)
            {
                Bypass = null;
                return true;
            }
            if (!Chains.TryGetValue(__originalMethod.MethodHandle, out List<Hook> chain) || chain.Count == 0)
            {
                return true;
            }
            __result = chain[chain.Count - 1].Run(__instance, __args);
            return false;
        }

        /// <summary>
        /// Calls the handler with orig, the instance (for instance methods) and the arguments.
        /// </summary>
        public object Run(object instance, object[] args)
        {
            List<object> handlerArgs = new List<object> { Orig };
            if (!Method.IsStatic)
            {
                handlerArgs.Add(instance);
            }
            handlerArgs.AddRange(args);
            try
            {
                return Handler.DynamicInvoke(handlerArgs.ToArray());
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// What orig does: runs the next older hook on the method, or else the original body.
        /// </summary>
        public object CallOrig(object[] origArgs)
        {
            object instance = Method.IsStatic ? null : origArgs[0];
            object[] args = Method.IsStatic ? origArgs : origArgs.Skip(1).ToArray();
            int index = Chains.TryGetValue(Method.MethodHandle, out List<Hook> chain) ? chain.IndexOf(this) : -1;
            if (index > 0)
            {
                return chain[index - 1].Run(instance, args);
            }
            Bypass = Method;
            try
            {
                return Original(instance, args);
            }
            finally
            {
                Bypass = null;
            }
        }

        /// <summary>
        /// Builds orig as a delegate of the given type whose parameters are passed on to CallOrig.
        /// </summary>
        public Delegate MakeOrig(Type delegateType)
        {
            MethodInfo invoke = delegateType.GetMethod("Invoke");
            ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression body = Expression.Call(Expression.Constant(this), typeof(Hook).GetMethod(nameof(CallOrig)),
                Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
            if (invoke.ReturnType != typeof(void))
            {
                body = Expression.Convert(body, invoke.ReturnType);
            }
            return Expression.Lambda(delegateType, body, parameters).Compile();
        }

        /// <summary>
        /// Builds a non-virtual call of the method (a `call` instruction, as a base call would be), so
        /// orig runs this very method even when the instance's class overrides it.
        /// </summary>
        public static Func<object, object[], object> MakeOriginal(MethodBase method)
        {
            DynamicMethod caller = new DynamicMethod("orig_" + method.Name, typeof(object), new[] { typeof(object), typeof(object[]) }, method.Module, true);
            ILGenerator il = caller.GetILGenerator();
            if (!method.IsStatic)
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Castclass, method.DeclaringType);
            }
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldc_I4, i);
                il.Emit(OpCodes.Ldelem_Ref);
                il.Emit(OpCodes.Unbox_Any, parameters[i].ParameterType);
            }
            MethodInfo info = (MethodInfo)method;
            il.Emit(OpCodes.Call, info);
            if (info.ReturnType == typeof(void))
            {
                il.Emit(OpCodes.Ldnull);
            }
            else if (info.ReturnType.IsValueType)
            {
                il.Emit(OpCodes.Box, info.ReturnType);
            }
            il.Emit(OpCodes.Ret);
            return (Func<object, object[], object>)caller.CreateDelegate(typeof(Func<object, object[], object>));
        }
    }
}
