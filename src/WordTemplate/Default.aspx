<%@ Page Language="C#" AutoEventWireup="true" Inherits="_Default" %>
<form id="form1" runat="server"></form>
