/*
 * Shows the world's score and night in two child labels. It fills them with the current values
 * when ready, then updates them from World events until the node leaves the tree.
 */
using Godot;
using System.Diagnostics;

public partial class UI : Control
{
    private Label _scoreLabel;
    private Label _nightLabel;
    private World _world;

    public override void _Ready()
    {
        _scoreLabel = GetNode<Label>("scoreLabel");
        _nightLabel = GetNode<Label>("nightLabel");

        // Expects World two levels up; the null checks below skip subscribing if none is found.
        _world = GetParent().GetParent<World>();

        Debug.Print("UI.cs");
        if (_world != null)
        {
            Debug.Print(_world.IQ.ToString() + " " + _world.Night.ToString());
        }

        if (_world != null)
        {
            _world.ScoreChanged += UpdateScore;
            _world.NightChanged += UpdateNight;

            // Initialize labels with current values
            UpdateScore(_world.IQ);
            UpdateNight(_world.Night);
        }
    }

    private void UpdateScore(int score)
    {
        _scoreLabel.Text = "Score: " + score.ToString();
    }

    private void UpdateNight(int night)
    {
        _nightLabel.Text = "Night: " + night.ToString();
    }

    public override void _ExitTree()
    {
        // Unsubscribe from the events when the node is exited
        if (_world != null)
        {
            // Removing the handlers stops World from calling into this node's labels after it has
            // left the tree.
            _world.ScoreChanged -= UpdateScore;
            _world.NightChanged -= UpdateNight;
        }
    }
}
