// Stand-in for Unity's engine (UnityEngine): assets, the built-in components and the player log,
// with only the members that are called. There is no renderer, sound device or physics engine:
// a renderer only holds whether it shows and its material, an AudioSource writes the name of the
// clip it plays as a line to standard output, and a Rigidbody keeps its velocities for the plain
// physics step of Scene.Tick.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }

    public class Material : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Only VelocityChange is used: a force changes the velocity by itself, whatever the mass.</summary>
    public enum ForceMode
    {
        VelocityChange,
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        /// <summary>Has landed from its last fall; cleared when it is made kinematic.</summary>
        internal bool landed;

        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;

        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque;
    }

    public class Collision
    {
    }

    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine(clip.name);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }

    /// <summary>Writes to standard error, as Unity's player log, so that standard output shows the game.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    /// <summary>
    /// Reads a placeholder bundle: a text file with an asset a line, "path Type", then for a
    /// GameObject its components by type name, and for another asset "field.path=asset path" links.
    /// The lines below a GameObject, indented two spaces a level, are its children: "name", their
    /// components and "@x,y,z" for their local position. Assets are named by their file name.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle();
            var links = new List<(Object asset, string field, string path)>();
            var parents = new List<Transform>();
            Type Named(string typeName) => typeof(Object).Assembly.GetTypes().First(t => t.Name == typeName);
            foreach (string line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ');
                Object asset;
                if (depth == 0)
                {
                    Type type = Named(words[1]);
                    asset = type == typeof(GameObject) ? new GameObject(null, true) : (Object)Activator.CreateInstance(type);
                    asset.name = Path.GetFileNameWithoutExtension(words[0]);
                    bundle.assets[words[0]] = asset;
                    words = words.Skip(2).ToArray();
                }
                else
                {
                    asset = new GameObject(words[0], true);
                    ((GameObject)asset).transform.SetParent(parents[depth - 1]);
                    words = words.Skip(1).ToArray();
                }
                foreach (string word in words)
                {
                    string[] parts = word.Split('=', ',');
                    if (parts.Length == 2)
                    {
                        links.Add((asset, parts[0], parts[1]));
                    }
                    else if (word.StartsWith("@"))
                    {
                        ((GameObject)asset).transform.localPosition = new Vector3(float.Parse(parts[0].Substring(1)), float.Parse(parts[1]), float.Parse(parts[2]));
                    }
                    else
                    {
                        ((GameObject)asset).Attach(Named(word));
                    }
                }
                if (asset is GameObject gameObject)
                {
                    parents.RemoveRange(depth, parents.Count - depth);
                    parents.Add(gameObject.transform);
                }
            }
            foreach (var (asset, field, target) in links)
            {
                object owner = asset;
                string[] names = field.Split('.');
                foreach (string name in names.Take(names.Length - 1))
                {
                    owner = owner.GetType().GetField(name).GetValue(owner);
                }
                owner.GetType().GetField(names.Last()).SetValue(owner, bundle.assets[target]);
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out Object asset) ? asset as T : null;
    }
}
