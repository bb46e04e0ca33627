/*
 * Writes the public instance fields and properties of an object as an indented text tree under a
 * version header, and reads such a tree back into a new instance of the type given to the
 * constructor. Serialize walks members recursively through serializeObject. It writes plain values
 * as "name: value" lines, collections as blocks of items, and values whose type carries
 * OFEdataSerialize as nested blocks. Members marked NonSerialized or OFEdataIgnore, and null
 * values, are left out. Deserialize parses the stream with OFEdata, finds the root node by type
 * name, and lets deserializeObject match child nodes to members by name, calling makeList for
 * lists. Because lookup goes by member name, a renamed member no longer finds its old node and
 * keeps its default.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TorvoTro.OFE.Data
{
    /// <summary>
    /// If a declaration has this "preceding line", it is ignored when OFEdataSerializer runs its serialize/deserialize operations.
    /// [OFEdataIgnore]
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.All)]
    public class OFEdataIgnore : Attribute
    {
    }

    /// <summary>
    /// If a declaration has this "preceding line", its object will be serialized and deserialized with the rest.
    /// [OFEdataSerialize]
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.All)]
    public class OFEdataSerialize : Attribute
    {
    }

    /// <summary>
    /// Translates the structure of an object into OFEdata. Ignores members preceded by the "[OFEdataIgnore]" attribute.
    /// </summary>
    public class OFEdataSerializer
    {
        /// <summary>
        /// Only the type is stored. It fixes which class Deserialize creates and whose name it
        /// looks for as the root node, while Serialize goes by the runtime type of the object it is
        /// given.
        /// </summary>
        public OFEdataSerializer(Type type)
        {
            if (type == null)
            {
                throw new ArgumentException("Type cannot be null. You must specify a type for the serializer to work with.");
            }

            this.type = type;
        }

        /// <summary>
        /// Indent size for serialized spaces. Has no effect on deserialization operations.
        /// </summary>
        public int IndentSize = 3;

        Type serializerType;
        /// <summary>
        /// The type associated with this serializer.
        /// </summary>
        Type type { get { return serializerType; } set { serializerType = value; } }

        /// <summary>
        /// Serializes an object into the given stream.
        /// </summary>
        /// <exception cref="IOException">The stream does not have write access.</exception>
        /// <param name="stream"></param>
        /// <param name="o"></param>
        public void Serialize(Stream stream, object o)
        {
            if (!stream.CanWrite)
            {
                throw new IOException("The given stream does not have write access. Cannot serialize to this stream.");
            }

            // The writer is flushed but not disposed, so the caller's stream stays open for
            // further use.
            StreamWriter writer = new StreamWriter(stream);
            writer.WriteLine("(OFEdata Version: 1.0)");
            writer.WriteLine();

            // The root block is named by the object's runtime type, but Deserialize looks it up
            // under the serializer type's name, so an object of a derived type written here is not
            // found there and Deserialize returns null. A null o throws NullReferenceException at
            // GetType.
            serializeObject(writer, o.GetType().Name, o, 0);

            writer.Flush();
        }

        /// <summary>
        /// Writes one block: the header at indent, each member one level deeper, then the closing
        /// brace back at indent. With IndentSize 3 and indent 1, an int member Count of 5 comes out
        /// as six spaces then "Count: 5".
        /// </summary>
        private void serializeObject(StreamWriter writer, string nodeName, object o, int indent)
        {
            writer.WriteLine(padding(indent) + nodeName + " {");
            indent++;

            // Only properties and fields among the public instance members are written; any other
            // member kind falls through the member-type test below.
            foreach (MemberInfo info in o.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public))
            {
                if (Attribute.IsDefined(info, typeof(NonSerializedAttribute)) ||
                    Attribute.IsDefined(info, typeof(OFEdataIgnore)))
                {
                    continue;
                }

                if (info.MemberType == MemberTypes.Property ||
                    info.MemberType == MemberTypes.Field)
                {
                    string name = info.Name;
                    string val = string.Empty;

                    switch (info.MemberType)
                    {
                        case MemberTypes.Property:
                            PropertyInfo property = info as PropertyInfo;

                            // Collections
                            if (typeof(ICollection).IsAssignableFrom(property.PropertyType) && property.GetValue(o, null) != null)
                            {
                                // Arrays and most collections are ICollection, but string is not,
                                // so strings take the plain path. A null collection skips this
                                // branch and, being null, is then not written at all.
                                ICollection items = property.GetValue(o, null) as ICollection;
                                writer.WriteLine(padding(indent) + name + " {");

                                foreach (object item in items)
                                {
                                    // Each item goes on its own line with no name, which is how
                                    // makeList reads items back, from the child node names. A null
                                    // item throws NullReferenceException here.
                                    Type t = item.GetType();

                                    // Items of a type marked OFEdataSerialize become nameless
                                    // nested blocks one level deeper than the collection's own
                                    // line.
                                    if (Attribute.IsDefined(t, typeof(OFEdataSerialize)))
                                        serializeObject(writer, string.Empty, item, indent + 1);
                                    else
                                        writer.WriteLine(padding(indent + 1) + plain(item));
                                }

                                writer.WriteLine(padding(indent) + "}");
                            }
                            else
                            {
                                // Standard properties
                                ParameterInfo[] indx = property.GetIndexParameters();
                                // Indexers take parameters and are skipped, since GetValue with no
                                // index arguments fails for them.
                                if (indx.Length == 0)
                                {
                                    // A null value leaves no line, so on reading the member keeps
                                    // what the new instance holds. A nested block is given the
                                    // current indent, which already counts this member level, so
                                    // its header lines up with sibling members.
                                    if (property.GetValue(o, null) != null)
                                    {
                                        // Types marked OFEdataSerialize become nested blocks.
                                        // Anything else is written as "name: value".
                                        if (Attribute.IsDefined(property.GetValue(o, null).GetType(), typeof(OFEdataSerialize)))
                                            serializeObject(writer, property.Name, property.GetValue(o, null), indent);
                                        else
                                        {
                                            val = plain(property.GetValue(o, null));
                                            writer.WriteLine(padding(indent) + name + ": " + val);
                                        }
                                    }
                                }
                            }
                            break;
                        case MemberTypes.Field:
                            FieldInfo field = info as FieldInfo;

                            // Collections
                            if (typeof(ICollection).IsAssignableFrom(field.FieldType) && field.GetValue(o) != null)
                            {
                                // Same handling as for properties; fields have no index
                                // parameters, so no index test is needed.
                                ICollection items = field.GetValue(o) as ICollection;
                                writer.WriteLine(padding(indent) + name + " {");

                                foreach (object item in items)
                                {
                                    Type t = item.GetType();

                                    if (Attribute.IsDefined(t, typeof(OFEdataSerialize)))
                                        serializeObject(writer, string.Empty, item, indent + 1);
                                    else
                                        writer.WriteLine(padding(indent + 1) + plain(item));
                                }

                                writer.WriteLine(padding(indent) + "}");
                            }
                            else
                            {
                                if (field.GetValue(o) != null)
                                {
                                    if (Attribute.IsDefined(field.GetValue(o).GetType(), typeof(OFEdataSerialize)))
                                        serializeObject(writer, field.Name, field.GetValue(o), indent);
                                    else
                                    {
                                        val = plain(field.GetValue(o));
                                        writer.WriteLine(padding(indent) + name + ": " + val);
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            // Steps back to the block's own level so the closing brace lines up with its header.
            indent--;
            writer.WriteLine(padding(indent) + "}");
        }

        /// <summary>
        /// Deserializes data from the given stream into a new instance of an object.
        /// </summary>
        /// <exception cref="IOException">The stream does not have read access.</exception>
        /// <exception cref="MissingMethodException">The object you are deserializing does not have a parameterless constructor.</exception>
        /// <param name="stream"></param>
        /// <returns></returns>
        public object Deserialize(Stream stream)
        {
            if (!stream.CanRead)
            {
                throw new IOException("The given stream does not have reading access. Cannot deserialize from this stream.");
            }

            object c;
            try
            {
                // Any failure to construct is reported as MissingMethodException, including an
                // exception thrown by the constructor itself.
                c = Activator.CreateInstance(type);
            }
            catch
            {
                throw new MissingMethodException("The object you are deserializing must have a parameterless constructor.");
            }

            var tree = OFEdata.FromStream(stream, null);

            // The root node is looked up by the type's Name alone, without namespace. When none is
            // found, the fresh instance is dropped and null is returned.
            DataTree firstNode = tree.GetNode(c.GetType().Name);
            if (firstNode == null)
            {
                return null;
            }

            // The members are set on this same instance, which is then returned.
            deserializeObject(firstNode, ref c);

            return c;
        }

        private void deserializeObject(DataTree tree, ref object o)
        {
            // Members are matched to child nodes of tree by name. A member with no node is skipped
            // and keeps the value it already has. For objects made by GetSafeUninitializedObject
            // that value is zero or null, since no constructor or field initializer ran.
            foreach (MemberInfo info in o.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public))
            {
                if (Attribute.IsDefined(info, typeof(NonSerializedAttribute)) ||
                    Attribute.IsDefined(info, typeof(OFEdataIgnore)))
                {
                    continue;
                }

                if (info.MemberType == MemberTypes.Property ||
                    info.MemberType == MemberTypes.Field)
                {
                    string name = info.Name;
                    DataTree node = tree.GetNode(name, tree.Name);
                    if (node == null)
                    {
                        continue;
                    }

                    string val = string.Empty;

                    switch (info.MemberType)
                    {
                        case MemberTypes.Property:
                            PropertyInfo property = info as PropertyInfo;

                            // Read-only properties are skipped even when their node is present, so
                            // a value written from their getter is read back nowhere.
                            if (!property.CanWrite)
                                break;

                            Type proptype = property.PropertyType;

                            // Types are tested in order and the first match wins. A member of any
                            // type not listed, such as char or DateTime, is left untouched,
                            // although Serialize writes it as a plain value.
                            if (proptype == typeof(string))
                                property.SetValue(o, node.Value, null);
                            else if (proptype == typeof(short) || proptype == typeof(int))
                                property.SetValue(o, Convert.ChangeType(node.IntValue, proptype), null);
                            else if (proptype == typeof(long))
                                property.SetValue(o, node.LongIntValue, null);
                            else if (proptype == typeof(float))
                                property.SetValue(o, node.FloatValue, null);
                            else if (proptype == typeof(double))
                                property.SetValue(o, node.DoubleValue, null);
                            else if (proptype == typeof(decimal))
                                property.SetValue(o, node.DecimalValue, null);
                            else if (proptype == typeof(bool))
                                property.SetValue(o, node.BoolValue, null);
                            else if (proptype.IsEnum)
                            {
                                // Enum.Parse accepts the written name or a number, and throws
                                // ArgumentException for a name the enum lacks.
                                object b = Enum.Parse(proptype, node.Value);
                                if(b != null)
                                    property.SetValue(o, b, null);
                            }
                            // Collections
                            else if (typeof(IList).IsAssignableFrom(property.PropertyType))
                            {
                                // Arrays and other IList types are rebuilt whole from the node's
                                // children, replacing any list the instance already held.
                                IList list = makeList(property.PropertyType, node);
                                property.SetValue(o, list, null);
                            }
                            else if (Attribute.IsDefined(proptype, typeof(OFEdataSerialize)))
                            {
                                // The nested object is created without running any constructor, so
                                // its members missing from the data stay zero or null. For a
                                // struct, members are set on this one boxed copy, which is then
                                // stored.
                                object v = System.Runtime.Serialization.FormatterServices.GetSafeUninitializedObject(proptype);
                                deserializeObject(node, ref v);
                                property.SetValue(o, v, null);
                            }
                            break;
                        case MemberTypes.Field:
                            // Fields go through the same order of type tests as properties, with
                            // no writability test.
                            FieldInfo field = info as FieldInfo;
                            Type fieldtype = field.FieldType;

                            // short and int both read IntValue and are narrowed by
                            // Convert.ChangeType, which throws OverflowException for a short
                            // outside -32768 to 32767, such as 40000.
                            if (fieldtype == typeof(string))
                                field.SetValue(o, node.Value);
                            else if (fieldtype == typeof(short) || fieldtype == typeof(int))
                                field.SetValue(o, Convert.ChangeType(node.IntValue, fieldtype));
                            else if (fieldtype == typeof(long))
                                field.SetValue(o, node.LongIntValue);
                            else if (fieldtype == typeof(float))
                                field.SetValue(o, node.FloatValue);
                            else if (fieldtype == typeof(double))
                                field.SetValue(o, node.DoubleValue);
                            else if (fieldtype == typeof(decimal))
                                field.SetValue(o, node.DecimalValue);
                            else if (fieldtype == typeof(bool))
                                field.SetValue(o, node.BoolValue);
                            else if (fieldtype.IsEnum)
                            {
                                object b = Enum.Parse(fieldtype, node.Value);
                                if (b != null)
                                    field.SetValue(o, b);
                            }
                            // Collections
                            else if (typeof(IList).IsAssignableFrom(field.FieldType))
                            {
                                IList list = makeList(field.FieldType, node);
                                field.SetValue(o, list);
                            }
                            else if (Attribute.IsDefined(fieldtype, typeof(OFEdataSerialize)))
                            {
                                object v = System.Runtime.Serialization.FormatterServices.GetSafeUninitializedObject(fieldtype);
                                deserializeObject(node, ref v);
                                field.SetValue(o, v);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A plain value as the parser reads it back: in the invariant culture, an empty string as
        /// an empty literal, and a backslash before each character that is syntax to the parser.
        /// </summary>
        private static string plain(object value)
        {
            // For example, 1.5 becomes "1.5" in any culture and "a{b}" becomes "a\{b\}", while ""
            // becomes "<>". A null value also converts to "" and so to "<>".
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return text == string.Empty ? "<>" : Regex.Replace(text, @"[\\#{}|<>:]", @"\$0");
        }

        private string padding(int indent)
        {
            // Returns indent times IndentSize spaces: indent 2 at the default size of 3 gives six.
            // A negative IndentSize makes the string constructor throw
            // ArgumentOutOfRangeException.
            return new string(' ', indent * IndentSize);
        }

        private IList makeList(Type listType, DataTree node)
        {
            // The element type is that of the IList<T> the declared type is; a list that is none
            // holds its items as strings. A List<T> of it is built, then copied into an array or a
            // list of the declared type where a List<T> is not one.
            Type listOf = listType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>));
            // For int[] the interfaces include IList<int>, so the element type is int. An
            // ArrayList implements no IList<T> and gets string.
            Type type = listOf != null ? listOf.GetGenericArguments()[0] : typeof(string);
            var newlist = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type));

            // Each item is read from a child's name, matching the nameless lines Serialize writes
            // for plain items. Any element type not listed below is created uninitialized and
            // filled from that child's own nodes.
            foreach (DataTree decl in node.Children)
            {
                if (type == typeof(string))
                    newlist.Add(decl.Name);
                else if (type == typeof(short) || type == typeof(int))
                    newlist.Add(Convert.ChangeType(decl.IntName, type));
                else if (type == typeof(long))
                    newlist.Add(decl.LongIntName);
                else if (type == typeof(float))
                    newlist.Add(decl.FloatName);
                else if (type == typeof(double))
                    newlist.Add(decl.DoubleName);
                else if (type == typeof(decimal))
                    newlist.Add(decl.DecimalName);
                else if (type == typeof(bool))
                    newlist.Add(decl.BoolName);
                else if (type.IsEnum)
                {
                    object b = Enum.Parse(type, decl.Name);
                    if (b != null)
                        newlist.Add(b);
                }
                else
                {
                    object v = System.Runtime.Serialization.FormatterServices.GetSafeUninitializedObject(type);
                    deserializeObject(decl, ref v);
                    newlist.Add(v);
                }
            }

            // A declared List<int> is matched by the built list itself and returned as is.
            if (listType.IsInstanceOfType(newlist))
                return newlist;

            if (listType.IsArray)
            {
                // For example, a declared int[] whose node has three children gets an int[3]
                // holding the three values in node order.
                Array array = Array.CreateInstance(type, newlist.Count);
                newlist.CopyTo(array, 0);
                return array;
            }

            // Any other declared list type needs a parameterless constructor; an ArrayList, for
            // one, receives its items as strings.
            IList declared = (IList)Activator.CreateInstance(listType);
            foreach (object item in newlist)
                declared.Add(item);
            return declared;
        }
    }
}
