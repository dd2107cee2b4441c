// Stand-in for the game's (RimWorld's) mod loading, XML def reading, translations, saving (in memory) and the bits of UI the mod uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using UnityEngine;

namespace Verse
{
    public class ModMetaData(string packageId)
    {
        public string PackageId => packageId;
    }

    public static class ModsConfig
    {
        static readonly List<ModMetaData> active = new();
        public static IEnumerable<ModMetaData> ActiveModsInLoadOrder => active;

        public static void SetActive(string packageId, bool value)
        {
            active.RemoveAll(m => m.PackageId == packageId);
            if (value) active.Add(new ModMetaData(packageId));
        }
    }

    public class ModContentPack(string rootDir, string packageId, string name);

    public abstract class Mod(ModContentPack content);

    // The game's part in loading a mod: activate it, create its Mod classes, read its defs and texts, bind DefOfs, check the defs.
    public static class ModLoader
    {
        static readonly List<Action> crossRefs = new();

        /// <summary>
        /// Reads no Patches folder and does no XML inheritance by Name, ParentName or Abstract, all
        /// of which the game applies before defs are made.
        /// </summary>
        public static void LoadMod(string folder, Assembly assembly, params string[] extraDefFolders)
        {
            var about = new XmlDocument();
            about.Load(Path.Combine(folder, "About", "About.xml"));
            string packageId = about.DocumentElement["packageId"].InnerText.Trim();
            ModsConfig.SetActive(packageId, true);
            var content = new ModContentPack(folder, packageId, about.DocumentElement["name"]?.InnerText);

            foreach (var type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
            {
                try { Activator.CreateInstance(type, content); }
                catch (Exception e) { Log.Error($"Error creating mod class {type}: {e.InnerException ?? e}"); }
            }

            foreach (var defFolder in extraDefFolders.Prepend(Path.Combine(folder, "Defs")).Where(Directory.Exists))
                foreach (var file in Directory.GetFiles(defFolder, "*.xml", SearchOption.AllDirectories).OrderBy(f => f))
                    ReadDefs(file);

            string keyed = Path.Combine(folder, "Languages", "English", "Keyed");
            if (Directory.Exists(keyed))
                foreach (var file in Directory.GetFiles(keyed, "*.xml"))
                    foreach (var entry in Elements(Load(file).DocumentElement))
                        Translator.keyed[entry.Name] = entry.InnerText;

            foreach (var resolve in crossRefs) resolve();
            crossRefs.Clear();

            BindDefOfs();

            foreach (var def in DefDatabase.All)
                foreach (var error in def.ConfigErrors())
                    Log.Error($"Config error in {def.defName}: {error}");
        }

        static XmlDocument Load(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        static IEnumerable<XmlElement> Elements(XmlNode node) => node.ChildNodes.OfType<XmlElement>();

        static void ReadDefs(string file)
        {
            foreach (var element in Elements(Load(file).DocumentElement))
            {
                var type = TypeByName(element.Name);
                if (type == null || !typeof(Def).IsAssignableFrom(type))
                {
                    Log.Error($"{file}: {element.Name} is not a def type");
                    continue;
                }
                Parse(type, element, def => DefDatabase.All.Add((Def)def));
            }
        }

        static void BindDefOfs()
        {
            DefOfHelper.binding = true;
            foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).Where(t => t.IsDefined(typeof(DefOf), false)))
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => typeof(Def).IsAssignableFrom(f.FieldType)))
                {
                    var def = DefDatabase.GetNamed(field.FieldType, field.Name);
                    if (def == null) Log.Error($"Failed to find {field.FieldType.Name} named {field.Name} for {type.Name}");
                    else field.SetValue(null, def);
                }
            DefOfHelper.binding = false;
        }

        static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        public static Type TypeByName(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).FirstOrDefault(t => t.FullName == name)
            ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).FirstOrDefault(t => t.Name == name && !t.IsNested);

        // Reads an element as a value of the type; a def named by defName is handed over once all defs are read.
        static void Parse(Type type, XmlElement element, Action<object> set)
        {
            string className = element.GetAttribute("Class");
            if (className.Length > 0) type = TypeByName(className) ?? type;
            string text = element.InnerText.Trim();
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) type = underlying;

            if (typeof(Def).IsAssignableFrom(type) && !Elements(element).Any() && element.ParentNode != element.OwnerDocument.DocumentElement)
            {
                crossRefs.Add(() =>
                {
                    var def = DefDatabase.GetNamed(type, text);
                    if (def == null) Log.Error($"Could not resolve {type.Name} named {text}");
                    else set(def);
                });
            }
            else if (type == typeof(string)) set(element.InnerText);
            else if (type == typeof(Type)) set(TypeByName(text));
            else if (type.IsEnum) set(Enum.Parse(type, text));
            else if (type == typeof(IntRange)) set(new IntRange(int.Parse(text.Split('~')[0]), int.Parse(text.Split('~').Last())));
            else if (type == typeof(FloatRange)) set(new FloatRange(Float(text.Split('~')[0]), Float(text.Split('~').Last())));
            else if (type.IsPrimitive) set(Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (var li in Elements(element)) Parse(type.GetGenericArguments()[0], li, v => list.Add(v));
                set(list);
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dict = (System.Collections.IDictionary)Activator.CreateInstance(type);
                var args = type.GetGenericArguments();
                foreach (var li in Elements(element))
                    Parse(args[0], li["key"], key => Parse(args[1], li["value"], value => dict[key] = value));
                set(dict);
            }
            else
            {
                object obj = Activator.CreateInstance(type, true);
                foreach (var child in Elements(element))
                {
                    var field = FieldOf(type, child.Name);
                    if (field == null) Log.Error($"{type.Name} has no field {child.Name}");
                    else Parse(field.FieldType, child, v => field.SetValue(obj, v));
                }
                set(obj);
            }
        }

        static float Float(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        static FieldInfo FieldOf(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
                if (type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly) is { } field)
                    return field;
            return null;
        }
    }

    public static class Translator
    {
        internal static readonly Dictionary<string, string> keyed = new();

        /// <summary>
        /// Returns a plain string, not the game's TaggedString; a missing key gives the key itself,
        /// and {0}-style slots are filled with a thing's short label or a def's label.
        /// </summary>
        public static string Translate(this string key, params object[] args)
        {
            string text = keyed.TryGetValue(key, out var found) ? found : key;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i] is Thing t ? t.LabelShort : args[i] is Def d ? d.label ?? d.defName : args[i]?.ToString();
                text = text.Replace("{" + i + "}", arg);
            }
            return text;
        }
    }

    public interface IExposable
    {
        void ExposeData();
    }

    public enum LookMode { Value, Deep, Reference, LocalTargetInfo, TargetInfo, GlobalTargetInfo }
    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    // Saves into and loads from a dictionary in memory; references are kept as the objects themselves.
    public static class Scribe
    {
        static LoadSaveMode mode;
        internal static Dictionary<string, object> node;

        public static Dictionary<string, object> Save(Action exposeData) => Run(LoadSaveMode.Saving, new Dictionary<string, object>(), exposeData);
        public static void Load(Dictionary<string, object> data, Action exposeData) => Run(LoadSaveMode.LoadingVars, data, exposeData);

        static Dictionary<string, object> Run(LoadSaveMode runMode, Dictionary<string, object> data, Action exposeData)
        {
            (mode, node) = (runMode, data);
            try { exposeData(); }
            finally { (mode, node) = (LoadSaveMode.Inactive, null); }
            return data;
        }

        /// <summary>
        /// Writes every value, even one equal to the default, which the game's Scribe_Values leaves
        /// out; on load, a missing label gives the default.
        /// </summary>
        internal static void Look<T>(ref T value, string label, T defaultValue, Func<T, T> copy)
        {
            if (mode == LoadSaveMode.Saving) node[label] = copy(value);
            else if (mode == LoadSaveMode.LoadingVars) value = node.TryGetValue(label, out var saved) ? copy((T)saved) : defaultValue;
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default) => Scribe.Look(ref value, label, defaultValue, v => v);
    }

    public static class Scribe_References
    {
        public static void Look<T>(ref T refee, string label) where T : class => Scribe.Look(ref refee, label, null, v => v);
    }

    public static class Scribe_Collections
    {
        /// <summary>
        /// lookMode is ignored: the list is copied shallowly, with no Deep saving of each element
        /// through ExposeData as in the game.
        /// </summary>
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode) => Scribe.Look(ref list, label, null, v => v?.ToList());
    }

    public static class Messages
    {
        public static readonly List<string> Recent = new();
        /// <summary>
        /// Only keeps the text in Recent; the look targets, message type and historical flag are
        /// ignored and nothing is shown.
        /// </summary>
        public static void Message(string text, LookTargets lookTargets, MessageTypeDef def, bool historical = true) => Recent.Add(text);
    }

    public abstract class Gizmo { }

    public abstract class Command : Gizmo
    {
        public string defaultLabel;
        public Texture2D icon;
    }

    public class Command_Action : Command
    {
        public Action action;
    }

    public static class DebugSettings
    {
        public static bool ShowDevGizmos;
    }

    public static class SimplePool<T> where T : new()
    {
        static readonly Stack<T> free = new();
        public static T Get() => free.Count > 0 ? free.Pop() : new T();
        public static void Return(T item) => free.Push(item);
    }
}
