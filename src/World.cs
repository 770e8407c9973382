/*
 * Root scene node that keeps the IQ score and night counters and raises a signal whenever either
 * changes. At startup it spawns computers, applies dev-mode player settings, and starts a timer
 * that plays a random ambient clip after a random delay. GameOver resets both counters, hides the
 * CanvasModulate and shows the game-over panel.
 */
using Godot;
using System;
using System.Diagnostics;

public partial class World : Node2D
{
	CanvasModulate modulate;
	CompuuterSpawner spawner;
	CharacterBody2d player;
	AudioStreamPlayer2D _ambientPlayer;
	Timer _ambientTimer;
	AudioStream[] _ambientSounds;
	Control gameOverPanel;
	public void UpdateScore(int newScore)
	{
		Debug.Print("score changed");
		IQ = newScore;
		EmitSignal(SignalName.ScoreChanged, newScore);
	}
	public void AddScore(int points)
	{
		// The signal carries the new total, not the points added.
		IQ += points;
		EmitSignal(SignalName.ScoreChanged, IQ);
	}

	public void UpdateNight(int newNight)
	{
		Night = newNight;
		EmitSignal(SignalName.NightChanged, newNight);
	}

	[Signal]
	public delegate void ScoreChangedEventHandler(int newScore);
	[Signal]
	public delegate void NightChangedEventHandler(int newNight);
	[Export]
	public int IQ { get; private set; } = 0;
	[Export]
	public int Night { get; private set; } = 1;
	[Export]
	public bool devMode = false; // more speed
	

	[Export]
	float MinDelay = 10;
	[Export]
	float MaxDelay = 45;
	public override void _Ready()
	{

		spawner = GetNode<CompuuterSpawner>("CompuuterSpawner");
		spawner.SpawnComputers();
		player = GetNode<CharacterBody2d>("player");

		_ambientPlayer = new AudioStreamPlayer2D();
		_ambientTimer = new Timer();
		AddChild(_ambientPlayer);
		AddChild(_ambientTimer);

		gameOverPanel = GetNode<CanvasLayer>("CanvasLayer").GetNode<Control>("Control2");



		// modulate is already set here because _EnterTree runs before _Ready.
		if(!devMode)
		{
			modulate.Show();
		}
		if (devMode)
		{
			player.cam.Zoom = new Vector2(0.25f, 0.25f);
			player.Speed = 500;
			player.RunSpeed = 1000;
			player.stamina = 100000;
		}

		// adding noises
		_ambientSounds = new AudioStream[]
		{
			GD.Load<AudioStream>("res://SFX/pelo1.ogg"),
			GD.Load<AudioStream>("res://SFX/pelo2.ogg"),
			GD.Load<AudioStream>("res://SFX/pelo3.ogg"),
			GD.Load<AudioStream>("res://SFX/pelo4.ogg")
		};
		// Godot timers repeat unless OneShot is set, so each timeout both plays a clip and sets
		// the wait for the next cycle.
		_ambientTimer.Timeout += PlayRandomAmbientSound;
		StartAmbientSounds();
	}
	private void StartAmbientSounds() // start the randomized sounds
	{
		SetNextAmbientTimer();
		_ambientTimer.Start();
	}

	private void PlayRandomAmbientSound()
	{
		// With an empty list nothing plays, but the next wait is still scheduled.
		if (_ambientSounds.Length > 0)
		{
			var random = new Random();
			int index = random.Next(_ambientSounds.Length);
			_ambientPlayer.Stream = _ambientSounds[index];
			_ambientPlayer.Play();
		}
		SetNextAmbientTimer(); // plays again

	
	}

	private void SetNextAmbientTimer()
	{
		var random = new Random();
		// The result lies between MinDelay and MaxDelay; with 10 and 45, a NextDouble of 0.5 gives
		// 0.5 * 35 + 10 = 27.5 seconds.
		_ambientTimer.WaitTime = random.NextDouble() * (MaxDelay - MinDelay) + MinDelay;
	}

	public override void _EnterTree()
	{
		modulate = GetNode<CanvasModulate>("CanvasModulate");
	}

	public void GameOver()
	{
		UpdateScore(0);
		UpdateNight(1);
		modulate.Hide();
		gameOverPanel.Show();
	}
}
