<%@ Page Language="C#" AutoEventWireup="true" Inherits="ZENTENOR.SentimentAnalysis" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>ZENTENOR sentiment analysis</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Sentiment search</h1>
        <p><asp:Label ID="Label5" runat="server" Text="Id" AssociatedControlID="tbCompanyId" />
            <asp:TextBox ID="tbCompanyId" runat="server" /></p>
        <p><asp:Label ID="Label1" runat="server" Text="Company" AssociatedControlID="tbCompanyName" />
            <asp:TextBox ID="tbCompanyName" runat="server" /></p>
        <p><asp:Label ID="Label2" runat="server" Text="E-mail" AssociatedControlID="tbEmail" />
            <asp:TextBox ID="tbEmail" runat="server" /></p>
        <p><asp:Label ID="Label3" runat="server" Text="Keyword" AssociatedControlID="tbKeyword" />
            <asp:TextBox ID="tbKeyword" runat="server" /></p>
        <p><asp:Label ID="Label6" runat="server" Text="Classifier" AssociatedControlID="ddClassifier" />
            <asp:DropDownList ID="ddClassifier" runat="server">
                <asp:ListItem Value="1" Text="Naive Bayes" />
                <asp:ListItem Value="2" Text="SVM" />
                <asp:ListItem Value="3" Text="Simple" />
            </asp:DropDownList></p>
        <p><asp:Label ID="Label4" runat="server" Text="Tweet limit" AssociatedControlID="ddLimit" />
            <asp:DropDownList ID="ddLimit" runat="server">
                <asp:ListItem Value="3" />
                <asp:ListItem Value="10" />
                <asp:ListItem Value="100" Selected="True" />
                <asp:ListItem Value="1000" />
            </asp:DropDownList></p>
        <asp:HiddenField ID="companyid" runat="server" Value="0" />
        <asp:Button ID="tbRegister" runat="server" Text="Register" OnClick="tbRegister_Click" />
        <asp:Button ID="tbReset" runat="server" Text="Reset" OnClick="tbReset_Click" />
        <asp:Button ID="tbReport" runat="server" Text="Report" OnClick="tbReport_Click" />
    </form>
</body>
</html>
