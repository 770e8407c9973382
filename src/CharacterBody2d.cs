/*
 * Runs the player body in a Godot scene. Each frame it points the hand node at the mouse, handles
 * shouting, running and stamina, and starts or stops footsteps based on velocity. Each physics
 * tick it eases velocity toward the input direction and picks a facing animation. _EnterTree looks
 * up the nodes that _Ready then relies on. LockerIn and LockerOut set a hiding flag that lets
 * contact with an enemy area pass without calling world.GameOver.
 */
using Godot;
using System;


public partial class CharacterBody2d : CharacterBody2D
{
    public float stamina = 100;
    public float Speed = 100;
    public float RunSpeed = 200;
    public float currentSpeed;
    public bool studying = false;

    private Node2D hand;
    private Vector2 mousePos = Vector2.Zero;
    public Camera2D cam;
    private World world;
    private AnimatedSprite2D sprite;
    private EnemyLogic enemy;
    private int IQ;
    private AudioStreamPlayer2D footstepSound;
    private AudioStreamPlayer2D shoutSound;
    private Hajustaja hajustaja;
    private Area2D area2D;
    private AudioStreamPlayer2D jumpscare;
    private bool hiding = false;


    /// <summary>
    /// Runs before _Ready, so world and sprite are already set when _Ready reads world.IQ and shows
    /// the sprite. The parent must be a World that has an EnemyLogic child named "Enemy".
    /// </summary>
    public override void _EnterTree()
    {
        world = GetParent<World>();
        hand = GetNode<Node2D>("hand");
        cam = GetNode<Camera2D>("Camera2D");
        sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D");
        enemy = GetParent().GetNode<EnemyLogic>("Enemy");
        footstepSound = GetNode<AudioStreamPlayer2D>("FootstepSound");
        shoutSound = GetNode<AudioStreamPlayer2D>("ShoutSound");
        jumpscare = GetNode<AudioStreamPlayer2D>("Jumpscare");
    }

    public override void _Ready()
    {
        currentSpeed = Speed;
        IQ = world.IQ;
        hajustaja = GetNode<Hajustaja>("Hajustaja");
        // LockerOut makes the same call with the same argument, so leaving a locker restores this
        // starting state.
        hajustaja.PassiveSmellening(0.5f);
        area2D = GetNode<Area2D>("Area2D");
        // AreaEntered passes the entering Area2D, so the handler sees an area and checks that
        // area's parent for EnemyLogic.
        area2D.AreaEntered += _on_area_2d_body_entered;

        sprite.Show();
    }

    public override void _Process(double delta)
    {
        Vector2 mousePos = cam.GetGlobalMousePosition();
        Vector2 lookDir = mousePos - GlobalPosition;
        hand.GlobalRotation = lookDir.Angle();

        if (studying)
        {
            // Refills at 10 per second, so at 60 frames per second each frame adds about 0.167.
            stamina += 10 * (float)delta;
        }

        if (Input.IsActionJustPressed("shout"))
        {
            enemy.Kuulo(GlobalPosition, 10);
            shoutSound.Play();
        }

        // Running starts only on the press frame, so if stamina runs out while the key is held,
        // running does not resume until the key is pressed again.
        if (Input.IsActionJustPressed("run") && stamina > 0)
        {
            currentSpeed = RunSpeed;
        }

        if (Input.IsActionJustReleased("run") || stamina <= 0)
        {
            currentSpeed = Speed;
        }

        // currentSpeed is assigned only Speed or RunSpeed here. Draining 10 per second gives 100
        // stamina about 10 seconds of running, and stamina can dip slightly below zero before the
        // next frame resets the speed.
        if (currentSpeed == RunSpeed)
        {
            stamina -= 10 * (float)delta;
        }

        if (Velocity.Length() > 0 && !footstepSound.Playing)
        {
            footstepSound.Play();
        }
        else if (Velocity.Length() == 0 && footstepSound.Playing)
        {
            footstepSound.Stop();
        }
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        if (@event is InputEventMouse mouseEvent)
        {
            mousePos = mouseEvent.Position;
        }
    }

    public override void _PhysicsProcess(double delta)
    {
        var velocity = Velocity;
        var direction = Input.GetVector("move_left", "move_right", "move_up", "move_down").Normalized();
        if (direction != Vector2.Zero)
        {
            // Each axis changes by at most 10 per physics tick, so reaching Speed (100) from rest
            // takes 10 ticks and reaching RunSpeed (200) takes 20.
            velocity.X = Mathf.MoveToward(Velocity.X, direction.X * currentSpeed, 10);
            velocity.Y = Mathf.MoveToward(Velocity.Y, direction.Y * currentSpeed, 10);
        }
        else
        {
            velocity.X = Mathf.MoveToward(Velocity.X, 0, 10);
            velocity.Y = Mathf.MoveToward(Velocity.Y, 0, 10);
        }

        // Ties fall to the vertical branch, so a player standing still with zero velocity shows
        // "down".
        if (Math.Abs(velocity.X) > Math.Abs(velocity.Y))
        {

            if (velocity.X > 0)
            {
                sprite.Animation = "right";
            }
            else
            {
                sprite.Animation = "left";
            }
        }
        else
        {

            if (velocity.Y < 0)
            {
                sprite.Animation = "up";
            }
            else
            {
                sprite.Animation = "down";
            }
        }

        Velocity = velocity;
        MoveAndSlide();
    }
    public void _on_area_2d_body_entered(Node2D body)
    {
        GD.Print($"Collision with {body.Name}");
        // While hiding is set, touching an enemy ends nothing.
        if (body.GetParent() is EnemyLogic && !hiding)
        {
            world.GameOver();
            jumpscare.Play();
        }
    }

    public void LockerIn()
    {
        hajustaja.StopSmells();
        hiding = true;
        sprite.Hide();
    }

    public void LockerOut()
    {
        hajustaja.PassiveSmellening(0.5f);
        hiding = false;
        sprite.Show();
    }
}
