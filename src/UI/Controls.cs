/*
 * Serves an applet's web page. Each request finds the applet in the session or starts a new one,
 * loads posted values into the view's Field controls, copies bound EditBoxes into component
 * properties, and then runs either InitialLoad or the posted event method. Code run during the
 * request queues Commands, which are applied only in Render, before anything is written. Fields
 * write inputs and buttons whose names and "ev" values are what the next post sends back. Grid
 * keeps its rows and deleted keys in the applet's state, so they outlive the request.
 */
namespace Welririx.UI.Web.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Configuration;
	using System.Data;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using System.Web;
	using System.Web.UI;
	using Welririx.Core;
	using Welririx.UI.Web;

	/// <summary>
	/// Draws the applet of query value "a" (without it, a new one of setting "StartApplet"): binds its view's
	/// controls, runs its pending child callback and then InitialLoad or the posted event "Method|argument" that a
	/// button or grid of the view offers, unless a bound box holds a value its property can't take.
	/// </summary>
	public class Page : System.Web.UI.Page
	{
		/// <summary>
		/// Queued during OnLoad and applied in Render, so a command added by an event method still
		/// changes this response.
		/// </summary>
		private readonly List<Command> m_Commands = new List<Command>();
		/// <summary>
		/// HTML written by commands; it is placed after the view's controls, just before the form
		/// closes.
		/// </summary>
		private readonly StringBuilder m_Output = new StringBuilder();

		public ChildVisualApplet Applet { get; private set; }
		internal Control View { get; private set; }

		public Result AddCommand(Command p_Command)
		{
			m_Commands.Add(p_Command);
			return Result.Success;
		}

		internal void Write(string p_Html) { m_Output.Append(p_Html); }

		/// <summary>
		/// Pre-order depth-first walk: each control comes before its own descendants, and nothing
		/// is walked until the result is enumerated.
		/// </summary>
		internal static IEnumerable<Control> All(Control p_Parent)
		{
			foreach (Control control in p_Parent.Controls)
				foreach (Control inner in new[] { control }.Concat(All(control)))
					yield return inner;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Result result = Result.Success;
			// The query value "a" is the session key; with no query value the key "" is used, and
			// any key not found starts a new applet below.
			Applet = Session[Request.QueryString["a"] ?? ""] as ChildVisualApplet;
			if (Applet == null)
			{
				Applet = (ChildVisualApplet)ServerApplication.NewComponent(ConfigurationManager.AppSettings["StartApplet"], null, null);
				// Start keeps the applet in the session and invokes InitView with null arguments,
				// so the parameterless InitView is chosen.
				result += Applet.Start(this, null);
			}
			// Set on every request because the applet outlives each Page object, and AddCommand
			// must reach the page now being drawn.
			Applet.Page = this;
			// An .ascx view is loaded as a user control and added to the page; any other URL uses
			// the page's own markup as the view.
			View = Applet.ViewUrl.EndsWith(".ascx") ? LoadControl(Applet.ViewUrl) : this;
			if (View != this)
				Controls.Add(View);
			// Split at the first '|' only, so "OnSelectFormula|12" gives ["OnSelectFormula",
			// "12"], while a post without "ev" gives the one-element [""].
			string[] posted = (Request.Form["ev"] ?? "").Split(new[] { '|' }, 2);
			bool bound = true;
			if (Request.HttpMethod == "POST")
			{
				// Runs before Bind so that each EditBox's Text already holds the posted text;
				// every Grid also resets its deleted keys here.
				foreach (Field field in All(View).OfType<Field>())
					field.LoadPost(Request.Form, posted);
				// false when any box held text its property could not take, and the posted event
				// is then skipped.
				bound = Bind(true);
			}
			// Runs before the event, so the values returned by a closed child reach the parent in
			// the same post that the child's window triggered.
			result += Applet.RunChildCallback();
			// The first request after Start runs InitialLoad instead of any posted event; the flag
			// is set first, so this happens only once.
			if (!Applet.m_Loaded)
			{
				Applet.m_Loaded = true;
				result += Applet.RunInitialLoad();
			}
			else if (bound && All(View).OfType<Field>().Any(field => field.Offers(posted[0])))
			{
				// The method is found by name on the applet, and only names that some Field of the
				// view offers get this far.
				MethodInfo method = Applet.GetType().GetMethod(posted[0]);
				// A method with parameters gets the text after '|' as a string, e.g.
				// OnSelectFormula gets "12".
				result += (Result)method.Invoke(Applet, method.GetParameters().Length == 0 ? null : new object[] { posted[1] });
			}
			// Copies the properties back into the boxes, so changes made by the event show; a box
			// that failed keeps showing the property's unchanged value, with its message.
			Bind(false);
			// Only the first failure's message is shown, because + on Result keeps the first
			// failure.
			if (!result.IsSuccess)
				AddCommand(new CmdShowMessageBox(result.Message, CmdShowMessageBox.MessageBoxType.Exclamation));
		}

		/// <summary> Copies each bound EditBox to the component property it names ("Class.Code"), or back; false when a value doesn't fit. </summary>
		private bool Bind(bool p_In)
		{
			bool bound = true;
			foreach (EditBox box in All(View).OfType<EditBox>())
			{
				// Unbound boxes are skipped; on the way in, a box missing from the form leaves its
				// property as it is.
				if (box.Bind == null || p_In && Request.Form[box.ID] == null)
					continue;
				// The first part is a CompList ID and the last is the property to set; any parts
				// between are properties walked in turn, e.g. "Class.DueDateFormula.HandlerKey".
				string[] path = box.Bind.Split('.');
				object target = Applet.CompList.GetByID(path[0]);
				for (int i = 1; i < path.Length - 1; i++)
					target = target.GetType().GetProperty(path[i]).GetValue(target);
				PropertyInfo property = target.GetType().GetProperty(path[path.Length - 1]);
				// Nullable types are unwrapped, so a DateTime? property converts the text as a
				// DateTime.
				Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
				object value = property.GetValue(target);
				// On the way out, dates are written as yyyy-MM-dd and null becomes "".
				if (!p_In)
					box.Text = value is DateTime date ? date.ToString("yyyy-MM-dd") : Converter.CastToString(value);
				else
				{
					try
					{
						// Empty text sets a non-string property to null; only a FormatException
						// becomes the box's InvalidValue message, showing the text that failed.
						property.SetValue(target, box.Text.Length == 0 && type != typeof(string) ? null : Convert.ChangeType(box.Text, type));
					}
					catch (FormatException)
					{
						AddCommand(new CmdSetValidationMsg(box.ID, Applet.LoadLocalString("InvalidValue", box.Text)));
						bound = false;
					}
				}
			}
			return bound;
		}

		protected override void Render(HtmlTextWriter p_Writer)
		{
			// Applied before writing, so messages and disabled flags set by commands affect the
			// controls drawn below.
			foreach (Command command in m_Commands)
				command.m_Apply(this);
			// The form posts back to ?a=ID, so the next request finds this same applet in the
			// session.
			p_Writer.Write("<!DOCTYPE html><html><head><title>{0}</title></head><body><form method=\"post\" action=\"?a={1}\">", Server.HtmlEncode(Applet.DefaultTitle), Applet.ID);
			RenderChildren(p_Writer);
			p_Writer.Write(m_Output + "</form></body></html>");
		}
	}

	/// <summary> Something done to the page being drawn. </summary>
	public class Command
	{
		/// <summary>
		/// The change to make to the page at render time.
		/// </summary>
		internal readonly Action<Page> m_Apply;
		internal Command(Action<Page> p_Apply) { m_Apply = p_Apply; }
	}

	public class CmdShowMessageBox : Command
	{
		public enum MessageBoxType { Information, Exclamation }
		/// <summary>
		/// The type name becomes the element's class, and the message is HTML-encoded.
		/// </summary>
		public CmdShowMessageBox(string p_Message, MessageBoxType p_Type)
			: base(p => p.Write("<p role=\"alert\" class=\"" + p_Type + "\">" + p.Server.HtmlEncode(p_Message) + "</p>")) { }
	}

	public class CmdSetValidationMsg : Command
	{
		/// <summary>
		/// The control must be an EditBox; the message is drawn beside its input.
		/// </summary>
		public CmdSetValidationMsg(string p_Control, string p_Message)
			: base(p => ((EditBox)p.View.FindControl(p_Control)).Message = p_Message) { }
	}

	public class CmdSetInternalButtonDisabled : Command
	{
		/// <summary>
		/// Sets the flag in the applet, so a disabled button's event is refused on later posts.
		/// </summary>
		public CmdSetInternalButtonDisabled(string p_Button, bool p_Disabled)
			: base(p => p.Applet.Disable(p_Button, p_Disabled)) { }
	}

	/// <summary> A control of a view, named by its ID in the posted form. </summary>
	public abstract class Field : Control
	{
		/// <summary>
		/// null for fields that hold no value, such as Button.
		/// </summary>
		public virtual object Value { get { return null; } }
		internal virtual void LoadPost(NameValueCollection p_Form, string[] p_Event) { }
		/// <summary> Whether the control posts event p_Event. </summary>
		internal virtual bool Offers(string p_Event) { return false; }
		/// <summary>
		/// The applet is reached through the Page that owns the control.
		/// </summary>
		protected ChildVisualApplet Applet { get { return ((Page)Page).Applet; } }
		protected string Disabled { get { return Applet.IsDisabled(ID) ? " disabled" : ""; } }
		protected static string Encode(object p_Text) { return HttpUtility.HtmlAttributeEncode(Converter.CastToString(p_Text)); }
	}

	public class EditBox : Field
	{
		/// <summary> The component property it shows: "Component.Property". </summary>
		public string Bind { get; set; }
		public string Text { get; set; } = "";
		internal string Message;
		public override object Value { get { return Text; } }

		/// <summary>
		/// Keeps the previous text when the form has no field with this ID.
		/// </summary>
		internal override void LoadPost(NameValueCollection p_Form, string[] p_Event) { Text = p_Form[ID] ?? Text; }

		protected override void Render(HtmlTextWriter p_Writer)
		{
			p_Writer.Write("<input name=\"{0}\" value=\"{1}\"{2}>", ID, Encode(Text), Disabled);
			if (Message != null)
				p_Writer.Write("<span class=\"error\">{0}</span>", HttpUtility.HtmlEncode(Message));
		}
	}

	public class CheckBox : Field
	{
		public bool Checked { get; set; }
		public override object Value { get { return Checked; } }

		/// <summary>
		/// A browser posts a checkbox only when it is checked, so a missing entry means unchecked.
		/// </summary>
		internal override void LoadPost(NameValueCollection p_Form, string[] p_Event) { Checked = p_Form[ID] != null; }

		protected override void Render(HtmlTextWriter p_Writer)
		{
			p_Writer.Write("<input type=\"checkbox\" name=\"{0}\"{1}{2}>", ID, Checked ? " checked" : "", Disabled);
		}
	}

	/// <summary> A button that posts its Event. </summary>
	public class Button : Field
	{
		public string Event { get; set; }
		public string Text { get; set; }

		/// <summary>
		/// A disabled button's event is refused even when it is posted.
		/// </summary>
		internal override bool Offers(string p_Event) { return p_Event == Event && !Applet.IsDisabled(ID); }

		protected override void Render(HtmlTextWriter p_Writer)
		{
			// Every button posts under the same name "ev", so the clicked button's value becomes
			// the posted event.
			p_Writer.Write("<button name=\"ev\" value=\"{0}\"{1}>{2}</button>", Event, Disabled, Text);
		}
	}

	public class GridState
	{
		/// <summary>
		/// null until a search fills it; Render then draws only the header row.
		/// </summary>
		public DataTable Rows;
		/// <summary> The key of the row whose Delete was posted. </summary>
		public List<object> DeletedKeys = new List<object>();
	}

	/// <summary> Rows of Columns from Table, the first column their key, each with its EditEvent and DeleteEvent buttons. </summary>
	public class Grid : Field
	{
		public string Table { get; set; }
		public string Columns { get; set; }
		public string EditEvent { get; set; }
		public string EditText { get; set; } = "Edit";
		public string DeleteEvent { get; set; }

		/// <summary> Kept in the applet's state under the grid's ID. </summary>
		public GridState State
		{
			get
			{
				// Created on first use and saved under the grid's ID, so it lasts across requests
				// in the session.
				if (!(Applet.GetStateValue(ID) is GridState state))
					Applet.SaveStateValue(ID, state = new GridState());
				return state;
			}
		}

		public override object Value { get { return State; } }

		/// <summary>
		/// Unlike Button, this does not check whether the grid is disabled.
		/// </summary>
		internal override bool Offers(string p_Event) { return p_Event == EditEvent || p_Event == DeleteEvent; }

		internal override void LoadPost(NameValueCollection p_Form, string[] p_Event)
		{
			// Cleared on every post, so a key lasts only for the request that posted it;
			// "DeleteX|12" leaves the string "12".
			State.DeletedKeys.Clear();
			if (p_Event[0] == DeleteEvent)
				State.DeletedKeys.Add(p_Event[1]);
		}

		protected override void Render(HtmlTextWriter p_Writer)
		{
			// Headers come from Columns split on commas, e.g. "Code,Description" gives two header
			// cells.
			p_Writer.Write("<table id=\"{0}\"><tr><th>{1}</th></tr>", ID, Columns.Replace(",", "</th><th>"));
			foreach (DataRow row in State.Rows?.Rows ?? new DataTable().Rows)
			{
				// Every column is shown, including the key.
				p_Writer.Write("<tr><td>{0}</td><td>", string.Join("</td><td>", row.ItemArray.Select(Encode)));
				if (EditEvent != null)
					p_Writer.Write("<button name=\"ev\" value=\"{0}|{1}\">{2}</button>", EditEvent, Encode(row[0]), EditText);
				if (DeleteEvent != null)
					p_Writer.Write("<button name=\"ev\" value=\"{0}|{1}\">Delete</button>", DeleteEvent, Encode(row[0]));
				p_Writer.Write("</td></tr>");
			}
			p_Writer.Write("</table>");
		}
	}
}
