using System;

namespace Dornebex.Noah.DDRLib
{
    /// <summary>
    /// A request the user's rights do not allow; the screens show its message and stop the job.
    /// </summary>
    public class NoahSecurityException : Exception
    {
        public NoahSecurityException(string message) : base(message)
        {
        }
    }
}
