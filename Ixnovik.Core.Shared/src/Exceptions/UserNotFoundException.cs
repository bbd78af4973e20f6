/*
 * Exception for a missing user; only the second constructor sets UserId, which otherwise stays
 * zero.
 */
using System;

namespace Ixnovik.Core.Shared.Exceptions
{
    public class UserNotFoundException : Exception
    {
        public UserNotFoundException(string message) : base (message)
        { 
        }

        public UserNotFoundException(string message, int userId) : base (message)
        {
            UserId = userId;
        }

        public int UserId { get; private set; }
    }
}
