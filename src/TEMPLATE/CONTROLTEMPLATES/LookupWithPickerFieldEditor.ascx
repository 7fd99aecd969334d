<%@ Control Language="C#" Inherits="LookupWithPicker.LookupWithPickerFieldEditor, LookupWithPicker" %>
