// Stand-in for Segment.Model (Segment analytics library): the traits and properties sent with calls.
using System.Collections.Generic;

namespace Segment.Model
{
	public class Traits : Dictionary<string, object>
	{
	}

	public class Properties : Dictionary<string, object>
	{
	}
}
