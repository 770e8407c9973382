/*
 * Spawns Haju scene instances at this node's position, once per Smell call or repeatedly on a
 * looping timer. StopSmells stops the timer and the most recently spawned instance.
 */
using Godot;

public partial class Hajustaja : Node2D
{
	[Export] public int radius;
	[Export] public float priority;
	[Export] public float lifetime = 0.0f;
	[Export] public PackedScene HajuPrefab;
	private Haju haju;
	private Timer intervalTimer = new Timer();

	public override void _Ready()
	{
		AddChild(intervalTimer);
		intervalTimer.OneShot = false;
		intervalTimer.Timeout += Smell;
	}

	public override void _Process(double delta)
	{

	}

	public void Smell()
	{
		haju = HajuPrefab.Instantiate<Haju>();
		// Adds the instance to the grandparent rather than to this node, so it does not follow
		// this node's parent.
		GetParent().GetParent().AddChild(haju);
		haju.GlobalPosition = GlobalPosition;
		if (lifetime > 0)
		{
			haju.Begin(radius, priority, lifetime);
		}
		else
		{
			haju.Begin(radius, priority);
		}
	}

	public void PassiveSmellening(float interval)
	{
		intervalTimer.Start(interval);
	}

	public void StopSmells()
	{
		intervalTimer.Stop();
		// Only the last spawned instance is tracked, so earlier ones are not stopped here.
		if (IsInstanceValid(haju))
		{
			haju.Stop();
		}
	}
}
