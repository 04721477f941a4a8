/*
 * Stand-in for the Android side of Xamarin.Essentials (the package's netstandard build only
 * throws): SecureStorage keeps its values in a file in the app's data folder, MainThread hands work
 * to Xamarin.Forms' main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static string File => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "securestorage.json");
        /// <summary>
        /// Values are serialized as plain JSON, unlike Xamarin.Essentials on Android, which
        /// encrypts them with a key kept in the Android KeyStore.
        /// </summary>
        static readonly DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Dictionary<string, string>), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });

        static Dictionary<string, string> Load()
        {
            if (!System.IO.File.Exists(File))
                return new Dictionary<string, string>();
            using (var stream = System.IO.File.OpenRead(File))
                return (Dictionary<string, string>)serializer.ReadObject(stream);
        }

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            var values = Load();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            using (var stream = System.IO.File.Create(File))
                serializer.WriteObject(stream, values);
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }
}
