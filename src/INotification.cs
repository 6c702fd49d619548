/*
 * Contract for showing a notification built from a title and a message.
 */
namespace lanvodor
{
    public interface INotification
    {
        void CreateNotification(string title, string message);
    }
}
