/*
 * Serializable session record whose one field stores a last-write time in ticks.
 */
using System;

namespace zaltaNia.MediaCenter.MceState.MceStateInterfaces
{
    [Serializable]
    public class MceSession
    {
        public long LastWrite;
    }
}
