using Godot;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
	private readonly World world;
	private readonly SceneTree tree;

	public JobTests()
	{
		Input.Held.Clear();
		AudioStreamPlayer2D.Started.Clear();
		world = Scenes.World();
		tree = new SceneTree(world);
	}

	private T Node<T>(params string[] path) where T : Node =>
		(T)path.Aggregate((Node)world, (node, name) => node.GetNode<Node>(name));

	private string Label(string name) => Node<Label>("CanvasLayer", "UI", name).Text;

	private CompuuterSpawnLocation[] Spots() =>
		Node<Node>("CompuuterSpawner").GetChildren().Cast<CompuuterSpawnLocation>().ToArray();

	[Fact]
	public void ANightStarts()
	{
		var spots = Spots();
		Assert.Equal(3, spots.Count(spot => spot.compuuter != null));
		Assert.All(spots, spot => Assert.True(spot.GetChildCount() <= 1));
		Assert.True(Node<CanvasItem>("CanvasModulate").Visible);
		Assert.Equal("Score: 0", Label("scoreLabel"));
		Assert.Equal("Night: 1", Label("nightLabel"));
		Assert.Equal(1, Node<CharacterBody2d>("player").cam.Zoom.X);

		tree.Run(9.9);
		Assert.DoesNotContain("@AudioStreamPlayer2D", AudioStreamPlayer2D.Started);
		tree.Run(35.2);
		Assert.Contains("@AudioStreamPlayer2D", AudioStreamPlayer2D.Started);
	}
}
