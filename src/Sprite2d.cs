/*
 * Sprite subclass whose lifecycle hooks are empty, so it adds no behavior.
 */
using Godot;

public partial class Sprite2d : Sprite2D
{
	public override void _Ready()
	{
	}

	public override void _Process(double delta)
	{
	}
}
