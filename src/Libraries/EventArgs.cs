using System;

namespace AOUtils.Libraries
{
    public class ProgressUpdateEventArgs : EventArgs
    {
        public ProgressUpdateEventArgs(string message, int number)
        {
            Message = message;
            Number = number;
        }

        /// <summary>
        /// Text for the log. An empty message only moves the progress bar.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// The percent for the progress bar.
        /// </summary>
        public int Number { get; private set; }
    }

    public class ItemFoundEventArgs : EventArgs
    {
        public ItemFoundEventArgs(OptimizedItem item)
        {
            Item = item;
        }

        public OptimizedItem Item { get; private set; }
    }

    public class ItemChangedEventArgs : EventArgs
    {
    }
}
