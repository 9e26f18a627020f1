// The start: a short program that does Unity's part for the game. It sets the data folder and
// the server address, registers the scenes, loads MainMenu and then reads typed lines:
//   Type.method [args]   calls a public method of the active scene's component of that type, as a
//                        button does (Type#n.method: the n-th one)
//   wait SECONDS         runs frames
//   tap X Y              touches a screen point
//   show                 prints the active scene's active objects with their texts
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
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
            Engine.Run(0.5f);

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
                Engine.Run(0.2f);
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
                    Engine.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                    return;
                case "tap":
                    tap(new Vector2(float.Parse(words[1]), float.Parse(words[2])));
                    return;
                case "show":
                    foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                        show(root.transform, "");
                    return;
            }
            call(words[0], words.Skip(1).ToArray());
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

        static void call(string target, string[] args)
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
            var components = SceneManager.GetActiveScene().GetRootGameObjects()
                .SelectMany(root => root.GetComponentsInChildren<MonoBehaviour>(false))
                .Where(c => c.GetType().Name == typeName || c.GetType().FullName == typeName).ToList();
            if (index >= components.Count)
                throw new ArgumentException("no " + typeName + (index > 0 ? "#" + index : "") + " in the active scene");
            var component = components[index];
            var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length)
                ?? throw new ArgumentException(typeName + " has no public " + methodName + " taking " + args.Length + " arguments");
            var values = method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            method.Invoke(component, values);
        }
    }
}
