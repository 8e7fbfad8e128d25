/*
 * Event arguments carrying a refresh event type and an internal event type.
 */
using System;

namespace Common
{

    public class MyEventArgs : EventArgs
    {
        public RefreshEventTyp EventTyp;
        public InternalEventTyp InternalTyp;
    }

}
