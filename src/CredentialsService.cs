/*
 * Stores the user name, PIN and session token as a flat string-to-string map in one JSON file.
 * Every property read loads and parses the whole file, and every save or delete loads it, merges
 * its changes and rewrites it, so the credential pair and the token pair are kept or cleared
 * independently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(dorsario._1.CredentialsService))]
namespace dorsario._1
{
    /// <summary>
    /// Keeps the user name, PIN and session token in a file of the app's own data folder.
    /// </summary>
    public class CredentialsService : ICredentialsService
    {
        internal static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "dorsario._1");
        static readonly string FilePath = Path.Combine(Folder, "credentials.json");

        /// <summary>
        /// Falls back to the name saved with the token, so after DeleteCredentials it still returns
        /// that name until DeleteToken runs.
        /// </summary>
        public string UserName => Read("UserName") ?? Read("TokenUser");
        public string Password => Read("Password");
        public string Token => Read("Token");

        public void SaveCredentials(string userName, string password) =>
            Write(new Dictionary<string, string> { ["UserName"] = userName, ["Password"] = password });

        public void SaveToken(string userName, string Token) =>
            Write(new Dictionary<string, string> { ["TokenUser"] = userName, ["Token"] = Token });

        public void DeleteCredentials() =>
            Write(new Dictionary<string, string> { ["UserName"] = null, ["Password"] = null });

        public void DeleteToken() =>
            Write(new Dictionary<string, string> { ["TokenUser"] = null, ["Token"] = null });

        /// <summary>
        /// Through that fallback, a stored token user plus a password also counts as existing
        /// credentials.
        /// </summary>
        public bool DoCredentialsExist() => UserName != null && Password != null;

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        static string Read(string key) => Load().TryGetValue(key, out string value) ? value : null;

        static void Write(Dictionary<string, string> changes)
        {
            Dictionary<string, string> values = Load();
            foreach (var change in changes)
            {
                // A null value deletes the key rather than storing null; this is how the Delete
                // methods clear one pair and leave the other.
                if (change.Value == null)
                    values.Remove(change.Key);
                else
                    values[change.Key] = change.Value;
            }
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }
    }
}
