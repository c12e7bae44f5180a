using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Welririx.Core.Business;

namespace Welririx.UI.Web.Controls
{
	/// <summary>A control with a value that GetControlValue/SetControlValue read and write.</summary>
	internal interface IValueControl
	{
		object Value { get; set; }
	}

	/// <summary>
	/// A control bound to a component property by Bind="&lt;CompList id&gt;.&lt;property&gt;": it shows
	/// the property and its posted value is written back before a rule runs.
	/// </summary>
	internal interface IBoundControl : IValueControl
	{
		string Bind { get; }
		bool HasPostedValue { get; }
	}

	/// <summary>A control that fires rules and is told how its rule ended.</summary>
	internal interface IRuleSource
	{
		void RuleDone(string method, Welririx.Core.Result result);
	}

	/// <summary>
	/// Reads and writes component properties for bound controls and grids: a public property of
	/// that name, else IComponent.GetProperty/SetProperty; DataRows by column name.
	/// </summary>
	internal static class Binding
	{
		public static bool Resolve(VisualApplet applet, string bind, out object component, out string property)
		{
			component = null;
			property = null;
			int dot = bind == null ? -1 : bind.IndexOf('.');
			if (applet == null || dot <= 0 || applet.CompList == null)
				return false;
			component = applet.CompList.GetByID(bind.Substring(0, dot));
			property = bind.Substring(dot + 1);
			return component != null;
		}

		public static object Read(object item, string property)
		{
			DataRow row = item as DataRow;
			if (row != null)
				return row.Table.Columns.Contains(property) ? row[property] : null;
			PropertyInfo p = FindProperty(item, property);
			if (p != null && p.CanRead)
				return p.GetValue(item, null);
			IComponent component = item as IComponent;
			return component == null ? null : component.GetProperty(property);
		}

		public static void Write(object item, string property, object value)
		{
			PropertyInfo p = FindProperty(item, property);
			if (p != null && p.CanWrite)
				p.SetValue(item, VisualApplet.ConvertValue(value, p.PropertyType), null);
			else if (item is IComponent)
				((IComponent)item).SetProperty(property, value);
		}

		private static PropertyInfo FindProperty(object item, string property)
		{
			if (item == null || string.IsNullOrEmpty(property))
				return null;
			try
			{
				PropertyInfo p = item.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance);
				return p != null && p.GetIndexParameters().Length == 0 ? p : null;
			}
			catch (AmbiguousMatchException)
			{
				return null;
			}
		}

		/// <summary>Shows the bound property in the control.</summary>
		public static void Display(IBoundControl control)
		{
			Page page = ((Control)control).Page as Page;
			object component;
			string property;
			if (page != null && Resolve(page.Applet, control.Bind, out component, out property))
				control.Value = Read(component, property);
		}

		public static string Text(object value)
		{
			if (value == null || value is DBNull)
				return "";
			if (value is bool)
				return (bool)value ? "true" : "false";
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static bool ToBool(object value)
		{
			return value is bool ? (bool)value : (bool)VisualApplet.ConvertValue(Text(value), typeof(bool));
		}

		/// <summary>The client call that raises the rule of the page's applet for the control.</summary>
		public static string Fire(string rule, string controlId)
		{
			return "wxFire(" + Welririx.Core.Web.JSUtils.Quote(rule) + ", " + Welririx.Core.Web.JSUtils.Quote(controlId) + ");";
		}

		public static string Html(string value)
		{
			return HttpUtility.HtmlEncode(value ?? "");
		}
	}
}
