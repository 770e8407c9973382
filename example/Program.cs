// The start: does the engine's part. Enters the built world into the tree and runs it at real
// time from typed commands: "<seconds> [action ...]" or "mouse <x> <y>".
using Godot;
using System;
using System.Linq;

public static class Program
{
	public static void Main(string[] args)
	{
		// Each flag counts if it appears anywhere among the arguments; any other argument is
		// ignored.
		var world = Scenes.World(args.Contains("--dev"), args.Contains("--path"));
		var tree = new SceneTree(world);
		string line;
		// Loops until standard input ends, handling one command per line; a blank line gives no
		// words and is skipped.
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			if (words[0] == "mouse")
			{
				// A mouse line only moves the pointer: no time passes and no status is printed, so
				// its effect shows with the next timed command.
				Input.MousePosition = new(float.Parse(words[1]), float.Parse(words[2]));
				continue;
			}
			// The held set is replaced, not added to, so each line names every held action; "2
			// move_right run" holds both for two seconds and releases anything else.
			Input.Held = words.Skip(1).ToHashSet();
			tree.Run(double.Parse(words[0]), realTime: true);
			Console.WriteLine(Status(world, tree));
		}
	}

	private static string Status(World world, SceneTree tree)
	{
		var player = world.GetNode<CharacterBody2d>("player");
		var enemy = world.GetNode<EnemyLogic>("Enemy");
		var faucet = world.GetNode<Faucet>("Faucet");
		var layer = world.GetNode<CanvasLayer>("CanvasLayer");
		var ui = layer.GetNode<UI>("UI");
		// Only spots that hold a computer are listed, each as position, durability to one decimal
		// and current animation.
		var computers = world.GetNode<Node>("CompuuterSpawner").GetChildren().Cast<CompuuterSpawnLocation>()
			.Where(spot => spot.compuuter != null)
			.Select(spot => $"{spot.GlobalPosition} {spot.compuuter.durability:0.#} {Animation(spot.compuuter)}");
		var pathEnemy = world.GetNode<Enemy>("PathEnemy");
		// Names of the players started since the last report, each given once; clearing afterwards
		// keeps each report to its own command.
		var sounds = string.Join(",", AudioStreamPlayer2D.Started.Distinct());
		AudioStreamPlayer2D.Started.Clear();
		return $"t={SceneTree.Time:0.##} | player {player.GlobalPosition} {Animation(player)} speed {player.Velocity.Length():0}"
			+ $" stamina {player.stamina:0.#} studying {player.studying} hidden {!player.GetNode<CanvasItem>("AnimatedSprite2D").Visible}"
			+ $" | enemy {enemy.GlobalPosition} speed {enemy.currentSpeed} {Animation(enemy)}"
			+ (pathEnemy == null ? "" : $" | path enemy {pathEnemy.GlobalPosition}")
			+ $" | computers {string.Join("; ", computers)}"
			+ $" | faucet {faucet.durability:0.#} leaking {faucet.GetNode<CpuParticles2D>("BubbleParticleSystem").Emitting}"
			+ $" | {ui.GetNode<Label>("scoreLabel").Text} {ui.GetNode<Label>("nightLabel").Text}"
			+ $" | darkness {world.GetNode<CanvasItem>("CanvasModulate").Visible} game over {layer.GetNode<CanvasItem>("Control2").Visible}"
			+ (tree.ChangedScene == null ? "" : $" | scene {tree.ChangedScene}")
			+ $" | sounds {sounds}";
	}

	private static string Animation(Node node) => node.GetNode<AnimatedSprite2D>("AnimatedSprite2D").Animation;
}
