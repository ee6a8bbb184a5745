/*
 * Pairs a web user control, which only wires its Load handler, with a search applet that lists
 * account class codes and lets the user add, edit or delete them. The InitView overloads seed
 * applet state with a class code and an effective-only flag, and InitialLoad copies that state
 * into the search check box and code edit box before handing over to the base load. PerformSearch
 * turns the on-screen filters into a collection of conditions on the Billing Class data. Add and
 * edit open a child applet whose close callback re-runs the search, while delete takes the first
 * deleted key from the grid state, loads that record by code, deletes it and refreshes.
 */
namespace Welririx.Billing
{
	using System;
	using Welririx.Core;
	using Welririx.Core.Data;
	using Welririx.Search;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;

	public class LookupAccountClass : System.Web.UI.UserControl
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// InitializeComponent runs during Init so that Page_Load is attached before the page
		/// reaches its Load phase.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			this.InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
	public class LookupAccountClassApplet : SearchApplet
	{
		const string m_PAGEURL = "/LookupAccountClass.ascx";
		const string m_DEFAULTGridName = "grdClass";
		const string m_STATE_ClassCode = "ClassCode";
		/// <summary>
		/// Holds the effective-only flag as a bool, which InitialLoad casts back when it reads it.
		/// </summary>
		const string m_STATE_ClassCodeEffectiveOnly = "ClassCodeNullEffectiveDate";
		const string m_CLASSCODEAPPLET = "Welririx.Billing.ManageAccountClassApplet";
		const string m_CLASSCODEMONIKER = "Welririx.Billing.Class";
		protected override string PageUrl
		{
			get { return this.PagePath + m_PAGEURL; }
		}

		#region ResultCodes
		/// <summary>
		/// Numeric codes for the error Results this applet builds when a component, an operation or
		/// a load fails.
		/// </summary>
		public struct ResultCodesApplet
		{
			public static long NULLComponent = 0;
			public static long FAILEDOperation = 1;
			public static long FAILEDLOAD = 2;
		}
		#endregion


		public LookupAccountClassApplet()
		{

		}

		/// <summary>
		/// Both keys are cleared before the base cleanup, so a later InitView does not pick up an
		/// old code or flag.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			this.ClearStateValue(m_STATE_ClassCode);
			this.ClearStateValue(m_STATE_ClassCodeEffectiveOnly);
			base.CleanUpStateSettings();
		}
		/// <summary>
		/// Only a non-null code writes state, and then the flag is cast to bool, so a null or
		/// non-bool flag throws and the catch turns it into result 44109. The second argument to
		/// base.InitView is true only in that case; a null code writes no state and passes false.
		/// </summary>
		public Result InitView(object p_ClassCode, object p_EffectiveDateFlag)
		{
			Result res = Result.Success;
			try
			{
				this.DefaultTitle = "Account Class Code";
				if (p_ClassCode != null)
				{
					this.SaveStateValue(m_STATE_ClassCode, Converter.CastToString(p_ClassCode));
					this.SaveStateValue(m_STATE_ClassCodeEffectiveOnly, (bool)p_EffectiveDateFlag);
					res += base.InitView(true, true, this.PageUrl);
				}
				else
				{
					res += base.InitView(true, false, this.PageUrl);
				}

			}
			catch (Exception ex)
			{
				res = new Result(44109L, ResultSeverity.Error, ex.Message);
			}
			return res;
		}
		/// <summary>
		/// Turns effective-only on and stores NullDefault.StringDefault as the code before the base
		/// view is set up.
		/// </summary>
		public override Result InitView()
		{	
			Result res = Result.Success;
			this.SaveStateValue(m_STATE_ClassCodeEffectiveOnly, true);
			this.SaveStateValue(m_STATE_ClassCode, Welririx.Core.Business.NullDefault.StringDefault);
			res += base.InitView(true, true, this.PageUrl);
			return res;
		}
	
