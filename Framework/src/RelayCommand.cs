/*
 * Wraps an execute delegate and an optional availability predicate as a WPF ICommand. Execute and
 * CanExecute pass the parameter straight to them, and CanExecuteChanged subscribers are handed to
 * CommandManager.RequerySuggested instead of being raised here.
 */
namespace Framework {
  using System;
  using System.Windows.Input;

  /// <summary>
  /// A command that relays its execution and its availability to delegates.
  /// </summary>
  public class RelayCommand : ICommand {
    private readonly Action<object> execute;

    private readonly Predicate<object> canExecute;

    public RelayCommand(Action<object> execute) : this(execute, null) {
    }

    public RelayCommand(Action<object> execute, Predicate<object> canExecute) {
      if (execute == null)
        throw new ArgumentNullException("execute");

      this.execute = execute;
      this.canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    public void Execute(object parameter) {
      this.execute(parameter);
    }

    public bool CanExecute(object parameter) {
      // With no predicate, the command is always available.
      if (this.canExecute == null)
        return true;
      else
        return this.canExecute(parameter);
    }
  }
}
