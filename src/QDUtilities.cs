using System.Xml;
using System;
using System.Reflection;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Extensions;

using Component = UnityEngine.Component;
using Debug = UnityEngine.Debug;

public class QDUtilities
{
    #region xmlUtilities

    /// <summary>
    /// This is global and mutable. ToXmlElement turns it off while writing a nested object whose
    /// field has SaveDefaultValues, then turns it back on.
    /// </summary>
    public static bool OmitDefaultValues = true;
    /// <summary>
    /// Writes the fields of obj as one element named after its short type name. Simple values
    /// become attributes. Lists become child List elements, and other objects become nested child
    /// elements. A null obj gives null.
    /// </summary>
    public static XmlElement ToXmlElement(object obj, XmlDocument doc)
    {
        if (obj == null)
            return null;

        Type t = obj.GetType();
        FieldInfo[] props = t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        // StatusEffect subclasses are read with FlattenHierarchy as well.
        if (t.IsSubclassOf(typeof(StatusEffect)))
            props = t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);

        XmlElement dataNode = doc.CreateElement(t.Name);

        foreach (FieldInfo prop in props)
        {
            var name = prop.Name;

            var value = prop.GetValue(obj);
            // Null fields are never written, so on load they keep whatever the target object
            // already holds.
            if (value == null)
                continue;

            var propType = value.GetType();

            // Check to see if the field type inner type is simple string, If it is, save it it.
            bool shouldSavePropForXmlSave = false;
            // A field is written only if it is simple or a list, or if it carries SaveFieldToXml
            // or SaveAsString. RuntimeField overrides all of these and excludes the field.
            if (IsSimpleStringSerializable(propType))
                shouldSavePropForXmlSave = true;

            if (typeof(IList).IsAssignableFrom(prop.FieldType))
                shouldSavePropForXmlSave = true;

            // check to see if this field has an overriding attribute for saving as xml data
            if (prop.GetCustomAttributes(typeof(SaveFieldToXml), false).Length > 0)
                shouldSavePropForXmlSave = true;

            // check to see if it is save as a string attribute
            if (prop.GetCustomAttributes(typeof(SaveAsString), false).Length > 0)
                shouldSavePropForXmlSave = true;

            // Checked last so that it wins over every other reason to save.
            if (prop.GetCustomAttributes(typeof(RuntimeField), false).Length > 0)
                shouldSavePropForXmlSave = false;

            // if all this fails, don't save this prop
            if (shouldSavePropForXmlSave == false)
                continue;

            if (typeof(IList).IsAssignableFrom(prop.FieldType))
            {
                // The field name goes in the Name attribute so the loader can find the field
                // again. The element type goes in ObjectType.
                XmlElement listNode = doc.CreateElement("List");
                listNode.SetAttribute("Name", prop.Name);
                // need to store the type that was being stored in the List otherwise it will make it odd
                string type = string.Empty;
                if (prop.FieldType.IsArray)
                    type = prop.FieldType.GetElementType().ToString();
                else
                    type = prop.FieldType.GetGenericArguments()[0].ToString();

                listNode.SetAttribute("ObjectType", type);
                var list = value as IList;
                foreach (var item in list)
                {
                    var itemType = item.GetType();
                    // Simple items become elements named by the item's type, with full-precision text.
                    // Any other item is written recursively as its own element.
                    if (IsSimpleStringSerializable(itemType))
                    {
                        XmlElement subListElement = doc.CreateElement(itemType.Name);
                        subListElement.InnerText = ToExactString(item);
                        listNode.AppendChild(subListElement);
                    }
                    else
                    {
                        XmlElement subElement = ToXmlElement(item, doc);
                        listNode.AppendChild(subElement);
                    }
                }
                // An empty list writes nothing, so the loader leaves that field as it was.
                if (listNode != null && listNode.ChildNodes.Count > 0)
                    dataNode.AppendChild(listNode);
            }
            else
            {
                if (value == null) // if we have no value for this field, then skip it
                    continue;

                // SaveDefaultValues forces a field to be written even when it equals its type's
                // default.
                bool hasSaveDefaultValueAttribute = prop.GetCustomAttributes(typeof(SaveDefaultValues), false).Length > 0 ? true : false;

                if (IsSimpleStringSerializable(propType))
                {
                    // What this is all saying
                    // if we are going ot omit default values
                    // AND if we don't have a default value for this class, then save it
                    // OTHERWISE, if we don't omit default values, then save it anyway
                    
                    if ((OmitDefaultValues && !HasDefaultValue(prop.FieldType, value)) || !OmitDefaultValues)
                    {
                        var val = ToExactString(value);
                        dataNode.SetAttribute(name, val);
                    }
                    else
                    { 
                        if (hasSaveDefaultValueAttribute)
                        {
                            var val = ToExactString(value);
                            dataNode.SetAttribute(name, val);
                        }
                    }
                }
                else if (prop.GetCustomAttributes(typeof(SaveAsString), false).Length > 0)
                {
                    // SaveAsString stores only the asset's name, for Texture2D and GameObject
                    // fields. Other field types with this attribute write nothing.
                    if (prop.FieldType.Equals(typeof(Texture2D)))
                    {
                        var texture = value as Texture2D;
                        string texName = texture.name;
                        dataNode.SetAttribute(name, texName);
                    }

                    if (prop.FieldType.Equals(typeof(GameObject)))
                    {
                        var go = value as GameObject;
                        string goName = go.name;
                        dataNode.SetAttribute(name, goName);
                    }
                }
                else if (!IsMonoBehaviour(propType))
                {
                    // Omission is switched off for the whole nested subtree, and then set back to
                    // true rather than to its earlier value.
                    if (hasSaveDefaultValueAttribute)
                        OmitDefaultValues = false;
                    var subElement = ToXmlElement(value, doc);
                    dataNode.AppendChild(subElement);
                    if (hasSaveDefaultValueAttribute)
                        OmitDefaultValues = true;
                }
            }
        }
        return dataNode;
    }

    /// <summary>
    /// Determines whether his field has a default value.
    /// </summary>
    /// <returns><c>true</c> if this instance has default value the specified fieldType fieldValue; otherwise, <c>false</c>.</returns>
    /// <param name="fieldType">Field type.</param>
    /// <param name="fieldValue">Field value.</param>
    private static bool HasDefaultValue(Type fieldType, object fieldValue)
    {
        if (IsSimpleStringSerializable(fieldType))
        {
            if (fieldType.IsValueType)
            {
                if (Activator.CreateInstance(fieldType).Equals(fieldValue))
                    return true;
            }
            else
            {
                if (fieldValue == null)
                    return true;
            }
        }

        return false;
    }


    private static string ToExactString(object value)
    {
        if (value is Vector3)
            return ((Vector3)value).ToString("R");
        if (value is Vector2)
            return ((Vector2)value).ToString("R");
        if (value is Color)
            return ((Color)value).ToString("R");
        return value.ToString();
    }

    /// <summary>
    /// This is the set of types written as attribute text and parsed back in FromXmlElement. A type
    /// added here also needs a parse branch in both list loops and in the attribute loop.
    /// </summary>
    private static bool IsSimpleStringSerializable(Type type)
    {
        // Add string serializable types as neeeded by comparing the fieldType
        if (type.Equals(typeof(int)) ||
            type.Equals(typeof(float)) ||
            type.Equals(typeof(double)) ||
            type.Equals(typeof(string)) ||
            type.Equals(typeof(bool)) ||
            type.IsEnum ||
            type.Equals(typeof(Vector3)) ||
            type.Equals(typeof(Vector2)) ||
            type.Equals(typeof(Color)))
            return true;

        return false;
    }

    private static bool IsMonoBehaviour(Type type)
    {
        if (typeof(MonoBehaviour).IsAssignableFrom(type))
            return true;

        return false;
    }

    /// <summary>
    /// Fills an existing obj from an element written by ToXmlElement. Fields with no matching node
    /// or attribute keep their current values.
    /// </summary>
    public static void FromXmlElement(object obj, XmlElement element)
    {
        Type t = obj.GetType();
        FieldInfo[] props = t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        List<FieldInfo> filledFields = new List<FieldInfo>();
        foreach (XmlElement child in element.ChildNodes)
        {
            if (child.Name.Equals("List"))
            {
                // Grab this attribute so we know which inner List / Array to add it to
                string attributeName = child.GetAttribute("Name");

                // Let's first find our right property since we may have multiple lists
                FieldInfo property = null;

                foreach (FieldInfo prop in props)
                {
                    // Matching is by field name against the Name attribute; when no field matches,
                    // the list node is ignored.
                    if (prop.Name.Equals(attributeName))
                    {
                        property = prop;
                        break;
                    }
                }

                Type listType = null;
                if (property != null && property.FieldType.IsArray)
                {
                    listType = property.FieldType.GetElementType();
                    // The array is sized to the number of child nodes, so every child is expected
                    // to be an element.
                    Array arr = Array.CreateInstance(listType, child.ChildNodes.Count);
                    for (int i = 0; i < child.ChildNodes.Count; i++)
                    {
                        XmlElement item = (XmlElement)child.ChildNodes[i];

                        if (IsSimpleStringSerializable(listType))
                        {
                            string val = item.InnerText;
                            if (listType.Equals(typeof(string)))
                                arr.SetValue(val, i);
                            if (listType.Equals(typeof(int)))
                                arr.SetValue(int.Parse(val), i);
                            if (listType.Equals(typeof(float)))
                                arr.SetValue(float.Parse(val), i);
                            if (listType.Equals(typeof(double)))
                                arr.SetValue(double.Parse(val), i);
                            if (listType.Equals(typeof(bool)))
                                arr.SetValue(bool.Parse(val), i);
                            if (listType.IsEnum)
                                arr.SetValue(Enum.Parse(listType, val), i);
                            if (listType.Equals(typeof(Vector3)))
                                arr.SetValue(Vector3FromString(val), i);
                            if (listType.Equals(typeof(Vector2)))
                                arr.SetValue(Vector2FromString(val), i);
                            if (listType.Equals(typeof(Color)))
                                arr.SetValue(ColorFromString(val), i);
                        }
                        else
                        {
                            // Array elements that are not simple are built with a parameterless
                            // constructor and filled recursively.
                            object entry = Activator.CreateInstance(listType);
                            FromXmlElement(entry, item);
                            arr.SetValue(entry, i);
                        }
                    }
                    property.SetValue(obj, arr);
                }
                else if (property != null)
                {
                    listType = property.FieldType.GetGenericArguments()[0];

                    // A fresh instance of the field's list type replaces any existing list, so
                    // items are not merged.
                    IList arr = Activator.CreateInstance(property.FieldType) as IList;
                    foreach (XmlElement item in child.ChildNodes)
                    {
                        if (IsSimpleStringSerializable(listType))
                        {
                            string val = item.InnerText;
                            if (listType.Equals(typeof(string)))
                                arr.Add(val);
                            if (listType.Equals(typeof(int)))
                                arr.Add(int.Parse(val));
                            if (listType.Equals(typeof(float)))
                                arr.Add(float.Parse(val));
                            if (listType.Equals(typeof(double)))
                                arr.Add(double.Parse(val));
                            if (listType.Equals(typeof(bool)))
                                arr.Add(bool.Parse(val));
                            if (listType.IsEnum)
                                arr.Add(Enum.Parse(listType, val));
                            if (listType.Equals(typeof(Vector3)))
                                arr.Add(Vector3FromString(val));
                            if (listType.Equals(typeof(Vector2)))
                                arr.Add(Vector2FromString(val));
                            if (listType.Equals(typeof(Color)))
                                arr.Add(ColorFromString(val));
                        }
                        else
                        {
                            // The concrete item type is resolved from the element's name with
                            // Type.GetType, so that name must resolve to a loadable type.
                            Type _type = Type.GetType(item.Name);
                            if (_type == null)
                                _type = Array.Find(listType.Assembly.GetTypes(), x => x.Name == item.Name && listType.IsAssignableFrom(x)) ?? listType;
                            object entry = Activator.CreateInstance(_type);
                            FromXmlElement(entry, item);
                            arr.Add(entry);
                        }
                    }
                    property.SetValue(obj, arr);
                }
            }
            else
            {
                string attributeName = child.Name;
                FieldInfo property = null;

                foreach (FieldInfo prop in props)
                {
                    // Child elements are matched to fields by comparing the element name with the
                    // field type's short name, and the first field not yet filled wins.
                    string name = prop.FieldType.Name;
                    if (name.Equals(attributeName) && !filledFields.Contains(prop))
                    {
                        property = prop;
                        break;
                    }
                }

                if (property != null)
                {
                    filledFields.Add(property);
                    // A nested object is always created new with a parameterless constructor,
                    // rather than filling the existing field value.
                    object nested = Activator.CreateInstance(property.FieldType);
                    FromXmlElement(nested, child);
                    property.SetValue(obj, nested);
                }
            }
        }
        foreach (XmlAttribute att in element.Attributes)
        {
            string name = att.Name;
            // These two entity texts are undone here, in addition to the unescaping that
            // XmlAttribute.Value already does.
            string value = att.Value.Replace("&lt;", "<").Replace("&#xD;", string.Empty);

            if (value.Contains("tavern_shop"))
                Debug.Log (value);

            foreach (FieldInfo prop in props)
            {
                if (prop.Name.Equals(name))
                {
                    Type type = prop.FieldType;
                    if (type.Equals(typeof(Vector3)))
                        prop.SetValue(obj, Vector3FromString(value));
                    else if (type.Equals(typeof(Vector2)))
                        prop.SetValue(obj, Vector2FromString(value));
                    else if (type.Equals(typeof(Color)))
                        prop.SetValue(obj, ColorFromString(value));
                     else if (type.IsEnum)
                        prop.SetValue(obj, Enum.Parse(type, value));
                    else
                    {
                        // Any other type goes through Convert.ChangeType. If the conversion fails
                        // the exception is swallowed and the field keeps its previous value.
                        try
                        {
                            prop.SetValue(obj, Convert.ChangeType(value, prop.FieldType));
                        }
                        catch {}
                    }
                }
            }
        }
    }

    /// <summary>
    /// Parses the Vector3 ToString form by trimming the first and last characters, for example
    /// "(1.0, 2.0, 3.0)". Fewer than three parts throws.
    /// </summary>
    public static Vector3 Vector3FromString(string vectorString)
    {
        // Strings shorter than two characters would make Substring throw, so they log an error and
        // give zero.
        if (vectorString.Length < 2)
        {
            Debug.LogError("Failed to convert string to Vector3!");
            return Vector3.zero;
        }

        string ret = vectorString.Substring(1, vectorString.Length - 2); // To remove ()

        string[] tempVector = ret.Split(new char[] { ',' });

        float X = float.Parse(tempVector[0]);
        float Y = float.Parse(tempVector[1]);
        float Z = float.Parse(tempVector[2]);

        return new Vector3(X, Y, Z);
    }

    /// <summary>
    /// Same format as Vector3FromString but with two parts, for example "(1.0, 2.0)". There is no
    /// length guard here.
    /// </summary>
    public static Vector2 Vector2FromString(string vectorString)
    {
        string ret = vectorString.Substring(1, vectorString.Length - 2); // To remove ()

        string[] tempVector = ret.Split(new char[] { ',' });

        float X = float.Parse(tempVector[0]);
        float Y = float.Parse(tempVector[1]);

        return new Vector2(X, Y);
    }

    public static Color ColorFromString(string colorString)
    {
        // Strips the five-character "RGBA(" prefix and the closing parenthesis. For example,
        // "RGBA(1.000, 0.000, 0.000, 1.000)" has length 32, and Substring(5, 26) leaves the four
        // numbers.
        string ret = colorString.Substring(5, colorString.Length - 2 - 4); // To remove RGBA()

        string[] tempColor = ret.Split(new char[] { ',' });

        float R = float.Parse(tempColor[0]);
        float G = float.Parse(tempColor[1]);
        float B = float.Parse(tempColor[2]);
        float A = float.Parse(tempColor[3]);

        return new Color(R, G, B, A);
    }
    #endregion

    /// <summary>
    /// Clones the specified T.
    /// </summary>
    /// <returns>The clone.</returns>
    /// <param name="other">Other.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static T Clone<T>(T other)
    {
        Type t = other.GetType();
        FieldInfo[] props = t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        // create the clone from the actual runtime type so subclasses are preserved
        T newInstance = (T)Activator.CreateInstance(t);

        for (int i = 0; i < props.Length; i++)
        {
            FieldInfo prop = props[i];
            var value = prop.GetValue(other);
            {
                // fields marked as runtime fields are skipped, all other fields are cloned
                bool shouldCloneField = false;
                // RuntimeField fields are skipped, but a list field is always considered even when
                // it carries that attribute.
                if (prop.GetCustomAttributes(typeof(RuntimeField), false).Length == 0)
                    shouldCloneField = true;

                // We must always copy lists
                if (typeof(IList).IsAssignableFrom(prop.FieldType))
                    shouldCloneField = true;
                
                if (shouldCloneField == false)
                    continue;

                if (prop.FieldType.IsPrimitive || prop.FieldType.IsValueType || prop.FieldType.IsEnum)
                {
                    // Copy our base type primitive values using a shallow copy
                    prop.SetValue(newInstance, value);
                }
                // Make sure it is a list of simple primitive data type, such as List<int>
                else if (typeof(IList).IsAssignableFrom(prop.FieldType))
                {
                    if (value == null)
                    {
                        prop.SetValue(newInstance, null);
                        continue;
                    }
                    if (prop.FieldType.IsArray)
                    {
                        prop.SetValue(newInstance, ((Array)value).Clone());
                        continue;
                    }
                    // Generic list fields whose element type is a class are not copied.
                    var listType = prop.FieldType.GetGenericArguments()[0];
                    if (listType.IsPrimitive || listType.IsValueType || listType.IsEnum)
                    {
                        IList list = prop.GetValue(other) as IList;
                        IList newList = Activator.CreateInstance(prop.FieldType) as IList;
                        foreach (var val in list)
                        {
                            newList.Add(val);
                        }
                        prop.SetValue(newInstance, newList);
                    }
                }
                else
                {
                    // Strings and object references are copied as they are.
                    prop.SetValue(newInstance, value);
                }
            }
        }
        return newInstance;
    }


    /// <summary>
    /// Ballistics the vel.
    /// </summary>
    /// <returns>The vel.</returns>
    /// <param name="origin">Origin.</param>
    /// <param name="target">Target.</param>
    /// <param name="angle">Angle.</param>
    public Vector3 BallisticVel(Transform origin, Transform target, float angle)
    {
        Vector3 dir = target.position - origin.transform.position; // get target direction
        float h = dir.y;                                 // get height difference
        dir.y = 0;                                        // retain only the horizontal direction
        float dist = dir.magnitude;                      // get horizontal distance
        float a = angle * Mathf.Deg2Rad;                 // convert angles to radians
        // Replacing y with dist times tan(a) makes the direction vector point up at the launch
        // angle, and only its direction is used.
        dir.y = dist * Mathf.Tan(a);                     // set dir to the elevation angle
        dist += h / Mathf.Tan(a);                        // correct for small height differences
                                                         // calculate the velocity magnitude
        float vel = Mathf.Sqrt(dist * Physics.gravity.magnitude / Mathf.Sin(2 * a));
        return vel * dir.normalized;
    }

    #region UtilityMethods

    /// <summary>
    /// This is used by SerializeUtils
    /// </summary>
    /// <returns>The executable directory.</returns>
    public static string GetExecutableDirectory()
    {
        string dataPath = UnityEngine.Application.dataPath;
        DirectoryInfo dir = new DirectoryInfo(dataPath);
        // A missing data folder gives string.Empty instead of a path.
        if (dir.Exists == true)
        {
            // the OS X player keeps its data folder inside the app bundle, so go up one more level
            if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
                return dir.Parent.Parent.FullName;

            return dir.Parent.FullName;
        }
        return string.Empty;
    }

    /// <summary>
    /// Prcs the between.
    /// </summary>
    /// <returns>The between.</returns>
    /// <param name="num">Number.</param>
    /// <param name="min">Minimum.</param>
    /// <param name="max">Max.</param>
    public static float PrcBetween(float num, float min, float max)
    {
        float total = max - min;
        float offset = num - min;

        return (offset / total);
    }

    /// <summary>
    /// Prcs the value.
    /// </summary>
    /// <returns>The value.</returns>
    /// <param name="prc">Prc.</param>
    /// <param name="min">Minimum.</param>
    /// <param name="max">Max.</param>
    public static float PrcValue(float prc, float min, float max)
    {
        // When min is greater than max, the value counts down from min. For example, prc 0.25 with
        // min 20 and max 10 gives 20 - 2.5 = 17.5.
        float total = Mathf.Abs(max - min);
        if (min > max)
            return min - (total * prc);
        return min + total * prc;
    }

    /// <summary>
    /// Remaps the value.
    /// </summary>
    /// <returns>The value.</returns>
    /// <param name="scale1Value">Scale1 value.</param>
    /// <param name="scale1Min">Scale1 minimum.</param>
    /// <param name="scale1Max">Scale1 max.</param>
    /// <param name="scale2Min">Scale2 minimum.</param>
    /// <param name="scale2Max">Scale2 max.</param>
    public static float RemapValue(float scale1Value, float scale1Min, float scale1Max, float scale2Min, float scale2Max)
    {
        // The fraction is clamped to 0..1, so input outside scale 1 behaves like its nearest end.
        float prc = Mathf.Clamp01(PrcBetween(scale1Value, scale1Min, scale1Max));
        return PrcValue(prc, scale2Min, scale2Max);
    }
    #endregion
}

/// <summary>
/// Marks a field to be written by ToXmlElement even when its type would not be saved otherwise.
/// </summary>
[AttributeUsageAttribute(AttributeTargets.Field)]
public class SaveFieldToXml : System.Attribute
{
    public SaveFieldToXml()
    {
    }
}
