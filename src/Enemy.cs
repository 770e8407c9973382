using Godot;
using System;

public partial class Enemy : CharacterBody2D
{
    [Export]
    private float patrolSpeed = 2.0f;

    private PathFollow2D pathFollow;

    /// <summary>
    /// Nothing moves until AssignPathFollow has supplied a path follower.
    /// </summary>
    public override void _PhysicsProcess(double delta)
    {
        if (pathFollow != null)
        {
            PatrolAlongPath(delta);
        }
    }
	
	public void AssignPathFollow(PathFollow2D pathFollowNode)
	{
		// Debug to confirm what ends up as the pathFollowNode
		GD.Print($"Assigned PathFollow: {pathFollowNode}");
		pathFollow = pathFollowNode;
	}

    private void PatrolAlongPath(double delta)
	{
		if (pathFollow == null) return;

		// Advance movement along the path
		pathFollow.Progress += patrolSpeed * (float)delta;

		// Debug position progression
		if (pathFollow.Progress > 1.0f)
		{
			// Progress is in path length units, so any path longer than one unit only covers its
			// first unit; 1.3 becomes 0.3.
			pathFollow.Progress -= 1.0f; // Reset for looping paths
		}

		// This prints every physics frame, about sixty lines a second per enemy.
		GD.Print($"PathFollow Progress: {pathFollow.Progress} | Position: {pathFollow.Position}");

		// Update Enemy's position to match PathFollow2D node's position
		Position = pathFollow.Position;
	}
}
