// Stand-in for what Godot's source generator writes for the [Signal] delegates of src/: the
// signal names and the events that EmitSignal raises.
using Godot;

partial class World
{
	public static class SignalName { public const string ScoreChanged = "ScoreChanged", NightChanged = "NightChanged"; }
	public event ScoreChangedEventHandler ScoreChanged;
	public event NightChangedEventHandler NightChanged;
}

partial class Compuuter
{
	public static class SignalName { public const string CompuuterBroken = "CompuuterBroken"; }
	public event CompuuterBrokenEventHandler CompuuterBroken;
}

partial class CompuuterSpawnLocation
{
	public static class SignalName { public const string CompuuterBroken = "CompuuterBroken"; }
	public event CompuuterBrokenEventHandler CompuuterBroken;
}

partial class CompuuterSpawner
{
	public static class SignalName { public const string AllCompuutersDone = "AllCompuutersDone"; }
	public event AllCompuutersDoneEventHandler AllCompuutersDone;
}
