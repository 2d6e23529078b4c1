/*
 * Checks LauncherStatusManager through its public members: the UI state each LauncherState maps
 * to, which moves the transition table allows, and that StatusChanged fires only when the state
 * really changes.
 */
using System.Collections.Generic;
using QuareTia.Core;
using Xunit;

namespace QuareTia.Tests;

public class LauncherStatusManagerTests
{
    /// <summary>
    /// The columns are: the state, the Play button's text, then whether Play is enabled, the list
    /// is enabled, the progress bar is visible and the server controls are enabled.
    /// </summary>
    [Theory]
    [InlineData(LauncherState.Ready, "Play", true, true, false, true)]
    [InlineData(LauncherState.UpdateFailed, "Update", true, true, false, true)]
    [InlineData(LauncherState.UpdatingGame, "Cancel Update", true, false, true, false)]
    [InlineData(LauncherState.Playing, "Running", false, false, false, false)]
    public void EachStateHasItsUIState(LauncherState state, string playText, bool playEnabled,
        bool listEnabled, bool progressVisible, bool serverControlsEnabled)
    {
        var manager = new LauncherStatusManager();
        // Every case starts from a fresh manager, so only the target state decides the UI state.
        manager.TransitionTo(state);

        var ui = manager.GetUIState();

        Assert.Equal(playText, ui.PlayButtonText);
        Assert.Equal(playEnabled, ui.IsPlayButtonEnabled);
        Assert.Equal(listEnabled, ui.IsServerListEnabled);
        Assert.Equal(progressVisible, ui.IsProgressVisible);
        Assert.Equal(serverControlsEnabled, ui.AreServerControlsEnabled);
    }

    [Fact]
    public void TransitionTableAllowsOnlyListedMovesAndStayingPut()
    {
        var manager = new LauncherStatusManager();
        // A fresh manager can start an update or go straight to Playing.
        Assert.True(manager.CanTransitionTo(LauncherState.UpdatingGame));
        Assert.True(manager.CanTransitionTo(LauncherState.Playing));

        manager.TransitionTo(LauncherState.UpdatingGame);
        Assert.True(manager.CanTransitionTo(LauncherState.UpdateFailed));
        // Updating cannot go straight to Playing, which is why MainWindow passes through Ready
        // first.
        Assert.False(manager.CanTransitionTo(LauncherState.Playing));

        manager.TransitionTo(LauncherState.Playing);
        // Staying in the same state counts as allowed, as a further game client needs.
        Assert.True(manager.CanTransitionTo(LauncherState.Playing));
        Assert.True(manager.CanTransitionTo(LauncherState.Ready));
        Assert.False(manager.CanTransitionTo(LauncherState.UpdatingGame));
        Assert.False(manager.CanTransitionTo(LauncherState.UpdateFailed));
    }

    [Fact]
    public void StatusChangedIsRaisedOnlyOnARealChange()
    {
        var manager = new LauncherStatusManager();
        var events = new List<StatusChangedEventArgs>();
        manager.StatusChanged += (sender, e) => events.Add(e);

        // A new manager already starts in Ready, so this call raises nothing.
        manager.TransitionTo(LauncherState.Ready);
        manager.TransitionTo(LauncherState.UpdatingGame);
        // Repeating the current state raises nothing, so only the one change is recorded.
        manager.TransitionTo(LauncherState.UpdatingGame);

        var change = Assert.Single(events);
        Assert.Equal(LauncherState.Ready, change.OldState);
        Assert.Equal(LauncherState.UpdatingGame, change.NewState);
        Assert.Equal(LauncherState.UpdatingGame, manager.CurrentState);
    }
}
