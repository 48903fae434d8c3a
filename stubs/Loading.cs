/*
 * Stand-in for the host game, not the game itself: loads a mod folder as the host does (its
 * assemblies, its Defs XML with comp entries made from their Class attribute, and its Keyed
 * strings), finds types by name, and translates keys with their arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Verse
{
    public static class GenTypes
    {
        private static IEnumerable<Type> AllTypes => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes());

        /// <summary>A type by its full name, or by its short name in the host's namespaces.</summary>
        public static Type GetTypeInAnyAssembly(string name) => AllTypes.FirstOrDefault(t => t.FullName == name
            || (t.Name == name && (t.Namespace == "Verse" || t.Namespace == "RimWorld")))
            ?? throw new InvalidOperationException("No type named " + name);

        public static IEnumerable<Type> AllSubclasses(Type baseType) => AllTypes.Where(t => t.IsSubclassOf(baseType) && !t.IsAbstract);
    }

    public static class LoadedModManager
    {
        /// <summary>Loads the host's own defs, then the mod folder: Assemblies/*.dll, Defs/**/*.xml
        /// and Languages/English/Keyed/*.xml.</summary>
        public static void LoadMod(string folder)
        {
            CoreDefs.Load();
            foreach (string dll in Files(folder, "Assemblies", "*.dll"))
            {
                Assembly.Load(AssemblyName.GetAssemblyName(dll));
            }
            foreach (string file in Files(folder, "Defs", "*.xml"))
            {
                foreach (XmlElement element in Load(file).ChildNodes.OfType<XmlElement>())
                {
                    Type type = GenTypes.GetTypeInAnyAssembly(element.Name);
                    typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new[] { Read(element, type) });
                }
            }
            foreach (string file in Files(folder, Path.Combine("Languages", "English", "Keyed"), "*.xml"))
            {
                foreach (XmlElement element in Load(file).ChildNodes.OfType<XmlElement>())
                {
                    Translator.keyed[element.Name] = element.InnerText;
                }
            }
        }

        private static IEnumerable<string> Files(string folder, string sub, string pattern)
        {
            string path = Path.Combine(folder, sub);
            return Directory.Exists(path) ? Directory.GetFiles(path, pattern, SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>();
        }

        private static XmlElement Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement;
        }

        /// <summary>Makes an object from an element: fields from child elements, lists from li
        /// entries, and the type from a Class attribute where one is given.</summary>
        private static object Read(XmlElement node, Type type)
        {
            string className = node.GetAttribute("Class");
            if (className != "") type = GenTypes.GetTypeInAnyAssembly(className);
            if (type == typeof(Type)) return GenTypes.GetTypeInAnyAssembly(node.InnerText);
            if (type == typeof(string) || type.IsPrimitive) return Scribe_Values.Parse(node.InnerText, type);
            object result = Activator.CreateInstance(type);
            foreach (XmlElement child in node.ChildNodes.OfType<XmlElement>())
            {
                if (result is IList list)
                {
                    list.Add(Read(child, type.GetGenericArguments()[0]));
                }
                else
                {
                    FieldInfo field = type.GetField(child.Name) ?? throw new InvalidOperationException($"{type.Name} has no field {child.Name}");
                    field.SetValue(result, Read(child, field.FieldType));
                }
            }
            return result;
        }
    }

    public static class Translator
    {
        internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        /// <summary>The Keyed text with {0}, {1}... filled from the arguments; an unknown key gives
        /// the key itself.</summary>
        public static string Translate(this string key, params object[] args) =>
            keyed.TryGetValue(key, out string text) ? string.Format(CultureInfo.InvariantCulture, text, args) : key;

        public static string CapitalizeFirst(this string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
    }
}
