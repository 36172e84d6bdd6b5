/*
 * Defines three routed UI commands, each created once in the static constructor with its name used
 * as both text and name, and owned by the Commands type.
 */
using System;
using System.Windows.Input;

namespace QuabeNix.RemoteAdminRepair
{
	public static class Commands
	{
		public static RoutedUICommand Analyze { get; private set; }
		public static RoutedUICommand Repair { get; private set; }
		public static RoutedUICommand Show { get; private set; }

		static Commands()
		{
			Analyze = NewCommand("Analyze");
			Repair = NewCommand("Repair");
			Show = NewCommand("Show");
		}

		#region Private

		static RoutedUICommand NewCommand(String name)
		{
			return new RoutedUICommand(name, name, typeof(Commands));
		}
		#endregion
	}
}
