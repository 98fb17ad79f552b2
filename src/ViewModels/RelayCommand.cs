/*
 * Wraps a delegate as an ICommand that is always executable; CanExecuteChanged is never raised, so
 * bound controls stay enabled and each handler checks its own preconditions.
 */
using System;
using System.Windows.Input;

namespace TorveVia.Toolkit.ViewModels;

/// <summary>
/// Basic command implementation used by the UI.
/// </summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action<object?> execute;

    public event EventHandler? CanExecuteChanged;

    public RelayCommand(Action<object?> execute)
    {
        this.execute = execute;
    }

    public bool CanExecute(object? parameter)
    {
        return true;
    }

    public void Execute(object? parameter)
    {
        execute(parameter);
    }
}
