using System.Collections;

namespace Ixnovik.Core.Collections
{
	public delegate void PageChangedDelegate(int page);

	/// <summary>
	/// A list loaded a page at a time: it holds every item loaded so far, and NextPage loads one more page.
	/// </summary>
	public interface IPaginator : IEnumerable
	{
		event PageChangedDelegate OnPageChanged;

		void NextPage();
	}
}
