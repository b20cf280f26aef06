// Stand-in for the message side of the HawkNetworking library (the game's networking): IHawkMessage,
// the extensions that turn a message into bytes and back, and the namespaces the files import
// (HawkNetworking.ExtensionMethods, BitStream).

namespace HawkNetworking
{
    public interface IHawkMessage
    {
        void Serialize(HawkNetWriter writer);
        void Deserialize(HawkNetReader reader);
    }

    public static class HawkMessageExtensions
    {
        public static byte[] SerializeNonAlloc(this IHawkMessage message)
        {
            var writer = new HawkNetWriter();
            message.Serialize(writer);
            return writer.ToArray();
        }

        public static T Deserialize<T>(this byte[] bytes) where T : IHawkMessage, new()
        {
            var message = new T();
            message.Deserialize(new HawkNetReader(bytes));
            return message;
        }

        // Reads the bytes into the message and returns it (a class is filled in place, a struct's copy is returned).
        public static T Deserialize<T>(this T message, byte[] bytes) where T : IHawkMessage
        {
            message.Deserialize(new HawkNetReader(bytes));
            return message;
        }
    }
}

namespace HawkNetworking.ExtensionMethods
{
    // SpaceDinerJobInformation imports this namespace; the extensions it uses live in HawkNetworking.
    public static class HawkExtensionMethods
    {
    }
}

namespace BitStream
{
    public enum NetworkCrusherCompression
    {
        High
    }
}
