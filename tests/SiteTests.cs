/*
 * Drives the running site over HTTP the way a browser would and checks the Account Class lookup:
 * listing, searching, adding, editing, deleting, access rights and formula choice. A Browser keeps
 * one cookie session, reads the site address from app settings and finds the lookup form's action
 * on the start page. The static constructor seeds three tagged classes that several tests rely on.
 * Tests run one at a time because they share the site and these database rows.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Net;
	using System.Net.Http;
	using System.Text.RegularExpressions;
	using Welririx.Billing;
	using Welririx.Core.Data;
	using Xunit;

	/// <summary> One browser session on the running site: posts fields and buttons as its forms do. </summary>
	public class Browser
	{
		/// <summary>
		/// The cookie container carries the session cookie across requests, so state the server
		/// keeps between posts, such as an open window, belongs to this Browser.
		/// </summary>
		private readonly HttpClient m_Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
		private readonly string m_Site;
		/// <summary> The start page and the lookup applet's address. </summary>
		public readonly string StartPage, Lookup;

		/// <summary>
		/// p_Setting is an appSettings key; another key gives a second site address, used with a
		/// different user. StartPage is read once, here, and is not refreshed.
		/// </summary>
		public Browser(string p_Setting = "Site")
		{
			m_Site = ConfigurationManager.AppSettings[p_Setting];
			StartPage = m_Client.GetStringAsync(m_Site).Result;
			// Takes the first form action of the form "?a=Word"; later posts to the lookup go to
			// the site address plus that query.
			Lookup = Regex.Match(StartPage, "action=\"(\\?a=\\w+)").Groups[1].Value;
		}

		public string Post(string p_Path, params string[] p_Fields)
		{
			List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
			// Fields come as name, value pairs, so Post(path, "ev", "OnAddClass") sends
			// ev=OnAddClass. An odd count throws on the missing value, and no fields posts an
			// empty form.
			for (int i = 0; i < p_Fields.Length; i += 2)
				fields.Add(new KeyValuePair<string, string>(p_Fields[i], p_Fields[i + 1]));
			return m_Client.PostAsync(m_Site + p_Path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
		}

		/// <summary> Opens the modal window that the page opens: its address, and its first page in p_Page. </summary>
		public string Window(string p_Html, out string p_Page)
		{
			// The leading slash is left out of the capture because the path is appended to the
			// site address.
			string path = Regex.Match(p_Html, "iframe src=\"/([^\"]+)").Groups[1].Value;
			p_Page = m_Client.GetStringAsync(m_Site + path).Result;
			return path;
		}

		/// <summary> Posts the fields and the event in the Account Class window of the lookup's event; the lookup's page after it closes. </summary>
		public string InClassWindow(string p_Event, params string[] p_Fields)
		{
			string window = Window(Post(Lookup, "ev", p_Event), out _);
			// A successful save replies with script that resubmits the parent page.
			Assert.Contains("parent.document.forms[0].submit()", Post(window, p_Fields));
			// Reposts the lookup with only effective classes checked, so the reply lists the
			// refreshed table.
			return Post(Lookup, "SearchCheck_ckEffectiveOnly", "on");
		}

		public string AddClass(string p_Code, string p_EffectiveDate = "2020-01-01", string p_ExpireDate = "")
		{
			return InClassWindow("OnAddClass", "ebCode", p_Code, "ebDescription", "Desc " + p_Code, "ebEffectiveDate", p_EffectiveDate, "ebExpireDate", p_ExpireDate, "ev", "OnSaveClassCode");
		}
	}

	public class SiteTests
	{
		/// <summary>
		/// Ticks make each run's codes unique, so duplicate checks and prefix searches only see
		/// rows from this run.
		/// </summary>
		private static readonly string m_Tag = "W" + DateTime.Now.Ticks;
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets a fresh session.
		/// </summary>
		private readonly Browser m_Browser = new Browser();

		/// <summary>
		/// Seeds a current, a future and an expired class. The shared "S" prefix lets one search
		/// match only the last two.
		/// </summary>
		static SiteTests()
		{
			Browser browser = new Browser();
			browser.AddClass(m_Tag + "Now");
			browser.AddClass(m_Tag + "SFuture", "2999-01-01");
			browser.AddClass(m_Tag + "SExpired", "2020-01-01", "2020-12-31");
		}

		[Fact]
		public void StartListsEffectiveClasses()
		{
			Assert.Contains("name=\"SearchCheck_ckEffectiveOnly\" checked", m_Browser.StartPage);
			// The trailing "<" requires the code to end a cell's text.
			Assert.Contains(m_Tag + "Now<", m_Browser.StartPage);
			Assert.DoesNotContain(m_Tag + "SFuture", m_Browser.StartPage);
			Assert.DoesNotContain(m_Tag + "SExpired", m_Browser.StartPage);
		}

		[Fact]
		public void SearchByCodeDescriptionAndEffective()
		{
			// The checkbox is not sent, so the search also returns classes that are not in effect:
			// SFuture and SExpired give two edit links.
			string all = m_Browser.Post(m_Browser.Lookup, "SearchEdit_ebClassCode", m_Tag + "S", "ev", "PerformSearch");
			Assert.Equal(2, Regex.Matches(all, "OnEditClass\\|").Count);
			// "c " plus the tag plus "SFu" only occurs within "Desc " plus the tag plus "SFuture",
			// so the description search matches inside the text.
			string one = m_Browser.Post(m_Browser.Lookup, "SearchEdit_ebDescription", "c " + m_Tag + "SFu", "ev", "PerformSearch");
			Assert.Single(Regex.Matches(one, "OnEditClass\\|"));
		}

		[Fact]
		public void AddSavesAndRefusesDuplicate()
		{
			Assert.Contains(m_Tag + "Add<", m_Browser.AddClass(m_Tag + "Add"));
			string window = m_Browser.Window(m_Browser.Post(m_Browser.Lookup, "ev", "OnAddClass"), out _);
			Assert.Contains("already exists", m_Browser.Post(window, "ebCode", m_Tag + "Add", "ev", "OnSaveClassCode"));
			Assert.Contains("<span class=\"error\">&#39;abc&#39; is not a valid value.", m_Browser.Post(window, "ebCode", m_Tag + "Bad", "ebEffectiveDate", "abc", "ev", "OnSaveClassCode"));
			Assert.True(new Class { Code = m_Tag + "Bad" }.LoadByKey().IsNoDataFound);
		}

		[Fact]
		public void EditLoadsAndUpdates()
		{
			string window = m_Browser.Window(m_Browser.Post(m_Browser.Lookup, "ev", "OnEditClass|" + m_Tag + "Now"), out string page);
			Assert.Contains("name=\"ebCode\" value=\"" + m_Tag + "Now\" disabled", page);
			Assert.Contains("value=\"Desc " + m_Tag + "Now\"", page);
			Assert.Contains("parent.document", m_Browser.Post(window, "ebDescription", "Changed " + m_Tag, "ev", "OnSaveClassCode"));
			Assert.Contains(">Changed " + m_Tag + "<", m_Browser.Post(m_Browser.Lookup, "SearchCheck_ckEffectiveOnly", "on"));
		}

		[Fact]
		public void DeleteRefusedWhileUsed()
		{
			// The code contains the same "|" that separates an event from its argument, and the
			// whole code must still reach the handler.
			string code = m_Tag + "Del|1";
			m_Browser.AddClass(code);
			// The Account row refers to the class, so deleting it is refused until the row is
			// removed.
			Database.Execute("INSERT INTO Account VALUES (@p0, @p0)", code);
			string refused = m_Browser.Post(m_Browser.Lookup, "ev", "OnDeleteClassCode|" + code);
			Assert.Contains("cannot be deleted", refused);
			Assert.Contains(code + "<", refused);
			Database.Execute("DELETE FROM Account WHERE Code = @p0", code);
			Assert.DoesNotContain(code + "<", m_Browser.Post(m_Browser.Lookup, "ev", "OnDeleteClassCode|" + code));
		}

		[Fact]
		public void CloseSavesNothing()
		{
			Assert.DoesNotContain(m_Tag + "Closed", m_Browser.InClassWindow("OnAddClass", "ebCode", m_Tag + "Closed", "ev", "OnCloseWindow"));
		}

		[Fact]
		public void SaveDisabledWithoutRights()
		{
			Browser browser = new Browser("SiteWithoutRights");
			string window = browser.Window(browser.Post(browser.Lookup, "ev", "OnAddClass"), out string add);
			// "X" only serves to open the edit window for its markup.
			browser.Window(browser.Post(browser.Lookup, "ev", "OnEditClass|X"), out string edit);
			Assert.Contains("\"OnSaveClassCode\" disabled", add);
			Assert.Contains("\"OnSaveClassCode\" disabled", edit);
			Assert.DoesNotContain("parent.document", browser.Post(window, "ebCode", m_Tag + "NoRights", "ev", "OnSaveClassCode"));
			m_Browser.Window(m_Browser.Post(m_Browser.Lookup, "ev", "OnAddClass"), out string allowed);
			Assert.Contains("\"OnSaveClassCode\">", allowed);
		}

		[Fact]
		public void ChosenFormulaIsSaved()
		{
			string window = m_Browser.Window(m_Browser.Post(m_Browser.Lookup, "ev", "OnAddClass"), out _);
			// The code is posted together with the popup event so the window keeps it for the
			// later save.
			string popup = m_Browser.Window(m_Browser.Post(window, "ebCode", m_Tag + "Pick", "ev", "OnDueDateFormulaPopup"), out string formulas);
			Assert.Contains("End Of Next Month", formulas);
			Assert.DoesNotContain("Due Date Plus", formulas);
			Assert.Contains("parent.document", m_Browser.Post(popup, "ev", "OnSelectFormula|3"));
			// An empty post re-renders the window, now showing the chosen formula's name.
			Assert.Contains("value=\"End Of Next Month\"", m_Browser.Post(window));
			m_Browser.Post(window, "ev", "OnSaveClassCode");
			Class saved = new Class { Code = m_Tag + "Pick" };
			saved.LoadByKey().Assert();
			Assert.Equal(3, saved.DueDateFormula.HandlerKey);
		}

		[Fact]
		public void TypedFormulaNameIsLookedUp()
		{
			string window = m_Browser.Window(m_Browser.Post(m_Browser.Lookup, "ev", "OnAddClass"), out _);
			// An unknown name is refused with an error, and the class is not saved.
			string refused = m_Browser.Post(window, "ebCode", m_Tag + "Type", "ebDelinquentDateFormula", "Nope", "ev", "OnSaveClassCode");
			Assert.Contains("value=\"Nope\"><span class=\"error\">No formula is named", refused);
			Class saved = new Class { Code = m_Tag + "Type" };
			Assert.True(saved.LoadByKey().IsNoDataFound);
			// The name resolves to handler key 5. Formulas that the due date popup leaves out are
			// accepted here.
			m_Browser.Post(window, "ebDelinquentDateFormula", "Due Date Plus 30 Days", "ev", "OnSaveClassCode");
			saved.LoadByKey().Assert();
			Assert.Equal(5, saved.DelinquentDateFormula.HandlerKey);
		}
	}
}
