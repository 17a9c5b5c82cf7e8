<%@ Page Language="C#" Async="true" Inherits="houtai.GameLogForPeople" %>
<!DOCTYPE html>
<html>
<head><title>Game log</title></head>
<body>
    <form id="form1" runat="server">
        <asp:HiddenField ID="hid_lang" runat="server" />
        <asp:HiddenField ID="parent" runat="server" />
        <asp:HiddenField ID="seqNo" runat="server" />
        <asp:HiddenField ID="language" runat="server" />
        <asp:HiddenField ID="userId" runat="server" />
        <asp:HiddenField ID="hide_gameModuleId" runat="server" />
        <asp:HiddenField ID="modeValue" runat="server" />
        <asp:Label ID="accountSecond" runat="server" />
        <asp:DropDownList ID="gameModule" runat="server" />
        <asp:TextBox ID="likeMode" runat="server" />
        <asp:TextBox ID="roundIdTb" runat="server" />
        <asp:TextBox ID="beginDate" runat="server" />
        <asp:TextBox ID="endDate" runat="server" />
    </form>
</body>
</html>
