/*
 * Tracks a single launcher state, starting at Ready, and raises StatusChanged whenever
 * TransitionTo moves it to a different value. GetUIState maps the current state to a fresh set of
 * button, list and progress flags for the interface. CanTransitionTo holds the table of allowed
 * moves, but TransitionTo applies any state it is given, so callers that want that table enforced
 * must consult CanTransitionTo first.
 */
using System;

namespace QuareTia.Core;

public class LauncherStatusManager
{
    private LauncherState _currentState;

    public LauncherState CurrentState
    {
        get => _currentState;
        private set
        {
            // Setting the state it already holds raises no event, so TransitionTo(Ready) while in
            // Ready is silent.
            if (_currentState != value)
            {
                // The old value is captured before the overwrite so the event arguments can carry
                // both states.
                var oldState = _currentState;
                _currentState = value;
                // Handlers run synchronously on the caller's thread, after the field already holds
                // the new state.
                OnStatusChanged(new StatusChangedEventArgs(oldState, value));
            }
        }
    }

    public event EventHandler<StatusChangedEventArgs> StatusChanged;

    public LauncherStatusManager()
    {
        // Assigns the field directly, bypassing the setter, so construction raises no
        // StatusChanged event.
        _currentState = LauncherState.Ready;
    }

    public void TransitionTo(LauncherState newState)
    {
        CurrentState = newState;
    }

    public LauncherUIState GetUIState()
    {
        // Each call builds a new object; a value outside the four named states, such as an integer
        // cast to LauncherState, throws.
        return CurrentState switch
        {
            LauncherState.Ready => new LauncherUIState
            {
                PlayButtonText = "Play",
                IsPlayButtonEnabled = true,
                IsServerListEnabled = true,
                IsProgressVisible = false,
                AreServerControlsEnabled = true
            },
            LauncherState.UpdateFailed => new LauncherUIState
            {
                PlayButtonText = "Update",
                IsPlayButtonEnabled = true,
                IsServerListEnabled = true,
                IsProgressVisible = false,
                AreServerControlsEnabled = true
            },
            LauncherState.UpdatingGame => new LauncherUIState
            {
                PlayButtonText = "Cancel Update",
                IsPlayButtonEnabled = true,
                IsServerListEnabled = false,
                IsProgressVisible = true,
                AreServerControlsEnabled = false
            },
            LauncherState.Playing => new LauncherUIState
            {
                PlayButtonText = "Running",
                IsPlayButtonEnabled = false,
                IsServerListEnabled = false,
                IsProgressVisible = false,
                AreServerControlsEnabled = false
            },
            _ => throw new InvalidOperationException($"Unknown state: {CurrentState}")
        };
    }

    public bool CanTransitionTo(LauncherState newState)
    {
        // Pairs not listed fall to the default arm, so Playing to UpdatingGame gives false while
        // Playing to Playing gives true.
        return (CurrentState, newState) switch
        {
            (LauncherState.Ready, LauncherState.UpdatingGame) => true,
            (LauncherState.Ready, LauncherState.UpdateFailed) => true,
            (LauncherState.Ready, LauncherState.Playing) => true,
            (LauncherState.UpdateFailed, LauncherState.Ready) => true,
            (LauncherState.UpdateFailed, LauncherState.UpdatingGame) => true,
            (LauncherState.UpdatingGame, LauncherState.Ready) => true,
            (LauncherState.UpdatingGame, LauncherState.UpdateFailed) => true,
            (LauncherState.Playing, LauncherState.Ready) => true,
            _ => CurrentState == newState // Allow same state (no-op)
        };
    }

    protected virtual void OnStatusChanged(StatusChangedEventArgs e)
    {
        // With no subscribers the null-conditional call does nothing; subclasses can override this
        // method to act before or instead of raising the event.
        StatusChanged?.Invoke(this, e);
    }
}

public class LauncherUIState
{
    public string PlayButtonText { get; init; } = string.Empty;
    public bool IsPlayButtonEnabled { get; init; }
    public bool IsServerListEnabled { get; init; }
    public bool IsProgressVisible { get; init; }
    public bool AreServerControlsEnabled { get; init; }
}

public class StatusChangedEventArgs : EventArgs
{
    public LauncherState OldState { get; }
    public LauncherState NewState { get; }

    public StatusChangedEventArgs(LauncherState oldState, LauncherState newState)
    {
        OldState = oldState;
        NewState = newState;
    }
}

public enum LauncherState
{
    /// <summary>
    /// Being the first member, Ready is also the default value of LauncherState.
    /// </summary>
    Ready,
    UpdatingGame,
    UpdateFailed,
    Playing
}
