// Stand-in for the Godot engine, which cannot run here: the node tree, the frame loop and the
// static helpers that src/ calls, written from those callers. Not Godot's code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Godot
{
	public class ExportAttribute : Attribute { }
	public class SignalAttribute : Attribute { }
	public class InputEvent { }
	public class InputEventMouse : InputEvent { public Vector2 Position; }

	public class Node
	{
		public string Name;
		private Node parent;
		private readonly List<Node> children = new();
		private readonly HashSet<string> groups = new();
		private SceneTree tree;
		private bool ready;
		private bool freed;

		public virtual void _EnterTree() { }
		public virtual void _Ready() { }
		public virtual void _ExitTree() { }
		public virtual void _Process(double delta) { }
		public virtual void _PhysicsProcess(double delta) { }
		public virtual void _UnhandledInput(InputEvent @event) { }

		public void AddChild(Node child)
		{
			child.parent = this;
			child.Name ??= "@" + child.GetType().Name;
			children.Add(child);
			if (tree != null) child.Enter(tree);
		}

		internal void Enter(SceneTree sceneTree)
		{
			EnterTree(sceneTree);
			ReadyAll();
		}

		private void EnterTree(SceneTree sceneTree)
		{
			tree = sceneTree;
			_EnterTree();
			foreach (var child in children.ToList()) child.EnterTree(sceneTree);
		}

		private void ReadyAll()
		{
			foreach (var child in children.ToList()) child.ReadyAll();
			if (!ready && tree != null) { ready = true; _Ready(); }
		}

		internal void Exit()
		{
			parent?.children.Remove(this);
			parent = null;
			ExitTree();
		}

		private void ExitTree()
		{
			foreach (var child in children) child.ExitTree();
			if (tree != null) _ExitTree();
			tree = null;
			freed = true;
		}

		/// <summary>
		/// This stub only matches a direct child whose name equals the argument exactly, so a path
		/// such as "A/B" or ".." finds nothing and gives null; Godot resolves the string as a node
		/// path.
		/// </summary>
		public T GetNode<T>(string name) where T : class => children.Find(c => c.Name == name) as T;
		public Node GetParent() => parent;
		public T GetParent<T>() where T : class => (T)(object)parent;
		public int GetChildCount() => children.Count;
		public List<Node> GetChildren() => children.ToList();
		internal IEnumerable<Node> Descendants() => children.ToList().SelectMany(c => c.Descendants().Prepend(c));
		public SceneTree GetTree() => tree;
		public bool IsInsideTree() => tree != null;
		// Freeing a node that is already freed throws, as using a freed node does in the engine.
		public void QueueFree()
		{
			if (freed) throw new ObjectDisposedException(Name);
			tree?.Free(this);
		}
		public static bool IsInstanceValid(Node node) => node != null && !node.freed;
		public void AddToGroup(string group) => groups.Add(group);
		public bool IsInGroup(string group) => groups.Contains(group);

		// Raises the event of that name, which the generated signal code declares.
		public void EmitSignal(string signal, params object[] args) =>
			(GetType().GetField(signal, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(this) as Delegate)?.DynamicInvoke(args);
	}

	// Runs await continuations on the frame loop's thread, at the start of the next frame.
	class FrameContext : SynchronizationContext
	{
		private readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new();
		public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));
		public void RunPosted()
		{
			for (int n = posted.Count; n > 0 && posted.TryDequeue(out var item); n--) item.Item1(item.Item2);
		}
	}

	public class SceneTree
	{
		public const double Delta = 1.0 / 60;
		public static double Time;
		public readonly Node Root = new() { Name = "root" };
		public Node CurrentScene;
		public string ChangedScene;
		private readonly FrameContext context = new();
		private readonly List<Node> freeQueue = new();
		private HashSet<(Area2D, Node2D)> overlaps = new();

		public SceneTree(Node scene)
		{
			Time = 0;
			SynchronizationContext.SetSynchronizationContext(context);
			CurrentScene = scene;
			Root.Enter(this);
			Root.AddChild(scene);
		}

		/// <summary>
		/// This stub only records the path and frees the current scene, and no new scene is loaded
		/// or added; Godot loads and instances the scene at that path.
		/// </summary>
		public void ChangeSceneToFile(string path)
		{
			ChangedScene = path;
			CurrentScene?.QueueFree();
		}

		internal void Free(Node node) => freeQueue.Add(node);

		// Steps the given game time in frames; realTime keeps pace with the clock.
		public void Run(double seconds, bool realTime = false)
		{
			var start = DateTime.Now;
			for (int frame = 1; frame <= Math.Round(seconds / Delta); frame++)
			{
				Step();
				if (realTime) Thread.Sleep(start.AddSeconds(frame * Delta) - DateTime.Now is var wait && wait > TimeSpan.Zero ? wait : TimeSpan.Zero);
			}
		}

		private void Step()
		{
			SynchronizationContext.SetSynchronizationContext(context);
			context.RunPosted();
			foreach (var node in Root.Descendants()) if (node.IsInsideTree()) node._PhysicsProcess(Delta);
			Overlap(Root.Descendants().OfType<Node2D>().ToList());
			foreach (var timer in Root.Descendants().OfType<Timer>()) timer.Tick(Delta);
			foreach (var node in Root.Descendants()) if (node.IsInsideTree()) node._Process(Delta);
			Time += Delta;
			foreach (var node in freeQueue.ToList()) node.Exit();
			freeQueue.Clear();
			Input.EndFrame();
		}

		// Raises entered and exited events for areas whose circle shapes start or stop touching
		// another area or a body.
		private void Overlap(List<Node2D> nodes)
		{
			var now = new HashSet<(Area2D, Node2D)>();
			foreach (var area in nodes.OfType<Area2D>())
				foreach (var other in nodes.Where(n => n != area && (n is Area2D || n is CharacterBody2D)))
					if (area.Circles().Any(a => other.Circles().Any(o => (a.Item1 - o.Item1).Length() < a.Item2 + o.Item2)))
						now.Add((area, other));
			foreach (var (area, other) in now.Except(overlaps)) area.Touch(other, true);
			foreach (var (area, other) in overlaps.Except(now)) area.Touch(other, false);
			overlaps = now;
		}
	}

	public static class GD
	{
		private static readonly Random random = new();
		public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));
		public static int RandRange(int from, int to) => random.Next(from, to + 1);

		// res:// is the folder that holds project.godot.
		public static T Load<T>(string path) where T : class
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "project.godot"))) dir = dir.Parent;
			var file = Path.Combine(dir?.FullName ?? ".", path.Replace("res://", ""));
			// Every file that is found comes back as an AudioStream holding its raw bytes,
			// whatever T is, so any other type yields null in this stub; Godot loads and parses
			// the resource as its real type.
			if (File.Exists(file)) return new AudioStream { Data = File.ReadAllBytes(file) } as T;
			Console.Error.WriteLine($"ERROR: Resource file not found: {path}");
			return null;
		}
	}

	public static class Input
	{
		public static HashSet<string> Held = new();
		public static Vector2 MousePosition;
		private static HashSet<string> before = new();
		public static bool IsActionJustPressed(string action) => Held.Contains(action) && !before.Contains(action);
		public static bool IsActionJustReleased(string action) => !Held.Contains(action) && before.Contains(action);
		/// <summary>
		/// This stub does not limit the result's length, so two held keys give (1, 1) with length
		/// about 1.41; Godot clamps the vector to length 1 and applies a deadzone.
		/// </summary>
		public static Vector2 GetVector(string negativeX, string positiveX, string negativeY, string positiveY) =>
			new(Strength(positiveX) - Strength(negativeX), Strength(positiveY) - Strength(negativeY));
		private static float Strength(string action) => Held.Contains(action) ? 1 : 0;
		internal static void EndFrame() => before = new HashSet<string>(Held);
	}

	public static class Mathf
	{
		public static float Abs(float value) => Math.Abs(value);
		public static float MoveToward(float from, float to, float delta) =>
			Math.Abs(to - from) <= delta ? to : from + Math.Sign(to - from) * delta;
	}

	public record struct Vector2(float X, float Y)
	{
		public static readonly Vector2 Zero = new(0, 0);
		public float Length() => MathF.Sqrt(X * X + Y * Y);
		public float Angle() => MathF.Atan2(Y, X);
		public Vector2 Normalized() => Length() == 0 ? this : this * (1 / Length());
		public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
		public static Vector2 operator *(Vector2 a, float b) => new(a.X * b, a.Y * b);
		public override string ToString() => $"({X:0.##}, {Y:0.##})";
	}
}
