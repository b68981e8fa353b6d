/*
 * Parses a menu XML file into a list of item configurations, each holding a select key, header and
 * description text, a maximum use count and a list of safe point menu actions. The constructor
 * hands the file to the base class and then calls InitFromXML, which walks Menu/Items/Item
 * elements in document order. Each SelectAction element becomes an action with a type resolved by
 * name, a cost, and a dictionary of named string parameters.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Life_After_Death_Windows_Client
{
	public class MenuConfig : XMLConfigFile
	{
		#region Private Members
		
		private List<MenuItemConfig> mMenuItems;
				
		#endregion

		public MenuConfig(string configFile) : base(configFile)
		{
			mMenuItems = new List<MenuItemConfig>();

			// The list must exist before this call, because InitFromXML appends every parsed item
			// to it.
			InitFromXML();
		}

		/// <summary>
		/// Implements initialization of an object using the XML file of this type
		/// </summary>
		protected override void InitFromXML()
		{
			XElement menuElement = GetNode("Menu");

			XElement menuItemsElement = menuElement.Element("Items");
			var menuItemElements = menuItemsElement.Elements("Item");
			foreach (XElement itemConfigElement in menuItemElements)
			{
				string itemKeyName = GetAttribute(itemConfigElement, "selectKey", "");
				string itemHeaderText = GetNodeText(itemConfigElement, "HeaderText", "");
				string itemDescText = GetNodeText(itemConfigElement, "DescText", "");
				// A missing MaxUseCount becomes "0"; text that is not an integer makes int.Parse
				// throw.
				int maxUseCount = int.Parse(GetNodeText(itemConfigElement, "MaxUseCount", "0"));

				// Construct the list of select actions
				var selectActionElements = itemConfigElement.Element("SelectActions").Elements("SelectAction");
				List<SafePointMenu.SafePointMenuItem.SafePointMenuItemAction> selectActions = new List<SafePointMenu.SafePointMenuItem.SafePointMenuItemAction>();
				foreach (XElement selectActionElement in selectActionElements)
				{
					string actionType = GetAttribute(selectActionElement, "type", "");

					XElement actionCostElement = selectActionElement.Element("ActionCost");
					SafePointMenu.SafePointMenuItem.SafePointMenuItemAction.ActionCostCurrency actionCostType = SafePointMenu.SafePointMenuItem.SafePointMenuItemAction.ActionCostCurrency.DeathEnergy;
					int actionCostValue = 0;
					// Without an ActionCost element the action keeps a cost value of 0.
					if (actionCostElement != null)
					{
						GetAttribute(actionCostElement, "currency", "None");
						actionCostType = SafePointMenu.SafePointMenuItem.SafePointMenuItemAction.ActionCostCurrency.DeathEnergy;
						actionCostValue = int.Parse(GetAttribute(actionCostElement, "value", "0"));
					}

					Dictionary<string, string> actionParameters = new Dictionary<string, string>();
					// Every SelectAction must contain an ActionParameters element, even an empty
					// one, or Elements is called on null.
					var actionParamElements = selectActionElement.Element("ActionParameters").Elements("Parameter");
					foreach (XElement actionParamElement in actionParamElements)
					{
						string paramName = GetAttribute(actionParamElement, "name");
						string paramValue = GetAttribute(actionParamElement, "value");
						// Dictionary.Add throws if two Parameter elements share a name.
						actionParameters.Add(paramName, paramValue);
					}

					selectActions.Add(new SafePointMenu.SafePointMenuItem.SafePointMenuItemAction(SafePointMenu.SafePointMenuItem.SafePointMenuItemAction.GetActionType(actionType), actionParameters, actionCostType, actionCostValue));
				}

				MenuItemConfig config = new MenuItemConfig(itemKeyName, itemHeaderText, itemDescText, selectActions);
				// Set after construction because the MenuItemConfig constructor resets MaxUseCount
				// to 0.
				config.MaxUseCount = maxUseCount;
				mMenuItems.Add(config);
			}
		}

		public List<MenuItemConfig> MenuItems
		{
			get
			{
				// Returns the stored list itself, so changes by callers show up here.
				return mMenuItems;
			}
		}

		public class MenuItemConfig
		{
			public Microsoft.Xna.Framework.Input.Keys SelectKey;
			public List<SafePointMenu.SafePointMenuItem.SafePointMenuItemAction> SelectActions;
			public string HeaderText;
			public string DescText;
			public string KeyText;
			public int MaxUseCount;

			public MenuItemConfig(string selectKey, string headerText, string descText, List<SafePointMenu.SafePointMenuItem.SafePointMenuItemAction> actions)
			{
				// KeyText keeps the raw selectKey text, while SelectKey holds the converted key.
				KeyText = selectKey;
				SelectKey = StringToKey(selectKey);
				HeaderText = headerText;
				DescText = descText;
				SelectActions = actions;
				MaxUseCount = 0;
			}

			/// <summary>
			/// Only "0" and "1" are recognised; any other text, such as "7" or an empty string,
			/// yields Keys.D0.
			/// </summary>
			private Microsoft.Xna.Framework.Input.Keys StringToKey(string strKey)
			{
				Microsoft.Xna.Framework.Input.Keys returnKey = Microsoft.Xna.Framework.Input.Keys.D0;
				switch (strKey)
				{
					case "0":
						returnKey = Microsoft.Xna.Framework.Input.Keys.D0;
						break;
					case "1":
						returnKey = Microsoft.Xna.Framework.Input.Keys.D1;
						break;
				}

				return returnKey;
			}
		}
	}
}
