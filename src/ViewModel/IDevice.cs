/*
 * Contract for getting a device identifier and turning a byte array into a message string.
 */
namespace dorsario._1.ViewModel
{
    public interface IDevice
    {
        string GetIdentifier();
        string getMsg(byte[] bytes);
    }
}
