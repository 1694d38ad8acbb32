using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Tools.Behavior
{
	/// <summary>
	/// A node that shows, beside itself, the values of its characterization group.
	/// </summary>
	public interface ICharacterizationColumns
	{
		CharacterizationGroup CharacterizationGroup { get; set; }
		Guid IdScope { get; set; }
		AccessionType AccessionType { get; set; }
		CharacterizationDialogViewModel.CharacterizationConcept Data { get; set; }
	}

	public static class CharacterizationColumnsBehavior
	{
		/// <summary>
		/// Gives each item, as Data, a concept of its group whose row holds the values of the data
		/// definitions that the company shows in the list listType for the item's scope and accession
		/// type. Data is set on the UI thread.
		/// </summary>
		public static Task LoadCharacterizationColumnsAsync(IEnumerable<ICharacterizationColumns> items, CompanyDataShowColumnInList listType, ScopeType scopeType, Window window)
		{
			var list = items.ToList();
			return Task.Run(() =>
			{
				foreach (var group in list.GroupBy(x => new { x.IdScope, x.AccessionType }))
				{
					var idDataDefinitions = CacheObject.ListDataDefinitionShowColumnInList(listType, new[] { group.Key.IdScope }, scopeType, new[] { group.Key.AccessionType }) ?? new Guid[0];
					var dataDefinitions = idDataDefinitions.Select(CacheObject.LoadDataDefinition).Where(x => x != null).ToArray();
					var groupItems = group.ToArray();
					var values = CacheObject.LoadCharacterizationDataValuesMultiple(groupItems.Select(x => x.CharacterizationGroup.Id).ToArray(), idDataDefinitions);

					for (int i = 0; i < groupItems.Length; i++)
					{
						var item = groupItems[i];
						var itemValues = values[i] ?? new CharacterizationDataValue[0];
						var row = new CharacterizationDialogViewModel.CharacterizationItem
						{
							Concept = new CharacterizationDialogViewModel.CharacterizationConcept { CharacterizationGroup = item.CharacterizationGroup }
						};
						row.Concept.CharacterizationItem = row;
						row.Data = dataDefinitions.Select(definition =>
						{
							var data = new CharacterizationDialogViewModel.CharacterizationItemData(false) { DataDefinition = definition, Row = row };
							data.ReloadData(itemValues.FirstOrDefault(x => x.IdDataDefinition == definition.Id));
							return data;
						}).ToArray();
						Global.Action(() => item.Data = row.Concept);
					}
				}
			});
		}
	}
}
