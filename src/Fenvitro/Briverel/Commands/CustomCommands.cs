/*
 * Declares the application's shared WPF routed commands as static singletons, so menus, buttons
 * and CommandBindings all refer to the same instances. Only New, Open, Save and Exit carry default
 * keyboard shortcuts (Ctrl+N, Ctrl+O, Ctrl+S, Alt+F4); the rest can be invoked only from UI
 * elements or code.
 */
using System.Windows.Input;

namespace Fenvitro.Briverel.Commands
{
	public static class CustomCommands
	{
		/// <summary>
		/// The first argument is the display text shown by menu items, the second is the command
		/// name, and the owner type CustomCommands is registered with WPF as the command's owner.
		/// </summary>
		public static readonly RoutedUICommand New = new RoutedUICommand("New", "New", typeof(CustomCommands),
			new InputGestureCollection() {
				new KeyGesture(Key.N, ModifierKeys.Control)
			}
			);
		public static readonly RoutedUICommand Open = new RoutedUICommand("Open", "Open", typeof(CustomCommands),
			new InputGestureCollection() {
				new KeyGesture(Key.O, ModifierKeys.Control)
			}
			);
		public static readonly RoutedUICommand Duplicate = new RoutedUICommand("Duplicate", "Duplicate", typeof(CustomCommands));
		public static readonly RoutedUICommand Close = new RoutedUICommand("Close", "Close", typeof(CustomCommands));
		public static readonly RoutedUICommand CloseAll = new RoutedUICommand("Close All", "CloseAll", typeof(CustomCommands));
		public static readonly RoutedUICommand Save = new RoutedUICommand("Save", "Save", typeof(CustomCommands),
			new InputGestureCollection() {
				new KeyGesture(Key.S, ModifierKeys.Control)
			}
			);
		public static readonly RoutedUICommand SaveAs = new RoutedUICommand("Save As", "SaveAs", typeof(CustomCommands));
		public static readonly RoutedUICommand Exit = new RoutedUICommand("Exit", "Exit", typeof(CustomCommands),
			new InputGestureCollection() {
				new KeyGesture(Key.F4, ModifierKeys.Alt)
			}
			);
		public static readonly RoutedUICommand Preferences = new RoutedUICommand("Preferences", "Preferences", typeof(CustomCommands));
		/// <summary>
		/// This entry and the ones after it use the same string for text and name, so their names
		/// contain spaces, unlike the entries above.
		/// </summary>
		public static readonly RoutedUICommand ABX = new RoutedUICommand("ABX Comparator", "ABX Comparator", typeof(CustomCommands));
		public static readonly RoutedUICommand Visit = new RoutedUICommand("Visit BRIVEREL website", "Visit BRIVEREL website", typeof(CustomCommands));
		public static readonly RoutedUICommand License = new RoutedUICommand("License management", "License management", typeof(CustomCommands));
		public static readonly RoutedUICommand Update = new RoutedUICommand("Check for updates", "Check for updates", typeof(CustomCommands));
		public static readonly RoutedUICommand About = new RoutedUICommand("About", "About", typeof(CustomCommands));
	}
}
