/*
 * A faucet that breaks by itself. While off, durability drains one unit per second, and at zero it
 * starts running, emitting particles and calling Smell on its Hajustaja child. An area whose
 * parent is an EnemyLogic entering it resets durability to 100 and stops both.
 */
using Godot;

public partial class Faucet : Area2D
{
    private CpuParticles2D particles2D;
    private AnimatedSprite2D sprite;
    private Hajustaja hajustaja;

    public float durability = 100f;
    private bool running = false;

    public override void _Ready()
    {
        AreaEntered += OnAreaEnter;
        particles2D = GetNode<CpuParticles2D>("BubbleParticleSystem");
        sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D");

        hajustaja = GetNode<Hajustaja>("Hajustaja");
        hajustaja.radius = 500;
        hajustaja.priority = 1f;

    }

    public override void _Process(double delta)
    {
        if (running)
        {
            sprite.Animation = "On";
        }
        else
        {
            // Scaling by delta ties the drain to time, not frame rate: from 100 it takes about 100
            // seconds to reach zero.
            durability -= 1f * (float)delta;
            sprite.Animation = "Off";
            if (durability <= 0f)
            {
                StartRunning();
            }
        }
    }

    public void StartRunning()
    {
        hajustaja.Smell();

        running = true;
        particles2D.Emitting = true;
    }

    public void StopRunning()
    {
        // Resetting here restarts the full countdown before the next break.
        durability = 100f;
        hajustaja.StopSmells();

        running = false;
        particles2D.Emitting = false;
    }
    public void Repair()
    {
        StopRunning();
    }
    public void OnAreaEnter(Node2D body)
    {
        if (body.GetParent() is EnemyLogic)
        {
            Repair();
        }
    }
}