		/// <summary>
		/// Same as the parameterless overload, but stores the caller's code for InitialLoad to
		/// place in the edit box.
		/// </summary>
		public Result InitView(string sClassCode)
		{	
			Result res = Result.Success;
			this.SaveStateValue(m_STATE_ClassCodeEffectiveOnly, true);
			this.SaveStateValue(m_STATE_ClassCode, sClassCode);
			res += base.InitView(true, true, this.PageUrl);
			return res;
		}
		protected override Result InitialLoad()
		{
			Result res = Result.Success;
            CheckBox ckActiveOnly = (CheckBox)this.FindControl("SearchCheck_ckEffectiveOnly");

			// The check box is set only when both the stored flag and the control exist; otherwise
			// it keeps whatever state it already has.
			object ActiveOnly = this.GetStateValue(m_STATE_ClassCodeEffectiveOnly);
			if(ActiveOnly != null && ckActiveOnly != null)
			{
				bool bActiveOnly = (bool) ActiveOnly;
				if(bActiveOnly == true)
					ckActiveOnly.Checked = true;
				else
					ckActiveOnly.Checked = false;
			}

			object ClassCode = this.GetStateValue(m_STATE_ClassCode);
			string strClassCode = Welririx.Core.Business.NullDefault.StringDefault;
			// The edit box is filled only when a code was stored; with no stored code it is left
			// untouched.
			if (ClassCode != null)
			{
				strClassCode = Converter.CastToString(ClassCode);
				EditBox txClassCode = (EditBox)this.FindControl("SearchEdit_ebClassCode");
				if(txClassCode != null)
				{
					txClassCode.Text = strClassCode;						
				}
			}
			// Base calls Search.
			res += base.InitialLoad();
			return res;
		}
		protected override Result PerformSearch(DBOperativeCollection wheres, bool substitute)
		{
            Result res = Result.Success;       

			// Build SQL. 
            DBOperativeCollection searchColl = new DBOperativeCollection();
            DBOperativeCollection newColl = new DBOperativeCollection();
			string STR_BILL = "Billing";
			string STR_CLASS_DATATYPE = "Class";

			//Effective Date
			bool bEffectiveDate = (bool)this.GetControlValueContaining("SearchCheck_ckEffectiveOnly");
			if (bEffectiveDate)
			{
				// The two expire-date tests, on or after today or null, are grouped in a nested
				// collection built with AND and OR concatinators, kept apart from the
				// effective-date test of on or before today that follows.
				newColl.Add(new IDOperativeByCommonID(STR_BILL, STR_CLASS_DATATYPE +"."+ "ExpireDate", ComparisonOperator.GreaterThanEqualToField, DateTime.Today));
				newColl.Add(new IDOperativeByCommonID(STR_BILL, STR_CLASS_DATATYPE + "." +"ExpireDate", ComparisonOperator.IS, "null"));
                searchColl.Add(new IDOpNestCollection(newColl, Concatinator.AND, Concatinator.OR));
                searchColl.Add(new IDOperativeByCommonID(STR_BILL, STR_CLASS_DATATYPE + "." + "EffectiveDate", ComparisonOperator.LessThanEqualToField, DateTime.Today));

			}

			//Class Code
			string strClassCode = Converter.CastToString(this.GetControlValueContaining("SearchEdit_ebClassCode"));
			// An empty code adds no condition, so with every filter blank and effective-only off
			// the collection passed on is empty.
			if (strClassCode.Length > 0)
				searchColl.Add(new IDOperativeByCommonID(STR_BILL, STR_CLASS_DATATYPE +"."+ "Code", ComparisonOperator.Contains, strClassCode));

			//Description
			string strDescription = Converter.CastToString(this.GetControlValueContaining("SearchEdit_ebDescription"));
			if (strDescription.Length > 0)
				searchColl.Add(new IDOperativeByCommonID(STR_BILL, STR_CLASS_DATATYPE +"."+ "Description", ComparisonOperator.Contains, strDescription));

			// The base search is given only the collection built here, with substitute set to
			// false.
			res += base.PerformSearch(searchColl, false);
			return res;
		}

		#region AddClass
		/// <summary>
		/// Event Handler to dispatch the form to add/modify a Class Code.
		/// </summary>
		/// <returns></returns>
		public Result OnAddClass()
		{
            Result res = Result.Success;

			// Registering OnClassPopupClosed means the grid is searched again once the child form
			// closes; a null argument list opens the form without a code.
			res += base.CallChildApplet(m_CLASSCODEAPPLET, new EventDelegate(OnClassPopupClosed), null);			

            return res;
        }
		#endregion
		
		#region EditClass
		/// <summary>
		/// Event Handler to Edit Class Code.
		/// </summary>
		/// <returns></returns>
		public Result OnEditClass(object p_ClassCode)
		{
            Result res = Result.Success;

            // The code is passed as the only argument, so the child form opens on that class.
            res += base.CallChildApplet(m_CLASSCODEAPPLET, new EventDelegate(OnClassPopupClosed)
                , new object[] { p_ClassCode });           

			return res;
		}
		#endregion
		/// <summary>
		/// Event Handler for updating content of Grid
		/// </summary>
		/// <returns></returns>
		public Result OnClassPopupClosed(params object[] objval)
		{
			Result res = Result.Success;
			// Re-runs the search with the current on-screen filters so added or edited rows show
			// in the grid.
			res += base.PerformSearch();
			return res;
		}

