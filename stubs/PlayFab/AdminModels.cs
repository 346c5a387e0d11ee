// Stand-in for the backend's admin models (not the real ones): the catalogue item and drop-table
// shapes that the game's export helpers fill in.
using System.Collections.Generic;

namespace PlayFab.AdminModels
{
	public class CatalogItem
	{
		public string ItemId;
		public string ItemClass;
		public string DisplayName;
		public string CustomData;
		public bool CanBecomeCharacter;
		public bool IsStackable;
		public bool IsTradable;
		public bool IsLimitedEdition;
		public int InitialLimitedEditionCount;
	}

	public enum ResultTableNodeType
	{
		ItemId
	}

	public class ResultTableNode
	{
		public ResultTableNodeType ResultItemType;
		public string ResultItem;
		public int Weight;
	}

	public class RandomResultTable
	{
		public List<ResultTableNode> Nodes = new List<ResultTableNode>();
	}
}
