/*
 * Drives the example's world through xUnit: each test gets its own instance, hence a new world and
 * SceneTree, steps time with tree.Run or Frames, sets Input.Held, Input.MousePosition or node
 * fields directly, and asserts on node state, label text and the names in
 * AudioStreamPlayer2D.Started. Input.Held and Started are static, so the constructor clears them
 * before building and parallel runs are disabled. Tests that need dev mode or the path enemy build
 * a second instance through the private constructor.
 */
using Godot;
using System;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of design.md, through the example's world, then the rules the jobs rest on. The
// enemy stands still unless a test gives it back its speed, so that it catches nobody by chance.
public class JobTests
{
	private readonly World world;
	private readonly SceneTree tree;
	private readonly CharacterBody2d player;
	private readonly EnemyLogic enemy;

	public JobTests() : this(false) { }

	/// <summary>
	/// Clears the shared static state first, so sounds or held actions from an earlier test or
	/// instance cannot leak into this world.
	/// </summary>
	private JobTests(bool devMode, bool pathEnemy = false)
	{
		Input.Held.Clear();
		AudioStreamPlayer2D.Started.Clear();
		world = Scenes.World(devMode, pathEnemy);
		tree = new SceneTree(world);
		player = Node<CharacterBody2d>("player");
		enemy = Node<EnemyLogic>("Enemy");
		enemy.currentSpeed = 0;
	}

	/// <summary>
	/// Walks the names down from the world, so ("CanvasLayer", "UI", "scoreLabel") reaches the
	/// score label; the final cast throws if the node has another type.
	/// </summary>
	private T Node<T>(params string[] path) where T : Node =>
		(T)path.Aggregate((Node)world, (node, name) => node.GetNode<Node>(name));

	private string Label(string name) => Node<Label>("CanvasLayer", "UI", name).Text;
	private Vector2 Target => Node<NavigationAgent2D>("Enemy", "NavigationAgent2D").TargetPosition;
	private static string Animation(Node node) => node.GetNode<AnimatedSprite2D>("AnimatedSprite2D").Animation;
	/// <summary>
	/// Only Haju nodes directly under the world count; a broken computer's Haju sits under its spot
	/// and is found separately.
	/// </summary>
	private Haju[] Zones() => world.GetChildren().OfType<Haju>().ToArray();

	private Compuuter[] Computers() => Node<Node>("CompuuterSpawner").GetChildren()
		.Cast<CompuuterSpawnLocation>().Select(spot => spot.compuuter).Where(c => c != null).ToArray();

	// A frame makes the frame loop's context current, so that the awaits of a Kuulo that a test
	// calls go on in the frame loop, as in the engine.
	private void Frames(int count) => tree.Run(count * SceneTree.Delta);

	private static void Near(Vector2 expected, Vector2 actual, float within = 0.5f) =>
		Assert.True((expected - actual).Length() < within, $"expected {expected}, was {actual}");

	[Fact]
	public void ANightStarts()
	{
		var spots = Node<Node>("CompuuterSpawner").GetChildren();
		// Three of the five spots hold a computer once the tree runs, and no spot holds more than
		// one child.
		Assert.Equal(3, Computers().Length);
		Assert.All(spots, spot => Assert.True(spot.GetChildCount() <= 1));
		Assert.True(Node<CanvasItem>("CanvasModulate").Visible);
		Assert.Equal("Score: 0", Label("scoreLabel"));
		Assert.Equal("Night: 1", Label("nightLabel"));

		// 9.9 s, then 35.2 s more: the unnamed sound player first starts somewhere between 9.9 s
		// and 45.1 s in.
		tree.Run(9.9);
		Assert.DoesNotContain("@AudioStreamPlayer2D", AudioStreamPlayer2D.Started);
		tree.Run(35.2);
		Assert.Contains("@AudioStreamPlayer2D", AudioStreamPlayer2D.Started);
	}

	[Fact]
	public void DevModeZoomsOutSpeedsUpAndLeavesTheLightsOn()
	{
		var dev = new JobTests(true);
		Assert.Equal(new Vector2(0.25f, 0.25f), dev.player.cam.Zoom);
		Assert.Equal((500, 1000, 100000), (dev.player.Speed, dev.player.RunSpeed, dev.player.stamina));
		Assert.False(dev.Node<CanvasItem>("CanvasModulate").Visible);
	}