		/// <summary>
		/// Trigger Delete Class Code Event.
		/// </summary>
		/// <returns></returns>
		public Result OnDeleteClassCode()
		{
			Result result = Result.Success;
			result += DeleteClassCode();
			return result;
		}

		/// <summary>
		/// Delete the Class Code from Database
		/// </summary>
		/// <returns></returns>
		private Result DeleteClassCode()
		{
			Result result = Result.Success;
			Result resLoad;
			// The component is created by moniker for the current user; a null result yields a
			// NULLComponent error.
			IClass AccountClass = (IClass) Welririx.Core.ServerApplication.NewComponent(m_CLASSCODEMONIKER, null, this.CurrentUser);
			string strClassCode = Welririx.Core.Business.NullDefault.StringDefault;

			if(AccountClass != null)
			{	
				// When the grid has no deleted keys the code stays at its default and nothing is
				// loaded or deleted.
				result += FindGridState(out strClassCode);
				if( result.IsSuccess && strClassCode != Welririx.Core.Business.NullDefault.StringDefault)
				{
					AccountClass.Code = strClassCode;
					// The load result is kept on its own so IsNoDataFound can be checked; a
					// missing record leads to the FAILEDLOAD error.
					resLoad = AccountClass.LoadByKey();
					result += resLoad;
					// DB operation
					if(result.IsSuccess && ! resLoad.IsNoDataFound)
					{
						result += AccountClass.Delete();
						if(!result.IsSuccess)
						{
							// For code 6012 the result is replaced by the outcome of
							// DisplayMessage, so if the box opens the failure is dropped and the
							// grid is searched again below.
							if(result.Code == 6012)
							{
								result = DisplayMessage("ConstraintViolation");
							}
						}
						if(result.IsSuccess)
						{
							// perform search again to refresh grid state
							result += PerformSearch();							
								
						}
						else
						{
							// Any other failed delete adds a FAILEDOperation error and skips the
							// refresh.
							result += new Result(this,    
								LookupAccountClassApplet.ResultCodesApplet.FAILEDOperation,
								ResultSeverity.Error,"Unable to delete record in DeleteClass().");
						}
					}
					else
					{
						result += new Result(this,    
							LookupAccountClassApplet.ResultCodesApplet.FAILEDLOAD,
							ResultSeverity.Error,"Unable to Load record From database in DeleteClass().");
					}
				}
			}
			else
			{
				result += new Result(this,    
					LookupAccountClassApplet.ResultCodesApplet.NULLComponent,
					ResultSeverity.Error,"Could not able To Create Object in DeleteClass().");
			}
			return result;
		}

		/// <summary>
		/// Find the Grid State
		/// </summary>
		/// <returns></returns>
		private Result FindGridState(out string p_sDeletedCode)			
		{
			Result result = Result.Success;
			p_sDeletedCode = Welririx.Core.Business.NullDefault.StringDefault;
			
			// The cast throws if the grid control yields a value that is not a GridState; only the
			// first deleted key is used.
			Welririx.UI.Web.Controls.GridState GridState = (GridState)GetControlValueContaining(m_DEFAULTGridName);
			if(GridState != null)
			{
				if(GridState.DeletedKeys.Count > 0)
				{
					p_sDeletedCode = Converter.CastToString(GridState.DeletedKeys[0]);
				}
			}
			else
			{
				result += new Result(this,    
					LookupAccountClassApplet.ResultCodesApplet.FAILEDOperation,
					ResultSeverity.Error,"Could not able To Load Grid State FindGridState().");
			}
			return result;		
		}
		/// <summary>
		/// Display Message in Message Box.
		/// </summary>
		/// <param name="p_sMessageID"></param>
		/// <returns></returns>
		private Result DisplayMessage(string p_sMessageID)
		{
			Result result = Result.Success;
			string strLocalString = p_sMessageID;
			// The message ID is passed by ref as the starting text; if loading the local string
			// fails, no box is shown and a FAILEDOperation error is added.
			result += Welririx.Core.ServerApplication.Strings.LoadLocalString(ref strLocalString,this,p_sMessageID);
			if(result.IsSuccess)
			{
				result += this.OpenMessageBox(strLocalString, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.Exclamation);
				if(!result.IsSuccess)
				{
					result += new Result(this,    
						LookupAccountClassApplet.ResultCodesApplet.FAILEDOperation,
						ResultSeverity.Error,"Display Message failed in DisplayMessage().");
				}
			}
			else
			{
				result += new Result(this,    
					LookupAccountClassApplet.ResultCodesApplet.FAILEDOperation,
					ResultSeverity.Error,"Unable to read resource file in DisplayMessage().");
			}
			return result;			
		}
	}
}
