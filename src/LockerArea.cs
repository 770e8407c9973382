/*
 * Calls LockerIn on a CharacterBody2d when an area whose parent is that character enters this
 * area, and LockerOut when it leaves.
 */
using Godot;
using System.Diagnostics;

public partial class LockerArea : Area2D
{
	public override void _Ready()
	{
		AreaEntered += OnEnter;
		AreaExited += OnExit;
	}

	public override void _Process(double delta)
	{

	}

	protected void OnEnter(Node2D body)
	{
		Debug.Print("aaa");
		if (body.GetParent() is CharacterBody2d character)
		{
			character.LockerIn();
		}
	}

	protected void OnExit(Node2D body)
	{
		if (body.GetParent() is CharacterBody2d character)
		{
			character.LockerOut();
		}
	}
}
