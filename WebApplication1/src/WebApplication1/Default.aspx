<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebApplication1._Default" %>
<%@ Register Assembly="PelmevanHide.GTP" Namespace="PelmevanHide.GTP.WEB" TagPrefix="gtp" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Gantt</title></head>
<body>
    <form id="MainForm" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Button ID="ButtonAddRoot" runat="server" Text="Add activity" OnClick="ButtonAddRoot_Click" />
                <asp:Button ID="ButtonAddSub" runat="server" Text="Add sub-activity" OnClick="ButtonAddSub_Click" />
                <asp:Button ID="ButtonAddWork" runat="server" Text="Add work item" OnClick="ButtonAddWork_Click" />
                <asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
                <gtp:Gantt_ASP ID="Gantt_ASP1" runat="server" OnClientSideChangesApplied="Gantt_ASP1_OnClientSideChangesApplied" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
