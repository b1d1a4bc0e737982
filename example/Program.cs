// The example host: plays the engine's part. It creates the game context, loads a scene built in
// code, steps frames of 1/30 s and reads one command a line from standard input.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
	public static class Program
	{
		public const float FrameTime = 1f / 30f;

		public static void Main(string[] args)
		{
			Start(args.Length > 0 ? args[0] : "Map");
			string line;
			while (!Application.quitRequested && (line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit")
				{
					break;
				}
				Run(line);
			}
		}

		/// <summary>
		/// Creates the game context, registers the scene loader and loads the first scene;
		/// beforeScene may prepare the player's state in between.
		/// </summary>
		public static void Start(string scene, Action beforeScene = null)
		{
			Engine.Reset();
			DarkTonic.MasterAudio.MasterAudio.Reset();
			new TabTale.GameContext();
			beforeScene?.Invoke();
			SceneManager.sceneLoader = Scenes.Build;
			SceneManager.LoadScene(scene);
			Frames(1);
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Engine.Step(FrameTime);
			}
		}

		public static void Run(string line)
		{
			string[] word = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (word.Length == 0)
			{
				return;
			}
			switch (word[0])
			{
				case "frames":
					Frames(int.Parse(word[1]));
					break;
				case "click":
					Click(word[1], word[2], word.Skip(3).ToArray());
					Frames(1);
					break;
				case "tap":
					Drag(Float(word[1]), Float(word[2]), Float(word[1]), Float(word[2]), 1);
					break;
				case "drag":
					Drag(Float(word[1]), Float(word[2]), Float(word[3]), Float(word[4]), 10);
					break;
				case "back":
					Input.PressKey(KeyCode.Escape);
					Frames(1);
					break;
				case "print":
					foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
					{
						Print(root, 0);
					}
					break;
				default:
					Console.WriteLine("unknown command: " + word[0]);
					break;
			}
		}

		/// <summary>
		/// Calls a public method on a component of the named active GameObject, as a scene's Button
		/// would, with the arguments parsed to its parameter types.
		/// </summary>
		public static void Click(string objectName, string methodName, string[] args)
		{
			GameObject target = GameObject.Find(objectName);
			if (target == null)
			{
				Console.WriteLine("no active object " + objectName);
				return;
			}
			foreach (Component component in target.GetComponents<Component>())
			{
				MethodInfo method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
				if (method != null)
				{
					object[] values = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i]) : Convert.ChangeType(args[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
					method.Invoke(component, values);
					return;
				}
			}
			Console.WriteLine("no method " + methodName + " on " + objectName);
		}

		/// <summary>
		/// Presses at the first point, moves to the second over the given frames and releases.
		/// </summary>
		public static void Drag(float x1, float y1, float x2, float y2, int steps)
		{
			for (int i = 0; i <= steps; i++)
			{
				float t = (float)i / steps;
				Input.SetMouse(new Vector3(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t, 0f), true);
				Frames(1);
			}
			Input.SetMouse(new Vector3(x2, y2, 0f), false);
			Frames(1);
		}

		private static float Float(string text)
		{
			return float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
		}

		private static void Print(Transform node, int depth)
		{
			if (!node.gameObject.activeSelf)
			{
				return;
			}
			string line = new string(' ', depth * 2) + node.name;
			Text text = node.GetComponent<Text>();
			if (text != null)
			{
				line += " \"" + text.text + "\"";
			}
			Image image = node.GetComponent<Image>();
			if (image != null && image.sprite != null)
			{
				line += " [" + image.sprite.name + "]";
			}
			Console.WriteLine(line);
			for (int i = 0; i < node.childCount; i++)
			{
				Print(node.GetChild(i), depth + 1);
			}
		}
	}
}
