// Stand-in for the engine's serialization formats.
namespace WaveEngine.Framework.Services.Serialize
{
    public enum SerializationType
    {
        Xml,
        Json,
    }
}
