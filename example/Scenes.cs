// The engine's part: builds in code the world that the game's scenes would hold.
using Godot;
using System.Linq;

public static class Scenes
{
	/// <summary>
	/// Node names are what Program and the tests look every node up by, so renaming one here breaks
	/// their lookups.
	/// </summary>
	public static World World(bool devMode = false, bool pathEnemy = false)
	{
		var world = new World { Name = "World", devMode = devMode };
		Add(world, "CanvasModulate", new CanvasModulate { Visible = false });
		var spawner = Add(world, "CompuuterSpawner", new CompuuterSpawner());
		// One PackedScene serves all five spots; each instantiation calls Computer and so builds a
		// fresh node tree.
		var computer = new PackedScene { Build = Computer };
		// Spot names come from the coordinates, for example "Spot-600,0", which keeps the five
		// names distinct.
		foreach (var (x, y) in new[] { (-600, 0), (-300, -400), (300, -400), (600, 0), (0, 600) })
			Add(spawner, $"Spot{x},{y}", new CompuuterSpawnLocation { compuuterPrefab = computer, Position = new(x, y) });

		var player = Add(world, "player", new CharacterBody2d());
		player.AddToGroup("player");
		Add(player, "hand", new Node2D());
		Add(player, "Camera2D", new Camera2D());
		Add(player, "AnimatedSprite2D", new AnimatedSprite2D());
		Sounds(player, "FootstepSound", "ShoutSound", "Jumpscare");
		// Only the player's Hajustaja gets radius 100, priority 2 and lifetime 10; the faucet's
		// and the computer's keep their defaults.
		Add(player, "Hajustaja", new Hajustaja { radius = 100, priority = 2, lifetime = 10, HajuPrefab = Haju });
		// Two circles: radius 20 on the child Area2D and 16 on the body itself.
		Shape(Add(player, "Area2D", new Area2D()), 20);
		Shape(player, 16);

		// Loads pelo1.ogg to pelo4.ogg, in that order, as the enemy's RandomSounds.
		var pelo = Enumerable.Range(1, 4).Select(i => GD.Load<AudioStream>($"res://SFX/pelo{i}.ogg")).ToArray();
		var enemy = Add(world, "Enemy", new EnemyLogic { Position = new(-2000, 2500), RandomSounds = pelo });
		Add(enemy, "NavigationAgent2D", new NavigationAgent2D());
		Add(enemy, "AnimatedSprite2D", new AnimatedSprite2D());
		Sounds(enemy, "AlertSound", "PatrolSound", "RandomSoundPlayer");
		Shape(Add(enemy, "Area2D", new Area2D()), 30);
		Shape(enemy, 24);

		var layer = Add(world, "CanvasLayer", new CanvasLayer());
		Add(layer, "Control2", new Control { Visible = false });
		var ui = Add(layer, "UI", new UI());
		Add(ui, "scoreLabel", new Label());
		Add(ui, "nightLabel", new Label());

		var faucet = Add(world, "Faucet", new Faucet { Position = new(-1200, 900) });
		Add(faucet, "BubbleParticleSystem", new CpuParticles2D());
		Add(faucet, "AnimatedSprite2D", new AnimatedSprite2D());
		Add(faucet, "Hajustaja", new Hajustaja { HajuPrefab = Haju });
		Shape(faucet, 30);
		Shape(Add(world, "LockerArea", new LockerArea { Position = new(0, 300) }), 30);

		if (pathEnemy)
		{
			var path = Add(world, "Path2D", new Path2D());
			// A closed square of side 10, 40 long in all, whose last point repeats the first, so a
			// follower that wraps its progress goes straight on round.
			path.Curve.Points.AddRange(new Vector2[] { new(-1500, -1500), new(-1490, -1500), new(-1490, -1490), new(-1500, -1490), new(-1500, -1500) });
			// The follower sits under the Path2D because its Progress setter reads the parent's
			// curve.
			Add(world, "PathEnemy", new Enemy()).AssignPathFollow(Add(path, "PathFollow2D", new PathFollow2D()));
		}
		return world;
	}

	/// <summary>
	/// Shared by every Hajustaja built here; each Build makes a new Haju with a radius-100 circle
	/// and a one-shot Timer.
	/// </summary>
	private static readonly PackedScene Haju = new()
	{
		Build = () =>
		{
			var haju = new Haju { Name = "Haju" };
			Shape(haju, 100);
			Add(haju, "Timer", new Timer { OneShot = true });
			return haju;
		}
	};

	private static Compuuter Computer()
	{
		var computer = new Compuuter { Name = "Compuuter" };
		Sounds(computer, "ComputerBreak", "ComputerType");
		Add(computer, "AnimatedSprite2D", new AnimatedSprite2D());
		Add(computer, "TextureProgressBar", new TextureProgressBar());
		Add(computer, "Hajustaja", new Hajustaja { HajuPrefab = Haju });
		Shape(computer, 40);
		return computer;
	}

	private static T Add<T>(Node parent, string name, T node) where T : Node
	{
		// The name is set before AddChild so the parent holds the node under it; returning the
		// typed node lets callers keep building on it.
		node.Name = name;
		parent.AddChild(node);
		return node;
	}

	// The scenes' own clips are not in the project; the placeholder click, loaded once, stands in for each.
	private static readonly AudioStream Click = GD.Load<AudioStream>("res://SFX/kliksklaks03.wav");

	/// <summary>
	/// One player per name, all sharing the Click stream; these names are what
	/// AudioStreamPlayer2D.Started records when one plays.
	/// </summary>
	private static void Sounds(Node parent, params string[] names)
	{
		foreach (var name in names)
			Add(parent, name, new AudioStreamPlayer2D { Stream = Click });
	}

	/// <summary>
	/// Every shape is a circle under the fixed name CollisionShape2D.
	/// </summary>
	private static void Shape(Node parent, float radius) =>
		Add(parent, "CollisionShape2D", new CollisionShape2D { Shape = new CircleShape2D { Radius = radius } });
}
