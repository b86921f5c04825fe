namespace com.garrarel.entitysystem.entity.objects {
  public partial class GameObject : Entity, IGameObject {

    /// <summary>
    /// The base constructor supplies a new id and an empty component list.
    /// </summary>
    public GameObject() {
    }
  }
}
