using System.Windows.Input;

namespace Ixnovik.Android
{
	public static class CommandExtensionMethods
	{
		/// <summary>
		/// Runs a command that takes no parameter.
		/// </summary>
		public static void Execute(this ICommand command)
		{
			command.Execute(null);
		}
	}
}
