using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorleTra.Tests
{
    // The tests share the device folders and the stand-ins' state, so they run one at a time.
    static class Device
    {
        /// <summary>
        /// The same absolute path both programs hard-code, so the tests lay files where they read
        /// them.
        /// </summary>
        public const string Documents = "/My Documents/DorleTra/";

        // Empties a folder and fills it with files whose contents name them, e.g. "Hour/7.png" holds "Hour 7".
        public static void Lay(string folder, string tag, params string[] names)
        {
            // Deleted first so no file from an earlier run stays behind.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            foreach (string name in names) File.WriteAllText(folder + name + ".png", tag + " " + name);
        }

        public static string[] Numbers(int count)
        {
            string[] names = new string[count];
            for (int i = 0; i < count; i++) names[i] = i.ToString();
            return names;
        }

        public static object Call(object target, string method, params object[] args)
        {
            // NonPublic reaches the private handlers; a misspelt name gives a null method and a
            // NullReferenceException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        public static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }
}
