namespace Welririx.Billing
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Linq;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Events;
	
	/// <summary>
	/// Summary description for ManageAccountClass.
	/// </summary>
    public class ManageAccountClass : Welririx.UI.Web.Controls.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			this.InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
	public class ManageAccountClassApplet : Welririx.UI.Web.ChildVisualApplet
	{
		#region Private Constants

		/// <summary> Class Object </summary> 
		private const string m_CLASSObj							= "Class";
		/// <summary> clas Moniker Name </summary>
		private const string m_CLASS_Moniker						= "Welririx.Billing.Class";

        private const string _formulaMoniker = "Welririx.Billing.BillType";

		/// <summary>
		/// Constant for Page width .
		/// </summary>
		private const int m_WIDTH_ClassCodePage					= 500;
		/// <summary>
		/// Constant for Page height.
		/// </summary>
		private const int m_HEIGHT_ClassCodePage				= 350;
		/// <summary>
		/// represents "Add Mode" flag.
		/// </summary>
		private const string m_ADDMode							= "Add";
		/// <summary>
		/// represents "Edit Mode" flag.
		/// </summary>
		private const string m_EDITMode							= "Edit";
		
        #endregion
		private IClass _accountClass;
		protected override string PageUrl
		{
			// The popup page is resolved relative to PagePath.
			get { return this.PagePath + "/" + m_POPUPToDisplay; }
		}
	
		#region Public Properties
		
		/// <summary>
		/// Gets and Sets the AccountClass object
		/// </summary>
		public IClass AccountClass
		{
			get
			{
				// The class is fetched from CompList on first use and cached. A null lookup is not
				// cached, so the next get tries again. AddClassCode and EditClassCode read
				// CompList directly rather than this property.
				if( _accountClass == null )
				{
					_accountClass = (IClass)this.CompList.GetByID(m_CLASSObj);
				}
				return _accountClass;
			}
			set {_accountClass = value;}
		}

		#endregion

		private string m_POPUPToDisplay = "ManageAccountClass.aspx";
		/// <summary>
		/// Constructor
		/// </summary>
		public ManageAccountClassApplet()
		{
	
		}

		/// <summary>
		/// set the Default values on the Class business object.
		/// </summary>
		/// <returns></returns>
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;
			result += base.SetDefaultValues();
			if(result.IsSuccess)
			{
				// The new class is registered under m_CLASSObj, the key that every later lookup on
				// this applet uses. Nothing is added when the base defaults fail.
				IClass AccountClass = (IClass) Welririx.Core.ServerApplication.NewComponent(m_CLASS_Moniker,null, this.CurrentUser);
				if(AccountClass!= null)
				{
					this.CompList.Add(AccountClass , m_CLASSObj);
				}
			}
			return result;
		}
	
		/// <summary>
		/// Cleanup state
		/// </summary>
		protected override void CleanUpStateSettings()
		{
            // Clears the two keys that InitView writes, so the next opening does not inherit the
            // previous mode or code.
            this.ClearStateValue("ClassCode");
            this.ClearStateValue("Mode");            
			base.CleanUpStateSettings();
		}

		/// <summary>
		/// InitView method for Edit mode.
		/// </summary>
		/// <param name="p_objClassCode">class code</param>
		/// <returns>Result</returns>
		public override Result InitView(object p_objClassCode)
		{
			Result res = Result.Success;

			// Mode and code are saved only after the modal window opens successfully.
			res += base.OpenModalWindow(this.PageUrl, m_WIDTH_ClassCodePage, m_HEIGHT_ClassCodePage, "Account Class");
			if(res.IsSuccess)
			{
				// If null object, add mode
				if(p_objClassCode == null)
				{
					this.SaveStateValue("Mode", m_ADDMode);
				}
				// Else it is edit mode
				else
				{
					this.SaveStateValue("ClassCode", Converter.CastToString(p_objClassCode));
					this.SaveStateValue("Mode", m_EDITMode);
				}
			}

			return res;
		}

		/// <summary>
		/// InitView method for Add mode.
		/// </summary>
		/// <returns>Result</returns>
		public override Result InitView()
		{
			Result res = Result.Success;

			res += base.OpenModalWindow(this.PageUrl, m_WIDTH_ClassCodePage, m_HEIGHT_ClassCodePage, "Account Class");
			if(res.IsSuccess)
			{
				this.SaveStateValue("Mode", m_ADDMode);
			}

			return res;
		}

		/// <summary>
		/// Do intial load of the applet page.
		/// </summary>
		/// <returns></returns>
		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			result += base.InitialLoad();
			if(result.IsSuccess)
			{
				// GetSessionValue turns missing state into NullDefault.StringDefault, so Equals
				// below is never called on null.
				string strClassCode = GetSessionValue(this.GetStateValue("ClassCode"));
				string strMode = GetSessionValue(this.GetStateValue("Mode"));
				//If Edit mode, open in Edit Mode
				if(strMode.Equals(m_EDITMode) && strClassCode != Welririx.Core.Business.NullDefault.StringDefault)
				{
					result += OpenPopUpinEditMode(strClassCode);
					if((result.IsSuccess == true) && !this.CurrentUser.HasAccess(8428))
						result += EnableDisableNavigationButton("NavBarClass", "btnSave", true);
				}
				else if((result.IsSuccess == true) && !this.CurrentUser.HasAccess(8427))
				{				
					result += EnableDisableNavigationButton("NavBarClass", "btnSave", true);
				}
			}
			return result;
		}

		/// <summary>
		/// Event Handler to Close Modal window.
		/// </summary>
		/// <returns></returns>
		public Result OnCloseWindow()
		{
			Result result = Result.Success;
			result += base.CloseModalView();
			return result;
		}

		#region SaveClassCode

		/// <summary>
		/// Call Add Method or modify method to Save Class Code.
		/// </summary>
		/// <returns></returns>
		public Result OnSaveClassCode()
		{
			Result result = Result.Success;

            // When validation fails, nothing is saved and Success is still returned; the message
            // reaches the user through the validation command instead.
            if (ValidateFormulaValues())
            {

                string mode = GetSessionValue(this.GetStateValue("Mode"));

                // Any mode other than "Add", including a missing one, goes to EditClassCode.
                result += (mode.Equals(m_ADDMode) ? AddClassCode() : EditClassCode());
            }			
			return result;
		}

        private bool ValidateFormulaValues()
        {
            // Load the full handler for the selected Formula
            // if it exists
            // SetInvalid if the handler has no data.
          
            // Update the Handler with the data from the DB.
            if (IsHandlerNullRec(AccountClass.DueDateFormula) == false)
            {
                IEventHandler newH = GetLoadedHandler(AccountClass.DueDateFormula, "DueDateFormula");
                if (newH != null)
                    AccountClass.DueDateFormula = newH;
                else
                {
                    string errMsg = LoadLocalString("InvalidFormula", AccountClass.DueDateFormula.HandlerDisplayName);
                    Page.AddCommand(new CmdSetValidationMsg("ebDueDateFormula", errMsg)).Assert();
                    return false;
                }

            }

            if (IsHandlerNullRec(AccountClass.DelinquentDateFormula) == false)
            {
                IEventHandler newH = GetLoadedHandler(AccountClass.DelinquentDateFormula, "DelinquentDateFormula");
                if (newH != null)
                    AccountClass.DelinquentDateFormula = newH;
                else
                {
                    string errMsg = LoadLocalString("InvalidFormula", AccountClass.DelinquentDateFormula.HandlerDisplayName);
                    Page.AddCommand(new CmdSetValidationMsg("ebDelinquentDateFormula", errMsg)).Assert();
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Inspects the passed handler to determine if it is a true "Null Rec"
        /// if it is, then the handler's data are cleared out (set back to default/empty)
        /// and the call returns true.  If the call returns false, then the handler is
        /// "loaded".
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        private bool IsHandlerNullRec(IEventHandler handler)
        {
            // A blank or whitespace-only display name counts as no formula. The handler is cleared
            // here as a side effect, so this call changes the handler as well as testing it.
            if (handler.HandlerDisplayName.Trim() == string.Empty)
            {
                handler.Clear().Assert();
                return true;
            }

            return false;
        }
        /// <summary>
        /// Gets the EventHandler IComponent that was selected
        /// from a formula lookup based on the handler name to
        /// return full event handler information.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="handlerName"></param>
        /// <returns></returns>
        private IEventHandler GetLoadedHandler(IEventHandler handler, string handlerName)
        {
            // A match needs the "BillType" business object, the event name and the display name.
            // If several rows match, the first wins; if none match, null is returned and the
            // caller reports an invalid formula.
            IEventHandlerCollection handlers = ServerApplication.NewComponent<IEventHandlerCollection>();
            DBOperativeCollection c = new DBOperativeCollection();
            c.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.BusinessObjectName", ComparisonOperator.EQUALS, "BillType"));
            // handlerName must equal the event name passed to the formula popup ("DueDateFormula"
            // or "DelinquentDateFormula"), or no handler will be found.
            c.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.Name", ComparisonOperator.EQUALS, handlerName));
            c.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerDisplayName", ComparisonOperator.EQUALS, handler.HandlerDisplayName));
            handlers.Load(c);
            return handlers.Cast<IEventHandler>().FirstOrDefault();
        }

        /// <summary>
		/// Event Handler to when Formula Selection lookup is clicked.
		/// </summary>
		public Result OnDueDateFormulaPopup( )
		{				
            // The event name and the business object name passed here are what GetLoadedHandler
            // later matches on, so they must stay in step with it.
            return this.CallChildApplet(
                    "Welririx.EventMaintenance.FormulaPopupApplet",
                    new EventDelegate(OnDueDateFormulaPopupClosed),  // callback event - when lookup routine is closed this event is called.
                    new object[]
                        { true,
                            _formulaMoniker,                // Business object name
                            "DueDateFormula",               // unique eventname
                            -1,                             // unique currentID - this must be set if the event name above is shared by other components.
                            "Due Date Formula Popup",           // popup title
                            0,   
                            0,
                            0}
                        );	
		}

        /// <summary>
        /// Event Handler to when Grid is clicked.
        /// </summary>
        // Update event handler on Bus obj.
        // Load Event handler type and handler name is set
        // Load handler name

        // set the value returned to the business object.
        public Result OnDueDateFormulaPopupClosed(params object[] p_SelectedRecord)
        {
            Result res = Result.Success;

            // Only a two-element result is acted on; any other count leaves the class untouched
            // and returns Success. The first element must be a boxed int, or the cast throws.
            if (p_SelectedRecord.Length == 2)
            {
                // Move key value to bus ojb
                int nHdlrKey = (int)p_SelectedRecord[0];

                IClass accountClass = this.CompList.GetByID(m_CLASSObj) as IClass;

                if (accountClass != null)
                {

                    // Keys of 1 or less are ignored, so the formula keeps its previous value.
                    if (nHdlrKey > 1)
                    {
                        accountClass.DueDateFormula.HandlerKey = nHdlrKey;
                        res += accountClass.DueDateFormula.LoadByKey(); // fill out the name, type and set state to read-only
                    }
                }
            }
                return res;
            }

        /// <summary>
        /// Event Handler to when Formula Selection lookup is clicked.
        /// </summary>
        public Result OnDelinquentDateFormulaPopup()
        {
            // The event name here must match the handlerName used for the delinquent date formula
            // in ValidateFormulaValues.
            return this.CallChildApplet(
                  "Welririx.EventMaintenance.FormulaPopupApplet",
                  new EventDelegate(OnDelinquentDateFormulaPopupClosed),  // callback event - when lookup routine is closed this event is called.
                  new object[]
                        { true,
                            _formulaMoniker,                // Business object name
                            "DelinquentDateFormula",        // unique eventname
                            -1,                             // unique currentID - this must be set if the event name above is shared by other components.
                            "Delinquent Date Formula Popup",// popup title
                            0,   
                            0,
                            0}
                        );	
        }

        /// <summary>
        /// Event Handler to when Grid is clicked.
        /// </summary>
        // Update event handler on Bus obj.
        // Load Event handler type and handler name is set
        // Load handler name

        // set the value returned to the business object.
        public Result OnDelinquentDateFormulaPopupClosed(params object[] p_SelectedRecord)
        {
            Result res = Result.Success;

            if (p_SelectedRecord.Length == 2)
            {
                // Move key value to bus ojb
                int nHdlrKey = (int)p_SelectedRecord[0];

                IClass accountClass = this.CompList.GetByID(m_CLASSObj) as IClass;

                if (accountClass != null)
                {

                    // Keys of 1 or less are ignored, as in the due date callback.
                    if (nHdlrKey > 1)
                    {
                        accountClass.DelinquentDateFormula.HandlerKey = nHdlrKey;
                        res += accountClass.DelinquentDateFormula.LoadByKey(); // fill out the name, type and set state to read-only
                    }
                }
            }
            return res;
            }

        /// <summary>
        /// Get the session value. Return string if the session is null.
        /// </summary>
        private string GetSessionValue(object p_Value)
        {
            // A null input returns NullDefault.StringDefault rather than null.
            string sValue = Welririx.Core.Business.NullDefault.StringDefault;
            if(p_Value != null)
            {
                sValue	= Converter.CastToString(p_Value);
            }
            return sValue;
        }

        /// <summary>
        /// Add Class Code.
        /// </summary>
        /// <returns>result</returns>
        private Result AddClassCode()
        {
            Result result = Result.Success;
            IClass AccountClass = (IClass)this.CompList.GetByID(m_CLASSObj);
            // Add if the AccountClass has data
            if(AccountClass != null)
            {
                // The duplicate check loads a separate instance with the same code, so the object
                // being saved is not overwritten by database values. A missing row counts as
                // success with IsNoDataFound set, and only that case reaches Add.
                IClass newAccountClass = (IClass) Welririx.Core.ServerApplication.NewComponent(m_CLASS_Moniker, null, this.CurrentUser);
                if(newAccountClass != null)
                {
                    newAccountClass.Code = AccountClass.Code;
                    result = newAccountClass.LoadByKey();  
                }
                else
                {
                    result += new Result(this,    
                        ResultCodesApplet.NULLComponent,
                        ResultSeverity.Error,"NULL Class component in AddClassCode().");
                }
                // check for existing record
                if(result.IsSuccess)
                {
                    // If the account class code does not exist, add the record into DB
                    if(result.IsNoDataFound)
                    {
                        result += AccountClass.Add();
                        if(result.IsSuccess)
                        {
                            // The modal closes only after a successful add; on a duplicate or an
                            // error it stays open.
                            result += base.CloseModalView();
                        }
                    }
                    else
                    {
                        // An existing code is reported to the user and nothing is written.
                        result += DisplayMessage("DuplicateRecord");
                    }	
                }
                else
                {
                    result += new Result(this,    
                        ResultCodesApplet.FAILEDLoad,
                        ResultSeverity.Error,"FAILED to load data in AddClassCode().");
                }			
            }
            else
            {
                result += new Result(this,    
                    ResultCodesApplet.NULLCompList,
                    ResultSeverity.Error,"NULL class component in CompList in AddClassCode().");
            }
            return result;
        }
        #endregion

        #region EditClassCode
        /// <summary>
        /// Edit the Class Code.
        /// </summary>
        /// <returns></returns>
        private Result EditClassCode()
        {
            Result result = Result.Success;
            IClass AccountClass = (IClass)this.CompList.GetByID(m_CLASSObj);
            if(AccountClass != null)
            {
                result += AccountClass.Update();
                if(result.IsSuccess)
                {
                    // The modal closes only after a successful update; on failure it stays open.
                    result += base.CloseModalView();
                }
                else
                {
                    if(result.Code == 2018)
                    {				
                        result += new Result(this,    
                            500L,
                            ResultSeverity.Error,"Update Fails in EditClassCode().");
                    }
                }
            }
            else
            {
                result += new Result(this,    
                    ResultCodesApplet.NULLCompList,
                    ResultSeverity.Error,"NULL Class component in CompList in EditClassCode().");
            }
            return result;
        }
        #endregion
        
        #region OpenPopUpinEditMode
        /// <summary>
        /// Open Pop-Up in Edit mode.
        /// </summary>
        /// <param name="p_strClassCode"></param>
        /// <returns></returns>
        private Result OpenPopUpinEditMode(string p_strClassCode)
        {
            Result result = Result.Success;
            Result resLoad = Result.Success;
            
            IClass AccountClass = (IClass)this.CompList.GetByID(m_CLASSObj);
            if(AccountClass != null)
            {
                if(p_strClassCode != Welririx.Core.Business.NullDefault.StringDefault)
                {
                    AccountClass.Code = p_strClassCode;
                    resLoad	= AccountClass.LoadByKey();
                    result += resLoad;
                    // Disable Edit box for Account Class code.					
                    if(result.IsSuccess && !resLoad.IsNoDataFound)
                    {	
                        result += base.EnableControl("ebCode", false);
                    }
                }
            }
            else
            {
                result += new Result(this,    
                    ResultCodesApplet.NULLCompList,
                    ResultSeverity.Error,"NULL Class Code component in CompList in OpenPopUpinEditMode().");
            }
            return result;
        }
        #endregion
        
        #region EnableDisableNavigationButton
        /// <summary>
        /// Disable the Add button.
        /// </summary>
        /// <returns></returns>
        private Result EnableDisableNavigationButton(string strNavbar, string strBtnName, bool bDisable)
        {
            Result result = Result.Success;
            // Passing true disables the button.
            result += this.Page.AddCommand(new CmdSetInternalButtonDisabled(strBtnName, bDisable));
            return result;
        }
        #endregion

        #region GetFormControlValue
        /// <summary>
		/// Get boolean value for FormContrtol.
		/// </summary>
		/// <param name="p_strControlName"></param>
		/// <param name="p_bControlValue"></param>
		/// <returns></returns>
		private Result GetFormControlValue(string p_strControlName ,ref bool p_bControlValue)
		{
			Result res = Result.Success;
			object objControlValue = GetControlValue(this.GetDecoratedName(p_strControlName));
			// A null or empty control value leaves the caller's bool unchanged.
			if(objControlValue != null && Converter.CastToString(objControlValue).Length > 0)
			{
				p_bControlValue = Converter.StringToBoolean(Converter.CastToString(objControlValue));
			}
			return res;
		}
		#endregion
		
		#region DisplayMessage
		/// <summary>
		/// Display Message.
		/// </summary>
		/// <param name="p_sMessageID"></param>
		/// <returns></returns>
		private Result DisplayMessage(string p_sMessageID)
		{
			Result result = Result.Success;
			string sMessage = Welririx.Core.Business.NullDefault.StringDefault;
			sMessage = LoadLocalString(p_sMessageID);
			if(result.IsSuccess)
			{
				string sTitle = "Class Code";
				result += VisualApplet.OpenMessageBox(sTitle, sMessage, this.Page);
			}
			else
			{
				result += new Result(this,    
					ResultCodesApplet.FAILEDOperation,
					ResultSeverity.Error,"Unable to read resource file in DisplayMessage().");
			}
			return result;			
		}
		#endregion
		
        #region ResultCodes
		// internal result codes
		public struct ResultCodesApplet
		{
            public const long NULLCompList = 0;
            public const long NULLComponent = 1;
            public const long NOTFOUNDControl = 2;
			public const long FAILEDLoad = 3;
			public static long FAILEDOperation = 4;
		}
        #endregion
    }
}
