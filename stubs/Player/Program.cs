// The start: a short program that does Unity's part for the game. It sets the data folder and
// the server address, registers the scenes, loads MainMenu and then reads typed lines:
//   Type.method [args]   calls a public method of the active scene's component of that type, as a
//                        button does (Type#n.method: the n-th one)
//   press NAME Type.method [args]
//                        presses the object of that name (or path, "minigamesButtons/logic"):
//                        selects it, as a tap on it does, then calls the handler (on the
//                        object itself when it holds a component of that type)
//   wait SECONDS         runs frames
//   tap X Y              touches a screen point (tap NAME: the point where that object is)
//   show                 prints the active scene's active objects with their texts
// A handler that takes a pointer event takes its screen point as two numbers. After each line
// the start runs frames until the game's requests to its server are answered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Application.persistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(Environment.CurrentDirectory, "data");
            Stubs.GameServer server = null;
            var api = Environment.GetEnvironmentVariable(Scenes.ApiSetting);
            if (string.IsNullOrEmpty(api))
            {
                server = new Stubs.GameServer();
                api = server.Start(0);
            }
            Scenes.Register(api);
            SceneManager.LoadSceneAsync("MainMenu", LoadSceneMode.Single);
            settle(0.5f);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                try
                {
                    Run(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e is TargetInvocationException t ? t.InnerException : e).Message);
                }
                settle(0.2f);
            }
            server?.Stop();
            return 0;
        }

        static void Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "wait":
                    Engine.Run(number(words[1]));
                    return;
                case "tap":
                    tap(words.Length == 2 ? screenPoint(find(words[1]).transform.position) : new Vector2(number(words[1]), number(words[2])));
                    return;
                case "press":
                    var pressed = find(words[1]);
                    EventSystem.current.SetSelectedGameObject(pressed);
                    call(words[2], words.Skip(3).ToArray(), pressed);
                    return;
                case "show":
                    foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                        show(root.transform, "");
                    return;
            }
            call(words[0], words.Skip(1).ToArray());
        }

        // Runs these frames, then, in real time, until the server has answered what the game
        // asked (and the frames that answer starts).
        static void settle(float seconds)
        {
            Engine.Run(seconds);
            var end = DateTime.Now.AddSeconds(10);
            while (Proyecto26.RestClient.Pending > 0 && DateTime.Now < end)
            {
                Thread.Sleep((int)(Engine.frameTime * 1000));
                Engine.Step();
                if (Proyecto26.RestClient.Pending == 0)
                    Engine.Run(0.2f);
            }
        }

        // The active object of the active scene with this name, or whose path ends with this one.
        static GameObject find(string path)
        {
            return SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(root => root.GetComponentsInChildren<Transform>(false))
                .FirstOrDefault(t => ("/" + pathOf(t)).EndsWith("/" + path))?.gameObject
                ?? throw new ArgumentException("no active " + path + " in the active scene");
        }

        static string pathOf(Transform t)
        {
            return t.parent == null ? t.name : pathOf(t.parent) + "/" + t.name;
        }

        // Where a point of the map is on the screen, through the main camera.
        static Vector2 screenPoint(Vector3 world)
        {
            var camera = Camera.main;
            float pixelsPerUnit = Screen.height / (2 * camera.orthographicSize);
            return new Vector2(Screen.width / 2f + (world.x - camera.transform.position.x) * pixelsPerUnit,
                Screen.height / 2f + (world.y - camera.transform.position.y) * pixelsPerUnit);
        }

        // A finger down for a few frames and lifted, as TouchesManager reads a tap.
        static void tap(Vector2 point)
        {
            Input.SetTouches(new Touch { position = point, phase = TouchPhase.Began });
            Engine.Run(0.1f);
            Input.SetTouches();
        }

        static void show(Transform t, string indent)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            var text = new StringBuilder();
            foreach (var c in t.GetComponentsInChildren<Component>(false).Where(c => c.gameObject == t.gameObject))
            {
                if (c is Text label && label.text != "")
                    text.Append(" \"" + label.text + "\"");
                else if (c is InputField field && field.text != "")
                    text.Append(" [" + field.text + "]");
                else if (c is TextMesh mesh && mesh.text != "")
                    text.Append(" \"" + mesh.text + "\"");
            }
            Console.WriteLine(indent + t.name + text);
            foreach (Transform child in t)
                show(child, indent + "  ");
        }

        static float number(string word)
        {
            return float.Parse(word, System.Globalization.CultureInfo.InvariantCulture);
        }

        static void call(string target, string[] args, GameObject pressed = null)
        {
            int dot = target.LastIndexOf('.');
            if (dot < 0)
                throw new ArgumentException("unknown command " + target);
            var typeName = target.Substring(0, dot);
            var methodName = target.Substring(dot + 1);
            int index = 0;
            if (typeName.Contains('#'))
            {
                index = int.Parse(typeName.Substring(typeName.IndexOf('#') + 1));
                typeName = typeName.Substring(0, typeName.IndexOf('#'));
            }
            // A component of that type or of a type derived from it; a handler on the pressed
            // object itself is that object's.
            Func<MonoBehaviour, bool> named = c =>
            {
                for (var t = c.GetType(); t != null; t = t.BaseType)
                    if (t.Name == typeName || t.FullName == typeName)
                        return true;
                return false;
            };
            var components = pressed?.GetComponentsInChildren<MonoBehaviour>(false).Where(c => c.gameObject == pressed && named(c)).ToList();
            if (components == null || components.Count == 0)
                components = SceneManager.GetActiveScene().GetRootGameObjects()
                    .SelectMany(root => root.GetComponentsInChildren<MonoBehaviour>(false)).Where(named).ToList();
            if (index >= components.Count)
                throw new ArgumentException("no " + typeName + (index > 0 ? "#" + index : "") + " in the active scene");
            var component = components[index];
            // A pointer event takes two words: its screen point.
            Func<ParameterInfo, int> words = p => p.ParameterType == typeof(PointerEventData) ? 2 : 1;
            var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Sum(words) == args.Length)
                ?? throw new ArgumentException(typeName + " has no public " + methodName + " taking " + args.Length + " arguments");
            var values = new List<object>();
            int next = 0;
            foreach (var p in method.GetParameters())
            {
                if (p.ParameterType == typeof(PointerEventData))
                    values.Add(new PointerEventData(EventSystem.current) { position = new Vector2(number(args[next]), number(args[next + 1])) });
                else
                    values.Add(Convert.ChangeType(args[next], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture));
                next += words(p);
            }
            method.Invoke(component, values.ToArray());
        }
    }
}
