<%@ Page Inherits="Welririx.UI.Web.Controls.Page" %>
<w:Grid ID="grdFormula" Table="EventHandler" Columns="HandlerKey,HandlerDisplayName" EditEvent="OnSelectFormula" EditText="Choose" runat="server" />
