<%@ Page Language="C#" %>
<%@ Register TagPrefix="rn" Namespace="RenlaNix" Assembly="RenlaNix" %>
<%@ Register TagPrefix="zone" Namespace="RenlaNix.Example" Assembly="RenlaNix.Example" %>
<html>
<head><title>RenlaNix example</title></head>
<body>
<form runat="server">
<zone:PartZone runat="server">
    <rn:BravaTra runat="server" ID="SalesGraph" Title="Sales" ListName="Sales" ActField="Amount"
        RangeValues="100,150,200" CmpField="Target" Caption="Sales: {actual} of {reference}" />
</zone:PartZone>
</form>
</body>
</html>
