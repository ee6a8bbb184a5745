namespace Welririx.UI.Web.Events
{
	using Welririx.Core;

	/// <summary>
	/// Receives the values a child applet passed to CloseModalView.
	/// </summary>
	public delegate Result EventDelegate(params object[] p_Values);
}

namespace Welririx.UI.Web
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Web.UI;
	using Welririx.Core;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;

	public abstract class VisualApplet
	{
		public static Result OpenMessageBox(string p_Title, string p_Message, Controls.Page p_Page)
		{
			return p_Page.AddCommand(new CmdShowMessageBox(p_Title + ": " + p_Message, CmdShowMessageBox.MessageBoxType.Information));
		}
	}

	/// <summary> The components of an applet by their IDs. </summary>
	public class ComponentList : Dictionary<string, object>
	{
		public object GetByID(string p_ID)
		{
			// An unknown ID gives null instead of throwing.
			TryGetValue(p_ID, out object component);
			return component;
		}

		public void Add(object p_Component, string p_ID)
		{
			// Replaces a component already stored under that ID instead of throwing.
			this[p_ID] = p_Component;
		}
	}

	/// <summary> An applet kept in the session under ID: its view, state, components and child applet. </summary>
	public abstract class ChildVisualApplet : VisualApplet
	{
		private readonly Dictionary<string, object> m_State = new Dictionary<string, object>();
		private readonly Dictionary<string, bool> m_Disabled = new Dictionary<string, bool>();
		private ChildVisualApplet m_Child;
		private EventDelegate m_Callback;
		private object[] m_Returned;
		internal bool m_Loaded;

		public string ID { get; private set; }
		public string DefaultTitle { get; set; }
		public Controls.Page Page { get; internal set; }
		public ComponentList CompList { get; } = new ComponentList();
		public User CurrentUser { get; } = new User();

		protected abstract string PageUrl { get; }
		internal string ViewUrl { get { return PageUrl; } }
		/// <summary> The folder of the applet's views: its namespace after "Welririx". </summary>
		protected string PagePath { get { return GetType().Namespace.Substring(8).Replace('.', '/'); } }

		protected virtual Result SetDefaultValues() { return Result.Success; }
		protected virtual void CleanUpStateSettings() { }
		public virtual Result InitView() { return Result.Success; }
		public virtual Result InitView(object p_Value) { return Result.Success; }
		protected virtual Result InitialLoad() { return Result.Success; }
		internal Result RunInitialLoad() { return InitialLoad(); }

		public void SaveStateValue(string p_Key, object p_Value) { m_State[p_Key] = p_Value; }
		public void ClearStateValue(string p_Key) { m_State.Remove(p_Key); }
		public object GetStateValue(string p_Key)
		{
			m_State.TryGetValue(p_Key, out object value);
			return value;
		}

		/// <summary> Keeps the applet in the session, sets its defaults and runs the InitView that fits the arguments. </summary>
		internal Result Start(Controls.Page p_Page, object[] p_Args)
		{
			Page = p_Page;
			// The ID keys the session and travels as query value "a", so later requests find this
			// instance.
			ID = Guid.NewGuid().ToString("N");
			p_Page.Session[ID] = this;
			// A failed SetDefaultValues skips InitView.
			Result result = SetDefaultValues();
			if (result.IsSuccess)
				result += (Result)GetType().InvokeMember("InitView", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this, p_Args);
			return result;
		}

		protected Result CallChildApplet(string p_Moniker, EventDelegate p_Callback, object[] p_Args)
		{
			// Only one child is kept; a new call replaces one that has not closed.
			m_Child = (ChildVisualApplet)ServerApplication.NewComponent(p_Moniker, this, CurrentUser);
			m_Child.m_Callback = p_Callback;
			return m_Child.Start(Page, p_Args);
		}

		/// <summary> Runs the callback of a child applet that has closed. </summary>
		internal Result RunChildCallback()
		{
			ChildVisualApplet child = m_Child;
			// A child that has not called CloseModalView has no returned values, so nothing runs.
			if (child == null || child.m_Returned == null)
				return Result.Success;
			// Cleared before the callback, so a callback that opens a new child keeps it.
			m_Child = null;
			Page.Session.Remove(child.ID);
			return child.m_Callback(child.m_Returned);
		}

		/// <summary> Opens the applet's page in a modal window over the page being drawn. </summary>
		protected Result OpenModalWindow(string p_Url, int p_Width, int p_Height, string p_Title)
		{
			DefaultTitle = p_Title;
			return Page.AddCommand(new Command(p => p.Write(string.Format(
				"<dialog id=\"modal\"><b>{0}</b><br><iframe src=\"{1}?a={2}\" width=\"{3}\" height=\"{4}\"></iframe></dialog><script>modal.showModal()</script>",
				p.Server.HtmlEncode(p_Title), p_Url, ID, p_Width, p_Height))));
		}

		/// <summary> Closes the window; the opener posts back and the parent's callback gets the values. </summary>
		protected Result CloseModalView(params object[] p_Values)
		{
			// Clean-up runs before the values are kept. The submit makes the opener post, and that
			// post runs the parent's RunChildCallback.
			CleanUpStateSettings();
			m_Returned = p_Values;
			return Page.AddCommand(new Command(p => p.Write("<script>parent.document.forms[0].submit()</script>")));
		}

		internal bool IsDisabled(string p_ID)
		{
			return p_ID != null && m_Disabled.TryGetValue(p_ID, out bool disabled) && disabled;
		}

		internal void Disable(string p_ID, bool p_Disabled) { m_Disabled[p_ID] = p_Disabled; }

		protected Result EnableControl(string p_ID, bool p_Enable)
		{
			Disable(p_ID, !p_Enable);
			return Result.Success;
		}

		protected internal string LoadLocalString(string p_ID, params object[] p_Args)
		{
			string text = p_ID;
			ServerApplication.Strings.LoadLocalString(ref text, this, p_ID);
			// If the lookup fails, the ID itself is the format. Example: "InvalidValue" with "abc"
			// gives "'abc' is not a valid value."
			return string.Format(text, p_Args);
		}

		public Control FindControl(string p_ID) { return Page.View.FindControl(p_ID); }
		protected string GetDecoratedName(string p_Name) { return p_Name; }
		/// <summary> The value of the view's control: CheckBox bool, EditBox string, Grid its GridState. </summary>
		protected object GetControlValue(string p_ID) { return (FindControl(p_ID) as Field)?.Value; }
	}
}
