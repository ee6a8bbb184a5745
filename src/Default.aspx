<%@ Page Inherits="Welririx.UI.Web.Controls.Page" %>
