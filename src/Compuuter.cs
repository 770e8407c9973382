/*
 * Models a computer that a player wears down by standing inside this area. While a player-group
 * body is inside, durability falls, the bar shows the wear and typing audio plays. At zero it
 * plays the break sound, emits CompuuterBroken, calls Smell on the Hajustaja child and stays on
 * the broken animation. The player's studying flag is set while it is inside and cleared once it
 * leaves or the computer breaks.
 */
using Godot;

public partial class Compuuter : Area2D
{
	[Signal]
	public delegate void CompuuterBrokenEventHandler();

	private AnimatedSprite2D sprite;
	private TextureProgressBar bar;
	public float durability = 100;
	
	private bool playerIsStudying = false;
	private bool broken = false;
	private CharacterBody2d player = null;
	
	private Hajustaja hajustaja;
	private AudioStreamPlayer2D sound;
	private AudioStreamPlayer2D typing;
	
	public override void _Ready()
	{
		sound = GetNode<AudioStreamPlayer2D>("ComputerBreak");
		typing = GetNode<AudioStreamPlayer2D>("ComputerType");
		BodyEntered += OnBodyEnter;
		BodyExited += OnBodyExit;
		sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D");
        bar = GetNode<TextureProgressBar>("TextureProgressBar");
		hajustaja = GetNode<Hajustaja>("Hajustaja");
		hajustaja.radius = 1000;
		hajustaja.priority = 9f;
		hajustaja.lifetime = 0.1f;
		typing.Stream = GD.Load<AudioStream>("res://SFX/kliksklaks03.wav");
	}


	public override void _Process(double delta)
	{
		if (durability <= 0f){
			if (!broken){
				sound.Play();
				Break();
				typing.Stop();
				player.studying = false;
			}
			// Set after the block so the break effects above run only on the first frame at zero.
			broken = true;
			sprite.Animation = "broken";
			bar.Value = 0;
		}
		
		if (!broken){
			if (playerIsStudying){
				// At 4 per second, a full 100 lasts 25 seconds of study.
				durability -= 4f * (float)delta;
				sprite.Animation = "on";
				// The bar shows wear rather than what remains: durability 60 displays as 40.
				bar.Value = 100 - durability;
			player.studying = true;
				if (!typing.Playing){
					typing.Play();
				}
			} else {
				if (player != null){
					player.studying = false;
					player = null;
				}
				sprite.Animation = "off";
				bar.Value = 0;
				typing.Stop();
			}
		}
	}
	
	public void Break(){
		EmitSignal(SignalName.CompuuterBroken);
		hajustaja.Smell();
	}
	protected void OnBodyEnter(Node2D body)
	{
		if (body.IsInGroup("player"))
		{
			// The player is kept until the first frame after it leaves.
			if (player == null && body is CharacterBody2d character) player = character;
			playerIsStudying = true;
		}
	}
	
	protected void OnBodyExit(Node2D body)
    {
        if (body.IsInGroup("player"))
        {
            playerIsStudying = false;
        }
    }
}
