namespace Ixnovik.Core
{
	/// <summary>
	/// The periodic position check (see LocationService).
	/// </summary>
	public interface ILocationService
	{
		void Run();

		void Stop();
	}
}
