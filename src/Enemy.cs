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

		// This prints every physics frame, about sixty lines a second per enemy.
		GD.Print($"PathFollow Progress: {pathFollow.Progress} | Position: {pathFollow.Position}");

		// Update Enemy's position to match PathFollow2D node's position
		Position = pathFollow.Position;
	}
}
