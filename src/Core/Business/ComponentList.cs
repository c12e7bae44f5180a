using System.Collections.Generic;
using Welririx.Core.Security;

namespace Welririx.Core.Business
{
	/// <summary>
	/// The components of an applet under the ids its views bind to ("AttachmentsCatalog",
	/// "Attachment", ...). Adding under an id that is taken replaces the component.
	/// </summary>
	public class ComponentList
	{
		private readonly Dictionary<string, IComponent> _components = new Dictionary<string, IComponent>();

		/// <summary>user: the applet's user; each component keeps its own UserInfo.</summary>
		public ComponentList(IUserInfo user)
		{
		}

		public void Add(IComponent component, string id)
		{
			_components[id] = component;
		}

		public void Add(string id, IComponent component)
		{
			Add(component, id);
		}

		/// <summary>Removes the component when it is the one under the id.</summary>
		public void Remove(IComponent component, string id)
		{
			IComponent current;
			if (_components.TryGetValue(id, out current) && current == component)
				_components.Remove(id);
		}

		/// <summary>The component under the id, or null.</summary>
		public IComponent GetByID(string id)
		{
			IComponent component;
			return _components.TryGetValue(id, out component) ? component : null;
		}

		public T GetById<T>(string id)
		{
			return (T)GetByID(id);
		}
	}
}
