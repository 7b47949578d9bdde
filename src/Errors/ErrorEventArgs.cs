using System;

namespace Errors
{
    /// <summary>
    /// Carries the message of an error raised by a worker, such as an animation player.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
