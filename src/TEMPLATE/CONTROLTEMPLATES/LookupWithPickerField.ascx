<%@ Control Language="C#" %>
<%@ Register TagPrefix="SharePoint" Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebControls" %>
<%@ Register TagPrefix="LookupWithPicker" Assembly="LookupWithPicker" Namespace="LookupWithPicker" %>
<SharePoint:RenderingTemplate ID="LookupWithPickerField" runat="server">
	<Template>
		<LookupWithPicker:CustomLookupEntityEditor ID="LookupWithPickerFld" runat="server" />
	</Template>
</SharePoint:RenderingTemplate>
