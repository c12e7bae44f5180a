using System;
using System.Collections.Generic;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A node of a Tree: its id, text, icon, children and context menu commands. Loaded tells that
	/// its children were fetched; NoMore that it is a leaf.
	/// </summary>
	[Serializable]
	public class TreeNodeWeb
	{
		public TreeNodeWeb(string id, string text)
		{
			Id = id;
			Text = text;
			Nodes = new List<TreeNodeWeb>();
			MenuCommands = new List<MenuCommand>();
		}

		public string Id { get; private set; }
		public string Text { get; set; }

		/// <summary>The icon: a name such as "page" or "none", or an image URL.</summary>
		public string IconUrl { get; set; }

		/// <summary>Whether the node is kept in text order among its siblings when it is added.</summary>
		public bool IsSortedByText { get; set; }

		public List<TreeNodeWeb> Nodes { get; private set; }
		public List<MenuCommand> MenuCommands { get; private set; }
		public bool Loaded { get; set; }
		public bool NoMore { get; set; }
		public bool Expanded { get; set; }

		internal TreeNodeWeb Find(string id, out TreeNodeWeb parent)
		{
			parent = null;
			if (Id == id)
				return this;
			foreach (TreeNodeWeb child in Nodes)
			{
				TreeNodeWeb found = child.Find(id, out parent);
				if (found != null)
				{
					if (parent == null)
						parent = this;
					return found;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The node that a tree event acted on (expanded, clicked, context menu) and the selected node.
	/// </summary>
	public class TreeSelectionState
	{
		public TreeSelectionState(string actionNodeId, string selectedNodeId)
		{
			ActionNodeId = actionNodeId;
			SelectedNodeId = selectedNodeId;
		}

		public string ActionNodeId { get; private set; }
		public string SelectedNodeId { get; private set; }
	}

	/// <summary>
	/// A context menu entry: its text and the applet rule it raises.
	/// </summary>
	[Serializable]
	public class MenuCommand
	{
		public MenuCommand(string text, string rule)
		{
			Text = text;
			Rule = rule;
		}

		public string Text { get; private set; }
		public string Rule { get; private set; }
	}

	/// <summary>
	/// The context menu entries of a tree node.
	/// </summary>
	public class MenuCommandCollection : List<MenuCommand>
	{
	}
}
