using Godot;

public partial class CompuuterSpawnLocation : Node2D
{
	[Export]
	public PackedScene compuuterPrefab;
	public Compuuter compuuter;
	private World world;
	
	public override void _Ready()
    {
        // The spawn point must sit two levels below the World node, or this cast throws.
        world = GetParent().GetParent<World>();
    }

    public override void _Process(double delta)
    {
        
    }
	public void SpawnComputer(){
		
		// a new instance from prefab 
		Compuuter compuuterNode = compuuterPrefab.Instantiate<Compuuter>();
		
		// set compuuter as child of spawn point 
		AddChild(compuuterNode);
		
		// give node valiable compuuter he spawned in, so you can access it elsewhere
		compuuter = compuuterNode;

		// connect to computer action 
		compuuter.CompuuterBroken += Broke;
	}
	public void Broke(){
		// Each broken computer adds ten points before listeners are told.
		world.AddScore(10);
		EmitSignal(SignalName.CompuuterBroken);
	}
	[Signal]
	public delegate void CompuuterBrokenEventHandler();
}
