namespace Ralvitra.Model.Hardware.Contracts
{
    /// <summary>
    /// The member order matches System.IO.Ports.Handshake (None=0 … RequestToSendXOnXOff=3), so
    /// casting between the two only stays valid while the order is unchanged.
    /// </summary>
    public enum Handshake
    {
        // Summary:
        //     No control is used for the handshake.
        None,

        // Summary:
        //     The XON/XOFF software control protocol is used.
        XOnXOff,

        // Summary:
        //     The request-to-send (RTS) hardware control line is used.
        RequestToSend,

        // Summary:
        //     Both the RTS hardware control line and the XON/XOFF software control protocol are used.
        RequestToSendXOnXOff
    }
}
