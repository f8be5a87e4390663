/*
 * Exception that carries only a message; SafeExecute shows that message to signed-in users.
 */
using System;

namespace ObvaTo.VelneLin.Exceptions
{
    public class ServerException: Exception
    {
        public ServerException(string message) : base(message)
        {
        }
    }
}
