/*
 * Keeps named objects in a dictionary. Callers can fetch, test for or remove an object only when
 * its runtime type is assignable to the requested type.
 */
using System.Collections.Generic;
using ZipItVM.Interfaces;

namespace ZipItVM.Implementaion
{
	public class ObjectStorageService : IObjectStorageService
	{
		private Dictionary<string, object> _viewModels = new Dictionary<string, object>();

		public void AddInstance(string name, object obj)
		{
			// Dictionary.Add throws if the name is already stored, so a name must be removed
			// before it is added again.
			this._viewModels.Add(name, obj);
		}

		public void RemoveInstance<T>(string name)
		{
			if (_viewModels.ContainsKey(name) && typeof (T).IsAssignableFrom(_viewModels[name].GetType()))
				_viewModels.Remove(name);
		}

		public T GetInstance<T>(string name)
		{
			if (_viewModels.ContainsKey(name))
			{
				object o = _viewModels[name];
				if (typeof (T).IsAssignableFrom(_viewModels[name].GetType()))
					return (T) o;
			}

			// A missing name and a type mismatch both end here and give default(T), which is null
			// for reference types.
			return default(T);
		}

		public bool HasInstance<T>(string name)
		{
			if (_viewModels.ContainsKey(name))
			{
				object o = _viewModels[name];
				if (typeof(T).IsAssignableFrom(_viewModels[name].GetType()))
					return true;
			}

			return false;
		}
	}
}
