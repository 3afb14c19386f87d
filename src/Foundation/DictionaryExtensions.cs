/*
 * Lookup helpers over IDictionary built on a single TryGetValue each: return a default, a
 * generated default or a translated value, create and store a missing entry, or run an action when
 * a key is present. DebuggerStepThrough makes the debugger step over them. FullOuterJoin pairs two
 * dictionaries by key, filling absent sides with the given defaults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ZalriTra.KzdLib.Foundation
{
    public static class DictionaryExtensions
    {
        [DebuggerStepThrough]
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> d, TKey key, TValue defaultValue = default(TValue))
        {
            if (d.TryGetValue(key, out var v)) return v;
            return defaultValue;
        }

        [DebuggerStepThrough]
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> d, TKey key, Func<TValue> defaultValueGenerator)
        {
            // The generator runs only on a miss, so costly defaults are not built when the key
            // exists.
            if (d.TryGetValue(key, out var v)) return v;
            return defaultValueGenerator();
        }

        [DebuggerStepThrough]
        public static TResult GetValueOrDefault<TKey, TValue, TResult>(this IDictionary<TKey, TValue> d, TKey key, Func<TValue, TResult> translator, Func<TResult> defaultResultGenerator)
        {
            // translator is applied only to a found value; on a miss the generated result is
            // returned untranslated.
            if (d.TryGetValue(key, out var v)) return translator(v);
            return defaultResultGenerator();
        }

        [DebuggerStepThrough]
        public static TResult GetValueOrDefault<TKey, TValue, TResult>(this IDictionary<TKey, TValue> d, TKey key, Func<TValue, TResult> translator, TResult defaultResult)
        {
            if (d.TryGetValue(key, out var v)) return translator(v);
            return defaultResult;
        }

        [DebuggerStepThrough]
        public static TValue GetValueOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> d, TKey key, Func<TValue> creator)
        {
            // Forwards to the key-aware overload, discarding the key.
            return d.GetValueOrCreate(key, k => creator());
        }

        [DebuggerStepThrough]
        public static TValue GetValueOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> d, TKey key, Func<TKey, TValue> creator)
        {
            if (!d.TryGetValue(key, out var v))
            {
                v = creator(key);
                // Whatever creator returns, null included, is stored. If creator itself adds key
                // to d, Add throws on the duplicate.
                d.Add(key, v);
            }
            return v;
        }

        [DebuggerStepThrough]
        public static void InvokeIfContainsKey<TKey, TValue>(this IDictionary<TKey, TValue> d, TKey key, Action<TValue> thenAction, Action elseAction = null)
        {
            if (d.TryGetValue(key, out var v))
                thenAction(v);
            else
                elseAction?.Invoke();
        }

        [DebuggerStepThrough]
        public static TResult InvokeIfContainsKey<TKey, TValue, TResult>(this IDictionary<TKey, TValue> d, TKey key, Func<TValue, TResult> action, TResult defaultValue)
        {
            if (d.TryGetValue(key, out var v))
                return action(v);
            return defaultValue;
        }

        public static IEnumerable<Tuple<TKey, T1, T2>> FullOuterJoin<TKey, T1, T2>(this Dictionary<TKey, T1> dic1, Dictionary<TKey, T2> dic2, T1 default1 = default(T1), T2 default2 = default(T2))
        {
            // Every dic1 key comes first, paired with dic2's value or default2. For example,
            // {a:1,b:2} and {b:x,c:y} give (a,1,default2), (b,2,x), (c,default1,y).
            var l1 = from kv in dic1 select new Tuple<TKey, T1, T2>(kv.Key, kv.Value, dic2.GetValueOrDefault(kv.Key, default2));
            // Keys present in both were already emitted above, so only dic2-only keys are added
            // here, each paired with default1.
            var l2 = from kv in dic2 where !dic1.ContainsKey(kv.Key) select new Tuple<TKey, T1, T2>(kv.Key, default1, kv.Value);
            return l1.Concat(l2);
        }
    }
}
