<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FrmUpdateAcpMemo.aspx.cs" Inherits="UI.TalreNix.Web.FrmUpdateAcpMemo" %>
<!DOCTYPE html>
<html lang="zh-Hant">
<head>
    <meta charset="utf-8" />
    <title>補助單位摘要</title>
</head>
<body>
    <form id="form1" runat="server">
        批號：<asp:Label ID="lbCsmBatchNo" runat="server" /><br />
        補助單位摘要：<asp:TextBox ID="TBBatchAcpMemo" runat="server" /><br />
        <asp:Button ID="BtnSave" runat="server" Text="儲存" OnClick="BtnSave_Click" />
    </form>
</body>
</html>
