<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="Subscriptions" Title="Subscriptions" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <script type="text/javascript">
        function confirmDeletion() {
            document.getElementById('<%= DeletionConfirmedID %>').value = confirm('Delete the selected subscriptions?');
            return true;
        }
    </script>
    <input type="hidden" id="deletionConfirmed" runat="server" value="false" />
    <input type="hidden" id="clientSideIsPostBack" runat="server" />
    <asp:Label ID="lblError" runat="server" ForeColor="Red" Visible="false" />

    <h3>My subscriptions</h3>
    <asp:ImageButton ID="btnEditUpper" runat="server" AlternateText="Edit" OnClick="btnEdit_Click" />
    <asp:ImageButton ID="btnCopyUpper" runat="server" AlternateText="Copy" OnClick="btnCopy_Click" />
    <asp:ImageButton ID="btnDeleteUpper" runat="server" AlternateText="Delete" OnClientClick="return confirmDeletion();" OnClick="btnDelete_Click" />
    <asp:GridView ID="grdMySubscriptions" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" EmptyDataText="No subscriptions.">
        <Columns>
            <asp:TemplateField><ItemTemplate><asp:CheckBox ID="chkSelect" runat="server" /></ItemTemplate></asp:TemplateField>
            <asp:BoundField DataField="ID" HeaderText="ID" />
            <asp:TemplateField HeaderText="Name"><ItemTemplate><%# TFSManager.GetSubscriptionTitle((string)Eval("Tag")) %></ItemTemplate></asp:TemplateField>
            <asp:BoundField DataField="ConditionString" HeaderText="Condition" />
            <asp:TemplateField HeaderText="Delivery"><ItemTemplate><%# Eval("DeliveryPreference.Type") %> <%# Eval("DeliveryPreference.Address") %></ItemTemplate></asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:Panel ID="AddSubscriptionControl" runat="server">
        <asp:LinkButton ID="btnAddCustom" runat="server" Text="Add a custom subscription" OnClick="AddCustomSubscription" />
        <asp:LinkButton ID="btnAddPreset" runat="server" Text="Add an e-mail alert" OnClick="AddPresetSubscription" />
    </asp:Panel>
    <asp:ImageButton ID="btnEdit" runat="server" AlternateText="Edit" OnClick="btnEdit_Click" />
    <asp:ImageButton ID="btnCopy" runat="server" AlternateText="Copy" OnClick="btnCopy_Click" />
    <asp:ImageButton ID="btnDelete" runat="server" AlternateText="Delete" OnClientClick="return confirmDeletion();" OnClick="btnDelete_Click" />

    <div id="divProjectSubscriptions" runat="server">
        <h3>Project subscriptions</h3>
        <asp:Panel ID="AddProjectSubscriptionControlUpper" runat="server">
            <asp:LinkButton ID="btnAddProjectCustomUpper" runat="server" Text="Add a custom project subscription" OnClick="AddProjectCustomSubscription" />
            <asp:LinkButton ID="btnAddProjectPresetUpper" runat="server" Text="Add a project subscription" OnClick="AddProjectPresetSubscription" />
        </asp:Panel>
        <asp:ImageButton ID="btnEditProjectUpper" runat="server" AlternateText="Edit" OnClick="btnEditProject_Click" />
        <asp:ImageButton ID="btnCopyProjectUpper" runat="server" AlternateText="Copy" OnClick="btnCopyProject_Click" />
        <asp:ImageButton ID="btnDeleteProjectUpper" runat="server" AlternateText="Delete" OnClientClick="return confirmDeletion();" OnClick="btnDelete_Click" />
        <asp:GridView ID="grdProjectSubscriptions" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" EmptyDataText="No project subscriptions.">
            <Columns>
                <asp:TemplateField><ItemTemplate><asp:CheckBox ID="chkSelect" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="ID" HeaderText="ID" />
                <asp:TemplateField HeaderText="Name"><ItemTemplate><%# TFSManager.GetSubscriptionTitle((string)Eval("Tag")) %></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="ConditionString" HeaderText="Condition" />
                <asp:TemplateField HeaderText="Delivery"><ItemTemplate><%# Eval("DeliveryPreference.Type") %> <%# Eval("DeliveryPreference.Address") %></ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:Panel ID="AddProjectSubscriptionControl" runat="server">
            <asp:LinkButton ID="btnAddProjectCustom" runat="server" Text="Add a custom project subscription" OnClick="AddProjectCustomSubscription" />
            <asp:LinkButton ID="btnAddProjectPreset" runat="server" Text="Add a project subscription" OnClick="AddProjectPresetSubscription" />
        </asp:Panel>
        <asp:ImageButton ID="btnEditProject" runat="server" AlternateText="Edit" OnClick="btnEditProject_Click" />
        <asp:ImageButton ID="btnCopyProject" runat="server" AlternateText="Copy" OnClick="btnCopyProject_Click" />
        <asp:ImageButton ID="btnDeleteProject" runat="server" AlternateText="Delete" OnClientClick="return confirmDeletion();" OnClick="btnDelete_Click" />
    </div>
</asp:Content>
