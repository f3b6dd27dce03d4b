/*
 * Holds lines of output, each stamped with the local time at which its JMessage is created.
 * JMessages adds an Add overload that wraps plain text in a new JMessage.
 */
using System;
using System.Collections.Generic;

namespace XFrame.Data
{
    /// <summary>
    /// One line of an arrange's output.
    /// </summary>
    public class JMessage
    {
        public JMessage(string message)
        {
            Message = message;
            Time = DateTime.Now;
        }

        public string Message { get; private set; }

        public DateTime Time { get; private set; }

        public override string ToString()
        {
            return Time.ToString("HH:mm:ss") + " " + Message;
        }
    }

    public class JMessages : List<JMessage>
    {
        public void Add(string message)
        {
            Add(new JMessage(message));
        }
    }
}
