using System;

namespace Ixnovik.Core
{
	/// <summary>
	/// Thrown by a migration that cannot bring the data along: the database is downloaded again.
	/// </summary>
	public class DbResetRequiredExcetpion : Exception
	{
	}
}