	[Fact]
	public void ThePlayerMoves()
	{
		Input.Held.Add("move_right");
		// Walking builds up: 50 after five frames, full speed 100 after ten.
		Frames(5);
		Assert.Equal(50, player.Velocity.X);
		Frames(5);
		Assert.Equal(new Vector2(100, 0), player.Velocity);
		Assert.Equal("right", Animation(player));
		Assert.Contains("FootstepSound", AudioStreamPlayer2D.Started);

		Input.Held.Add("run");
		// One second of running doubles the speed and leaves stamina at 90.
		tree.Run(1);
		Assert.Equal(200, player.Velocity.X);
		Assert.Equal(90, player.stamina, 1);

		Input.Held.Clear();
		Frames(30);
		Assert.Equal(Vector2.Zero, player.Velocity);
		Assert.Equal("down", Animation(player));
		// A pointer 50 straight above turns the hand to atan2(-50, 0) = -π/2, since y grows
		// downward.
		Input.MousePosition = player.GlobalPosition + new Vector2(0, -50);
		Frames(1);
		Assert.Equal(-Math.PI / 2, Node<Node2D>("player", "hand").GlobalRotation, 3);
	}

	[Fact]
	public void AShoutAggravatesTheEnemy()
	{
		Input.Held.Add("shout");
		Frames(1);
		Assert.Equal(player.GlobalPosition, Target);
		Assert.Equal(400, enemy.currentSpeed);
		Assert.Contains("ShoutSound", AudioStreamPlayer2D.Started);
		Assert.Contains("RandomSoundPlayer", AudioStreamPlayer2D.Started);

		enemy.StopAggravatedState();
		Assert.Equal(100, enemy.currentSpeed);
	}

	[Fact]
	public void StudyWearsTheComputerAndRestoresStamina()
	{
		// One second on the computer: durability falls from 100 to 96, the bar shows the 4 lost,
		// and stamina reaches 110.
		var computer = Computers()[1];
		player.Position = computer.GlobalPosition;
		tree.Run(1);
		Assert.True(player.studying);
		Assert.Equal(96, computer.durability, 1);
		Assert.Equal(4, computer.GetNode<TextureProgressBar>("TextureProgressBar").Value, 1);
		Assert.Equal("on", Animation(computer));
		Assert.Contains("ComputerType", AudioStreamPlayer2D.Started);
		Assert.Equal(110, player.stamina, 1);

		// Two frames after stepping off, study stops and the bar resets to 0.
		player.Position = Vector2.Zero;
		Frames(2);
		Assert.False(player.studying);
		Assert.Equal("off", Animation(computer));
		Assert.Equal(0, computer.GetNode<TextureProgressBar>("TextureProgressBar").Value);

		player.Position = Computers()[0].GlobalPosition;
		Frames(2);
		Assert.True(player.studying);
	}

	[Fact]
	public void BrokenComputersScoreAndHalfOfTheSpotsWin()
	{
		var done = 0;
		Node<CompuuterSpawner>("CompuuterSpawner").AllCompuutersDone += () => done++;
		var computers = Computers();

		Break(computers[0]);
		Assert.Equal("broken", Animation(computers[0]));
		Assert.Contains("ComputerBreak", AudioStreamPlayer2D.Started);
		Assert.False(player.studying);
		// The broken computer's Haju is a child of its spot, with priority 9, lifetime 0.1 and
		// radius 1000, and it is gone within seven frames.
		var smell = computers[0].GetParent().GetChildren().OfType<Haju>().Single();
		Assert.Equal((9f, 0.1f, 1000f), (smell.priority, smell.lifetime, ((CircleShape2D)smell.GetNode<CollisionShape2D>("CollisionShape2D").Shape).Radius));
		Assert.Equal("Score: 10", Label("scoreLabel"));
		Assert.Null(tree.ChangedScene);
		Frames(7);
		Assert.False(smell.IsInsideTree());

		// The second break brings IQ to 20, fires AllCompuutersDone once and asks for the victory
		// scene.
		Break(computers[1]);
		Assert.Equal(20, world.IQ);
		Assert.Equal("Score: 20", Label("scoreLabel"));
		Assert.Equal(1, done);
		Assert.Equal("res://Scenes/victory.tscn", tree.ChangedScene);
	}

