/*
 * Contract for a name-keyed object store with type-checked lookup and removal.
 */
namespace ZipItVM.Interfaces {
    public interface IObjectStorageService {
        void AddInstance(string name, object obj);

        void RemoveInstance<T>(string name);

        T GetInstance<T>(string name);

        bool HasInstance<T>(string name);
    }
}
