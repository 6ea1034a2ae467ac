/*
 * Declares a send/receive pair with no arguments or results, so any implementer must keep its data
 * and outcome as state.
 */
namespace QUAVARIA.ReaderActiveX
{
    public interface ICmd
    {
        void Send();
        void Receive();
    }
}
