// Stand-in for Segment.Exception.APIException (Segment analytics library): an error with a code.
namespace Segment.Exception
{
	public class APIException : System.Exception
	{
		public APIException(string code, string message) : base(message)
		{
			Code = code;
		}

		public string Code { get; private set; }
	}
}
