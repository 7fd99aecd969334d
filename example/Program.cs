// The start: a console program that does SharePoint's part for the column type (it stands in for SharePoint's list
// forms and picker page): it hosts ASP.NET in its own process over the site that its build lays out, and its page
// creates the column, shows the new form, the browse dialog and the edit form, printing each result.
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace LookupWithPicker.Example
{
	/// <summary>
	/// Usage: LookupWithPicker.Example.exe ITEMS TYPED SEARCH [multi]; ITEMS is a text file, one target
	/// item title a line.
	/// </summary>
	public class Program : MarshalByRefObject
	{
		public static string[] Arguments;
		public static int ExitCode = 1;

		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("usage: LookupWithPicker.Example.exe ITEMS TYPED SEARCH [multi]");
				return 2;
			}
			args[0] = Path.GetFullPath(args[0]);
			string site = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
			Program host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", site);
			return host.Run(args);
		}

		/// <summary>
		/// Serves Default.aspx once, in the ASP.NET application domain.
		/// </summary>
		public int Run(string[] args)
		{
			Arguments = args;
			HttpRuntime.ProcessRequest(new SimpleWorkerRequest("Default.aspx", "", TextWriter.Null));
			return ExitCode;
		}
	}

	/// <summary>
	/// The page of Default.aspx: the steps SharePoint takes, each printing its result.
	/// </summary>
	public class ExamplePage : Page
	{
		private SPFieldLookup field;
		private PickerDialog dialog;
		private string saved;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			string[] args = Program.Arguments;

			// 1. A web with the target list and the list whose form is shown.
			SPSite site = new SPSite();
			SPList targets = new SPList(site.RootWeb);
			foreach (string title in File.ReadAllLines(args[0]).Where(line => line.Trim().Length > 0))
			{
				targets.AddItem()["Title"] = title.Trim();
			}
			SPList orders = new SPList(site.RootWeb);
			SPContext.Current = new SPContext { Site = site, List = orders };
			Console.WriteLine("1. web: list Targets with {0} items, list Orders shows the form", targets.GetItems(new SPQuery()).Count);

			// 2. The column, from the field type file.
			XElement fieldType = XElement.Load(MapPath("~/fldtypes_LookupWithPicker.xml")).Element("FieldType");
			Func<string, string> read = name => fieldType.Elements("Field").Single(element => (string)element.Attribute("Name") == name).Value;
			field = (SPFieldLookup)Activator.CreateInstance(Type.GetType(read("FieldTypeClass"), true), orders.Fields, read("TypeName"), "Target");
			field.LookupList = targets.ID.ToString();
			field.LookupField = "Title";
			field.LookupWebId = site.RootWeb.ID;
			field.AllowMultipleValues = args.Length > 3 && args[3] == "multi";
			orders.Fields.Add(field);
			Console.WriteLine("2. column: " + field.SchemaXml);
			Console.WriteLine("   settings control: " + LoadControl(read("FieldEditorUserControl")).GetType().BaseType.FullName);

			// 3. New form: typed text posted to the entity editor.
			BaseFieldControl newForm = field.FieldRenderingControl;
			Form.Controls.Add(newForm);
			EntityEditorWithPicker editor = FindEditor(newForm);
			Console.WriteLine("3. new form: rows {0}, buttons under {1}, multi {2}", editor.Rows, editor.PlaceButtonsUnderEntityEditor, editor.MultiSelect);
			editor.PostTypedText(args[1]);
			foreach (PickerEntity entity in editor.Entities)
			{
				Console.WriteLine(entity.IsResolved ? "   entity: " + entity.Description
					: "   unresolved: " + entity.DisplayText + ", suggestions: " + string.Join(", ", entity.MultipleMatches.Cast<PickerEntity>().Select(match => match.Description)));
			}
			saved = (string)newForm.Value;
			Console.WriteLine("   value: " + saved);

			// 4. The browse dialog; its query control loads after this.
			dialog = (PickerDialog)Activator.CreateInstance(editor.PickerDialogType);
			dialog.CustomProperty = editor.CustomProperty;
			Form.Controls.Add(dialog);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			string search = Program.Arguments[2];
			TableResultControl result = dialog.ResultControl;
			foreach (ListItem column in dialog.QueryControl.ColumnList.Items)
			{
				dialog.QueryControl.ColumnList.SelectedValue = column.Value;
				dialog.QueryControl.Search(search);
				Console.WriteLine("4. dialog, {0} \"{1}\": header {2}", column.Value, search,
					string.Join(" | ", Enumerable.Range(0, result.ColumnNames.Count).Select(i => result.ColumnDisplayNames[i] + " " + result.ColumnWidths[i])));
				foreach (DataRow row in dialog.Results.Rows)
				{
					PickerEntity picked = dialog.QueryControl.GetEntity(row);
					Console.WriteLine("   row: {0} -> entity {1} \"{2}\"", string.Join(" | ", result.ColumnNames.Cast<string>().Select(name => row[name])), picked.Key, picked.DisplayText);
				}
			}

			// 5. Edit form: the saved value loaded back.
			BaseFieldControl editForm = field.FieldRenderingControl;
			Form.Controls.Add(editForm);
			editForm.Value = field.GetFieldValue(saved);
			Console.WriteLine("5. edit form: " + string.Join(", ", FindEditor(editForm).Entities.Cast<PickerEntity>().Select(entity => entity.Description)));
			Program.ExitCode = 0;
		}

		protected override void OnError(EventArgs e)
		{
			Console.WriteLine("error: " + Server.GetLastError().GetBaseException().Message);
			Program.ExitCode = 1;
		}

		private static EntityEditorWithPicker FindEditor(BaseFieldControl control)
		{
			return (EntityEditorWithPicker)control.TemplateContainer.FindControl("LookupWithPickerFld");
		}
	}
}
