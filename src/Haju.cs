using Godot;

public partial class Haju : Area2D
{
    private CollisionShape2D collisionShape2D;
    private EnemyLogic enemy;
    private Timer timeoutTimer;
    private Timer SmellApplyTimer;
    private bool enemyInRange = false;

    [Export]
    public int radius = 100;
    [Export]
    public float priority = 0f;
    [Export]
    private bool infinite = false;
    public float lifetime = 0f; // Assigned in Begin()
    public float decayedPriority = 0f;


    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        collisionShape2D = GetNode<CollisionShape2D>("CollisionShape2D");
        AreaEntered += OnAreaEnter;
        AreaExited += OnAreaExit;

        timeoutTimer = GetNode<Timer>("Timer");
        timeoutTimer.Timeout += Stop;

        // This repeating timer fires only after a Begin overload starts it, so no smell reaches an
        // enemy before then.
        SmellApplyTimer = new Timer();
        AddChild(SmellApplyTimer);
        SmellApplyTimer.OneShot = false;
        SmellApplyTimer.Timeout += OnSmellTimerTimeout;
    }

    // Called every frame. 'delta' is the elapsed time since the previous frame.
    public override void _Process(double delta)
    {
        // The bonus is the fraction of the lifetime still left. For example, priority 1, lifetime
        // 10 and 5 seconds left give 1.5. An infinite zone keeps its plain priority.
        decayedPriority = infinite ? priority : priority + ((float)timeoutTimer.TimeLeft / lifetime);
    }

    public void SmellModeActivate()
    {
        if (enemyInRange && enemy != null)
        {
            enemy.HajunSeuraus(this);
        }
    }
    protected void OnSmellTimerTimeout()
    {
        SmellModeActivate();
    }

    public void Begin(int radius, float priority)
    {
        this.priority = priority;
        CircleShape2D collider = collisionShape2D.Shape as CircleShape2D;

        if (collider != null)
        {
            collider.Radius = radius;
        }
        // This overload never starts the timeout timer, so the zone lasts until Stop is called
        // directly.
        infinite = true;

        // Every half second, an enemy still inside is told to follow this smell.
        SmellApplyTimer.Start(0.5f);
    }

    public void Begin(int radius, float priority, float lifetime)
    {
        this.lifetime = lifetime;
        this.priority = priority;
        CircleShape2D collider = collisionShape2D.Shape as CircleShape2D;

        if (collider != null)
        {
            collider.Radius = radius;
        }

        // When the timeout timer fires, it calls Stop, which frees this zone.
        timeoutTimer.Start(lifetime);
        SmellApplyTimer.Start(0.5f);
    }

    public void Stop()
    {
        // The timer is stopped first so no more ticks run while the node waits to be freed.
        SmellApplyTimer.Stop();
        QueueFree();
    }

    protected void OnAreaEnter(Node2D body)
    {
        if (body.GetParent() is EnemyLogic enemyLogic)
        {
            // Only the most recent enemy to enter is kept.
            enemy = enemyLogic;
            enemyInRange = true;
        }
    }

    protected void OnAreaExit(Node2D body)
    {
        if (body.GetParent() is EnemyLogic)
        {
            enemyInRange = false;
        }
    }
}
