/*
 * Converts objects to XML-ready values and rebuilds them from XML elements using reflection.
 * Serialize turns enums into enum elements, bool and the simple types into invariant-culture
 * strings, and lists, dictionaries and attributed types into list, dictionary and struct elements
 * built recursively by DoCustomSerializable. Unserialize walks the same element names back. It
 * uses each field's declared type to decide how to read nested lists, dictionaries and enums,
 * while struct elements name their own type. UnserializeAs parses plain text into the simple
 * types, and the static staticTypes list decides which types take that text path on both sides.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Globalization;

namespace Org.Melrotor.MisaTo.NortaRio.Configuration {
    public static class CustomSerializable {
        /// <summary>
        /// Without a document only bool and the staticTypes values produce a result; enums, lists
        /// and attributed types all return null here, which is how dictionary keys get restricted
        /// to simple text.
        /// </summary>
        public static Object Serialize(Object o) {
            return Serialize(o, null);
        }

        /// <summary>
        /// Returns a string, an XmlNode owned by doc, or null when the value cannot be written. For
        /// an enum member named Red with underlying value 2 the result is an enum element with
        /// value attribute Red and inner text 2.
        /// </summary>
        public static Object Serialize(Object o, XmlDocument doc) {
            Type t = o.GetType();

            if (t.IsEnum && doc != null) {
                XmlElement node = doc.CreateElement("enum");
                XmlAttribute attr = doc.CreateAttribute("value");
                attr.Value = Enum.GetName(t, o);
                node.Attributes.Append(attr);
                node.InnerText = Convert.ChangeType(o, Enum.GetUnderlyingType(t)).ToString();
                return node;
            }

            // bool is kept out of staticTypes and written as lowercase true or false, which
            // UnserializeAs reads back case-insensitively.
            if (t.Equals(typeof(bool))) {
                if ((bool)o == false) {
                    return "false";
                } else {
                    return "true";
                }
            }

            // The numeric types go through the invariant culture so a double like 1.5 is written
            // as 1.5 on every machine rather than with a comma.
            if (staticTypes.Contains(t)) {
                if (t.Equals(typeof(byte))) {
                    return ((byte)o).ToString(CultureInfo.InvariantCulture);
                }
                if (t.Equals(typeof(decimal))) {
                    return ((decimal)o).ToString(CultureInfo.InvariantCulture);
                }
                if (t.Equals(typeof(double))) {
                    return ((double)o).ToString(CultureInfo.InvariantCulture);
                }
                if (t.Equals(typeof(float))) {
                    return ((float)o).ToString(CultureInfo.InvariantCulture);
                }
                if (t.Equals(typeof(int))) {
                    return ((int)o).ToString(CultureInfo.InvariantCulture);
                }
                if (t.Equals(typeof(long))) {
                    return ((long)o).ToString(CultureInfo.InvariantCulture);
                }
                if (t.Equals(typeof(sbyte))) {
                    return ((sbyte)o).ToString(CultureInfo.InvariantCulture);
                }
                if (t.Equals(typeof(short))) {
                    return ((short)o).ToString(CultureInfo.InvariantCulture);
                }
                // char and string reach this point and are written as their own text.
                return o.ToString();
            }

            // Null comes back when no document is given or the type is neither a list, a
            // dictionary nor a class carrying CustomSerializableAttribute; callers then omit the
            // value or leave an empty element.
            if (doc != null && isCustomSerializable(o)) {
                return DoCustomSerializable(o, doc);
            }

            return null;
        }

        /// <summary>
        /// The ten types stored as plain text. bool is tested separately and enums are not here, so
        /// both need their own branches wherever this list is consulted.
        /// </summary>
        private static List<Type> staticTypes = new List<Type>(new Type[] {
            typeof(byte), 
            typeof(char),
            typeof(decimal),
            typeof(double),
            typeof(float),
            typeof(int),
            typeof(long),
            typeof(sbyte),
            typeof(short),
            typeof(string)
        });


        /// <summary>
        /// Arrays implement IList, so they count as serializable here as well as generic and
        /// non-generic lists. The class attribute is looked up on the runtime type of the object.
        /// </summary>
        public static bool isCustomSerializable(Object o) {
            if (typeof(IList).IsAssignableFrom(o.GetType())) {
                return true;
            }
            if (typeof(IDictionary).IsAssignableFrom(o.GetType())) {
                return true;
            }
            if ( GetAttribute(o, typeof(CustomSerializableAttribute)) != null) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Field-level check that only inspects attributes declared directly on the field.
        /// </summary>
        public static bool isCustomSerializable(FieldInfo f) {
            object[] objs = f.GetCustomAttributes(false);
            foreach (System.Object obj in objs) {
                if (obj is CustomSerializableAttribute) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first method in array order whose name matches exactly, so with overloads
        /// the choice depends on the order reflection returned them; null when nothing matches.
        /// </summary>
        private static MethodInfo GetMethodByName(MethodInfo[] methodInfo, string p) {
            foreach (MethodInfo m in methodInfo) {
                if (m.Name == p) {
                    return m;
                }
            }
            return null;
        }

        /// <summary>
        /// The IList test runs before IDictionary, so a type implementing both is written as a
        /// list. Anything else reaching here is written as a struct.
        /// </summary>
        private static XmlNode DoCustomSerializable(Object o, XmlDocument doc) {
            if (o == null) {
                return null;
            }

            XmlNode res = null;

            Type t = o.GetType();

            if (typeof(IList).IsAssignableFrom(t)) {
                res = doc.CreateElement("list");

                // A null element, or one Serialize cannot write, still produces an empty item
                // element, so the number of items in the XML matches the list count.
                foreach (Object e in (IList)o) {
                    XmlNode itemNode = doc.CreateElement("item");
                    Object oItem = e == null ? null : CustomSerializable.Serialize(e, doc);
                    if (oItem is string) {
                        itemNode.InnerText = (string)oItem;
                    } else if (oItem is XmlNode) {
                        itemNode.AppendChild((XmlNode)oItem);
                    }
                    res.AppendChild(itemNode);
                }

            } else if (typeof(IDictionary).IsAssignableFrom(t)) {
                res = doc.CreateElement("dictionary");

                foreach (DictionaryEntry e in (IDictionary)o) {
                    XmlNode itemNode = doc.CreateElement("item");
                    // Keys are serialized without the document, so only bool and staticTypes keys
                    // survive. An entry whose key is an enum or a complex object yields a
                    // non-string result and is left out entirely.
                    Object oKey = CustomSerializable.Serialize(e.Key);
                    if (oKey != null && oKey is string) {
                        XmlAttribute keyAttr = doc.CreateAttribute("key");
                        keyAttr.Value = (string)oKey;
                        itemNode.Attributes.Append(keyAttr);

                        // Values do get the document, so they may be nested elements; a null value
                        // leaves the item empty.
                        Object oItem = e.Value == null ? null : CustomSerializable.Serialize(e.Value, doc);
                        if (oItem is string) {
                            itemNode.InnerText = (string)oItem;
                        } else if (oItem is XmlNode) {
                            itemNode.AppendChild((XmlNode)oItem);
                        }

                        res.AppendChild(itemNode);
                    }
                }
            } else {
                // The type's FullName goes into the name attribute because Unserialize resolves
                // the class from it alone.
                res = doc.CreateElement("struct");

                XmlAttribute attr = doc.CreateAttribute("name");
                attr.Value = o.GetType().FullName;
                res.Attributes.Append(attr);

                // These flags return private fields declared on this type but not private fields
                // of base classes, so attributed private fields in a base class are not written.
                FieldInfo[] fields = t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                foreach (FieldInfo fi in fields) {
                    if (isCustomSerializable(fi)) {
                        Object objFi = fi.GetValue(o);
                        // Null fields and fields whose value cannot be serialized produce no field
                        // element; on reading, such fields keep whatever the parameterless
                        // constructor set.
                        if (objFi != null) {
                            Object serializedValue = CustomSerializable.Serialize(objFi, doc);
                            if (serializedValue != null) {
                                XmlElement elem = doc.CreateElement("field");
                                XmlAttribute nameAttr = doc.CreateAttribute("name");
                                nameAttr.Value = fi.Name;
                                elem.Attributes.Append(nameAttr);
                                if (serializedValue is string) {
                                    elem.InnerText = (string) serializedValue;
                                } else if (serializedValue is XmlNode) {
                                    elem.AppendChild((XmlNode) serializedValue);
                                }
                                res.AppendChild(elem);
                            }
                        }
                    }
                }
            }


            return res;
        }

        

        /// <summary>
        /// Throws ArgumentException unless t derives from Attribute. Matching uses exact type
        /// equality on the object's runtime type and returns the first hit or null.
        /// </summary>
        private static Attribute GetAttribute(Object o, Type t) {
            if (!t.IsSubclassOf(typeof(Attribute))) {
                throw new ArgumentException("T is not System.Attribute");
            } else {
                Attribute[] attr = Attribute.GetCustomAttributes(o.GetType());
                foreach (Attribute atr in attr) {
                    if (atr.GetType().Equals(t)) {
                        return atr;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// No target type is known at the root, so only a struct element can come back non-null; a
        /// root list, dictionary or enum returns null.
        /// </summary>
        public static object Unserialize(XmlNode settingNode, List<Assembly> list) {
            return Unserialize(settingNode, null, list);
        }

        /// <summary>
        /// knownType is the declared type of the field or element being filled. List, dictionary
        /// and enum elements depend on it, while a struct element ignores it and trusts its name
        /// attribute.
        /// </summary>
        private static object Unserialize(XmlNode settingNode, Type knownType, List<Assembly> list) {
            if (settingNode == null) {
                return null;
            }

            // Comprobar tipo e instanciación
            string tipo = settingNode.Name;
            switch (tipo) {
                case "struct":
                    XmlAttribute tAttr = settingNode.Attributes["name"];
                    if (tAttr == null) {
                        return null;
                    }
                    string className = tAttr.Value;
                    Type t = null;
                    try {
                        // Any exception during lookup is swallowed, so an unknown class name
                        // simply makes the whole struct null.
                        t = GetTypeFromAssemblies(className, list);
                    } catch {
                        // ignore unknown class!!!
                    }
                    if (t == null) {
                        return null;
                    }
                    // Any visibility of parameterless constructor is accepted. If there is none,
                    // ci is null and the Invoke below throws inside the try, so null is returned.
                    ConstructorInfo ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null);
                    object o = null;
                    try {
                        o = ci.Invoke(null);
                    } catch (Exception) {
                        return null;
                    }
                    // Only attributed fields can be assigned; field elements naming anything else
                    // are ignored, and missing ones leave the constructed default in place.
                    Dictionary<string, FieldInfo> dict = GetSerializableFields(t);
                    XmlNodeList fields = settingNode.SelectNodes("field");
                    foreach (XmlNode fieldNode in fields) {
                        XmlAttribute fAttr = fieldNode.Attributes["name"];
                        if (fAttr != null) {
                            string fName = fAttr.Value;
                            if (fName != null && dict.ContainsKey(fName)) {
                                FieldInfo fi = dict[fName];

                                object fieldValue;

                                // A field holding a nested struct, list, dictionary or enum
                                // element is read from its first such child; otherwise its text is
                                // parsed for the field type, e.g. text 5 for an int field gives 5.
                                XmlNodeList internalNodes = fieldNode.SelectNodes("struct|list|dictionary|enum");
                                if (internalNodes == null || internalNodes.Count == 0) {
                                    fieldValue = UnserializeAs(fieldNode.InnerText, fi.FieldType);
                                } else {
                                    fieldValue = Unserialize(internalNodes[0], fi.FieldType, list);
                                }
                                fi.SetValue(o, fieldValue);
                            }
                        }
                    }

                    // After every field is assigned, an instance method named Fix of any
                    // visibility is called with no arguments so the type can rebuild derived
                    // state. Reflection's GetMethod throws AmbiguousMatchException if Fix is
                    // overloaded.
                    MethodInfo mi = o.GetType().GetMethod("Fix", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (mi != null) {
                        mi.Invoke(o, null);
                    }

                    return o;
                case "list":
                    // The target must be a list type with exactly one generic argument, such as
                    // List<int>; arrays and ArrayList come back null.
                    if (knownType == null || !(typeof(IList).IsAssignableFrom(knownType))) {
                        return null;
                    }
                    Type[] genericArgsList = knownType.GetGenericArguments();
                    if (genericArgsList.Length != 1) {
                        return null;
                    }

                    ConstructorInfo ciList = knownType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null);
                    IList iList = null;
                    if (ciList != null) {
                        iList = (IList)ciList.Invoke(null);
                    }
                    if (iList == null) {
                        return null;
                    }
                    XmlNodeList nodeList = settingNode.SelectNodes("item");
                    foreach (XmlNode item in nodeList) {
                        // Each item is read against the element type; if Add rejects the value,
                        // for example null into a list of a value type, the exception is swallowed
                        // and that item is dropped.
                        Object value = UnserializeAs(item, genericArgsList[0], list);
                        try {
                            iList.Add(value);
                        } catch { }
                    }

                    return iList;
                case "dictionary":
                    // Needs exactly two generic arguments, such as Dictionary<string, int>, for
                    // the key and value types.
                    if (knownType == null || !(typeof(IDictionary).IsAssignableFrom(knownType))) {
                        return null;
                    }
                    Type[] genericArgsDict = knownType.GetGenericArguments();
                    if (genericArgsDict.Length != 2) {
                        return null;
                    }
                    ConstructorInfo ciDict = knownType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null);

                    IDictionary iDict = null;
                    if (ciDict != null) {
                        iDict = (IDictionary)ciDict.Invoke(null);
                    }
                    if (iDict == null) {
                        return null;
                    }
                    XmlNodeList nodeListDict = settingNode.SelectNodes("item");
                    foreach (XmlNode item in nodeListDict) {
                        XmlAttribute kAtt = item.Attributes["key"];
                        if (kAtt != null) {
                            string kValue = kAtt.Value;
                            if (kValue != null) {
                                // Key text is parsed as a simple type, so enum or complex key
                                // types give null and the entry is skipped. A repeated key makes
                                // iDict.Add throw, which is not caught here.
                                Object oKey = UnserializeAs(kValue, genericArgsDict[0]);
                                if (oKey != null) {
                                    Object oValue = UnserializeAs(item, genericArgsDict[1], list);
                                    // Entries whose value reads back null are skipped rather than
                                    // stored as null.
                                    if (oValue != null) {
                                        iDict.Add(oKey, oValue);
                                    }
                                }
                            }
                        }
                    }

                    return iDict;
                case "enum":
                    if (knownType == null || !knownType.IsEnum) {
                        return null;
                    }
                    try {
                        // Serialize writes the underlying number as inner text, and Enum.Parse
                        // accepts numeric strings, so text 2 gives the member whose value is 2.
                        // The value attribute holding the name is not read.
                        return Enum.Parse(knownType, settingNode.InnerText);
                    } catch { }
                    return null;
                default:
                    return null;
            }
            // No debe llegar nunca aquí.
        }

        /// <summary>
        /// Type.GetType is tried first. After that, the list only gates whether the search goes on.
        /// The assemblies searched are all those loaded in the current AppDomain, not the list's
        /// contents.
        /// </summary>
        private static Type GetTypeFromAssemblies(string className, List<Assembly> list) {
            if (className == null) {
                return null;
            }

            Type t;

            // Primero se intenta mediante la funcionalidad por defecto de Type.GetType
            try {
                t = Type.GetType(className);
                if (t != null) {
                    return t;
                }
            } catch { }

            if (list == null) { // Si se ha llegado aquí y no hay lista de Assemblies a examinar, el proceso termina.
                return null;
            }

            // Si el Type no se ha encontrado mediante GetType, se examinan los Assemblies
            // cargados en el dominio de la aplicación.
            List<Assembly> allAssemblies = new List<Assembly>();
            allAssemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());


            foreach (Assembly ass in allAssemblies) {
                t = null;
                try {
                    t = ass.GetType(className);
                } catch { }
                if (t != null) {
                    return t;
                }
            }

            return null;
        }

        

        /// <summary>
        /// Returns the parsed boxed value, or null when parsing fails or the type is unsupported.
        /// NumberStyles.Any lets an int read 1,000 as 1000 and (5) as -5.
        /// </summary>
        public static object UnserializeAs(string value, Type type) {
            if (type.Equals(typeof(string))) {
                return value;
            }
            // Accepts true or false in any case and also 1 or 0, after trimming surrounding
            // spaces; anything else gives null.
            if (type.Equals(typeof(bool))) {
                string lastValue = value.Trim();
                if (lastValue.ToLower() == "false") {
                    return false;
                }
                if (lastValue == "0") {
                    return false;
                }
                if (lastValue.ToLower() == "true") {
                    return true;
                }
                if (lastValue == "1") {
                    return true;
                }
                return null;
            }
            if (type.Equals(typeof(byte))) {
                byte res;
                if (byte.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res)) {
                    return res;
                } else {
                    return null;
                }
            }
            // Text of exactly one character is taken as is, including a lone space. Otherwise a
            // single character left after trimming is used, longer text yields its first
            // character, as in ab giving a, and empty text gives null.
            if (type.Equals(typeof(char))) {
                string s = value;
                if (s.Length == 1) {
                    return s[0];
                }
                s = s.Trim();
                if (s.Length == 1) {
                    return s[0];
                }
                if (value.Length > 1) {
                    return value[0];
                }
                return null;
            }
            if (type.Equals(typeof(decimal))) {
                decimal res;
                if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res)) {
                    return res;
                } else {
                    return null;
                }
            }
            if (type.Equals(typeof(double))) {
                double res;
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res)) {
                    return res;
                } else {
                    return null;
                }
            }
            if (type.Equals(typeof(float))) {
                float res;
                if (float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res)) {
                    return res;
                } else {
                    return null;
                }
            }
            if (type.Equals(typeof(int))) {
                int res;
                if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res)) {
                    return res;
                } else {
                    return null;
                }
            }
            if (type.Equals(typeof(long))) {
                long res;
                if (long.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res)) {
                    return res;
                } else {
                    return null;
                }
            }
            if (type.Equals(typeof(sbyte))) {
                sbyte res;
                if (sbyte.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res)) {
                    return res;
                } else {
                    return null;
                }
            }
            if (type.Equals(typeof(short))) {
                short res;
                if (short.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res)) {
                    return res;
                } else {
                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Reads an item or field element according to the declared type, so the element's shape
        /// must match what Serialize wrote for that type.
        /// </summary>
        private static object UnserializeAs(XmlNode itemNode, Type type, List<Assembly> list) {
            // Comprobar si es un tipo estático o enumerado. 
            if (type.IsEnum) {
                // An empty element yields the enum value 0, matching a null or unwritable element
                // written as an empty item; otherwise the first child is expected to be the enum
                // element.
                if (itemNode.ChildNodes.Count > 0) {
                    return Unserialize(itemNode.ChildNodes[0], type, list);
                } else {
                    return Enum.ToObject(type, 0);
                }
            }
            // Simple types are read from the element's whole inner text.
            if (staticTypes.Contains(type) || type.Equals(typeof(bool))) {
                return UnserializeAs(itemNode.InnerText, type);
            }
            if (typeof(IList).IsAssignableFrom(type)) {
                XmlNodeList nodeList = itemNode.SelectNodes("list");
                // Exactly one nested list element is required; zero or several give null.
                if (nodeList.Count != 1) {
                    return null;
                }
                return Unserialize(nodeList[0], type, list);

            } else if (typeof(IDictionary).IsAssignableFrom(type)) {
                XmlNodeList nodeList = itemNode.SelectNodes("dictionary");
                if (nodeList.Count != 1) {
                    return null;
                }
                return Unserialize(nodeList[0], type, list);
            } else {
                XmlNodeList nodeList = itemNode.SelectNodes("struct");
                if (nodeList.Count != 1) {
                    return null;
                }
                XmlNode node = nodeList[0];
                XmlAttribute typeAttr = node.Attributes["name"];
                // The stored name must equal the declared type's FullName exactly, so an item
                // written for a derived type of the element type comes back null here.
                if (typeAttr == null || typeAttr.Value != type.FullName) {
                    return null;
                }

                return Unserialize(node, type, list);
            }
        }

        /// <summary>
        /// Builds a name-to-field map using the same binding flags as the writing side, so the
        /// names found in field elements line up with the fields that were written.
        /// </summary>
        private static Dictionary<string, FieldInfo> GetSerializableFields(Type stType) {
            Dictionary<string, FieldInfo> res = new Dictionary<string, FieldInfo>();
            FieldInfo[] fields = stType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo fi in fields) {
                object[] attributes = fi.GetCustomAttributes(typeof(CustomSerializableAttribute), false);
                if (attributes == null || attributes.Length == 0) {
                    continue;
                }
                res.Add(fi.Name, fi);
            }
            return res;
        }
    }
}