	private void Break(Compuuter computer)
	{
		player.Position = computer.GlobalPosition;
		// Just above zero, so the two frames of study that follow wear it out.
		computer.durability = 0.05f;
		Frames(2);
	}

	[Fact]
	public void ThePlayerLeavesAScentTrailThatCallsTheEnemy()
	{
		tree.Run(0.5);
		var zone = Assert.Single(Zones());
		Assert.Equal(player.GlobalPosition, zone.GlobalPosition);
		tree.Run(0.5);
		Assert.Equal(2, Zones().Length);

		// 90 from the first zone, inside its radius of 100; half a second later the enemy heads
		// for that zone.
		enemy.Position = new Vector2(0, 90);
		Assert.Equal(2.95f, zone.decayedPriority, 2);
		tree.Run(0.5);
		Assert.Equal(zone.GlobalPosition, Target);

		// 11 s in all, past the lifetime of 10 given to the player's Hajustaja, so the first zone
		// has left the tree.
		tree.Run(9.5);
		Assert.False(zone.IsInsideTree());
	}

	[Fact]
	public void TheEnemyPatrolsAndWaitsAtEachPoint()
	{
		Assert.InRange(Target.X, -2000, 2000);
		Assert.InRange(Target.Y, -2000, 3000);
		enemy.currentSpeed = enemy.PatrolSpeed;
		// A point 20 to the left makes the enemy face left; within 0.3 s it arrives, stands still
		// and keeps the point, and by 0.8 s it has picked a new one inside the same bounds.
		var point = enemy.GlobalPosition - new Vector2(20, 0);
		Node<NavigationAgent2D>("Enemy", "NavigationAgent2D").TargetPosition = point;
		Frames(3);
		Assert.Equal("left", Animation(enemy));

		tree.Run(0.3, realTime: true);
		Assert.Equal(point, Target);
		Assert.Equal(Vector2.Zero, enemy.Velocity);
		tree.Run(0.5, realTime: true);
		Assert.NotEqual(point, Target);
		Assert.InRange(Target.X, -2000, 2000);
		Assert.InRange(Target.Y, -2000, 3000);
	}

	[Fact]
	public void TheEnemyIdlesAfterACueThenPatrolsAgain()
	{
		Frames(1);
		enemy.currentSpeed = enemy.PatrolSpeed;
		var cue = enemy.GlobalPosition + new Vector2(0, 20);
		// A priority-5 cue 20 below makes it face down; by 2.5 s in all it has moved on to another
		// target.
		enemy.Kuulo(cue, 5);
		tree.Run(0.7, realTime: true);
		Assert.Equal(cue, Target);
		Assert.Equal("down", Animation(enemy));
		tree.Run(1.8, realTime: true);
		Assert.NotEqual(cue, Target);
	}

	[Fact]
	public void ACueOfLowerPriorityIsIgnoredAndAnEqualOneTaken()
	{
		Frames(1);
		// Priority 4 after 5 is dropped; a second 5 replaces the first.
		enemy.Kuulo(new Vector2(1, 1), 5);
		enemy.Kuulo(new Vector2(2, 2), 4);
		Assert.Equal(new Vector2(1, 1), Target);
		enemy.Kuulo(new Vector2(3, 3), 5);
		Assert.Equal(new Vector2(3, 3), Target);
	}

	[Fact]
	public void ALockerHidesThePlayerAndStopsTheScent()
	{
		tree.Run(0.5);
		player.Position = Node<Node2D>("LockerArea").Position;
		Frames(1);
		Assert.False(Node<CanvasItem>("player", "AnimatedSprite2D").Visible);
		// A second in hiding removes the zone from the first half second, and no new one appears.
		tree.Run(1);
		Assert.Empty(Zones());

		player.Position = Vector2.Zero;
		tree.Run(0.6);
		Assert.True(Node<CanvasItem>("player", "AnimatedSprite2D").Visible);
		Assert.Single(Zones());
	}

