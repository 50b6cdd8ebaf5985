// Stand-in for Risk of Rain 2: WeightedSelection, Xoroshiro128Plus PRNG, HG.ArrayUtils, LegacyResourcesAPI and RoR2Application.onLoad.
using System;
using System.Collections.Generic;

namespace RoR2
{
    public partial class WeightedSelection<T>
    {
        public struct ChoiceInfo { public T value; public float weight; }
        readonly List<ChoiceInfo> list;
        public WeightedSelection(int capacity = 8) { list = new List<ChoiceInfo>(capacity); }
        public int Count => list.Count;
        public float totalWeight { get; private set; }
        public ChoiceInfo[] choices => list.ToArray();
        public void AddChoice(T value, float weight) => AddChoice(new ChoiceInfo { value = value, weight = weight });
        public void AddChoice(ChoiceInfo choice) { list.Add(choice); totalWeight += choice.weight; }
        public void RemoveChoice(int index) { totalWeight -= list[index].weight; list.RemoveAt(index); }
        public ChoiceInfo GetChoice(int i) => list[i];
        public int EvaluateToChoiceIndex(float normalizedIndex)
        {
            if (list.Count == 0) throw new InvalidOperationException("Cannot evaluate an empty WeightedSelection.");
            float target = normalizedIndex * totalWeight, sum = 0;
            for (int i = 0; i < list.Count; i++) { sum += list[i].weight; if (target < sum) return i; }
            return list.Count - 1;
        }
        public T Evaluate(float normalizedIndex) => list[EvaluateToChoiceIndex(normalizedIndex)].value;
    }

    public partial class Xoroshiro128Plus
    {
        ulong s0, s1;
        public Xoroshiro128Plus(ulong seed) { s0 = SplitMix(ref seed); s1 = SplitMix(ref seed); if ((s0 | s1) == 0) s1 = 1; }
        static ulong SplitMix(ref ulong x) { ulong z = x += 0x9E3779B97F4A7C15UL; z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL; z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL; return z ^ (z >> 31); }
        static ulong Rotl(ulong x, int k) => (x << k) | (x >> (64 - k));
        public ulong nextUlong { get { ulong a = s0, b = s1, r = a + b; b ^= a; s0 = Rotl(a, 24) ^ b ^ (b << 16); s1 = Rotl(b, 37); return r; } }
        public float nextNormalizedFloat => (nextUlong >> 40) * (1f / (1 << 24));
        public float RangeFloat(float min, float max) => min + (max - min) * nextNormalizedFloat;
        public int RangeInt(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
        public T NextElementUniform<T>(List<T> list) => list[RangeInt(0, list.Count)];
        public T NextElementUniform<T>(T[] array) => array[RangeInt(0, array.Length)];
    }

    public static partial class RoR2Application
    {
        public static event Action onLoad;
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus((ulong)DateTime.UtcNow.Ticks);
        public static void RaiseOnLoad() => onLoad?.Invoke();
    }

    public static partial class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => UnityEngine.AddressableAssets.Addressables.LoadFromContent<T>(path);
    }
}

namespace HG
{
    public static partial class ArrayUtils
    {
        public static void ArrayAppend<T>(ref T[] array, ref T value) { Array.Resize(ref array, (array?.Length ?? 0) + 1); array[array.Length - 1] = value; }
    }
}
