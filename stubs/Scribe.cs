/*
 * Stand-in for the host game, not the game itself: saves the game to XML and loads it back in the
 * host's passes (saving; loading vars, then post-load init), calling ExposeData on the game, its
 * maps, their map components, pawns and hediffs, whose comps add their own fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars,
        PostLoadInit
    }

    public enum LookMode
    {
        Value
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        private static XmlElement node;

        public static void SaveGame(string path)
        {
            XmlDocument doc = new XmlDocument();
            node = (XmlElement)doc.AppendChild(doc.CreateElement("savegame"));
            mode = LoadSaveMode.Saving;
            Current.Game.ExposeData();
            mode = LoadSaveMode.Inactive;
            doc.Save(path);
        }

        /// <summary>Makes a new game from the file: every object is made and read in the
        /// loading-vars pass, then exposed again in the post-load-init pass.</summary>
        public static void LoadGame(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            Current.Game = new Game();
            foreach (LoadSaveMode pass in new[] { LoadSaveMode.LoadingVars, LoadSaveMode.PostLoadInit })
            {
                mode = pass;
                node = doc.DocumentElement;
                Current.Game.ExposeData();
            }
            mode = LoadSaveMode.Inactive;
        }

        /// <summary>The text of the current node's child, or null when it has none.</summary>
        internal static string Read(string label) => Child(label)?.InnerText;

        internal static XmlElement Child(string label) => node[label];

        internal static void WriteValue(string label, string text) => node.AppendChild(node.OwnerDocument.CreateElement(label)).InnerText = text;

        internal static void EnterNode(string label)
        {
            node = mode == LoadSaveMode.Saving ? (XmlElement)node.AppendChild(node.OwnerDocument.CreateElement(label)) : node[label];
        }

        internal static void ExitNode() => node = (XmlElement)node.ParentNode;

        /// <summary>Exposes each item in its own li node; while loading vars, make() builds each
        /// item from its node and it is added to the list.</summary>
        internal static void LookList<T>(List<T> list, string label, Func<T> make) where T : IExposable
        {
            XmlElement parent = node;
            EnterNode(label);
            List<XmlElement> items = node.ChildNodes.OfType<XmlElement>().ToList();
            for (int i = 0; i < (mode == LoadSaveMode.Saving ? list.Count : items.Count); i++)
            {
                node = mode == LoadSaveMode.Saving ? (XmlElement)node.AppendChild(node.OwnerDocument.CreateElement("li")) : items[i];
                if (mode == LoadSaveMode.LoadingVars) list.Add(make());
                list[i].ExposeData();
                ExitNode();
            }
            node = parent;
        }
    }

    public static class Scribe_Values
    {
        public static object Parse(string text, Type type) => Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.WriteValue(label, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                string text = Scribe.Read(label);
                value = text == null ? defaultValue : (T)Parse(text, typeof(T));
            }
        }
    }

    public static class Scribe_Collections
    {
        /// <summary>Saves the set as li values; a save without the label loads as null.</summary>
        public static void Look<T>(ref HashSet<T> set, string label, LookMode lookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving && set != null)
            {
                Scribe.EnterNode(label);
                foreach (T item in set)
                {
                    Scribe.WriteValue("li", Convert.ToString(item, CultureInfo.InvariantCulture));
                }
                Scribe.ExitNode();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XmlElement element = Scribe.Child(label);
                set = element == null ? null : new HashSet<T>(element.ChildNodes.OfType<XmlElement>().Select(li => (T)Scribe_Values.Parse(li.InnerText, typeof(T))));
            }
        }
    }
}
