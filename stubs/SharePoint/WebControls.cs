// Stands in for SharePoint's web controls (Microsoft.SharePoint.WebControls), the host program's, which can't be had
// here: the members that the project calls, plus what a host needs to lay out a form and post typed text; the
// controls themselves are real ASP.NET (System.Web).
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
	public class PickerEntity
	{
		public string Key { get; set; }
		public string DisplayText { get; set; }
		public string Description { get; set; }
		public bool IsResolved { get; set; }

		/// <summary>
		/// Suggestions for an entity that stays unresolved.
		/// </summary>
		public ArrayList MultipleMatches { get; } = new ArrayList();
	}

	public class EntityEditor : Control
	{
		public string CustomProperty { get; set; }
		public bool MultiSelect { get; set; }
		public ArrayList Entities { get; } = new ArrayList();

		public ArrayList ResolvedEntities
		{
			get
			{
				return new ArrayList(Entities.Cast<PickerEntity>().Where(entity => entity.IsResolved).ToArray());
			}
		}

		public void UpdateEntities(ArrayList entities)
		{
			Entities.Clear();
			Entities.AddRange(entities);
		}

		public virtual PickerEntity ValidateEntity(PickerEntity needsValidation)
		{
			return needsValidation;
		}

		protected virtual PickerEntity[] ResolveErrorBySearch(string unresolvedText)
		{
			return new PickerEntity[0];
		}

		protected virtual int DefaultRows
		{
			get
			{
				return 1;
			}
		}

		protected virtual bool DefaultPlaceButtonsUnderEntityEditor
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The rows of the box the editor lays out.
		/// </summary>
		public int Rows
		{
			get
			{
				return DefaultRows;
			}
		}

		public bool PlaceButtonsUnderEntityEditor
		{
			get
			{
				return DefaultPlaceButtonsUnderEntityEditor;
			}
		}

		/// <summary>
		/// What a postback of typed text does: each ';'-separated part is validated, and one that
		/// stays unresolved gets the search's suggestions.
		/// </summary>
		public void PostTypedText(string text)
		{
			Entities.Clear();
			foreach (string part in text.Split(';').Select(part => part.Trim()).Where(part => part.Length > 0))
			{
				PickerEntity entity = ValidateEntity(new PickerEntity { Key = part, DisplayText = part });
				if (!entity.IsResolved)
				{
					entity.MultipleMatches.AddRange(ResolveErrorBySearch(part));
				}
				Entities.Add(entity);
			}
		}
	}

	public class EntityEditorWithPicker : EntityEditor
	{
		public Type PickerDialogType { get; set; }
	}

	/// <summary>
	/// The browse dialog: a query control, a result control and an editor.
	/// </summary>
	public class PickerDialog : Control
	{
		public PickerDialog(SimpleQueryControl queryControl, TableResultControl resultControl, EntityEditorWithPicker editorControl)
		{
			QueryControl = queryControl;
			ResultControl = resultControl;
			Controls.Add(queryControl);
			Controls.Add(resultControl);
			Controls.Add(editorControl);
		}

		public SimpleQueryControl QueryControl { get; }
		public TableResultControl ResultControl { get; }
		public string CustomProperty { get; set; }
		public DataTable Results { get; set; }
	}

	public class SimpleQueryControl : Control
	{
		protected DropDownList mColumnList;

		protected override void CreateChildControls()
		{
			mColumnList = new DropDownList();
			Controls.Add(mColumnList);
		}

		public PickerDialog PickerDialog
		{
			get
			{
				return (PickerDialog)Parent;
			}
		}

		/// <summary>
		/// The columns offered to search in.
		/// </summary>
		public DropDownList ColumnList
		{
			get
			{
				EnsureChildControls();
				return mColumnList;
			}
		}

		public virtual PickerEntity GetEntity(DataRow dr)
		{
			return null;
		}

		protected virtual int IssueQuery(string search, string groupName, int pageIndex, int pageSize)
		{
			return 0;
		}

		/// <summary>
		/// What the search button does: the query in the chosen column.
		/// </summary>
		public int Search(string search)
		{
			return IssueQuery(search, ColumnList.SelectedValue, 0, PickerDialog.ResultControl.PageSize);
		}
	}

	public class TableResultControl : Control
	{
		public ArrayList ColumnDisplayNames { get; } = new ArrayList();
		public ArrayList ColumnNames { get; } = new ArrayList();
		public ArrayList ColumnWidths { get; } = new ArrayList();
		public int PageSize { get; set; }
	}

	/// <summary>
	/// A form control that shows its field through a rendering template.
	/// </summary>
	public class BaseFieldControl : Control
	{
		private TemplateContainer templateContainer;

		public string FieldName { get; set; }

		public SPField Field
		{
			get
			{
				return SPContext.Current.List.Fields.GetFieldByInternalName(FieldName);
			}
		}

		public virtual object Value { get; set; }

		protected virtual string DefaultTemplateName
		{
			get
			{
				return null;
			}
		}

		public TemplateContainer TemplateContainer
		{
			get
			{
				EnsureChildControls();
				return templateContainer;
			}
		}

		/// <summary>
		/// Instantiates the RenderingTemplate named DefaultTemplateName, looked for in each .ascx
		/// file in ~/_controltemplates/.
		/// </summary>
		protected override void CreateChildControls()
		{
			templateContainer = new TemplateContainer();
			Controls.Add(templateContainer);
			foreach (string file in Directory.GetFiles(Page.MapPath("~/_controltemplates"), "*.ascx"))
			{
				Control templates = Page.LoadControl("~/_controltemplates/" + Path.GetFileName(file));
				foreach (RenderingTemplate template in templates.Controls.OfType<RenderingTemplate>().Where(template => template.ID == DefaultTemplateName))
				{
					template.Template.InstantiateIn(templateContainer);
				}
			}
		}
	}

	[ParseChildren(true)]
	public class RenderingTemplate : Control
	{
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate Template { get; set; }
	}

	public class TemplateContainer : Control, INamingContainer
	{
	}
}
