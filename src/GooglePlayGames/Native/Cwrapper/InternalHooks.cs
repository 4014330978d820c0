/*
 * Binds three entry points in the native gpg library through P/Invoke; HandleRef arguments keep
 * their managed owners alive until each call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace GooglePlayGames.Native.Cwrapper
{
    internal static class InternalHooks
    {
        [DllImport("gpg")]
        internal static extern void InternalHooks_ConfigureForUnityPlugin(
            HandleRef builder);

        /// <summary>
        /// Returns a raw native pointer that is not wrapped in any managed handle.
        /// </summary>
        [DllImport("gpg")]
        internal static extern IntPtr InternalHooks_GetApiClient(
            HandleRef services);

        [DllImport("gpg")]
        internal static extern void InternalHooks_EnableAppState(
            HandleRef config);
    }
}
