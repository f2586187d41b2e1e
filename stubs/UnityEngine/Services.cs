// Engine stand-in: input, time, saved preferences, the application, logging and web requests
// (see Engine.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began, Moved, Stationary, Ended
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>One pointer, as on a phone: while pressed it is mouse button 0 and touch 0.</summary>
    public static class Input
    {
        public static bool multiTouchEnabled { get; set; }

        public static Vector3 mousePosition => Engine.pointer;

        public static bool GetMouseButtonUp(int button) => button == 0 && Engine.releasing;

        public static int touchCount => Engine.down ? 1 : 0;

        public static Touch GetTouch(int index) => new Touch { position = Engine.pointer, phase = Engine.Phase };
    }

    public static class Time
    {
        public static float deltaTime => Engine.FrameTime;
        /// <summary>
        /// The stub does no smoothing and gives the raw frame time, whereas Unity's smoothDeltaTime
        /// is an average over recent frames.
        /// </summary>
        public static float smoothDeltaTime => Engine.FrameTime;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("ERROR " + message);
        }
    }

    public static class Application
    {
        /// <summary>Saves the preferences and tells the host to end.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.quitting = true;
        }

        public static void OpenURL(string url)
        {
            // The stub only prints the address, whereas Unity opens it in the platform's browser.
            Console.WriteLine("OpenURL " + url);
        }

        /// <summary>Rebuilds the scene at the end of the frame; there is only scene 0.</summary>
        public static void LoadLevel(int index)
        {
            // The index is ignored.
            Engine.reload = true;
        }
    }

    /// <summary>Ints and strings by key, kept in memory and written to a JSON file on Save.</summary>
    public static class PlayerPrefs
    {
        private static string file;
        private static JsonObject values = new JsonObject();

        /// <summary>Reads the preferences from the file, or starts empty where it does not exist.</summary>
        public static void Open(string path)
        {
            file = path;
            values = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
        }

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static void DeleteKey(string key) => values.Remove(key);

        public static int GetInt(string key, int defaultValue = 0) =>
            values[key] is JsonValue v && v.TryGetValue(out int i) ? i : defaultValue;

        public static void SetInt(string key, int value) => values[key] = value;

        public static string GetString(string key, string defaultValue = "") =>
            values[key] is JsonValue v && v.TryGetValue(out string s) ? s : defaultValue;

        public static void SetString(string key, string value) => values[key] = value;

        public static void Save()
        {
            if (file == null) { return; }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllText(file, values.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    /// <summary>A real HTTP GET, or a POST of the form's fields; it finishes inside the constructor.</summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public bool isDone { get; }
        public string error { get; }
        public string text { get; }

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            try
            {
                using HttpResponseMessage response = form == null ? client.GetAsync(url).Result
                    : client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
                text = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
            // The request has already finished when the constructor returns, so isDone is always
            // true; Unity's WWW starts out not done and is polled or yielded on.
            isDone = true;
        }

        public void Dispose()
        {
        }
    }
}
