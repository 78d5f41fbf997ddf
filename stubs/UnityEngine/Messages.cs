// Stand-in for the Unity engine: the message methods (Awake, Update, OnTriggerEnter...) found by name, cached per type. Not Unity's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, Messages> s_tables = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string), MethodInfo> s_byName = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// There is no LateUpdate, OnGUI or OnApplicationQuit entry, so this stub never sends those
        /// Unity messages.
        /// </summary>
        internal readonly Func<Component, object, object> Awake, OnEnable, Start, FixedUpdate, Update, OnDisable, OnDestroy;
        internal readonly Func<Component, object, object> OnTriggerEnter, OnTriggerStay, OnTriggerExit;
        internal readonly Func<Component, object, object> OnCollisionEnter, OnCollisionStay, OnCollisionExit;
        internal readonly bool HostFrame;

        Messages(Type t)
        {
            Awake = Build(t, "Awake", null);
            OnEnable = Build(t, "OnEnable", null);
            Start = Build(t, "Start", null);
            FixedUpdate = Build(t, "FixedUpdate", null);
            Update = Build(t, "Update", null);
            OnDisable = Build(t, "OnDisable", null);
            OnDestroy = Build(t, "OnDestroy", null);
            OnTriggerEnter = Build(t, "OnTriggerEnter", typeof(Collider));
            OnTriggerStay = Build(t, "OnTriggerStay", typeof(Collider));
            OnTriggerExit = Build(t, "OnTriggerExit", typeof(Collider));
            OnCollisionEnter = Build(t, "OnCollisionEnter", typeof(Collision));
            OnCollisionStay = Build(t, "OnCollisionStay", typeof(Collision));
            OnCollisionExit = Build(t, "OnCollisionExit", typeof(Collision));
            // HostFrame is not a Unity message; only types that override Behaviour's
            // HostFrame(float, float) are run by the host.
            MethodInfo frame = t.GetMethod("HostFrame", BindingFlags.Instance | BindingFlags.NonPublic, null,
                new[] { typeof(float), typeof(float) }, null);
            HostFrame = frame != null && frame.DeclaringType != typeof(Behaviour);
        }

        internal static Messages For(Type t)
        {
            if (!s_tables.TryGetValue(t, out Messages m))
            {
                m = new Messages(t);
                s_tables[t] = m;
            }
            return m;
        }

        static bool IsEngineBase(Type k) =>
            k == typeof(MonoBehaviour) || k == typeof(Behaviour) || k == typeof(Component) || k == typeof(Object) || k == typeof(object);

        static MethodInfo Find(Type t, string name, Type[] args)
        {
            for (Type k = t; k != null && !IsEngineBase(k); k = k.BaseType)
            {
                MethodInfo mi = k.GetMethod(name, Flags, null, args, null);
                if (mi != null && !mi.IsGenericMethodDefinition) return mi;
            }
            return null;
        }

        // A delegate (component, argument) -> result that calls the message method, or null when the type has none.
        static Func<Component, object, object> Build(Type t, string name, Type argType)
        {
            MethodInfo mi = null;
            if (argType != null) mi = Find(t, name, new[] { argType });
            if (mi == null) mi = Find(t, name, Type.EmptyTypes);
            if (mi == null) return null;
            var c = Expression.Parameter(typeof(Component), "c");
            var a = Expression.Parameter(typeof(object), "a");
            Expression target = Expression.Convert(c, t);
            Expression call = mi.GetParameters().Length == 1
                ? Expression.Call(target, mi, Expression.Convert(a, argType))
                : Expression.Call(target, mi);
            Expression body = mi.ReturnType == typeof(void)
                ? Expression.Block(call, Expression.Constant(null, typeof(object)))
                : Expression.Convert(call, typeof(object));
            return Expression.Lambda<Func<Component, object, object>>(body, c, a).Compile();
        }

        // The method of that name (any visibility, most derived first) for SendMessage, Invoke and StartCoroutine(name).
        internal static MethodInfo ByName(Type t, string name)
        {
            if (name == null) return null;
            if (s_byName.TryGetValue((t, name), out MethodInfo found)) return found;
            for (Type k = t; k != null && !IsEngineBase(k) && found == null; k = k.BaseType)
            {
                foreach (MethodInfo mi in k.GetMethods(Flags))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    if (found == null || mi.GetParameters().Length < found.GetParameters().Length) found = mi;
                }
            }
            s_byName[(t, name)] = found;
            return found;
        }

        // Calls a method found by name; the argument is converted to the parameter's type where it can be (an int for a float).
        internal static object InvokeByName(MethodInfo method, object target, object arg, bool hasArg)
        {
            ParameterInfo[] ps = method.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (i == 0 && hasArg) args[i] = Convert(arg, pt);
                else if (ps[i].HasDefaultValue) args[i] = ps[i].DefaultValue;
                else args[i] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Host.LogException(e.InnerException ?? e);
                return null;
            }
            catch (ArgumentException e)
            {
                Host.LogException(e);
                return null;
            }
        }

        static object Convert(object arg, Type type)
        {
            if (arg == null || type.IsInstanceOfType(arg)) return arg;
            if (type.IsEnum) return Enum.ToObject(type, arg);
            if (arg is IConvertible && type.IsPrimitive) return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
            return arg;
        }
    }
}
