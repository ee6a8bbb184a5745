<%@ Control Inherits="Welririx.Billing.LookupAccountClass" %>
<h1>Account Classes</h1>
Code <w:EditBox ID="SearchEdit_ebClassCode" runat="server" />
Description <w:EditBox ID="SearchEdit_ebDescription" runat="server" />
<label><w:CheckBox ID="SearchCheck_ckEffectiveOnly" runat="server" /> Effective only</label>
<w:Button Event="PerformSearch" Text="Search" runat="server" />
<w:Button Event="OnAddClass" Text="Add" runat="server" />
<w:Grid ID="grdClass" Table="Class" Columns="Code,Description,EffectiveDate,ExpireDate" EditEvent="OnEditClass" DeleteEvent="OnDeleteClassCode" runat="server" />
