/*
 * Extension helpers for Unity rectangles, cameras, colors, strings, game objects, transforms,
 * lists, arrays, XML node lists and UILabel text, plus small tuple classes. The helpers stand
 * alone, apart from GetAllComponentsInChildren handing its walk to ProcessChild. The random
 * helpers draw from UnityEngine.Random, so they follow whatever seed is active when they are
 * called.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Strict comparisons mean rectangles that only share an edge do not overlap. With r at x 0
        /// and width 10 and rect at x 10, the test 10 &lt; 10 is false.
        /// </summary>
        public static bool OverlapsWithRect(this Rect r, Rect rect)
        {
            if (rect.x < r.x + r.width &&
                rect.x + rect.width > r.x &&
                rect.y < r.y + r.height &&
                rect.y + rect.height > r.y)
            {
                return true;
            }
            return false;
        }
        public static bool PointSeenByCamera(this Camera thisCamera, Vector3 point)
        { 
            Vector3 tempVec = Vector3.zero;
            tempVec = thisCamera.WorldToViewportPoint(point);
            // Viewport x and y in 0..1 place the point inside the view, and z >= 0 rejects points
            // behind the camera; clip-plane distances and occluders are not checked.
            if (tempVec.x >= 0.0f && tempVec.x <= 1.0f && tempVec.y >= 0.0f && tempVec.y <= 1.0f && tempVec.z >= 0.0f)
            {
                return true;
            }
            return false;
        }

        public static string GetTimestamp(this DateTime value)
        {
            // Gives text such as 14:05.09,123; GetTimestamp2 below drops the milliseconds.
            return value.ToString("HH:mm.ss,fff");
        }

        public static string GetTimestamp2(this DateTime value)
        {
            return value.ToString("HH:mm.ss");
        }

        public static string ToHex(this Color color)
        {
            // Each channel is scaled to 0..255 and truncated. The mask wraps values outside 0..1
            // instead of clamping them, so 1.2 gives 306 & 255 = 50. Alpha is not encoded.
            int ri = (int)(255f * color.r) & 255;
            int gi = (int)(255f * color.g) & 255;
            int bi = (int)(255f * color.b) & 255;

            // Packs RRGGBB as six uppercase hex digits: (1, 0.5, 0) gives 255, 127, 0 and FF7F00.
            return (ri << 16 | gi << 8 | bi).ToString("X6");
        }

        public static Color ParseHex(this Color color, string hex)
        {
            try
            {
                // AllowHexSpecifier takes bare hex digits only. A leading # or 0x, null or empty
                // input makes Parse throw, and the catch returns white.
                int iHex = int.Parse(hex, System.Globalization.NumberStyles.AllowHexSpecifier);

                // Only RGB are set, and alpha keeps the receiving color's value. FF7F00 gives r 1,
                // g about 0.498 and b 0.
                color.r = ((iHex >> 16 & 255) / 255f);
                color.g = ((iHex >> 8 & 255) / 255f);
                color.b = ((iHex & 255) / 255f);
                return color;
            }
            catch (Exception)
            {
                return Color.white;
            }
        }

        /// <summary>
        /// Converts hue, saturation and brightness in 0..1 to RGB. In each 60-degree sector one
        /// channel sits at brightness, one at brightness minus brightness times saturation, and the
        /// third ramps between them.
        /// </summary>
        public static Color ParseHSB(this Color color, float hue, float saturation, float brightness, float alpha = 1f)
        {
            float fInnerR = brightness, fInnerG = brightness, fInnerB = brightness;

            // Zero saturation leaves all three channels at brightness, a gray.
            if (saturation != 0f)
            {
                float fMax = brightness;
                float fDif = brightness * saturation;
                float fMin = brightness - fDif;

                // Hue 0.5 is 180 degrees and lands in the 180..240 sector. With brightness 1 and
                // saturation 1, min is 0 and the result is (0, 1, 1), cyan.
                float fh = hue * 360f;

                if (fh < 60f)
                {
                    fInnerR = fMax;
                    fInnerG = fh * fDif / 60f + fMin;
                    fInnerB = fMin;
                }
                else
                    if (fh < 120f)
                {
                    fInnerR = -(fh - 120f) * fDif / 60f + fMin;
                    fInnerG = fMax;
                    fInnerB = fMin;
                }
                else
                        if (fh < 180f)
                {
                    fInnerR = fMin;
                    fInnerG = fMax;
                    fInnerB = (fh - 120f) * fDif / 60f + fMin;
                }
                else
                            if (fh < 240f)
                {
                    fInnerR = fMin;
                    fInnerG = -(fh - 240f) * fDif / 60f + fMin;
                    fInnerB = fMax;
                }
                else
                                if (fh < 300f)
                {
                    fInnerR = (fh - 240f) * fDif / 60f + fMin;
                    fInnerG = fMin;
                    fInnerB = fMax;
                }
                else
                                    if (fh <= 360f)
                {
                    fInnerR = fMax;
                    fInnerG = fMin;
                    fInnerB = -(fh - 360f) * fDif / 60f + fMin;
                }
                else
                                    {
                    // A hue above 1 goes past 360 degrees and yields black.
                    fInnerR = 0f;
                    fInnerG = 0f;
                    fInnerB = 0f;
                }
            }

            // Clamping keeps each channel in 0..1; alpha comes from the argument, which defaults
            // to 1.
            color.r = Mathf.Clamp01(fInnerR);
            color.g = Mathf.Clamp01(fInnerG);
            color.b = Mathf.Clamp01(fInnerB);
            color.a = alpha;
            return color;
        }


        /// <summary>
        /// Uses int.TryParse, so 3.5 and values beyond the int range return false, while a leading
        /// sign or surrounding whitespace is accepted.
        /// </summary>
        public static bool IsNumber(this string text)
        {
            int result;
            return int.TryParse(text, out result);
        }


        public static List<T> GetAllComponentsInChildren<T>(this GameObject obj) where T : Component
        {
            List<T> components = new List<T>();
            ProcessChild<T>(obj.transform, ref components);

            return components;
        }

        /// <summary>
        /// Walks depth-first in pre-order: the object itself first, then each child subtree in
        /// order. Transform enumeration does not skip inactive children, so their components are
        /// included.
        /// </summary>
        static void ProcessChild<T>(Transform obj, ref List<T> list) where T : Component
        {
            T component = obj.GetComponent<T>();
            if (component != null) list.Add(component);

            foreach (Transform child in obj)
                ProcessChild<T>(child, ref list);
        }


        public static T GetOrCreateComponent<T>(this GameObject prefab) where T : Component
        {
            T component = prefab.GetComponent<T>();
            if (component == null)
                component = prefab.AddComponent<T>();

            return component;
        }

        /// <summary>
        /// Passing true includes inactive objects, and the search includes obj itself, so obj's own
        /// component comes back when it has one; returns null when there is none.
        /// </summary>
        public static T GetComponentInChidrenEvenInactiveOne<T>(this GameObject obj) where T : Component
        {
            T[] components = obj.GetComponentsInChildren<T>(true);
            if (components.Length == 0)
                return null;
            return components[0];
        }

        public static List<T> GetComponentsInChidrenEvenInactiveOnes<T>(this GameObject obj) where T : Component
        {
            T[] components = obj.GetComponentsInChildren<T>(true);
            // Returns null rather than an empty list when nothing is found, so callers must check
            // for null.
            if (components.Length == 0)
                return null;
            return new List<T>(components);
        }

        public static GameObject GetOrCreateGameObject(this GameObject prefab, string name)
        {
			return null;
        }

        public static byte[] GetBytes(this string s)
        {
            // Copies two bytes per char straight from the UTF-16 chars in machine byte order, with
            // no encoding step: abc gives 6 bytes.
            byte[] data = new byte[s.Length * sizeof(char)];
            System.Buffer.BlockCopy(s.ToCharArray(), 0, data, 0, data.Length);
            return data;
        }
    
        public static void Initialize(this object[] array, object value)
        {
            // Stores the same value in every slot, so a reference-type value is shared across all
            // slots, not copied per slot.
            for (int i = 0, len = array.Length; i < len; i++)
                array[i] = value;
        }

        public static T GetRandom<T>(this List<T> list, bool removeFromList = false)
        {
            if (list.Count > 0)
            {
                // The int overload of Range excludes its upper bound, so i runs 0..Count-1. An
                // empty list returns default(T) untouched; with removeFromList the drawn item is
                // also taken out.
                int i = UnityEngine.Random.Range(0, list.Count);
                T item = list[i];

                if (removeFromList)
                    list.RemoveAt(i);

                return item;
            }
            return default(T);
        }

        public static T GetRandom<T>(this T[] list)
        {
            if (list.Length > 0)
            {
                int i = UnityEngine.Random.Range(0, list.Length);
                T item = list[i];

                return item;
            }
            return default(T);
        }

        /// <summary>
        /// Returns the first matching index, or -1 when no element matches.
        /// </summary>
        public static int FindPositionInList<T>(this List<T> list, Predicate<T> condition)
        {
            int listCount       = list.Count;
            if (listCount == 0)
                return -1;

            for (int i = 0; i < listCount; i++)
                if (condition(list[i]))
                    return i;

            return -1;
        }

        /// <summary>
        /// ascending true picks the largest value and false the smallest, and ties keep the
        /// earliest element. Values 3, 7, 7 with ascending pick the first 7; an empty list returns
        /// default(T).
        /// </summary>
        public static T FindBestMatch<T>(this List<T> list, Func<T, float> valueGetter, bool ascending = true)
        {
            T   bestMatch;
            bestMatch           = default(T);
            float bestValue     = ascending ? float.MinValue : float.MaxValue;

            foreach (T t in list)
            {
                float current   = valueGetter(t);
                if ((ascending  && current > bestValue) ||
                    (!ascending && current < bestValue))
                {
                    bestMatch   = t;
                    bestValue   = current;
                }
            }
            return bestMatch;
        }


        public static List<T> Clone<T>(this List<T> list)
        {
            // Shallow copy: a new list that holds the same element references.
            List<T> clone = new List<T>();
            list.ForEach(x => clone.Add(x));
            return clone;
        }

        public static void SetLayerRecursively(this GameObject obj, int layer)
        {
            obj.layer = layer;
            foreach (Transform item in obj.transform)
                item.gameObject.SetLayerRecursively(layer);
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            int n = list.Count;
            while (n-- > 1)
            {
                // Fisher–Yates shuffle. n+1 is passed because the upper bound is exclusive,
                // letting k equal n so an item can stay in place; lists of 0 or 1 items are left
                // unchanged.
                int k = UnityEngine.Random.Range(0, n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static bool IsTrueForAll<T>(this T[] array, Predicate<T> condition)
        {
            // An empty array returns true.
            for (int i = 0, len = array.Length; i < len; i++)
                if (!condition(array[i]))
                    return false;
            return true;
        }
        
        public static bool ForEach<T>(this T[] array, Action<T> action)
        {
            for (int i = 0, len = array.Length; i < len; i++)
                action(array[i]);
            // Returns true whatever the actions do.
            return true;
        }

        public static bool Contains<T>(this T[] array, T item, int length = -1)
        {
            // A length of -1 means the whole array; otherwise only the first length items are
            // searched, and length must not exceed array.Length.
            if (length == -1)
                length = array.Length;

            for (int i = 0; i < length; i++)
                if (array[i].Equals(item))
                    return true;
            return false;
        }

        public static T Find<T>(this ReadOnlyCollection<T> collection, Predicate<T> condition)
        {
            for (int i = 0, len = collection.Count; i < len; i++)
                if (condition(collection[i]))
                    return collection[i];
            return default(T);
        }

        public static T Find<T>(this T[] array, Predicate<T> condition)
        {
            for (int i = 0, len = array.Length; i < len; i++)
                if (condition(array[i]))
                    return array[i];
            return default(T);
        }

        public static bool StringArrayContains(this string[] array, string item)
        {
            for (int i = 0, len = array.Length; i < len; i++)
                if (array[i] == item)
                    return true;
            return false;
        }

        public static void InvokeIfExists(this MonoBehaviour scriptObject, string methodName, params object[] parameters)
        {
            Type t = scriptObject.GetType();
            // Type.GetMethod with a name finds public methods only and throws
            // AmbiguousMatchException when the name is overloaded. The parameters must match the
            // found method's signature or Invoke throws.
            System.Reflection.MethodInfo method = t.GetMethod(methodName);
            if (t.GetMethod(methodName) != null)
                method.Invoke(scriptObject, parameters);
        }

        public static XmlNode FindFirstChild(this XmlNodeList list, Predicate<XmlNode> condition)
        {
            foreach (XmlNode n in list)
                if (condition(n))
                    return n;
            return null;
        }

        /// <summary>
        /// Searches two levels: first the direct children by name, then the children of each child
        /// through Transform.FindChild.
        /// </summary>
        public static GameObject FindChildInChildren(this GameObject parent, string name)
        {
            Transform p = parent.transform;
            int childCount = p.childCount;

            for (int i = 0; i < childCount; i++)
            {
                Transform trans = p.GetChild(i);
                if (trans.name == name)
                {
                    return trans.gameObject;
                }
            }

            for (int i = 0; i < childCount; i++)
            {
                Transform trans = p.GetChild(i).FindChild(name);
                // The name check rejects path-style names, which FindChild resolves to a deeper
                // object whose own name differs.
                if (trans != null && trans.name == name)
                    return trans.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Builds the label one character at a time and stops at the first character that pushes
        /// the printed width past maxWidth; that character stays in the label.
        /// </summary>
        public static bool SetText(this UILabel label, string text, int maxWidth)
        {
            bool result = true;
            label.text = string.Empty;
            for (int i = 0, len = text.Length; i < len; i++)
            {
                label.text += text[i];

                if (label.printedSize.x > maxWidth)
                {
                    // True when the whole text fits or only its final character overflows. If
                    // Hello overflows at the third character, the label holds Hel and 3 >= 5 gives
                    // false.
                    result = label.text.Length >= text.Length;
                    break;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Read-only pair whose items are fixed at construction.
    /// </summary>
    public sealed class Tuple<T1, T2>
    {
        private readonly T1 item1;
        private readonly T2 item2;

        public Tuple(T1 item1, T2 item2)
        {
            this.item1 = item1;
            this.item2 = item2;
        }

        public T1 Item1
        {
            get { return item1; }
        }

        public T2 Item2
        {
            get { return item2; }
        }
    }

    public sealed class Tuple<T1, T2, T3>
    {
        private readonly T1 item1;
        private readonly T2 item2;
        /// <summary>
        /// Unlike the other items, Item3 stays writable through its setter after construction.
        /// </summary>
        private T3 item3;

        public Tuple(T1 item1, T2 item2, T3 item3)
        {
            this.item1 = item1;
            this.item2 = item2;
            this.item3 = item3;
        }

        public T1 Item1
        {
            get { return item1; }
        }

        public T2 Item2
        {
            get { return item2; }
        }

        public T3 Item3
        {
            get { return item3; }
            set { item3 = value; }
        }
    }

    public sealed class Tuple<T1, T2, T3, T4>
    {
        private readonly T1 item1;
        private readonly T2 item2;
        private readonly T3 item3;
        private readonly T4 item4;

        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            this.item1 = item1;
            this.item2 = item2;
            this.item3 = item3;
            this.item4 = item4;
        }

        public T1 Item1
        {
            get { return item1; }
        }

        public T2 Item2
        {
            get { return item2; }
        }

        public T3 Item3
        {
            get { return item3; }
        }

        public T4 Item4
        {
            get { return item4; }
        }
    }
}
