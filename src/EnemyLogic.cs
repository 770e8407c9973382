using Godot;
using System;
using System.Threading.Tasks;

public partial class EnemyLogic : CharacterBody2D
{
	[Export] public float PatrolSpeed { get; set; } = 100.0f;
	[Export] public float AngySpeed { get; set; } = 400.0f;
	public float currentSpeed;
	[Export] public float WaitTime { get; set; } = 0.5f;
	private Vector2 _targetPosition;
	private bool _isWaiting = false;
	private NavigationAgent2D _navAgent;
	private float _currentPriority = 0;
	private Haju currentHaju;
	private AnimatedSprite2D sprite;
	private AudioStreamPlayer2D alertSound;    // Preset sound
	private AudioStreamPlayer2D patrolSound;   // Preset sound
	private AudioStreamPlayer2D randomSoundPlayer; // Sound player for random noises
	[Export] public AudioStream[] RandomSounds; // List of random sounds
	private Random _random = new Random();
	private bool _isAggravated = false; // Flag to indicate the enemy's state
	private Timer waitTimer = new Timer();
	public override void _Ready()
	{
		// Get references to the nodes
		_navAgent = GetNode<NavigationAgent2D>("NavigationAgent2D");
		sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D");
		alertSound = GetNode<AudioStreamPlayer2D>("AlertSound");
		patrolSound = GetNode<AudioStreamPlayer2D>("PatrolSound");
		randomSoundPlayer = GetNode<AudioStreamPlayer2D>("RandomSoundPlayer");

		// Add and configure the wait timer
		AddChild(waitTimer);
		waitTimer.Timeout += OnWaitTimerTimeout;
		waitTimer.OneShot = true;

		currentSpeed = PatrolSpeed;

		// Set a random target position on the map
		SetNewRandomTarget();
	}

	public override void _PhysicsProcess(double delta)
	{
		// Move the enemy towards the target position
		Vector2 previousVelocity = Velocity;

		if (_isWaiting)
			return;


		if (_navAgent.IsNavigationFinished())
		{
			ReachPoint();
		}
		else
		{
			Vector2 direction = (_navAgent.GetNextPathPosition() - GlobalPosition).Normalized();
			Velocity = direction * currentSpeed;
			MoveAndSlide();
		}

		// Update animation based on direction
		if (Mathf.Abs(previousVelocity.X) > Mathf.Abs(previousVelocity.Y))
		{
			sprite.Animation = previousVelocity.X > 0 ? "right" : "left";
		}
		else
		{
			sprite.Animation = previousVelocity.Y < 0 ? "up" : "down";
		}

		if (currentHaju != null)
		{
			_currentPriority = currentHaju.decayedPriority;
		}
	}

	public void HajunSeuraus(Haju haju)
	{
		Kuulo(haju.GlobalPosition, haju.decayedPriority);
		currentHaju = haju;
	}

	// On haju detected, change target towards (and stop at) the given position
	public async void Kuulo(Vector2 globalPosition, float priority)
	{
		// Equal priority also wins, so repeated cues of the same strength keep redirecting the
		// enemy.
		if (priority >= _currentPriority)
		{
			waitTimer.Stop();
			_isWaiting = false;
			// Cleared before HajunSeuraus assigns the haju, so that assignment survives and the
			// haju's decaying priority is copied each physics frame.
			currentHaju = null;
			// Update target position
			_targetPosition = globalPosition;
			_currentPriority = priority;
			_navAgent.TargetPosition = _targetPosition;
			GD.Print($"New target set at {_targetPosition} with priority {priority}");
			alertSound.Play();

			// Below 10 only one random sound plays; at 10 or more the aggravated loop plays them
			// repeatedly.
			if (priority < 10)
			{
				// Play a random sound
				PlayRandomSound();
			}

			// aggravate enemy
			if (priority >= 10 && !_isAggravated)
			{
				_isAggravated = true;
				StartAggravatedState();
			}

			// This loop continues after any later call to Kuulo, so several pending calls can each
			// reset the priority and start the timer.
			while (!_navAgent.IsNavigationFinished())
			{
				// Polls once a second, so the idle timer may start up to a second after arrival;
				// meanwhile _PhysicsProcess can also reach the point and run ReachPoint.
				await Task.Delay(1000);
				if (!IsInstanceValid(this)) return;
			}
			_currentPriority = 0;
			_isWaiting = true; // Apply idle time
			waitTimer.Start(1);
		}
		else
		{
			GD.Print($"Ignored target at {globalPosition} with lower priority {priority}");
		}
	}

	// This function is called when the wait timer times out
	protected void OnWaitTimerTimeout()
	{
		Velocity = Vector2.Zero; // Stop the enemy's movement
		_currentPriority = 0;
		SetNewRandomTarget(); // Generate a new random target
		_isWaiting = false; // End idle mode
	}

	// Function to generate a random target on the map
	private void SetNewRandomTarget()
	{
		int randomX = GD.RandRange(-2000, 2000);
		// The Y range is wider than the X range, so targets run from -2000 to 3000 vertically.
		int randomY = GD.RandRange(-2000, 3000);
		_targetPosition = new Vector2(randomX, randomY);
		_navAgent.TargetPosition = _targetPosition;
		_currentPriority = 0;
	}

	// Function for reaching a point
	private async void ReachPoint()
	{
		_isWaiting = true; // Begin idle mode
		Velocity = Vector2.Zero; // Stop the enemy's movement
		await Task.Delay((int)(WaitTime * 1000));
		if (!IsInstanceValid(this)) return;

		// Generate a new random target
		if (_currentPriority == 0)
		{
			SetNewRandomTarget();
		}

		_isWaiting = false; // End idle mode

		// Stop following the current haju
		currentHaju = null;
	}

	// Coroutine function for aggravating the enemy
	private async void StartAggravatedState()
	{
		currentSpeed = AngySpeed;
		GD.Print("Enemy is now aggravated!");

		// Continuously play noises while in this state
		while (_isAggravated && IsInstanceValid(this))
		{
			if (!randomSoundPlayer.Playing)
			{
				PlayRandomSound();
				// Stream is the clip just set; if RandomSounds is empty, the clip already assigned
				// in the scene is used instead.
				await Task.Delay((int)(randomSoundPlayer.Stream.GetLength() * 1000));	//Wait until the sound is finished
				await Task.Delay(_random.Next(2000, 6000)); // Wait a random time interval
			}
			else
			{
				await Task.Delay(100);
			}
		}
	}

	// Select a random sound to play
	private void PlayRandomSound()
	{
		if (RandomSounds != null && RandomSounds.Length > 0)
		{
			int randomIndex = _random.Next(0, RandomSounds.Length);
			randomSoundPlayer.Stream = RandomSounds[randomIndex];
			randomSoundPlayer.Play();
			GD.Print($"Played random sound: {RandomSounds[randomIndex]}");
		}

	}

	// Exit this state
	public void StopAggravatedState()
	{
		currentSpeed = PatrolSpeed;
		GD.Print("Enemy is no longer aggravated.");
		_isAggravated = false; // End the coroutine
	}
}
