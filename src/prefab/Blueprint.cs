namespace com.garrarel.entitysystem.prefab
{
	/// <summary>
	/// Pairs a prefab name with the template id that the entity made from it gets.
	/// </summary>
	public class Blueprint
	{
		public string prefabName;
		public string templateId;
	}
}
