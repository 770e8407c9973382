// Stand-in for the Godot engine's node types that src/ uses: 2D nodes, areas and bodies, timers,
// navigation, paths and sound players that play nothing. Written from src/'s callers, not Godot's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
	public class CanvasItem : Node
	{
		public bool Visible = true;
		public void Show() => Visible = true;
		public void Hide() => Visible = false;
		public Vector2 GetGlobalMousePosition() => Input.MousePosition;
	}

	public class Node2D : CanvasItem
	{
		public Vector2 Position;
		public float GlobalRotation;
		public Vector2 GlobalPosition
		{
			get => GetParent() is Node2D parent ? parent.GlobalPosition + Position : Position;
			set => Position = GetParent() is Node2D parent ? value - parent.GlobalPosition : value;
		}

		internal IEnumerable<(Vector2, float)> Circles() => GetChildren().OfType<CollisionShape2D>()
			.Where(s => s.Shape is CircleShape2D).Select(s => (s.GlobalPosition, ((CircleShape2D)s.Shape).Radius));
	}

	public class Control : CanvasItem { }
	public class Label : Control { public string Text; }
	public class TextureProgressBar : Control { public double Value; }
	public class CanvasLayer : Node { }
	public class CanvasModulate : Node2D { }
	public class Sprite2D : Node2D { }
	public class AnimatedSprite2D : Node2D { public string Animation = "default"; }
	public class Camera2D : Node2D { public Vector2 Zoom = new(1, 1); }
	public class CpuParticles2D : Node2D { public bool Emitting; }
	public class Shape2D { }
	public class CircleShape2D : Shape2D { public float Radius = 10; }
	public class CollisionShape2D : Node2D { public Shape2D Shape; }

	// There are no walls: a body moves by its whole velocity each physics frame.
	public class CharacterBody2D : Node2D
	{
		public Vector2 Velocity;
		public void MoveAndSlide() => Position += Velocity * (float)SceneTree.Delta;
	}

	public class Area2D : Node2D
	{
		public event Action<Node2D> AreaEntered, AreaExited, BodyEntered, BodyExited;

		internal void Touch(Node2D other, bool entered) =>
			(other is Area2D ? entered ? AreaEntered : AreaExited : entered ? BodyEntered : BodyExited)?.Invoke(other);
	}

	public class Timer : Node
	{
		public double WaitTime = 1;
		public bool OneShot;
		public double TimeLeft { get; private set; }
		public event Action Timeout;

		public void Start(double seconds = -1)
		{
			if (seconds > 0) WaitTime = seconds;
			TimeLeft = WaitTime;
		}

		public void Stop() => TimeLeft = 0;

		internal void Tick(double delta)
		{
			if (TimeLeft <= 0 || (TimeLeft -= delta) > 1e-6) return;
			TimeLeft = OneShot ? 0 : TimeLeft + WaitTime;
			Timeout?.Invoke();
		}
	}

	// No obstacles: the path to the target is a straight line.
	public class NavigationAgent2D : Node
	{
		public Vector2 TargetPosition;
		public Vector2 GetNextPathPosition() => TargetPosition;
		public bool IsNavigationFinished() => (GetParent<Node2D>().GlobalPosition - TargetPosition).Length() < 10;
	}

	public class Curve2D { public List<Vector2> Points = new(); }
	public class Path2D : Node2D { public Curve2D Curve = new(); }

	// Walks the parent Path2D's points by distance and loops at the end.
	public class PathFollow2D : Node2D
	{
		private float progress;
		public float Progress
		{
			get => progress;
			set
			{
				var points = GetParent<Path2D>().Curve.Points;
				var length = points.Zip(points.Skip(1), (a, b) => (b - a).Length()).Sum();
				progress = length > 0 ? (value % length + length) % length : 0;
				float left = progress;
				for (int i = 1; i < points.Count; i++)
				{
					var step = (points[i] - points[i - 1]).Length();
					if (left <= step) { Position = points[i - 1] + (points[i] - points[i - 1]) * (left / step); return; }
					left -= step;
				}
			}
		}
	}

	public class AudioStream
	{
		public byte[] Data = Array.Empty<byte>();

		// Seconds of sound: from a WAV header's byte rate, or an Ogg Vorbis last granule and rate.
		public double GetLength()
		{
			if (Data.Length < 44) return 0;
			if (Data[0] == 'R') return (Data.Length - 44) / (double)BitConverter.ToInt32(Data, 28);
			return BitConverter.ToInt64(Data, Data.AsSpan().LastIndexOf("OggS"u8) + 6) / (double)BitConverter.ToInt32(Data, 40);
		}
	}

	// Plays nothing: a play lasts its stream's length in game time.
	public class AudioStreamPlayer2D : Node2D
	{
		public static List<string> Started = new();
		public AudioStream Stream;
		private double until = -1;
		public bool Playing => until > SceneTree.Time;

		public void Play()
		{
			until = SceneTree.Time + (Stream?.GetLength() ?? 0);
			Started.Add(Name);
		}

		public void Stop() => until = -1;
	}

	// The host gives the function that builds the scene's nodes.
	public class PackedScene
	{
		public Func<Node> Build;
		public T Instantiate<T>() where T : class => Build() as T;
	}
}
