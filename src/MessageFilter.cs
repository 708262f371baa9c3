/*
 * Installs an IOleMessageFilter on the calling thread through CoRegisterMessageFilter, so COM
 * calls the thread makes that the server turns away as busy are retried at once. The filter is per
 * thread, so Register and Revoke belong on the thread that makes the Office calls. Revoke
 * registers null, which leaves no filter rather than restoring whatever was there before Register,
 * because the old filter handed back is dropped both times.
 */
using System;
using System.Runtime.InteropServices;

namespace Fenriro.Infrastructure.MSOffice
{
    /// <summary>
    /// COM message filter for the calling thread: calls that Office rejects while it is busy are
    /// retried instead of failing with RPC_E_CALL_REJECTED.
    /// </summary>
    internal class MessageFilter : IOleMessageFilter
    {
        private const int ServerCallIsHandled = 0;
        private const int ServerCallRetryLater = 2;
        private const int RetryImmediately = 99;
        private const int CancelCall = -1;
        private const int PendingMsgWaitDefProcess = 2;

        public static void Register()
        {
            IOleMessageFilter oldFilter;
            CoRegisterMessageFilter(new MessageFilter(), out oldFilter);
        }

        public static void Revoke()
        {
            IOleMessageFilter oldFilter;
            CoRegisterMessageFilter(null, out oldFilter);
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount,
            IntPtr lpInterfaceInfo)
        {
            return ServerCallIsHandled;
        }

        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // COM reads a result from 0 to 99 as "retry now" and -1 as "cancel". Only a server
            // that says retry later (2) gets another try; an outright rejection (1) cancels the
            // call.
            return dwRejectType == ServerCallRetryLater ? RetryImmediately : CancelCall;
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            return PendingMsgWaitDefProcess;
        }

        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter,
            out IOleMessageFilter oldFilter);
    }

    [ComImport, Guid("00000016-0000-0000-C000-000000000046"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleMessageFilter
    {
        /// <summary>
        /// PreserveSig makes COM get the plain int back as the method's result instead of having it
        /// turned into an HRESULT.
        /// </summary>
        [PreserveSig]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

        [PreserveSig]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }
}
