// Stand-in for the maker's JSON package, CYDAVIK.JsonServices.V1.
namespace CYDAVIK.JsonServices.V1.Interfaces
{
    public interface IJsonService
    {
        string Serialize(object value);
        T Deserialize<T>(string json);
    }
}
