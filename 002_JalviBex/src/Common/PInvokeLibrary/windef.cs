/*
 * Defines MAX_PATH, 260 characters, which sizes path buffers for native calls.
 */
using System;

namespace JalviBex.Common.PInvokeLibrary
{
    public class Windef
    {
        public const Int32 MAX_PATH = 260;

        private Windef() { }
    }
}
