/*
 * Pairs a thread name with an untyped stack and the last message ID recorded for that thread.
 */
using System.Collections.Generic;
using System.Collections;

namespace Wavelet_Tracker
{
    public class LogThreadStack
    {
        public string thread;
        public Stack stack;
        public int lastMessageID = 0;

        public LogThreadStack(string th)
        {
            thread = th;
            stack = new Stack();
        }
    }
}
