// Stand-in for the Firebase Realtime Database: a real store kept in a JSON file on this machine, named
// by the setting FIREBASE_DATABASE_FILE (default database.json in the working folder).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Firebase.Database {
    public class FirebaseDatabase {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();
        public DatabaseReference RootReference => new DatabaseReference(new string[0]);
    }

    public class DatabaseReference {
        readonly string[] path;
        internal DatabaseReference(string[] path) => this.path = path;

        public DatabaseReference Child(string childPath) => new DatabaseReference(path.Concat(childPath.Split('/')).ToArray());

        /// <summary>A child under a new unique key.</summary>
        public DatabaseReference Push() => Child(Guid.NewGuid().ToString("N"));

        /// <summary>Stores the value at this path and saves the file.</summary>
        public Task SetRawJsonValueAsync(string json) {
            string file = Environment.GetEnvironmentVariable("FIREBASE_DATABASE_FILE") ?? "database.json";
            JsonObject root = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
            JsonObject node = root;
            foreach (string key in path.SkipLast(1)) {
                node = (node[key] ??= new JsonObject()).AsObject();
            }
            node[path.Last()] = JsonNode.Parse(json);
            File.WriteAllText(file, root.ToJsonString());
            return Task.CompletedTask;
        }
    }
}
