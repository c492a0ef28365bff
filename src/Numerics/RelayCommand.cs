/*
 * Adapts a parameterless action and an optional predicate to ICommand so commands can be bound in
 * WPF. Both CanExecute and Execute ignore the command parameter.
 */
namespace Numerics {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Input;

    sealed class RelayCommand : ICommand {
		readonly System.Action execute;
		readonly Func<bool> canExecute;

		public RelayCommand(Action execute, Func<bool> canExecute) {
			this.execute = execute;	this.canExecute = canExecute;
		}
		/// <summary>
		/// With no predicate, the command is always executable.
		/// </summary>
		public RelayCommand(Action execute) : this(execute, null){}

		/// <summary>
		/// Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
		/// CanExecute on its own triggers, such as focus and input changes, instead of the command
		/// raising the event itself.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic",
			Justification = "This method signature is required by the ICommand interface")]
		public event EventHandler CanExecuteChanged { add{CommandManager.RequerySuggested += value;}remove{CommandManager.RequerySuggested -= value;} }
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
			Justification = "This method signature is required by the ICommand interface")]
		public bool CanExecute(object parameter) { return this.canExecute == null || this.canExecute(); }
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
			Justification = "This method signature is required by the ICommand interface")]
		public void Execute(object parameter){	execute();	}
	}
}
