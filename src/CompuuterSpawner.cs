/*
 * Registers every child as a CompuuterSpawnLocation and spawns computers at a random subset of
 * them. It counts CompuuterBroken signals and, once enough have arrived, emits AllCompuutersDone
 * and loads the victory scene.
 */
using Godot;
using System;
using System.Collections.Generic;


public partial class CompuuterSpawner : Node2D
{
	[Signal]
	public delegate void AllCompuutersDoneEventHandler();

public static Random random = new Random();
	private float spawnMult = 0.5f;
	private int compuutersTotal = 0;
	private int compuutersDone =0;
	private List<CompuuterSpawnLocation> spawners = new List<CompuuterSpawnLocation>();
	private List<CompuuterSpawnLocation> spawnersTemp = new List<CompuuterSpawnLocation>();
	
	public override void _Ready()
	{
		for (int i = 0; i < GetChildCount(); i++){
			spawners.Add((CompuuterSpawnLocation)GetChildren()[i]);
			compuutersTotal++;
			spawners[i].CompuuterBroken += OnBrokenCompuuter;
		}
		// The target is half the children, truncated: 7 children gives 3.
		compuutersTotal = (int)(compuutersTotal * spawnMult);
	}


	public override void _Process(double delta)
	{
	}
	
	public void SpawnComputers(){
		spawnersTemp.AddRange(spawners);
		// Each pick is removed so no location repeats; with 7 locations the bound is 3.5, so i
		// runs 0 to 3.
		for (int i = 0; i < spawners.Count * spawnMult; i++){
			int n = random.Next(spawnersTemp.Count);
				spawnersTemp[n].SpawnComputer();
				spawnersTemp.RemoveAt(n);
		}
	}
	
	public void OnBrokenCompuuter(){
		compuutersDone ++;
		if (compuutersDone >= compuutersTotal){
			EmitSignal(SignalName.AllCompuutersDone);
			GetTree().ChangeSceneToFile("res://Scenes/victory.tscn");
		}
	}
}
