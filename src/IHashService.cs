/*
 * Contract for producing a hash key string and starting an SMS retriever receiver.
 */
namespace lanvodor
{
    public interface IHashService
    {
        string GenerateHashkey();
        void StartSMSRetriverReceiver();
    }
}
