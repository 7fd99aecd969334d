<%@ Page Inherits="LookupWithPicker.Example.ExamplePage, LookupWithPicker.Example" %><form runat="server"></form>
