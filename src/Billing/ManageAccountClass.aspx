<%@ Page Inherits="Welririx.Billing.ManageAccountClass" %>
<p>Code <w:EditBox ID="ebCode" Bind="Class.Code" runat="server" /></p>
<p>Description <w:EditBox ID="ebDescription" Bind="Class.Description" runat="server" /></p>
<p>Effective date <w:EditBox ID="ebEffectiveDate" Bind="Class.EffectiveDate" runat="server" /></p>
<p>Expire date <w:EditBox ID="ebExpireDate" Bind="Class.ExpireDate" runat="server" /></p>
<p>Due date formula <w:EditBox ID="ebDueDateFormula" Bind="Class.DueDateFormula.HandlerDisplayName" runat="server" />
<w:Button Event="OnDueDateFormulaPopup" Text="..." runat="server" /></p>
<p>Delinquent date formula <w:EditBox ID="ebDelinquentDateFormula" Bind="Class.DelinquentDateFormula.HandlerDisplayName" runat="server" />
<w:Button Event="OnDelinquentDateFormulaPopup" Text="..." runat="server" /></p>
<div id="NavBarClass"><w:Button ID="btnSave" Event="OnSaveClassCode" Text="Save" runat="server" />
<w:Button Event="OnCloseWindow" Text="Close" runat="server" /></div>
