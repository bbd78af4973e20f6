namespace Ixnovik.Core
{
	/// <summary>
	/// Marks a view model shown as a modal screen (load data, login, PIN).
	/// </summary>
	public interface IModalViewModel
	{
	}
}