	[Fact]
	public void TheEnemyCatchesThePlayer()
	{
		world.AddScore(10);
		// 40 apart, closer than the 50 of the enemy's area radius 30 and the player's 20 added
		// together.
		enemy.Position = player.Position + new Vector2(40, 0);
		Frames(1);
		Assert.Equal("Score: 0", Label("scoreLabel"));
		Assert.Equal("Night: 1", Label("nightLabel"));
		Assert.False(Node<CanvasItem>("CanvasModulate").Visible);
		Assert.True(Node<CanvasItem>("CanvasLayer", "Control2").Visible);
		Assert.Contains("Jumpscare", AudioStreamPlayer2D.Started);
	}

	[Fact]
	public void AHiddenPlayerIsNotCaught()
	{
		// The same 40-unit approach as the catch test, but from inside the locker.
		player.Position = Node<Node2D>("LockerArea").Position;
		Frames(1);
		enemy.Position = player.Position + new Vector2(40, 0);
		Frames(1);
		Assert.False(Node<CanvasItem>("CanvasLayer", "Control2").Visible);
	}

	[Fact]
	public void TheFaucetLeaksAndTheEnemyRepairsIt()
	{
		var faucet = Node<Faucet>("Faucet");
		var particles = Node<CpuParticles2D>("Faucet", "BubbleParticleSystem");
		// The leak starts between 99.9 s and 100.1 s and adds a priority-1 Haju of radius 500 that
		// still stands 20 s later.
		tree.Run(99.9);
		Assert.False(particles.Emitting);
		tree.Run(0.2);
		Assert.True(particles.Emitting);
		Assert.Equal("On", Animation(faucet));
		var smell = Zones().Single(zone => zone.priority == 1);
		Assert.Equal(500, ((CircleShape2D)smell.GetNode<CollisionShape2D>("CollisionShape2D").Shape).Radius);

		tree.Run(20);
		Assert.True(smell.IsInsideTree());

		// An enemy 300 away at patrol speed reaches the faucet within 4 s and repairs it to at
		// least 95, and the leak and its Haju end.
		enemy.Position = faucet.Position + new Vector2(300, 0);
		enemy.currentSpeed = enemy.PatrolSpeed;
		tree.Run(4);
		Assert.InRange(faucet.durability, 95, 100);
		Assert.False(particles.Emitting);
		Assert.False(smell.IsInsideTree());

		// Leaving and re-entering asserts nothing; the test fails here only if those frames throw.
		enemy.Position = faucet.Position + new Vector2(300, 0);
		Frames(1);
		enemy.Position = faucet.Position;
		Frames(1);
	}

	[Fact]
	public void RunningNeedsAFreshPressAndStamina()
	{
		// Without stamina, running falls back to walking, and restoring stamina does not help
		// while run stays held; only a fresh press gives 200.
		player.stamina = 0;
		Input.Held.UnionWith(new[] { "move_right", "run" });
		tree.Run(0.5);
		Assert.Equal(100, player.Velocity.X);

		player.stamina = 50;
		tree.Run(0.5);
		Assert.Equal(100, player.Velocity.X);

		Input.Held.Remove("run");
		Frames(1);
		Input.Held.Add("run");
		tree.Run(0.5);
		Assert.Equal(200, player.Velocity.X);
	}

	[Fact]
	public void OnlyThePlayerStudies()
	{
		var computer = Computers()[0];
		enemy.Position = computer.GlobalPosition;
		tree.Run(1);
		Assert.Equal(100, computer.durability);
	}

	[Fact]
	public void OnlyTheEnemyRepairsTheFaucet()
	{
		var faucet = Node<Faucet>("Faucet");
		faucet.durability = 50;
		player.Position = faucet.Position;
		Frames(1);
		Assert.True(faucet.durability < 50);
	}

	[Fact]
	public void ThePathEnemyGoesRoundItsPath()
	{
		// The square path is 40 long; 12.5 s reaches 25 along it, the middle of the third side,
		// and 22.5 s reaches 45, wrapped to 5, the middle of the first: 2 units a second.
		var path = new JobTests(false, pathEnemy: true);
		var pathEnemy = path.Node<Enemy>("PathEnemy");
		path.tree.Run(12.5);
		Near(new Vector2(-1495, -1490), pathEnemy.Position);
		path.tree.Run(10);
		Near(new Vector2(-1495, -1500), pathEnemy.Position);
	}
}
