/*
 * Declares P/Invoke bindings to the native XBMessageWebSocketPlugin library for connecting,
 * sending, closing and firing events. It also registers callbacks for received messages,
 * connection status changes and log lines. Every import and delegate uses cdecl, and strings cross
 * as UTF-16 wide pointers via LPWStr.
 */
using System.Runtime.InteropServices;

public class UnityMessageWebSocketPlugin
{
    [DllImport("XBMessageWebSocketPlugin", CallingConvention = CallingConvention.Cdecl)]
    public static extern void UnityMessageWebSocket_RegisterMessageRecievedCallback(MessageRecievedCallback callback);

    [DllImport("XBMessageWebSocketPlugin", CallingConvention = CallingConvention.Cdecl)]
    public static extern void UnityMessageWebSocket_RegisterConnectionStatusChangedCallback(ConnectionStatusChangeCallback callback);

    [DllImport("XBMessageWebSocketPlugin", CallingConvention = CallingConvention.Cdecl)]
    public static extern void UnityMessageWebSocket_RegisterLogEventCallback(LogEventCallback callback);

    /// <summary>
    /// The message is marshalled as a UTF-16 wide string for the native side.
    /// </summary>
    [DllImport("XBMessageWebSocketPlugin", CallingConvention = CallingConvention.Cdecl)]
    public static extern void UnityMessageWebSocket_Send([MarshalAs(UnmanagedType.LPWStr)] string message);

    /// <summary>
    /// Connect takes its argument through the same wide-string marshalling as Send.
    /// </summary>
    [DllImport("XBMessageWebSocketPlugin", CallingConvention = CallingConvention.Cdecl)]
    public static extern void UnityMessageWebSocket_Connect([MarshalAs(UnmanagedType.LPWStr)] string message);

    [DllImport("XBMessageWebSocketPlugin", CallingConvention = CallingConvention.Cdecl)]
    public static extern void UnityMessageWebSocket_CloseConnection();

    [DllImport("XBMessageWebSocketPlugin", CallingConvention = CallingConvention.Cdecl)]
    public static extern void UnityMessageWebSocket_FireEvents();

    /// <summary>
    /// These delegates are marshalled to native function pointers. The garbage collector does not
    /// track the native copy, so the registered delegate instance must stay referenced in managed
    /// code for as long as the native side may call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MessageRecievedCallback([MarshalAs(UnmanagedType.LPWStr)] string message);

    /// <summary>
    /// Connection status arrives as a raw int.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConnectionStatusChangeCallback(int connectionStatus);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LogEventCallback([MarshalAs(UnmanagedType.LPWStr)] string message);

}
